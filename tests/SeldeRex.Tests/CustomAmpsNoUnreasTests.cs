using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomAmpsNoUnreas"/>.
/// </summary>
public class CustomAmpsNoUnreasTests
{
    /// <summary>
    /// Amps are 1000 × MVA / (√3 × kV), with a negligible MVAR left out; below 2.5 kV zero amps
    /// are published.
    /// </summary>
    [Fact]
    public void PublishesAmpsFromMwMvarKvAndZeroBelowThreshold()
    {
        using AdapterHarness<CustomAmpsNoUnreas> host = new("InputMeasurementKeys={MW; MVAR; KV}; OutputMeasurements=AMPS", ["MW ALOG", "MVAR ALOG", "KV ALOG", "AMPS ALOG"]);

        host.Feed(("MW", -100.0), ("MVAR", 0.05), ("KV", 138.0));
        host.Feed(("KV", 2.0));

        double[] amps = host.Values("AMPS");
        Assert.Equal(2, amps.Length);
        Assert.Equal(418.370, amps[0], 3);
        Assert.Equal(0.0, amps[1]);
    }
}
