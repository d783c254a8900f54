using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogAdd"/>.
/// </summary>
public class AnalogAddTests
{
    /// <summary>
    /// The sum of the inputs is published; a null input (-1e34) is left out.
    /// </summary>
    [Fact]
    public void PublishesSumSkippingNullInputs()
    {
        using AdapterHarness<AnalogAdd> host = new("InputMeasurementKeys={A; B}; OutputMeasurements=SUM", ["A ALOG", "B ALOG", "SUM ALOG"]);

        host.Feed(("A", 10.5), ("B", 4.5));
        host.Feed(("B", -1.0E34));

        Assert.Equal([15.0, 10.5], host.Values("SUM"));
    }
}
