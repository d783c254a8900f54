using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogLimitViolation"/>.
/// </summary>
public class AnalogLimitViolationTests
{
    /// <summary>
    /// The output's S bit is set while any input is missing or flagged over range, under range or in error.
    /// </summary>
    [Fact]
    public void PublishesViolationWhileAnyInputIsMissingOrInError()
    {
        using AdapterHarness<AnalogLimitViolation> host = new("OutputMeasurements=VIO; InputMeasurementKeys={A; B}", ["VIO DIGI", "A ALOG", "B ALOG"]);

        host.Feed(("A", 1.0));
        host.Feed(("B", 2.0));
        host.Feed(("B", 2.0, MeasurementStateFlags.OverRangeError));
        host.Feed(("B", 2.0));
        host.Feed(("B", -5.0, MeasurementStateFlags.UnderRangeError));

        Assert.Equal([1.0, 0.0, 1.0, 0.0, 1.0], host.Values("VIO"));
    }
}
