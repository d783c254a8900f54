// Stand-in for Gemstone.Timeseries.Adapters.FacileActionAdapterBase, written from this repository's callers only.
using System.Text;
using Gemstone.StringExtensions;

namespace Gemstone.Timeseries.Adapters;

/// <summary>
/// Base of an action adapter: it takes in the measurements of its <see cref="AdapterBase.InputMeasurementKeys"/>
/// and publishes new measurements of its <see cref="OutputMeasurements"/> through <see cref="NewMeasurements"/>.
/// </summary>
public abstract class FacileActionAdapterBase : AdapterBase
{
    private IMeasurement[] m_outputMeasurements = [];
    private long m_latestTimestamp;

    /// <summary>
    /// Creates the adapter, with a latest-measurement cache that measures against <see cref="RealTime"/>.
    /// </summary>
    protected FacileActionAdapterBase()
    {
        LatestMeasurements = new ImmediateMeasurements
        {
            RealTimeFunction = () => RealTime
        };
    }

    /// <summary>
    /// Raised with the measurements the adapter publishes.
    /// </summary>
    public event EventHandler<ICollection<IMeasurement>>? NewMeasurements;

    /// <summary>
    /// Gets or sets the measurements the adapter publishes, one per output signal; their keys name
    /// the outputs.
    /// </summary>
    public virtual IMeasurement[] OutputMeasurements
    {
        get => m_outputMeasurements;
        set => m_outputMeasurements = value;
    }

    /// <summary>
    /// Gets or sets the expected number of frames per second.
    /// </summary>
    [ConnectionStringParameter]
    public virtual int FramesPerSecond { get; set; }

    /// <summary>
    /// Gets or sets a flag that makes <see cref="RealTime"/> the local clock rather than the newest
    /// measurement time received.
    /// </summary>
    [ConnectionStringParameter]
    public virtual bool UseLocalClockAsRealTime { get; set; }

    /// <summary>
    /// Gets a flag, read from the <c>TrackLatestMeasurements</c> setting, that keeps every received
    /// measurement in <see cref="LatestMeasurements"/>.
    /// </summary>
    public bool TrackLatestMeasurements { get; private set; }

    /// <summary>
    /// Gets the latest measurement of each input, kept while <see cref="TrackLatestMeasurements"/> is set.
    /// </summary>
    public ImmediateMeasurements LatestMeasurements { get; }

    /// <summary>
    /// Gets or sets how far in the past, in seconds, a measurement may lie to be kept as latest.
    /// </summary>
    public double LagTime
    {
        get => LatestMeasurements.LagTime;
        set => LatestMeasurements.LagTime = value;
    }

    /// <summary>
    /// Gets or sets how far in the future, in seconds, a measurement may lie to be kept as latest.
    /// </summary>
    public double LeadTime
    {
        get => LatestMeasurements.LeadTime;
        set => LatestMeasurements.LeadTime = value;
    }

    /// <summary>
    /// Gets the current time in UTC: the local clock when <see cref="UseLocalClockAsRealTime"/> is
    /// set, otherwise the newest measurement time received.
    /// </summary>
    public DateTime RealTime => UseLocalClockAsRealTime ? DateTime.UtcNow : new DateTime(Interlocked.Read(ref m_latestTimestamp), DateTimeKind.Utc);

    /// <inheritdoc/>
    public override string Status
    {
        get
        {
            StringBuilder status = new(base.Status);

            status.AppendLine($"{"Output measurements",26}: {OutputMeasurements?.Length ?? 0:N0}");
            status.AppendLine($"{"Track latest measurements",26}: {TrackLatestMeasurements}");

            return status.ToString();
        }
    }

    /// <summary>
    /// Reads the configuration (see <see cref="AdapterBase.Initialize"/>), then
    /// <c>TrackLatestMeasurements</c> and <c>OutputMeasurements</c> (through the property's setter).
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        TrackLatestMeasurements = Settings.TryGetValue(nameof(TrackLatestMeasurements), out string? setting) && setting.ParseBoolean();

        OutputMeasurements = Settings.TryGetValue(nameof(OutputMeasurements), out setting)
            ? [.. ParseInputMeasurementKeys(DataSource, false, setting).Select(key => new Measurement { Key = key })]
            : [];
    }

    /// <summary>
    /// Takes in measurements: each one is stored in <see cref="LatestMeasurements"/> (when
    /// tracked) before the call returns.
    /// </summary>
    /// <param name="measurements">Measurements routed to this adapter.</param>
    public override void QueueMeasurementsForProcessing(IEnumerable<IMeasurement> measurements)
    {
        int count = 0;

        foreach (IMeasurement measurement in measurements)
        {
            long ticks = measurement.Timestamp.Ticks;
            long latest = Interlocked.Read(ref m_latestTimestamp);

            // The newest time seen so far becomes RealTime when the local clock is not used
            while (ticks > latest && Interlocked.CompareExchange(ref m_latestTimestamp, ticks, latest) != latest)
                latest = Interlocked.Read(ref m_latestTimestamp);

            if (TrackLatestMeasurements)
                LatestMeasurements.UpdateMeasurementValue(measurement);

            count++;
        }

        CountProcessedMeasurements(count);
    }

    /// <summary>
    /// Publishes measurements through <see cref="NewMeasurements"/>.
    /// </summary>
    /// <param name="measurements">Measurements to publish.</param>
    protected virtual void OnNewMeasurements(ICollection<IMeasurement> measurements) =>
        NewMeasurements?.Invoke(this, measurements);
}
