using Gemstone.Timeseries;
using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogMaximumAcrossPhases"/>.
/// </summary>
public class AnalogMaximumAcrossPhasesTests
{
    /// <summary>
    /// The largest of the three phases is published; a bad phase holds the last maximum flagged BadTime.
    /// </summary>
    [Fact]
    public void PublishesMaximumOfPhasesHoldingOnBadPhase()
    {
        using AdapterHarness<AnalogMaximumAcrossPhases> host = new("InputMeasurementKeys={PHA; PHB; PHC}; OutputMeasurements=MAX", ["PHA ALOG", "PHB ALOG", "PHC ALOG", "MAX ALOG"]);

        host.Feed(("PHA", 10.0), ("PHB", 12.0), ("PHC", 8.0));
        host.Feed(("PHC", 15.0, MeasurementStateFlags.BadData));
        MeasurementStateFlags heldFlags = host.Last("MAX").StateFlags;
        host.Feed(("PHC", 15.0));

        Assert.Equal([12.0, 12.0, 15.0], host.Values("MAX"));
        Assert.Equal(MeasurementStateFlags.BadTime, heldFlags);
    }
}
