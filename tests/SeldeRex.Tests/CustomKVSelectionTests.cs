using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomKVSelection"/>.
/// </summary>
public class CustomKVSelectionTests
{
    /// <summary>
    /// The first good input at 50 % of its own nominal kV or more is published; when none
    /// qualifies the last input is.
    /// </summary>
    [Fact]
    public void SelectsFirstInputAboveHalfNominal()
    {
        using AdapterHarness<CustomKVSelection> host = new("InputMeasurementKeys={K1; K2}; OutputMeasurements=SEL; NominalKVs=115,230", ["K1 ALOG", "K2 ALOG", "SEL ALOG"]);

        host.Feed(("K1", 50.0), ("K2", 100.0));
        host.Feed(("K2", 200.0));
        host.Feed(("K1", 60.0));

        Assert.Equal([100.0, 200.0, 60.0], host.Values("SEL"));
    }
}
