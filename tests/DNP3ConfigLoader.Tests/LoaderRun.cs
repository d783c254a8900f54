using System.Reflection;
using Microsoft.Data.Sqlite;

namespace DNP3ConfigLoader.Tests;

/// <summary>
/// Runs the loader's <c>Program.Main</c> in a fresh working folder against a fresh stand-in
/// configuration database, with the settings file it reads beside the test assembly.
/// </summary>
internal sealed class LoaderRun : IDisposable
{
    /// <summary>
    /// Path of the settings file the loader reads and writes.
    /// </summary>
    public static readonly string INIPath = Path.Combine(AppContext.BaseDirectory, Gemstone.Configuration.Settings.INIFileName);

    public LoaderRun() =>
        Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));

    /// <summary>
    /// Working folder of the run; relative paths in the settings resolve here.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("dnp3loader-").FullName;

    private string Database => Path.Combine(Folder, "host.db");

    /// <summary>
    /// Writes the settings file (stand-in database, shipped templates, then <paramref name="settings"/>) and runs the loader.
    /// </summary>
    public string Run(params string[] settings)
    {
        File.WriteAllLines(INIPath, [
            "[System]",
            $"ConnectionString=Data Source={Database}; Pooling=False",
            "DataProviderString=AssemblyName=Microsoft.Data.Sqlite; ConnectionType=Microsoft.Data.Sqlite.SqliteConnection",
            $"TemplateDirectory={AppContext.BaseDirectory}template/",
            .. settings]);

        return RunMain();
    }

    /// <summary>
    /// Runs the loader with the settings file as it is and gives what it printed.
    /// </summary>
    public string RunMain()
    {
        string folder = Environment.CurrentDirectory;
        TextWriter console = Console.Out;
        StringWriter output = new();

        try
        {
            Environment.CurrentDirectory = Folder;
            Console.SetOut(output);
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
            return output.ToString();
        }
        finally
        {
            Console.SetOut(console);
            Environment.CurrentDirectory = folder;
        }
    }

    /// <summary>
    /// Runs SQL on the stand-in database and gives the first value.
    /// </summary>
    public object? Query(string sql)
    {
        using SqliteConnection connection = new($"Data Source={Database}; Pooling=False");
        connection.Open();
        using SqliteCommand command = new(sql, connection);
        return command.ExecuteScalar();
    }

    public void Dispose() =>
        Directory.Delete(Folder, true);
}
