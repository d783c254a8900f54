using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusAndNot"/>.
/// </summary>
public class StatusAndNotTests
{
    /// <summary>
    /// The output S bit is set while the first operand's S bit is set and the second's is clear.
    /// </summary>
    [Fact]
    public void PublishesFirstAndNotSecondSBit()
    {
        using AdapterHarness<StatusAndNot> host = new("InputMeasurementKeys={A; B}; OutputMeasurements=OUT", ["A DIGI", "B DIGI", "OUT DIGI"]);

        host.Feed(("A", 1.0), ("B", 0.0));
        host.Feed(("B", 1.0));
        host.Feed(("B", 2.0));

        Assert.Equal([1.0, 0.0, 1.0], host.Values("OUT"));
    }
}
