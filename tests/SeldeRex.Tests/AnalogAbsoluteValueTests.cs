using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogAbsoluteValue"/>.
/// </summary>
public class AnalogAbsoluteValueTests
{
    /// <summary>
    /// The absolute value of the input is published.
    /// </summary>
    [Fact]
    public void PublishesAbsoluteValueOfInput()
    {
        using AdapterHarness<AnalogAbsoluteValue> host = new("InputMeasurementKeys=IN; OutputMeasurements=OUT", ["IN ALOG", "OUT ALOG"]);

        host.Feed(("IN", -2.5));
        host.Feed(("IN", 4.0));

        Assert.Equal([2.5, 4.0], host.Values("OUT"));
    }
}
