using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusGreaterThanOrEqualDb"/>.
/// </summary>
public class StatusGreaterThanOrEqualDbTests
{
    /// <summary>
    /// The output sets at or above the threshold, clears below threshold minus deadband and holds
    /// its state inside the deadband.
    /// </summary>
    [Fact]
    public void HoldsStateInsideDeadband()
    {
        using AdapterHarness<StatusGreaterThanOrEqualDb> host = new("InputMeasurementKeys={V; T; DB}; OutputMeasurements=OUT", ["V ALOG", "T ALOG", "DB ALOG", "OUT DIGI"]);

        host.Feed(("V", 100.0), ("T", 100.0), ("DB", 5.0));
        host.Feed(("V", 96.0));
        host.Feed(("V", 94.0));
        host.Feed(("V", 97.0));

        Assert.Equal([1.0, 1.0, 0.0, 0.0], host.Values("OUT"));
    }
}
