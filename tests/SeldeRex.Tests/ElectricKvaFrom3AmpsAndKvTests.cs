using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ElectricKvaFrom3AmpsAndKv"/>.
/// </summary>
public class ElectricKvaFrom3AmpsAndKvTests
{
    /// <summary>
    /// The kVA (A + B + C)·kV/√3 is published; without a kV value 0 is published.
    /// </summary>
    [Fact]
    public void PublishesKvaFromPhaseAmpsAndKv()
    {
        using AdapterHarness<ElectricKvaFrom3AmpsAndKv> host = new("InputMeasurementKeys={A; B; C; KV}; OutputMeasurements=KVA", ["A ALOG", "B ALOG", "C ALOG", "KV ALOG", "KVA ALOG"]);

        host.Feed(("A", 100.0), ("B", 100.0), ("C", 100.0));
        host.Feed(("KV", 13.8));

        Assert.Equal([0.0, 2390.230114], host.Values("KVA"), (expected, actual) => Math.Abs(expected - actual) < 1e-6);
    }
}
