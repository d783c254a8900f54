using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ElectricMvarFromMvaAndMw"/>.
/// </summary>
public class ElectricMvarFromMvaAndMwTests
{
    /// <summary>
    /// The MVAR √(MVA² − MW²) is published with the inputs' flags joined (a missing input counts as
    /// BadData); MW above MVA gives 0 flagged BadData.
    /// </summary>
    [Fact]
    public void PublishesMvarWithJoinedInputFlags()
    {
        using AdapterHarness<ElectricMvarFromMvaAndMw> host = new("InputMeasurementKeys={MVA; MW}; OutputMeasurements=MVAR", ["MVA CALC", "MW CALC", "MVAR CALC"]);

        host.Feed(("MVA", 50.0));
        host.Feed(("MW", 30.0));
        host.Feed(("MW", 60.0));

        Assert.Equal([50.0, 40.0, 0.0], host.Values("MVAR"));
        Assert.Equal([MeasurementStateFlags.BadData, MeasurementStateFlags.Normal, MeasurementStateFlags.BadData], host.Published.Select(measurement => measurement.StateFlags));
    }
}
