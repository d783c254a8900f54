// Stand-in for Gemstone.Timeseries.MeasurementMetadata, written from this repository's callers only.
namespace Gemstone.Timeseries;

/// <summary>
/// What the <c>ActiveMeasurements</c> metadata says about a signal.
/// </summary>
public sealed class MeasurementMetadata
{
    /// <summary>
    /// Gets the point tag of the signal; empty when it has none.
    /// </summary>
    public string TagName { get; init; } = "";

    /// <summary>
    /// Gets the amount added to a value after <see cref="Multiplier"/> gives its adjusted value.
    /// </summary>
    public double Adder { get; init; }

    /// <summary>
    /// Gets the factor a value is multiplied by before <see cref="Adder"/> is added.
    /// </summary>
    public double Multiplier { get; init; } = 1.0D;
}
