using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogThresholdCounter"/>.
/// </summary>
public class AnalogThresholdCounterTests
{
    /// <summary>
    /// The number of value inputs strictly above the last input, the threshold, is published.
    /// </summary>
    [Fact]
    public void PublishesCountOfValuesAboveThreshold()
    {
        using AdapterHarness<AnalogThresholdCounter> host = new("InputMeasurementKeys={V1; V2; V3; TOL}; OutputMeasurements=CNT", ["V1 ALOG", "V2 ALOG", "V3 ALOG", "TOL ALOG", "CNT ALOG"]);

        host.Feed(("V1", 9.0), ("V2", 10.0), ("V3", 11.0), ("TOL", 10.0));
        host.Feed(("TOL", 8.0));

        Assert.Equal([1.0, 3.0], host.Values("CNT"));
    }
}
