using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomDeadmanMonitor"/>.
/// </summary>
public class CustomDeadmanMonitorTests
{
    /// <summary>
    /// Each scheduled pass counts a deadman clock that moved less than the required change; once
    /// the count has reached the maximum the alarm drops and the operative value is marked
    /// BadValue, until the clock moves again. The one-minute schedule is kept whatever the
    /// connection string says.
    /// </summary>
    [Fact]
    public void AlarmsAfterMaxCyclesWithoutClockChange()
    {
        using AdapterHarness<CustomDeadmanMonitor> host = new("InputMeasurementKeys={CLK; DLTA; CYCS; RAWR}; OutputMeasurements={PREV; CNT; ALM; REQ}; EvaluationMode=OnValueChange; ScheduleInterval=20", ["CLK ALOG", "DLTA ALOG", "CYCS ALOG", "RAWR ALOG", "PREV ALOG", "CNT ALOG", "ALM DIGI", "REQ ALOG"]);

        host.Feed(("CLK", 1.0), ("DLTA", 1.0), ("CYCS", 1.0), ("RAWR", 7.0));
        host.RunScheduled();
        host.RunScheduled();
        Assert.Equal(MeasurementStateFlags.BadValue, host.Last("REQ").StateFlags);
        host.Feed(("CLK", 5.0));
        host.RunScheduled();

        Assert.Equal((EvaluationMode.Scheduled, 60000), (host.Adapter.EvaluationMode, host.Adapter.ScheduleInterval));
        Assert.Equal([1.0, 1.0, 5.0], host.Values("PREV"));
        Assert.Equal([1.0, 1.0, 0.0], host.Values("CNT"));
        Assert.Equal([1.0, 0.0, 1.0], host.Values("ALM"));
        Assert.Equal([7.0, 7.0, 7.0], host.Values("REQ"));
        Assert.Equal(MeasurementStateFlags.Normal, host.Last("REQ").StateFlags);
    }
}
