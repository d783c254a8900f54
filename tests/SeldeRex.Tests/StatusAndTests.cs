using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusAnd"/>.
/// </summary>
public class StatusAndTests
{
    /// <summary>
    /// The output S bit is set only while every operand has its S bit set.
    /// </summary>
    [Fact]
    public void PublishesAndOfOperandSBits()
    {
        using AdapterHarness<StatusAnd> host = new("InputMeasurementKeys={S1; S2}; OutputMeasurements=OUT", ["S1 DIGI", "S2 DIGI", "OUT DIGI"]);

        host.Feed(("S1", 1.0), ("S2", 3.0));
        host.Feed(("S2", 2.0));

        Assert.Equal([1.0, 0.0], host.Values("OUT"));
    }
}
