using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="UnitOnlineSeries"/>.
/// </summary>
public class UnitOnlineSeriesTests
{
    /// <summary>
    /// Good MW at or above the clamped nameplate-percent threshold makes the unit online; an open
    /// series breaker then flags it bad.
    /// </summary>
    [Fact]
    public void DecidesOnlineFromMWAndFlagsOpenSeriesBreaker()
    {
        using AdapterHarness<UnitOnlineSeries> host = new("InputMeasurementKeys={MW; BK1; BK2; LO; HI; NP; PCT}; OutputMeasurements=OUT", ["MW ALOG", "BK1 STAT", "BK2 STAT", "LO ALOG", "HI ALOG", "NP ALOG", "PCT ALOG", "OUT STAT"]);

        host.Feed(("MW", 20.0), ("BK1", 1.0), ("BK2", 1.0), ("LO", 15.0), ("HI", 50.0), ("NP", 200.0), ("PCT", 5.0));
        host.Feed(("BK2", 0.0));
        host.Feed(("MW", 14.0));

        Assert.Equal([1.0, 1.0, 0.0], host.Values("OUT"));
        Assert.Equal([MeasurementStateFlags.Normal, MeasurementStateFlags.BadData, MeasurementStateFlags.Normal], host.Published.Select(measurement => measurement.StateFlags));
    }
}
