using System.Data;
using System.Runtime.CompilerServices;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex.Tests;

/// <summary>
/// Does the host's part for one adapter under test: builds the <c>ActiveMeasurements</c> metadata,
/// creates the adapter with a Name, connection string and DataSource, initializes and starts it,
/// collects what it publishes and feeds it frames by point tag. A test reads:
/// <code>
/// using AdapterHarness&lt;AnalogAdd&gt; host = new("InputMeasurementKeys={A; B}; OutputMeasurements=SUM", ["A ALOG", "B ALOG", "SUM ALOG"]);
/// host.Feed(("A", 1.0), ("B", 2.0));
/// Assert.Equal([3.0], host.Values("SUM"));
/// </code>
/// </summary>
/// <remarks>
/// Each point is <c>"TAG TYPE [words]"</c> and makes one row: ID <c>PPA:1</c>, <c>PPA:2</c>, … in
/// order, a new signal ID, point tag TAG, signal type TYPE and Description <c>"TAG words point"</c>,
/// so a word such as <c>constant</c> or <c>concatenated</c> marks the point. The adapter's Name is
/// the calling test's name, so each test has its own persisted file in the test bin's
/// ConfigurationCache; that file is deleted first unless <c>keepPersisted</c> is set.
/// Initialize errors propagate from the constructor.
/// </remarks>
/// <typeparam name="TAdapter">Adapter type under test.</typeparam>
internal sealed class AdapterHarness<TAdapter> : IDisposable where TAdapter : AdapterBase, new()
{
    private readonly List<IMeasurement> m_published = [];

    /// <summary>
    /// Creates, initializes and starts the adapter.
    /// </summary>
    /// <param name="connectionString">The adapter's connection string.</param>
    /// <param name="points">One <c>"TAG TYPE [words]"</c> entry per metadata row.</param>
    /// <param name="keepPersisted">Keeps the persisted values of an earlier adapter of the same Name.</param>
    /// <param name="name">Adapter Name; the calling test's name by default.</param>
    public AdapterHarness(string connectionString, string[] points, bool keepPersisted = false, [CallerMemberName] string name = "")
    {
        DataTable table = new("ActiveMeasurements");

        foreach (string column in new[] { "ID", "SignalID", "PointTag", "SignalType", "Description", "Device" })
            table.Columns.Add(column);

        for (int i = 0; i < points.Length; i++)
        {
            string[] words = points[i].Split(' ');
            table.Rows.Add($"PPA:{i + 1}", Guid.NewGuid(), words[0], words[1], string.Join(' ', [words[0], .. words[2..], "point"]), "DEVICE");
        }

        DataSource = new DataSet();
        DataSource.Tables.Add(table);

        string cachePath = SCADAHelpers.ConfigurationCachePath;

        if (!keepPersisted)
            File.Delete(Path.Combine(cachePath, name + "-PersistedStorage.bin"));

        Adapter = new TAdapter { Name = name, ConnectionString = connectionString, DataSource = DataSource };

        if (Adapter is FacileActionAdapterBase actionAdapter)
            actionAdapter.NewMeasurements += (_, measurements) => { lock (m_published) m_published.AddRange(measurements); };

        Adapter.Initialize();
        Adapter.Start();
    }

    /// <summary>
    /// Gets the adapter under test.
    /// </summary>
    public TAdapter Adapter { get; }

    /// <summary>
    /// Gets the metadata handed to the adapter.
    /// </summary>
    public DataSet DataSource { get; }

    /// <summary>
    /// Gets a copy of everything published so far, in order.
    /// </summary>
    public IMeasurement[] Published
    {
        get
        {
            lock (m_published)
                return [.. m_published];
        }
    }

    /// <summary>
    /// Gets the canonical key of a point tag.
    /// </summary>
    /// <param name="tag">Point tag.</param>
    public MeasurementKey Key(string tag) => AdapterBase.ParseInputMeasurementKeys(DataSource, false, tag)[0];

    /// <summary>
    /// Feeds one frame of Normal-flagged values; see the other overload.
    /// </summary>
    /// <param name="frame">Point tags and values.</param>
    /// <returns>The frame's measurements, after the adapter ran.</returns>
    public IMeasurement[] Feed(params (string Tag, double Value)[] frame) =>
        Feed(frame.Select(point => (point.Tag, point.Value, MeasurementStateFlags.Normal)).ToArray());

    /// <summary>
    /// Feeds one frame, stamped now; like the host, only the measurements of the adapter's inputs
    /// are routed to it.
    /// </summary>
    /// <param name="frame">Point tags, values and state flags.</param>
    /// <returns>The frame's measurements, after the adapter ran (a filter changes them in place).</returns>
    public IMeasurement[] Feed(params (string Tag, double Value, MeasurementStateFlags Flags)[] frame)
    {
        DateTime timestamp = DateTime.UtcNow;
        IMeasurement[] measurements = [.. frame.Select(point => new Measurement { Key = Key(point.Tag), Value = point.Value, Timestamp = timestamp, StateFlags = point.Flags })];
        HashSet<MeasurementKey> inputKeys = [.. Adapter.InputMeasurementKeys];

        Adapter.QueueMeasurementsForProcessing(measurements.Where(measurement => inputKeys.Contains(measurement.Key)));

        return measurements;
    }

    /// <summary>
    /// Gets the values published for a point tag, in order.
    /// </summary>
    /// <param name="tag">Output point tag.</param>
    public double[] Values(string tag)
    {
        MeasurementKey key = Key(tag);
        return [.. Published.Where(measurement => measurement.Key == key).Select(measurement => measurement.Value)];
    }

    /// <summary>
    /// Gets the last measurement published for a point tag.
    /// </summary>
    /// <param name="tag">Output point tag.</param>
    public IMeasurement Last(string tag)
    {
        MeasurementKey key = Key(tag);
        return Published.Last(measurement => measurement.Key == key);
    }

    /// <summary>
    /// Runs one scheduled evaluation now, as the adapter's schedule timer does when it elapses.
    /// </summary>
    public void RunScheduled() =>
        typeof(TAdapter).GetMethod("OnProcessScheduledEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.Invoke(Adapter, null);

    /// <summary>
    /// Stops and releases the adapter.
    /// </summary>
    public void Dispose() => Adapter.Dispose();
}
