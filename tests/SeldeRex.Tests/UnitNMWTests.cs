using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="UnitNMW"/>.
/// </summary>
public class UnitNMWTests
{
    /// <summary>
    /// The plant total is shared among units with a closed breaker in proportion to their MW; a
    /// unit with an open breaker gets zero.
    /// </summary>
    [Fact]
    public void ProratesPlantTotalOverOnlineUnits()
    {
        using AdapterHarness<UnitNMW> host = new("InputMeasurementKeys={TOT; U1; U2; B1; B2}; OutputMeasurements={N1; N2}", ["TOT ALOG", "U1 ALOG", "U2 ALOG", "B1 DIGI", "B2 DIGI", "N1 ALOG", "N2 ALOG"]);

        host.Feed(("TOT", 100.0), ("U1", 20.0), ("U2", 60.0), ("B1", 1.0), ("B2", 1.0));
        host.Feed(("B2", 0.0));

        Assert.Equal([25.0, 100.0], host.Values("N1"));
        Assert.Equal([75.0, 0.0], host.Values("N2"));
    }

    /// <summary>
    /// A slot count that is not 3N+1 stops Initialize with the adapter's own message.
    /// </summary>
    [Fact]
    public void InitializeRejectsSlotCountNotThreeNPlusOne()
    {
        InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => new AdapterHarness<UnitNMW>("InputMeasurementKeys={TOT; U1; U2; B1; B2}; OutputMeasurements=N1", ["TOT ALOG", "U1 ALOG", "U2 ALOG", "B1 DIGI", "B2 DIGI", "N1 ALOG"]));

        Assert.StartsWith("Total CIM slot count must be of the form 3N+1", error.Message);
    }
}
