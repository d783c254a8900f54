using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomDivNoUnreas"/>.
/// </summary>
public class CustomDivNoUnreasTests
{
    /// <summary>
    /// The dividend over the divisor is published; a zero divisor gives zero.
    /// </summary>
    [Fact]
    public void PublishesQuotientAndZeroForZeroDivisor()
    {
        using AdapterHarness<CustomDivNoUnreas> host = new("InputMeasurementKeys={TOP; BOT}; OutputMeasurements=DIV", ["TOP ALOG", "BOT ALOG", "DIV ALOG"]);

        host.Feed(("TOP", 10.0), ("BOT", 4.0));
        host.Feed(("BOT", 0.0));

        Assert.Equal([2.5, 0.0], host.Values("DIV"));
    }
}
