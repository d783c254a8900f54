using Xunit;

namespace DNP3ConfigLoader.Tests;

/// <summary>
/// Runs the loader end to end. The tests share the settings file, the console and the working
/// folder of the process, so they run one at a time in this class.
/// </summary>
[Collection("Loader")]
public sealed class ProgramTests : IDisposable
{
    private readonly LoaderRun m_run = new();

    /// <summary>
    /// A missing settings file is written with every default and description; edited values are read.
    /// </summary>
    [Fact]
    public void SettingsFile_IsCreatedWithDefaults_AndEditedValuesAreRead()
    {
        File.Delete(LoaderRun.INIPath);
        // Without database settings the run cannot open the database; only the file matters here
        Record.Exception(() => m_run.RunMain());

        string ini = File.ReadAllText(LoaderRun.INIPath);
        Assert.Contains("; Default DNP3 port for devices" + Environment.NewLine + "DefaultDNP3Port=20006", ini);
        Assert.Contains("DeviceCSVFilePath=Devices.csv", ini);

        string output = m_run.Run("DefaultDNP3Port=20123", "CompanyAcronym=ABC");
        Assert.Contains("Default DNP3 Port: 20123", output);
        Assert.Contains("Company Acronym: ABC", output);
        Assert.Contains("DefaultDNP3Port=20123", File.ReadAllText(LoaderRun.INIPath));
    }

    /// <summary>
    /// A CIM export becomes the device CSV and one tag map per RTU.
    /// </summary>
    [Fact]
    public void CIMExport_WritesDeviceCSVAndOneTagMapPerRTU()
    {
        m_run.Run($"CIMExportFilePath={AppContext.BaseDirectory}cim-export.csv");

        Assert.Equal([
            "Name,Substation,Connection,TagMapFileName",
            "RTU_NORTH,North Substation,127.0.0.1:20006,tagmaps/RTU_NORTH-tagmap.csv",
            "RTU_SOUTH,South Substation,127.0.0.2:20006,tagmaps/RTU_SOUTH-tagmap.csv"], File.ReadAllLines(Path.Combine(m_run.Folder, "Devices.csv")));
        Assert.Equal(5, File.ReadAllLines(Path.Combine(m_run.Folder, "tagmaps/RTU_NORTH-tagmap.csv")).Length);
        Assert.Equal([
            "MapType,DNPIndex,TagName,AlternateTag,Scale,Offset,Negate,Concatenate,InvertSBit,InvertXBit",
            "analog,0,SOUTH_BUS_KV,S-0001,1.0,0.0,FALSE,FALSE,FALSE,FALSE",
            "binary,0,SOUTH_BRKR1,S-0002,1.0,0.0,FALSE,FALSE,FALSE,FALSE"], File.ReadAllLines(Path.Combine(m_run.Folder, "tagmaps/RTU_SOUTH-tagmap.csv")));
    }

    /// <summary>
    /// A device CSV gives the device and measurement rows and the device's comms XML file.
    /// </summary>
    [Fact]
    public void DeviceCSV_WritesRowsAndXMLFiles()
    {
        string output = RunDeviceCSV(2.5D);

        Assert.Contains("DNP3 Configuration Loader complete!", output);
        Assert.Equal(1L, m_run.Query("SELECT COUNT(*) FROM Device WHERE Acronym = 'PLANT_A-DNP3' AND Name = 'Plant A Sub' AND AccessID = 7 AND FramesPerSecond = 30 AND MeasurementReportingInterval = 100000 AND UniqueID <> '00000000-0000-0000-0000-000000000000'"));
        Assert.Equal(2L, m_run.Query("SELECT COUNT(DISTINCT SignalID) FROM Measurement WHERE DeviceID = (SELECT ID FROM Device) AND SignalID <> '00000000-0000-0000-0000-000000000000'"));
        Assert.Equal(2.5D, m_run.Query("SELECT Multiplier FROM Measurement WHERE PointTag = 'LINE_MW'"));
        Assert.Contains("host=\"10.0.0.5\" port=\"20001\"", File.ReadAllText(Path.Combine(m_run.Folder, "dnp3config/PLANT_A-DNP3-config.xml")));
    }

    /// <summary>
    /// Running again on changed input updates the stored rows instead of adding new ones.
    /// </summary>
    [Fact]
    public void Rerun_UpdatesRowsInsteadOfDuplicating()
    {
        RunDeviceCSV(2.5D);
        object? pointID = m_run.Query("SELECT PointID FROM Measurement WHERE PointTag = 'LINE_MW'");

        RunDeviceCSV(3.0D);

        Assert.Equal(1L, m_run.Query("SELECT COUNT(*) FROM Device"));
        Assert.Equal(2L, m_run.Query("SELECT COUNT(*) FROM Measurement"));
        Assert.Equal(3.0D, m_run.Query($"SELECT Multiplier FROM Measurement WHERE PointID = {pointID}"));
    }

    /// <summary>
    /// A missing CIM export is skipped; a missing device CSV is an error that stops the run.
    /// </summary>
    [Fact]
    public void MissingInputFiles_SkipCIMExport_AndStopOnDeviceCSV()
    {
        string output = m_run.Run("CIMExportFilePath=missing-cim.csv", "DeviceCSVFilePath=missing-devices.csv");

        Assert.Contains("CIM export file not found: missing-cim.csv" + Environment.NewLine + "     Skipping CIM export processing...", output);
        Assert.Contains("ERROR: Device CSV file not found: missing-devices.csv", output);
        Assert.DoesNotContain("Processing device CSV file", output);
        Assert.DoesNotContain("complete!", output);
    }

    /// <summary>
    /// A target source with no historian row stops the run.
    /// </summary>
    [Fact]
    public void MissingHistorian_Throws()
    {
        Exception error = Assert.ThrowsAny<Exception>(() => m_run.Run("TargetSource=NOPE"));

        Assert.Equal("Failed to load historian record for target source: \"NOPE\"", error.Message);
    }

    public void Dispose() =>
        m_run.Dispose();

    private string RunDeviceCSV(double scale)
    {
        File.WriteAllLines(Path.Combine(m_run.Folder, "Devices.csv"), ["Name,Substation,Connection,TagMapFileName", "Plant A,Plant A Sub,10.0.0.5:20001,a-tagmap.csv"]);
        File.WriteAllLines(Path.Combine(m_run.Folder, "a-tagmap.csv"), ["MapType,DNPIndex,TagName,AlternateTag,Scale,Offset", $"analog,3,LINE MW,ALT1,{scale},1", "binary,7,BRKR,ALT2,,"]);

        return m_run.Run("DefaultAccessID=7");
    }
}
