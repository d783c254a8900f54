using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusDrivesQualityOfReal"/>.
/// </summary>
public class StatusDrivesQualityOfRealTests
{
    /// <summary>
    /// The value passes through; a missing driver flags it received-as-bad and bad, a suspect
    /// driver flags it suspect.
    /// </summary>
    [Fact]
    public void PassesValueWithQualityDrivenByStatus()
    {
        using AdapterHarness<StatusDrivesQualityOfReal> host = new("InputMeasurementKeys={DRV; VAL}; OutputMeasurements=OUT", ["DRV DIGI", "VAL ALOG", "OUT ALOG"]);

        host.Feed(("VAL", 42.5));
        host.Feed(("DRV", 1.0, MeasurementStateFlags.SuspectData));

        Assert.Equal([42.5, 42.5], host.Values("OUT"));
        Assert.Equal([MeasurementStateFlags.ReceivedAsBad | MeasurementStateFlags.BadData, MeasurementStateFlags.SuspectData], host.Published.Select(measurement => measurement.StateFlags));
    }
}
