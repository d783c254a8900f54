// Stand-in for Gemstone.Timeseries.TemporalMeasurement, written from this repository's callers only.
namespace Gemstone.Timeseries;

/// <summary>
/// The latest measurement of a signal as held by <see cref="ImmediateMeasurements"/>: a copy taken
/// when it arrived, so later changes to the original do not reach the cache.
/// </summary>
public sealed class TemporalMeasurement : Measurement
{
}
