// Stand-in for Gemstone.Timeseries.TemporalOutlierOperation, written from this repository's callers only.
namespace Gemstone.Timeseries;

/// <summary>
/// What <see cref="ImmediateMeasurements"/> does with a measurement whose time lies outside its
/// lag/lead window.
/// </summary>
public enum TemporalOutlierOperation
{
    /// <summary>
    /// The measurement is stored, flagged <see cref="MeasurementStateFlags.BadTime"/> and
    /// <see cref="MeasurementStateFlags.BadData"/>.
    /// </summary>
    PublishWithBadState,

    /// <summary>
    /// The measurement is not stored.
    /// </summary>
    DropData
}
