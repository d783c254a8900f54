using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomBusSummation"/>.
/// </summary>
public class CustomBusSummationTests
{
    /// <summary>
    /// The alarm is set once the magnitude of the summands' sum reaches the tolerance, and the
    /// summands' quality flags are carried onto it.
    /// </summary>
    [Fact]
    public void AlarmsWhenSumReachesToleranceCarryingSummandFlags()
    {
        using AdapterHarness<CustomBusSummation> host = new("InputMeasurementKeys={TOL; S1; S2}; OutputMeasurements=STA", ["TOL ALOG", "STA DIGI", "S1 ALOG", "S2 ALOG"]);

        host.Feed(("TOL", 5.0, MeasurementStateFlags.Normal), ("S1", 10.0, MeasurementStateFlags.Normal), ("S2", -8.0, MeasurementStateFlags.Normal));
        host.Feed(("S2", -15.0, MeasurementStateFlags.SuspectData));

        Assert.Equal([0.0, 1.0], host.Values("STA"));
        Assert.Equal(MeasurementStateFlags.SuspectData, host.Last("STA").StateFlags);
    }
}
