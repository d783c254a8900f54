// Stand-in for the Gemstone.Timeseries.Adapters adapter extensions, written from this repository's callers only.
namespace Gemstone.Timeseries.Adapters;

/// <summary>
/// Helpers on adapters.
/// </summary>
public static class AdapterExtensions
{
    /// <summary>
    /// Gets the keys of the adapter's output measurements, in their order.
    /// </summary>
    /// <param name="adapter">The adapter.</param>
    /// <returns>The output keys; empty when there are no outputs.</returns>
    public static MeasurementKey[] OutputMeasurementKeys(this FacileActionAdapterBase adapter) =>
        adapter.OutputMeasurements?.Select(measurement => measurement.Key).ToArray() ?? [];
}
