using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomIntegrationSum"/>.
/// </summary>
public class CustomIntegrationSumTests
{
    /// <summary>
    /// Each sample adds to the count and sum; a nonzero reset trigger sets both back to zero.
    /// </summary>
    [Fact]
    public void AccumulatesSamplesUntilReset()
    {
        using AdapterHarness<CustomIntegrationSum> host = new("InputMeasurementKeys={SMP; RST}; OutputMeasurements={CNT; SUM}; reset_trigger=RST", ["SMP ALOG", "RST DIGI", "CNT ALOG", "SUM ALOG"]);

        host.Feed(("SMP", 2.0));
        host.Feed(("SMP", 3.0));
        host.Feed(("RST", 1.0));

        Assert.Equal([1.0, 2.0, 0.0], host.Values("CNT"));
        Assert.Equal([2.0, 5.0, 0.0], host.Values("SUM"));
    }
}
