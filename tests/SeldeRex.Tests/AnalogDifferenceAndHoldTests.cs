using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogDifferenceAndHold"/>.
/// </summary>
public class AnalogDifferenceAndHoldTests
{
    /// <summary>
    /// Each sample's difference from the one before is published; the first sample is differenced
    /// against the seed given as the second input.
    /// </summary>
    [Fact]
    public void PublishesDifferenceFromPreviousSample()
    {
        using AdapterHarness<AnalogDifferenceAndHold> host = new("InputMeasurementKeys={SMP; PRV}; OutputMeasurements=DIF", ["SMP ALOG", "PRV ALOG", "DIF ALOG"]);

        host.Feed(("SMP", 50.0), ("PRV", 45.0));
        host.Feed(("SMP", 53.0));

        Assert.Equal([5.0, 3.0], host.Values("DIF"));
    }
}
