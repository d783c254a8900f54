using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="ConstantPublisher"/>.
/// </summary>
public class ConstantPublisherTests
{
    /// <summary>
    /// On each scheduled run a zero is published for every output marked constant.
    /// </summary>
    [Fact]
    public void PublishesZeroForEachConstantOnSchedule()
    {
        using AdapterHarness<ConstantPublisher> host = new("OutputMeasurements={FILTER ActiveMeasurements WHERE Description LIKE '% constant %'}; EvaluationMode=Scheduled; ScheduleInterval=20", ["K1 ALOG constant", "X ALOG", "K2 ALOG constant"]);

        Assert.True(host.WaitForPublished(2));
        Assert.Equal(0.0, host.Last("K1").Value);
        Assert.Equal(0.0, host.Last("K2").Value);
        Assert.Empty(host.Values("X"));
    }
}
