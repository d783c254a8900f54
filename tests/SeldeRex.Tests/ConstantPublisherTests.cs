using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ConstantPublisher"/>.
/// </summary>
public class ConstantPublisherTests
{
    /// <summary>
    /// On each scheduled run a zero is published for every output marked constant; the one-minute
    /// schedule is kept whatever the connection string says.
    /// </summary>
    [Fact]
    public void PublishesZeroForEachConstantOnSchedule()
    {
        using AdapterHarness<ConstantPublisher> host = new("OutputMeasurements={FILTER ActiveMeasurements WHERE Description LIKE '% constant %'}; EvaluationMode=OnValueChange; ScheduleInterval=20", ["K1 ALOG constant", "X ALOG", "K2 ALOG constant"]);

        host.RunScheduled();

        Assert.Equal(ConstantPublisher.DefaultScheduleInterval, host.Adapter.ScheduleInterval);
        Assert.Equal(EvaluationMode.Scheduled, host.Adapter.EvaluationMode);
        Assert.Equal(0.0, host.Last("K1").Value);
        Assert.Equal(0.0, host.Last("K2").Value);
        Assert.Empty(host.Values("X"));
    }
}
