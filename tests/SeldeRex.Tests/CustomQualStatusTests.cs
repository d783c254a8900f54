using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomQualStatus"/>.
/// </summary>
public class CustomQualStatusTests
{
    /// <summary>
    /// The alarm S bit is set only while no input has good quality.
    /// </summary>
    [Fact]
    public void AlarmsWhenNoInputIsGood()
    {
        using AdapterHarness<CustomQualStatus> host = new("InputMeasurementKeys={S1; S2}; OutputMeasurements=ALM", ["S1 DIGI", "S2 DIGI", "ALM DIGI"]);

        host.Feed(("S1", 1.0, MeasurementStateFlags.BadData), ("S2", 1.0, MeasurementStateFlags.Normal));
        host.Feed(("S2", 1.0, MeasurementStateFlags.SuspectData));

        Assert.Equal([0.0, 1.0], host.Values("ALM"));
    }
}
