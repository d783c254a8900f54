using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ElectricMvaFromAmpsAndKv"/>.
/// </summary>
public class ElectricMvaFromAmpsAndKvTests
{
    /// <summary>
    /// The MVA √3·amps·kV/1000 is published once both inputs have a value; before that 0 is published.
    /// </summary>
    [Fact]
    public void PublishesMvaOnceAmpsAndKvArePresent()
    {
        using AdapterHarness<ElectricMvaFromAmpsAndKv> host = new("InputMeasurementKeys={AMP; KV}; OutputMeasurements=MVA", ["AMP CALC", "KV CALC", "MVA CALC"]);

        host.Feed(("AMP", 100.0));
        host.Feed(("KV", 100.0));

        Assert.Equal([0.0, 17.320508], host.Values("MVA"), (expected, actual) => Math.Abs(expected - actual) < 1e-6);
    }
}
