using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="UnitOnlineParallel"/>.
/// </summary>
public class UnitOnlineParallelTests
{
    /// <summary>
    /// Good MW decides online against the clamped nameplate-percent threshold; with bad MW a closed
    /// breaker keeps the unit online, flagged bad.
    /// </summary>
    [Fact]
    public void DecidesOnlineFromMWOrParallelBreakers()
    {
        using AdapterHarness<UnitOnlineParallel> host = new("InputMeasurementKeys={MW; BK1; BK2; LO; HI; NP; PCT}; OutputMeasurements=OUT", ["MW ALOG", "BK1 DIGI", "BK2 DIGI", "LO ALOG", "HI ALOG", "NP ALOG", "PCT ALOG", "OUT DIGI"]);

        host.Feed(("MW", 20.0), ("BK1", 0.0), ("BK2", 1.0), ("LO", 5.0), ("HI", 50.0), ("NP", 200.0), ("PCT", 5.0));
        host.Feed(("MW", 9.0));
        host.Feed(("MW", 9.0, MeasurementStateFlags.BadData));

        Assert.Equal([1.0, 0.0, 1.0], host.Values("OUT"));
        Assert.Equal([MeasurementStateFlags.Normal, MeasurementStateFlags.Normal, MeasurementStateFlags.BadData], host.Published.Select(measurement => measurement.StateFlags));
    }
}
