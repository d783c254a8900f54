using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogRunningMaximum"/>.
/// </summary>
public class AnalogRunningMaximumTests
{
    /// <summary>
    /// The largest good value so far is published; a null input republishes it flagged BadTime.
    /// </summary>
    [Fact]
    public void PublishesRunningMaximum()
    {
        using AdapterHarness<AnalogRunningMaximum> host = new("InputMeasurementKeys=VAL; OutputMeasurements=MAX", ["VAL ALOG", "MAX ALOG"]);

        host.Feed(("VAL", 5.0));
        host.Feed(("VAL", 3.0));
        host.Feed(("VAL", 8.0));
        host.Feed(("VAL", -1.0E34));

        Assert.Equal([5.0, 5.0, 8.0, 8.0], host.Values("MAX"));
        Assert.Equal(MeasurementStateFlags.BadTime, host.Last("MAX").StateFlags);
    }
}
