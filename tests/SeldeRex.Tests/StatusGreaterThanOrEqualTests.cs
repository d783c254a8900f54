using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusGreaterThanOrEqual"/>.
/// </summary>
public class StatusGreaterThanOrEqualTests
{
    /// <summary>
    /// The output S bit is set while the value is at or above the threshold.
    /// </summary>
    [Fact]
    public void PublishesValueAtOrAboveThreshold()
    {
        using AdapterHarness<StatusGreaterThanOrEqual> host = new("InputMeasurementKeys={V; T}; OutputMeasurements=OUT", ["V ALOG", "T ALOG", "OUT DIGI"]);

        host.Feed(("V", 5.0), ("T", 5.0));
        host.Feed(("V", 4.9));

        Assert.Equal([1.0, 0.0], host.Values("OUT"));
    }
}
