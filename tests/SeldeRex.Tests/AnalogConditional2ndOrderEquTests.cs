using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogConditional2ndOrderEqu"/>.
/// </summary>
public class AnalogConditional2ndOrderEquTests
{
    /// <summary>
    /// While the switch's S bit is set, the value times the coefficient squared is published; a bad
    /// switch holds the last result flagged BadTime, and a clear S bit publishes zero.
    /// </summary>
    [Fact]
    public void PublishesValueTimesCoefficientSquaredWhileSwitchRuns()
    {
        using AdapterHarness<AnalogConditional2ndOrderEqu> host = new("InputMeasurementKeys={A1; A2; SW}; OutputMeasurements=OUT", ["A1 ALOG", "A2 ALOG", "SW DIGI", "OUT ALOG"]);

        host.Feed(("A1", -3.0), ("A2", 2.0), ("SW", 1.0));
        host.Feed(("SW", 1.0, MeasurementStateFlags.BadData));
        MeasurementStateFlags heldFlags = host.Last("OUT").StateFlags;
        host.Feed(("SW", 0.0));

        Assert.Equal([18.0, 18.0, 0.0], host.Values("OUT"));
        Assert.Equal(MeasurementStateFlags.BadTime, heldFlags);
    }
}
