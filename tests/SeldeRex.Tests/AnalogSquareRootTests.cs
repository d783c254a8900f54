using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogSquareRoot"/>.
/// </summary>
public class AnalogSquareRootTests
{
    /// <summary>
    /// The square root of the input is published Normal; a negative input publishes 0 flagged BadTime.
    /// </summary>
    [Fact]
    public void PublishesSquareRootOrZeroForNegative()
    {
        using AdapterHarness<AnalogSquareRoot> host = new("InputMeasurementKeys=IN; OutputMeasurements=OUT", ["IN ALOG", "OUT ALOG"]);

        host.Feed(("IN", 16.0));
        host.Feed(("IN", -4.0));

        Assert.Equal([4.0, 0.0], host.Values("OUT"));
        Assert.Equal([MeasurementStateFlags.Normal, MeasurementStateFlags.BadTime], host.Published.Select(measurement => measurement.StateFlags));
    }
}
