using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogRunningMinimum"/>.
/// </summary>
public class AnalogRunningMinimumTests
{
    /// <summary>
    /// The smallest good value so far is published; a bad input republishes it flagged BadTime.
    /// </summary>
    [Fact]
    public void PublishesRunningMinimum()
    {
        using AdapterHarness<AnalogRunningMinimum> host = new("InputMeasurementKeys=VAL; OutputMeasurements=MIN", ["VAL ALOG", "MIN ALOG"]);

        host.Feed(("VAL", 5.0));
        host.Feed(("VAL", 7.0));
        host.Feed(("VAL", 2.0));
        host.Feed(("VAL", 1.0, MeasurementStateFlags.BadData));

        Assert.Equal([5.0, 5.0, 2.0, 2.0], host.Values("MIN"));
        Assert.Equal(MeasurementStateFlags.BadTime, host.Last("MIN").StateFlags);
    }
}
