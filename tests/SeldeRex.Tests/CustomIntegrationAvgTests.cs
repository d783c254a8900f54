using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomIntegrationAvg"/>.
/// </summary>
public class CustomIntegrationAvgTests
{
    /// <summary>
    /// On each scheduled run sum / count is published with a raised reset trigger; with fewer
    /// samples than the minimum both outputs are zero, flagged BadTime.
    /// </summary>
    [Fact]
    public void PublishesAverageAndResetOnlyWithMinimumSamples()
    {
        using AdapterHarness<CustomIntegrationAvg> host = new("InputMeasurementKeys={SUM; CNT; MIN}; OutputMeasurements={AVG; RST}", ["SUM ALOG", "CNT ALOG", "MIN ALOG", "AVG ALOG", "RST DIGI"]);

        host.Feed(("SUM", 120.0), ("CNT", 8.0), ("MIN", 5.0));
        host.RunScheduled();
        host.Feed(("CNT", 3.0));
        host.RunScheduled();

        Assert.Equal([15.0, 0.0], host.Values("AVG"));
        Assert.Equal([1.0, 0.0], host.Values("RST"));
        Assert.Equal(MeasurementStateFlags.BadTime, host.Last("AVG").StateFlags);
    }
}
