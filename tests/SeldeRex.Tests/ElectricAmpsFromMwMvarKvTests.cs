using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ElectricAmpsFromMwMvarKv"/>.
/// </summary>
public class ElectricAmpsFromMwMvarKvTests
{
    /// <summary>
    /// Three-phase amps 1000·√(MW² + MVAR²)/(√3·kV) are published; without a kV value 0 is published
    /// flagged BadTime.
    /// </summary>
    [Fact]
    public void PublishesAmpsFromApparentPowerAndKv()
    {
        using AdapterHarness<ElectricAmpsFromMwMvarKv> host = new("InputMeasurementKeys={MW; MVAR; KV}; OutputMeasurements=AMP", ["MW ALOG", "MVAR ALOG", "KV ALOG", "AMP ALOG"]);

        host.Feed(("MW", 30.0), ("MVAR", 40.0));
        host.Feed(("KV", 115.0));

        Assert.Equal([0.0, 251.021856], host.Values("AMP"), (expected, actual) => Math.Abs(expected - actual) < 1e-6);
        Assert.Equal([MeasurementStateFlags.BadTime, MeasurementStateFlags.Normal], host.Published.Select(measurement => measurement.StateFlags));
    }
}
