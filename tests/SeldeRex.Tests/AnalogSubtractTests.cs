using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogSubtract"/>.
/// </summary>
public class AnalogSubtractTests
{
    /// <summary>
    /// The subtrahends are subtracted from the first input, the minuend, and the difference is published.
    /// </summary>
    [Fact]
    public void PublishesMinuendLessSubtrahends()
    {
        using AdapterHarness<AnalogSubtract> host = new("InputMeasurementKeys={M; S1; S2}; OutputMeasurements=DIF", ["M ALOG", "S1 ALOG", "S2 ALOG", "DIF ALOG"]);

        host.Feed(("M", 100.0), ("S1", 30.0), ("S2", 20.0));
        host.Feed(("S1", 10.0));

        Assert.Equal([50.0, 70.0], host.Values("DIF"));
    }
}
