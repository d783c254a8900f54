// Stand-in for Gemstone.Timeseries.ImmediateMeasurements, written from this repository's callers only.
using System.Collections;

namespace Gemstone.Timeseries;

/// <summary>
/// Thread-safe cache of the latest measurement of each signal. A measurement whose time lies more
/// than <see cref="LagTime"/> seconds before, or <see cref="LeadTime"/> seconds after, the time
/// given by <see cref="RealTimeFunction"/> is an outlier, handled as <see cref="OutlierOperation"/> says.
/// </summary>
public class ImmediateMeasurements : IEnumerable<TemporalMeasurement>
{
    private readonly Dictionary<MeasurementKey, TemporalMeasurement> m_measurements = new();
    private readonly Lock m_measurementsLock = new();

    /// <summary>
    /// Gets or sets the function that gives the current time the lag/lead window is measured
    /// against. The default is the wall clock in UTC.
    /// </summary>
    public Func<DateTime> RealTimeFunction { get; set; } = () => DateTime.UtcNow;

    /// <summary>
    /// Gets or sets how far in the past, in seconds, a measurement may lie; the default is 10.
    /// </summary>
    public double LagTime { get; set; } = 10.0D;

    /// <summary>
    /// Gets or sets how far in the future, in seconds, a measurement may lie; the default is 10.
    /// </summary>
    public double LeadTime { get; set; } = 10.0D;

    /// <summary>
    /// Gets or sets what is done with a measurement outside the lag/lead window.
    /// </summary>
    public TemporalOutlierOperation OutlierOperation { get; set; } = TemporalOutlierOperation.PublishWithBadState;

    /// <summary>
    /// Gets the keys that have received a value.
    /// </summary>
    public IEnumerable<MeasurementKey> MeasurementIDs
    {
        get
        {
            using (m_measurementsLock.EnterScope())
                return [.. m_measurements.Keys];
        }
    }

    /// <summary>
    /// Gets the latest adjusted value of <paramref name="key"/>, or <see cref="double.NaN"/> when it
    /// has received none.
    /// </summary>
    /// <param name="key">Signal key.</param>
    public double this[MeasurementKey key] => Measurement(key)?.AdjustedValue ?? double.NaN;

    /// <summary>
    /// Gets the latest measurement of <paramref name="key"/>, or <c>null</c> when it has received none.
    /// </summary>
    /// <param name="key">Signal key.</param>
    /// <returns>The latest measurement or <c>null</c>.</returns>
    public TemporalMeasurement? Measurement(MeasurementKey key)
    {
        using (m_measurementsLock.EnterScope())
            return m_measurements.GetValueOrDefault(key);
    }

    /// <summary>
    /// Stores a copy of <paramref name="measurement"/> as the latest of its signal, unless it is an
    /// outlier to be dropped; an outlier that is kept is flagged bad in time and data.
    /// </summary>
    /// <param name="measurement">Measurement received.</param>
    public void UpdateMeasurementValue(IMeasurement measurement)
    {
        double distance = (measurement.Timestamp - RealTimeFunction()).TotalSeconds;
        MeasurementStateFlags flags = measurement.StateFlags;

        if (distance < -LagTime || distance > LeadTime)
        {
            if (OutlierOperation == TemporalOutlierOperation.DropData)
                return;

            flags |= MeasurementStateFlags.BadTime | MeasurementStateFlags.BadData;
        }

        TemporalMeasurement latest = new()
        {
            Key = measurement.Key,
            Value = measurement.Value,
            Timestamp = measurement.Timestamp,
            StateFlags = flags
        };

        using (m_measurementsLock.EnterScope())
            m_measurements[measurement.Key] = latest;
    }

    /// <summary>
    /// Forgets every cached measurement.
    /// </summary>
    public void ClearMeasurementCache()
    {
        using (m_measurementsLock.EnterScope())
            m_measurements.Clear();
    }

    /// <summary>
    /// Enumerates a snapshot of the latest measurements, one per signal.
    /// </summary>
    /// <returns>The enumerator.</returns>
    public IEnumerator<TemporalMeasurement> GetEnumerator()
    {
        TemporalMeasurement[] snapshot;

        using (m_measurementsLock.EnterScope())
            snapshot = [.. m_measurements.Values];

        return ((IEnumerable<TemporalMeasurement>)snapshot).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
