using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomXor"/>.
/// </summary>
public class CustomXorTests
{
    /// <summary>
    /// The S bit is set when the inputs' S bits are mixed; with a concatenated output the X bit
    /// is set when their X bits are mixed.
    /// </summary>
    [Fact]
    public void PublishesMixedSBitsAndMixedXBits()
    {
        using AdapterHarness<CustomXor> host = new("InputMeasurementKeys={S1; S2}; OutputMeasurements=OUT", ["S1 DIGI", "S2 DIGI", "OUT DIGI concatenated"]);

        host.Feed(("S1", 1.0), ("S2", 1.0));
        host.Feed(("S2", 3.0));
        host.Feed(("S2", 2.0));

        Assert.Equal([0.0, 2.0, 3.0], host.Values("OUT"));
    }
}
