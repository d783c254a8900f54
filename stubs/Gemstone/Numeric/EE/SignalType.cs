// Stand-in for Gemstone.Numeric.EE.SignalType, written from this repository's callers only.
namespace Gemstone.Numeric.EE;

/// <summary>
/// Kind of signal a measurement carries, as named in the <c>SignalType</c> column of the
/// <c>ActiveMeasurements</c> metadata.
/// </summary>
public enum SignalType
{
    /// <summary>
    /// The metadata holds no row, or no known signal type, for the measurement.
    /// </summary>
    UNKN,

    /// <summary>
    /// Analog value.
    /// </summary>
    ALOG,

    /// <summary>
    /// Digital value (a status word).
    /// </summary>
    DIGI,

    /// <summary>
    /// Status value.
    /// </summary>
    STAT,

    /// <summary>
    /// Calculated value.
    /// </summary>
    CALC
}
