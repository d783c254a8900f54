using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusOr"/>.
/// </summary>
public class StatusOrTests
{
    /// <summary>
    /// The output S bit is set while any operand has its S bit set.
    /// </summary>
    [Fact]
    public void PublishesOrOfOperandSBits()
    {
        using AdapterHarness<StatusOr> host = new("InputMeasurementKeys={S1; S2}; OutputMeasurements=OUT", ["S1 DIGI", "S2 DIGI", "OUT DIGI"]);

        host.Feed(("S1", 0.0), ("S2", 2.0));
        host.Feed(("S2", 1.0));

        Assert.Equal([0.0, 1.0], host.Values("OUT"));
    }
}
