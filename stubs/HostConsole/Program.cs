// Stand-in for the time-series host service's console program. It does not connect to a host
// service: it says it is connected, answers each "init <name>" command with the name it
// initialized, and appends every command it receives to commands.log beside itself, until its
// standard input closes.
namespace HostConsole;

internal static class Program
{
    /// <summary>
    /// Name of the file, beside the program, that every received command is appended to.
    /// </summary>
    public const string CommandLogFileName = "commands.log";

    private static void Main()
    {
        string commandLogPath = Path.Combine(AppContext.BaseDirectory, CommandLogFileName);

        Console.WriteLine("Connected to host service.");

        while (Console.ReadLine() is { } command)
        {
            // Each command is written at once, since the caller may end this process right after
            // closing its input
            File.AppendAllText(commandLogPath, command + Environment.NewLine);

            if (command.StartsWith("init ", StringComparison.OrdinalIgnoreCase))
                Console.WriteLine($"Initialized {command[5..].Trim()}");
        }
    }
}
