using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusTopologyLive"/>.
/// </summary>
public class StatusTopologyLiveTests
{
    /// <summary>
    /// The placeholder filter initializes over DIGI inputs, takes their measurements and leaves
    /// them unchanged.
    /// </summary>
    [Fact]
    public void PassesInputsThroughUnchanged()
    {
        using AdapterHarness<StatusTopologyLive> host = new("InputMeasurementKeys={L1; L2}", ["L1 DIGI", "L2 DIGI"]);

        double[] values = [.. host.Feed(("L1", 1.0), ("L2", 2.0)).Select(measurement => measurement.Value)];

        Assert.Equal([1.0, 2.0], values);
    }
}
