// Stand-in for Gemstone.Timeseries.MeasurementStateFlags, written from this repository's callers only.
namespace Gemstone.Timeseries;

/// <summary>
/// Quality and state flags carried by a measurement; each member is its own bit.
/// </summary>
[Flags]
public enum MeasurementStateFlags : uint
{
    /// <summary>
    /// No flag is set.
    /// </summary>
    Normal = 0,

    /// <summary>
    /// The value is bad.
    /// </summary>
    BadData = 1 << 0,

    /// <summary>
    /// The value is suspect.
    /// </summary>
    SuspectData = 1 << 1,

    /// <summary>
    /// The timestamp is bad.
    /// </summary>
    BadTime = 1 << 2,

    /// <summary>
    /// The timestamp is suspect.
    /// </summary>
    SuspectTime = 1 << 3,

    /// <summary>
    /// The value was bad when it was received.
    /// </summary>
    ReceivedAsBad = 1 << 4,

    /// <summary>
    /// The value has not changed for too long.
    /// </summary>
    FlatlineAlarm = 1 << 5,

    /// <summary>
    /// The value is above its warning limit.
    /// </summary>
    WarningHigh = 1 << 6,

    /// <summary>
    /// The value is below its warning limit.
    /// </summary>
    WarningLow = 1 << 7,

    /// <summary>
    /// The value is above its valid range.
    /// </summary>
    OverRangeError = 1 << 8,

    /// <summary>
    /// The measuring device reported an error.
    /// </summary>
    MeasurementError = 1 << 9,

    /// <summary>
    /// The value itself is invalid; a flag of its own, apart from <see cref="BadData"/>.
    /// </summary>
    BadValue = 1 << 10,

    /// <summary>
    /// The value is below its valid range.
    /// </summary>
    UnderRangeError = 1 << 11
}
