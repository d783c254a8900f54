using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogMovementDetector"/>.
/// </summary>
public class AnalogMovementDetectorTests
{
    /// <summary>
    /// The first sample seeds the previous value as OFF; a step of at least the threshold is ON; a
    /// bad sample republishes the last status flagged BadTime and is not taken as the previous value.
    /// </summary>
    [Fact]
    public void PublishesMovementAgainstPreviousGoodSample()
    {
        using AdapterHarness<AnalogMovementDetector> host = new("InputMeasurementKeys={SMP; TOL; PRV}; OutputMeasurements=MVT", ["SMP ALOG", "MVT DIGI", "TOL ALOG", "PRV ALOG"]);

        host.Feed(("SMP", 10.0), ("TOL", 2.5), ("PRV", 0.0));
        host.Feed(("SMP", 12.5));
        host.Feed(("SMP", 99.0, MeasurementStateFlags.BadData));
        host.Feed(("SMP", 13.0));

        Assert.Equal([0.0, 1.0, 1.0, 0.0], host.Values("MVT"));
        Assert.Equal(MeasurementStateFlags.BadTime, host.Published[2].StateFlags);
    }
}
