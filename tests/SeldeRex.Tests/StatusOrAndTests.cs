using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusOrAnd"/>.
/// </summary>
public class StatusOrAndTests
{
    /// <summary>
    /// The output S bit is (first OR second) AND third of the operands' S bits.
    /// </summary>
    [Fact]
    public void PublishesFirstOrSecondAndThird()
    {
        using AdapterHarness<StatusOrAnd> host = new("InputMeasurementKeys={A; B; C}; OutputMeasurements=OUT", ["A DIGI", "B DIGI", "C DIGI", "OUT DIGI"]);

        host.Feed(("A", 0.0), ("B", 1.0), ("C", 0.0));
        host.Feed(("C", 1.0));
        host.Feed(("B", 0.0));

        Assert.Equal([0.0, 1.0, 0.0], host.Values("OUT"));
    }
}
