using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogOes"/>.
/// </summary>
public class AnalogOesTests
{
    /// <summary>
    /// With the sum output first in the layout, as CIM argument 1 before the addends' 2 to N, the
    /// sum of the addends is published.
    /// </summary>
    [Fact]
    public void PublishesSumOfAddends()
    {
        using AdapterHarness<AnalogOes> host = new("OutputMeasurements=SUM; InputMeasurementKeys={A; B; C}", ["SUM ALOG", "A ALOG", "B ALOG", "C ALOG"]);

        host.Feed(("A", 1.0), ("B", 2.0), ("C", 3.5));

        Assert.Equal([6.5], host.Values("SUM"));
        Assert.Equal([1], host.Adapter.OutputArgumentIndexes);
        Assert.Equal([1, 2, 3, 4], host.Adapter.GetArgumentLayout(4).Select(slot => slot.CIMSlot));
    }
}
