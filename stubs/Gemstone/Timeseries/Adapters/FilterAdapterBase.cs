// Stand-in for Gemstone.Timeseries.Adapters.FilterAdapterBase, written from this repository's callers only.
using System.Text;

namespace Gemstone.Timeseries.Adapters;

/// <summary>
/// Base of a filter adapter: it sees the measurements of its <see cref="AdapterBase.InputMeasurementKeys"/>
/// before they are published and may change them in place.
/// </summary>
public abstract class FilterAdapterBase : AdapterBase
{
    /// <summary>
    /// Gets or sets the order in which the host runs its filter adapters, lowest first.
    /// </summary>
    public virtual int ExecutionOrder { get; set; }

    /// <inheritdoc/>
    public override string Status
    {
        get
        {
            StringBuilder status = new(base.Status);

            status.AppendLine($"{"Execution order",26}: {ExecutionOrder:N0}");

            return status.ToString();
        }
    }

    /// <summary>
    /// Passes the measurements of <see cref="AdapterBase.InputMeasurementKeys"/> to
    /// <see cref="ProcessMeasurements"/>; the call returns once they are processed.
    /// </summary>
    /// <param name="measurements">Measurements on their way to be published.</param>
    public override void QueueMeasurementsForProcessing(IEnumerable<IMeasurement> measurements)
    {
        HashSet<MeasurementKey> inputKeys = [.. InputMeasurementKeys ?? []];
        List<IMeasurement> selected = [.. measurements.Where(measurement => inputKeys.Contains(measurement.Key))];

        if (selected.Count == 0)
            return;

        CountProcessedMeasurements(selected.Count);
        ProcessMeasurements(selected);
    }

    /// <summary>
    /// Processes the measurements of the adapter's inputs; changes to them are what is published.
    /// </summary>
    /// <param name="measurements">Measurements of the adapter's inputs.</param>
    protected abstract void ProcessMeasurements(IEnumerable<IMeasurement> measurements);
}
