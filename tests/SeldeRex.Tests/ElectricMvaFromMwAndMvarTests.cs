using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ElectricMvaFromMwAndMvar"/>.
/// </summary>
public class ElectricMvaFromMwAndMvarTests
{
    /// <summary>
    /// The MVA √(MW² + MVAR²) is published, an input not yet received reading as 0.
    /// </summary>
    [Fact]
    public void PublishesMagnitudeOfMwAndMvar()
    {
        using AdapterHarness<ElectricMvaFromMwAndMvar> host = new("InputMeasurementKeys={MW; MVAR}; OutputMeasurements=MVA", ["MW CALC", "MVAR CALC", "MVA CALC"]);

        host.Feed(("MW", 30.0));
        host.Feed(("MVAR", 40.0));

        Assert.Equal([30.0, 50.0], host.Values("MVA"));
    }
}
