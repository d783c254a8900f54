using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="BitInverter"/>.
/// </summary>
public class BitInverterTests
{
    /// <summary>
    /// The target bits of the measurements selected by the filter expression are inverted in
    /// place; other measurements pass unchanged.
    /// </summary>
    [Fact]
    public void InvertsTargetBitsOfSelectedInputsOnly()
    {
        using AdapterHarness<BitInverter> host = new("InputMeasurementKeys=FILTER ActiveMeasurements WHERE Description LIKE '%inverted%'; TargetBits=1", ["S1 DIGI inverted", "S2 DIGI"]);

        double[] first = [.. host.Feed(("S1", 0.0), ("S2", 0.0)).Select(measurement => measurement.Value)];
        double[] second = [.. host.Feed(("S1", 3.0)).Select(measurement => measurement.Value)];

        Assert.Equal([1.0, 0.0], first);
        Assert.Equal([2.0], second);
    }
}
