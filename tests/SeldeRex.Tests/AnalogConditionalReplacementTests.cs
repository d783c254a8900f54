using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogConditionalReplacement"/>.
/// </summary>
public class AnalogConditionalReplacementTests
{
    /// <summary>
    /// The switch's S bit selects the first analog, its absence the second; a bad selected analog
    /// holds the last result flagged BadTime.
    /// </summary>
    [Fact]
    public void PublishesAnalogSelectedBySwitch()
    {
        using AdapterHarness<AnalogConditionalReplacement> host = new("InputMeasurementKeys={A1; A2; SW}; OutputMeasurements=OUT", ["A1 ALOG", "A2 ALOG", "SW DIGI", "OUT ALOG"]);

        host.Feed(("A1", 5.0), ("A2", 7.0), ("SW", 1.0));
        host.Feed(("SW", 0.0));
        host.Feed(("A2", 9.0, MeasurementStateFlags.BadData));

        Assert.Equal([5.0, 7.0, 7.0], host.Values("OUT"));
        Assert.Equal(MeasurementStateFlags.BadTime, host.Last("OUT").StateFlags);
    }
}
