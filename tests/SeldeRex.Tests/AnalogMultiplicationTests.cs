using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogMultiplication"/>.
/// </summary>
public class AnalogMultiplicationTests
{
    /// <summary>
    /// The product of the factors is published; a null factor (-1e34) is left out.
    /// </summary>
    [Fact]
    public void PublishesProductSkippingNullFactors()
    {
        using AdapterHarness<AnalogMultiplication> host = new("InputMeasurementKeys={A; B; C}; OutputMeasurements=PRD", ["A ALOG", "B ALOG", "C ALOG", "PRD ALOG"]);

        host.Feed(("A", 2.0), ("B", -1.0E34), ("C", 3.0));
        host.Feed(("B", 0.5));

        Assert.Equal([6.0, 3.0], host.Values("PRD"));
    }
}
