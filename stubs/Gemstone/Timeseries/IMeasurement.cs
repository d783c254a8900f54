// Stand-in for Gemstone.Timeseries.IMeasurement, written from this repository's callers only.
namespace Gemstone.Timeseries;

/// <summary>
/// A value of one signal at one time, with its state flags.
/// </summary>
public interface IMeasurement
{
    /// <summary>
    /// Gets the canonical key of the signal the value belongs to.
    /// </summary>
    MeasurementKey Key { get; }

    /// <summary>
    /// Gets or sets the raw value.
    /// </summary>
    double Value { get; set; }

    /// <summary>
    /// Gets the value after the signal's metadata adjustment: <c>Value * Multiplier + Adder</c>.
    /// </summary>
    double AdjustedValue { get; }

    /// <summary>
    /// Gets the time of the value, in UTC.
    /// </summary>
    DateTime Timestamp { get; }

    /// <summary>
    /// Gets the quality and state flags of the value.
    /// </summary>
    MeasurementStateFlags StateFlags { get; }
}
