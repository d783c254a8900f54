// Stand-in for Gemstone.Timeseries.Measurement, written from this repository's callers only.
namespace Gemstone.Timeseries;

/// <summary>
/// A value of one signal at one time, with its state flags.
/// </summary>
public class Measurement : IMeasurement
{
    /// <inheritdoc/>
    public MeasurementKey Key { get; init; } = MeasurementKey.Undefined;

    /// <inheritdoc/>
    public double Value { get; set; }

    /// <inheritdoc/>
    public double AdjustedValue => Value * Key.Metadata.Multiplier + Key.Metadata.Adder;

    /// <inheritdoc/>
    public DateTime Timestamp { get; init; }

    /// <summary>
    /// Gets or sets the quality and state flags of the value.
    /// </summary>
    public MeasurementStateFlags StateFlags { get; set; }

    /// <summary>
    /// Creates a measurement of the same signal as <paramref name="source"/>, with its state flags,
    /// but with a new value and time.
    /// </summary>
    /// <param name="source">Measurement whose key and flags are taken.</param>
    /// <param name="value">The new value.</param>
    /// <param name="timestamp">The new time.</param>
    /// <returns>The new measurement.</returns>
    public static Measurement Clone(IMeasurement source, double value, DateTime timestamp) => new()
    {
        Key = source.Key,
        Value = value,
        Timestamp = timestamp,
        StateFlags = source.StateFlags
    };
}
