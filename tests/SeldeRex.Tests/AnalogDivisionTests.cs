using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogDivision"/>.
/// </summary>
public class AnalogDivisionTests
{
    /// <summary>
    /// The dividend over the divisor is published; a zero divisor gives zero flagged BadTime.
    /// </summary>
    [Fact]
    public void PublishesQuotientOrZeroForZeroDivisor()
    {
        using AdapterHarness<AnalogDivision> host = new("InputMeasurementKeys={DVD; DVS}; OutputMeasurements=QOT", ["DVD ALOG", "DVS ALOG", "QOT ALOG"]);

        host.Feed(("DVD", 10.0), ("DVS", 4.0));
        host.Feed(("DVS", 0.0));

        Assert.Equal([2.5, 0.0], host.Values("QOT"));
        Assert.Equal(MeasurementStateFlags.BadTime, host.Last("QOT").StateFlags);
    }
}
