using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomAnalogAlternateValues"/>.
/// </summary>
public class CustomAnalogAlternateValuesTests
{
    /// <summary>
    /// The first good alternate is selected; the alarm's S bit is set when the good alternates
    /// spread wider than the tolerance and its X bit when fewer than two are good.
    /// </summary>
    [Fact]
    public void SelectsFirstGoodAlternateAndFlagsInconsistency()
    {
        using AdapterHarness<CustomAnalogAlternateValues> host = new("InputMeasurementKeys={TOL; A1; A2}; OutputMeasurements={ALM; SEL}", ["TOL ALOG", "A1 ALOG", "A2 ALOG", "ALM DIGI", "SEL ALOG"]);

        host.Feed(("TOL", 5.0, MeasurementStateFlags.Normal), ("A1", 10.0, MeasurementStateFlags.Normal), ("A2", 20.0, MeasurementStateFlags.Normal));
        host.Feed(("A1", 10.0, MeasurementStateFlags.BadData));

        Assert.Equal([1.0, 2.0], host.Values("ALM"));
        Assert.Equal([10.0, 20.0], host.Values("SEL"));
    }
}
