using Xunit;

namespace DNP3ConfigLoader.Tests;

/// <summary>
/// Runs the loader on the sample CIM export with adapter initialization on, through the stand-in
/// host console copied beside the test assembly.
/// </summary>
[Collection("Loader")]
public sealed class AdapterInitializerTests : IDisposable
{
    private static readonly string s_consolePath = Path.Combine(AppContext.BaseDirectory, "HostConsole");
    private static readonly string s_commandLogPath = Path.Combine(AppContext.BaseDirectory, "commands.log");

    private readonly LoaderRun m_run = new();

    /// <summary>
    /// Every processed device acronym and adapter name is sent to the console as an init command.
    /// </summary>
    [Fact]
    public void InitializeAdapters_SendsInitForEveryDeviceAndAdapter()
    {
        string output = RunWithConsole(s_consolePath);

        Assert.Contains("Initialized 5 adapters.", output);
        Assert.Equal([
            "init DNP3!S-BIT-INVERTER",
            "init DNP3!STATE-FLAGS-TRANSFERER",
            "init RTU_NORTH-DNP3",
            "init RTU_NORTH-DNP3.NORTH_BRKR2!CONCAT-CALC",
            "init RTU_SOUTH-DNP3"], File.ReadAllLines(s_commandLogPath).Order(StringComparer.Ordinal));
    }

    /// <summary>
    /// A console path that does not exist is a warning; nothing is launched.
    /// </summary>
    [Fact]
    public void MissingConsolePath_WarnsAndSkips()
    {
        string output = RunWithConsole(Path.Combine(m_run.Folder, "missing", "HostConsole"));

        Assert.Contains("WARNING: host console application not found. Skipping adapter initialization.", output);
        Assert.DoesNotContain("Initializing adapters...", output);
        Assert.False(File.Exists(s_commandLogPath));
    }

    public void Dispose() =>
        m_run.Dispose();

    private string RunWithConsole(string consolePath)
    {
        File.Delete(s_commandLogPath);

        return m_run.Run($"CIMExportFilePath={AppContext.BaseDirectory}cim-export.csv", "InitializeAdapters=true", $"ConsolePath={consolePath}", "CommandDelayMilliseconds=200");
    }
}
