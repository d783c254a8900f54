using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ElectricMvaFrom3AmpsAndKv"/>.
/// </summary>
public class ElectricMvaFrom3AmpsAndKvTests
{
    /// <summary>
    /// The MVA (A + B + C)·kV/(1000·√3) is published, a null phase (-1e34) counting as 0 A.
    /// </summary>
    [Fact]
    public void PublishesMvaFromPhaseAmpsAndKv()
    {
        using AdapterHarness<ElectricMvaFrom3AmpsAndKv> host = new("InputMeasurementKeys={A; B; C; KV}; OutputMeasurements=MVA", ["A CALC", "B CALC", "C CALC", "KV CALC", "MVA CALC"]);

        host.Feed(("A", 100.0), ("B", 100.0), ("C", 100.0), ("KV", 100.0));
        host.Feed(("C", -1.0E34));

        Assert.Equal([17.320508, 11.547005], host.Values("MVA"), (expected, actual) => Math.Abs(expected - actual) < 1e-6);
    }
}
