using System.Data;
using System.Globalization;
using System.Reflection;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex.Example;

/// <summary>
/// Does the host's part for one SeldeRex adapter: loads its type from SeldeRex.dll, gives it a
/// name, a connection string and the ActiveMeasurements metadata, initializes and starts it, feeds
/// it frames of measurements and prints what it publishes, then its status.
/// </summary>
internal static class Program
{
    private const string Usage =
        "Usage: SeldeRex.Example <TypeName> \"<connection string>\" <metadata.csv> <frames.csv> [seconds]\n" +
        "  metadata.csv: header row, then one row per measurement (columns ID, SignalID, PointTag, SignalType, Description, Device, ...)\n" +
        "  frames.csv:   one line per measurement: frame,key-or-tag,value[,flags]  (flags: names joined by | or a number)\n" +
        "  seconds:      time to wait after the last frame, for scheduled calculations";

    /// <summary>
    /// Runs the adapter named by the arguments.
    /// </summary>
    /// <param name="args">Type name, connection string, metadata file, frames file and optional seconds.</param>
    /// <returns>0 on success, 1 on a usage or adapter error.</returns>
    private static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.Error.WriteLine(Usage);
            return 1;
        }

        try
        {
            Run(args[0], args[1], args[2], args[3], args.Length > 4 ? double.Parse(args[4], CultureInfo.InvariantCulture) : 0.0D);
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"ERROR: {ex.Message}");
            return 1;
        }
    }

    private static void Run(string typeName, string connectionString, string metadataFile, string framesFile, double seconds)
    {
        // The host loads the adapter by the assembly and type names of its configuration row
        Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "SeldeRex.dll"));
        Type type = assembly.GetType(typeName, true)!;
        DataSet dataSource = ReadMetadata(metadataFile);

        using AdapterBase adapter = (AdapterBase)Activator.CreateInstance(type)!;

        adapter.Name = type.Name;
        adapter.ConnectionString = connectionString;
        adapter.DataSource = dataSource;
        adapter.StatusMessage += (_, message) => Console.WriteLine($"[{message.Level}] {message.Message}");
        adapter.ProcessException += (_, exception) => Console.WriteLine($"[{exception.Level}] {exception.Exception.Message}");

        if (adapter is FacileActionAdapterBase actionAdapter)
            actionAdapter.NewMeasurements += (_, measurements) => Print("published", measurements);

        adapter.Initialize();
        adapter.Start();

        foreach (IGrouping<string, string[]> frame in ReadFrames(framesFile))
        {
            DateTime timestamp = DateTime.UtcNow;
            List<IMeasurement> measurements = [.. frame.Select(fields => CreateMeasurement(dataSource, fields, timestamp))];
            HashSet<MeasurementKey> inputKeys = [.. adapter.InputMeasurementKeys];

            // Only the measurements of the adapter's inputs are routed to it
            adapter.QueueMeasurementsForProcessing(measurements.Where(measurement => inputKeys.Contains(measurement.Key)));

            // A filter adapter changes the measurements in place before they are published
            if (adapter is FilterAdapterBase)
                Print($"frame {frame.Key}", measurements);
        }

        if (seconds > 0.0D)
            Thread.Sleep(TimeSpan.FromSeconds(seconds));

        Console.WriteLine();
        Console.WriteLine(adapter.Status);

        adapter.Stop();
    }

    // Every column is read as text; a line starting with # is a comment
    private static DataSet ReadMetadata(string fileName)
    {
        string[][] lines = ReadCsv(fileName);
        DataTable table = new("ActiveMeasurements");

        foreach (string column in lines[0])
            table.Columns.Add(column);

        foreach (string[] fields in lines.Skip(1))
            table.Rows.Add(fields);

        DataSet dataSource = new();
        dataSource.Tables.Add(table);

        return dataSource;
    }

    // Lines with the same frame name make one frame; frames run in the order they first appear
    private static IEnumerable<IGrouping<string, string[]>> ReadFrames(string fileName) =>
        ReadCsv(fileName).GroupBy(fields => fields[0]);

    private static string[][] ReadCsv(string fileName) =>
    [
        .. File.ReadAllLines(fileName)
            .Where(line => line.Trim().Length > 0 && !line.TrimStart().StartsWith('#'))
            .Select(line => line.Split(',', StringSplitOptions.TrimEntries))
    ];

    private static Measurement CreateMeasurement(DataSet dataSource, string[] fields, DateTime timestamp)
    {
        MeasurementKey key = AdapterBase.ParseInputMeasurementKeys(dataSource, false, fields[1]).FirstOrDefault() ?? MeasurementKey.Undefined;

        if (ReferenceEquals(key, MeasurementKey.Undefined))
            throw new InvalidOperationException($"Frame {fields[0]}: \"{fields[1]}\" is not in the metadata.");

        return new Measurement
        {
            Key = key,
            Value = double.Parse(fields[2], CultureInfo.InvariantCulture),
            Timestamp = timestamp,
            StateFlags = fields.Length > 3 && fields[3].Length > 0 ? Enum.Parse<MeasurementStateFlags>(fields[3].Replace('|', ','), true) : MeasurementStateFlags.Normal
        };
    }

    private static void Print(string label, IEnumerable<IMeasurement> measurements)
    {
        foreach (IMeasurement measurement in measurements)
        {
            string adjusted = measurement.AdjustedValue.Equals(measurement.Value) ? "" : $" (adjusted {measurement.AdjustedValue:G6})";
            Console.WriteLine($"{label}: {measurement.Key} {measurement.Key.Metadata.TagName} = {measurement.Value:G6}{adjusted} [{measurement.StateFlags}]");
        }
    }
}
