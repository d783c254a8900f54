using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ElectricGroundCurrent"/>.
/// </summary>
public class ElectricGroundCurrentTests
{
    /// <summary>
    /// The magnitude of the vector sum of the phase amps is published, a missing phase counting as 0 A:
    /// one phase alone gives its own amps, balanced phases cancel.
    /// </summary>
    [Fact]
    public void PublishesMagnitudeOfPhaseVectorSum()
    {
        using AdapterHarness<ElectricGroundCurrent> host = new("InputMeasurementKeys={A; B; C}; OutputMeasurements=GND", ["A ALOG", "B ALOG", "C ALOG", "GND ALOG"]);

        host.Feed(("A", 100.0));
        host.Feed(("B", 100.0), ("C", 100.0));

        Assert.Equal([100.0, 0.0], host.Values("GND"));
    }
}
