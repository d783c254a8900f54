using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomAvgNInputs"/>.
/// </summary>
public class CustomAvgNInputsTests
{
    /// <summary>
    /// The average of all inputs is published; an input not received yet counts as zero.
    /// </summary>
    [Fact]
    public void PublishesAverageCountingMissingInputsAsZero()
    {
        using AdapterHarness<CustomAvgNInputs> host = new("InputMeasurementKeys={A; B; C}; OutputMeasurements=AVG", ["AVG ALOG", "A ALOG", "B ALOG", "C ALOG"]);

        host.Feed(("A", 3.0), ("B", 6.0));
        host.Feed(("C", 12.0));

        Assert.Equal([3.0, 7.0], host.Values("AVG"));
    }
}
