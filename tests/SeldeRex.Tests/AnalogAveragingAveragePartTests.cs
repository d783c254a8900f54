using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogAveragingAveragePart"/>.
/// </summary>
public class AnalogAveragingAveragePartTests
{
    /// <summary>
    /// On each scheduled run the sum divided by the count is published, with the reset trigger's S bit set.
    /// </summary>
    [Fact]
    public void PublishesSumOverCountAndResetTriggerOnSchedule()
    {
        using AdapterHarness<AnalogAveragingAveragePart> host = new("InputMeasurementKeys={SUM; CNT}; OutputMeasurements={AVG; RST}; reset_trigger=RST", ["SUM ALOG", "CNT ALOG", "AVG ALOG", "RST DIGI"]);

        host.Feed(("SUM", 10.0), ("CNT", 4.0));
        host.RunScheduled();

        Assert.Equal([2.5], host.Values("AVG"));
        Assert.Equal(MeasurementStateFlags.Normal, host.Last("AVG").StateFlags);
        Assert.Equal([1.0], host.Values("RST"));
    }
}
