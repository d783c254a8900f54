using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ElectricMvaAndAmpsFromMwMvarKv"/>.
/// </summary>
public class ElectricMvaAndAmpsFromMwMvarKvTests
{
    /// <summary>
    /// MVA √(MW² + MVAR²) and amps 1000·MVA/(√3·kV) are published together; a zero kV gives 0 A and
    /// flags both BadTime.
    /// </summary>
    [Fact]
    public void PublishesMvaAndAmpsWithSharedFlags()
    {
        using AdapterHarness<ElectricMvaAndAmpsFromMwMvarKv> host = new("InputMeasurementKeys={MW; MVAR; KV}; OutputMeasurements={MVA; AMP}", ["MW ALOG", "MVAR ALOG", "KV ALOG", "MVA ALOG", "AMP ALOG"]);

        host.Feed(("MW", 30.0), ("MVAR", 40.0), ("KV", 0.0));
        host.Feed(("KV", 100.0));

        Assert.Equal([50.0, 50.0], host.Values("MVA"));
        Assert.Equal([0.0, 288.675135], host.Values("AMP"), (expected, actual) => Math.Abs(expected - actual) < 1e-6);
        Assert.Equal([MeasurementStateFlags.BadTime, MeasurementStateFlags.BadTime, MeasurementStateFlags.Normal, MeasurementStateFlags.Normal], host.Published.Select(measurement => measurement.StateFlags));
    }
}
