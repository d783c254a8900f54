using System.Text.RegularExpressions;
using Xunit;

namespace DNP3ConfigLoader.Tests;

/// <summary>
/// Runs the loader on inputs that met its faults. The tests share the settings file with
/// <see cref="ProgramTests"/>, so they run in its collection, one at a time.
/// </summary>
[Collection("Loader")]
public sealed class LoaderFaultTests : IDisposable
{
    private readonly LoaderRun m_run = new();

    /// <summary>
    /// The mapping file carries the PointIDs of measurements created in the same run, the
    /// concatenation intermediates included.
    /// </summary>
    [Fact]
    public void Mapping_CarriesPointIDsOfNewMeasurements()
    {
        string mapping = RunTagMap(["analog,3,LINE MW", "binary,7,BRKR,,,,,TRUE"]);

        Assert.Contains(Map(m_run.Query("SELECT PointID FROM Measurement WHERE PointTag = 'LINE_MW'"), 3), mapping);
        Assert.Contains(Map(m_run.Query("SELECT PointID FROM Measurement WHERE PointTag = 'BRKR!LOW'"), 7), mapping);
        Assert.Contains(Map(m_run.Query("SELECT PointID FROM Measurement WHERE PointTag = 'BRKR!HIGH'"), 8), mapping);
    }

    /// <summary>
    /// The concatenation calculator shifts the !HIGH intermediate into the high bit and keeps the
    /// !LOW one as the low bit.
    /// </summary>
    [Fact]
    public void Concatenation_ShiftsHighIntermediateIntoHighBit()
    {
        RunTagMap(["binary,7,BRKR,,,,,TRUE"]);

        string parameters = (string)m_run.Query("SELECT ConnectionString FROM CustomActionAdapter")!;
        string shifted = Regex.Match(parameters, @"\(CAST\((\w+), int\) AND 1\) << 1").Groups[1].Value;

        Assert.Contains($"{shifted}={m_run.Query("SELECT SignalID FROM Measurement WHERE PointTag = 'BRKR!HIGH'")}", parameters);
    }

    /// <summary>
    /// The PollingIntervals value of the settings file sets the concatenation calculator's interval.
    /// </summary>
    [Fact]
    public void PollingIntervals_FromSettingsFile_SetCalculationInterval()
    {
        RunTagMap(["binary,7,BRKR,,,,,TRUE"], "PollingIntervals=Class1=5");

        Assert.Contains("CalculationInterval=5;", (string?)m_run.Query("SELECT ConnectionString FROM CustomActionAdapter"));
    }

    /// <summary>
    /// Without database settings the host service's config file in the default install path is
    /// read: a missing file and a file without a connection string stop the run with their errors;
    /// a SQLite connection string in it opens as it stands.
    /// </summary>
    [Fact]
    public void BlankDatabaseSettings_ReadHostServiceConfigFromDefaultInstallPath()
    {
        File.WriteAllLines(LoaderRun.INIPath, ["[System]", $"DefaultInstallPath={m_run.Folder}", $"TemplateDirectory={AppContext.BaseDirectory}template/"]);
        Assert.EndsWith("openPDC.exe.config\" cannot be found.", Assert.Throws<InvalidOperationException>(() => m_run.RunMain()).Message);

        File.WriteAllText(Path.Combine(m_run.Folder, "openPDC.exe.config"), "<configuration><systemSettings /></configuration>");
        Assert.StartsWith("Failed to load connection string", Assert.Throws<ArgumentNullException>(() => m_run.RunMain()).Message);

        File.WriteAllText(Path.Combine(m_run.Folder, "openPDC.exe.config"), $"""
            <configuration><systemSettings>
              <add name="ConnectionString" value="Data Source={m_run.Folder}/host.db; Pooling=False" />
              <add name="DataProviderString" value="AssemblyName=System.Data.SQLite; ConnectionType=System.Data.SQLite.SQLiteConnection" />
            </systemSettings></configuration>
            """);
        Assert.Contains($"Database Connection String: Data Source={m_run.Folder}/host.db; Pooling=False", m_run.RunMain());
    }

    /// <summary>
    /// A map type written in another case maps like its lower-case form.
    /// </summary>
    [Fact]
    public void MapType_InAnotherCase_MapsLikeLowerCase()
    {
        string mapping = RunTagMap(["Binary,7,BRKR", "Analog,3,LINE MW"]);

        Assert.Matches("<binaryMap>\\s*<map id=\"\\d+\" source=\"PPA\" index=\"7\" />\\s*</binaryMap>\\s*<analogMap>\\s*<map id=\"\\d+\" source=\"PPA\" index=\"3\" />\\s*</analogMap>", mapping);
    }

    public void Dispose() =>
        m_run.Dispose();

    private static string Map(object? pointID, int index) =>
        $"<map id=\"{pointID}\" source=\"PPA\" index=\"{index}\" />";

    // Runs the loader on one device with the given tag map rows and gives its mapping file
    private string RunTagMap(string[] tagMapRows, params string[] settings)
    {
        File.WriteAllLines(Path.Combine(m_run.Folder, "Devices.csv"), ["Name,Connection,TagMapFileName", "Plant A,10.0.0.5,a-tagmap.csv"]);
        File.WriteAllLines(Path.Combine(m_run.Folder, "a-tagmap.csv"), ["MapType,DNPIndex,TagName,AlternateTag,Scale,Offset,Negate,Concatenate", .. tagMapRows]);
        m_run.Run(settings);

        return File.ReadAllText(Path.Combine(m_run.Folder, "dnp3config/PLANT_A-DNP3-mapping.xml"));
    }
}
