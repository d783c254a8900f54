using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusSrFlipFlop"/>.
/// </summary>
public class StatusSrFlipFlopTests
{
    /// <summary>
    /// Set latches the output, which holds after set clears; reset wins over set.
    /// </summary>
    [Fact]
    public void LatchesOnSetAndResetWins()
    {
        using AdapterHarness<StatusSrFlipFlop> host = new("InputMeasurementKeys={SET; RST}; OutputMeasurements=OUT", ["SET DIGI", "RST DIGI", "OUT DIGI"]);

        host.Feed(("SET", 1.0), ("RST", 0.0));
        host.Feed(("SET", 0.0));
        host.Feed(("SET", 1.0), ("RST", 1.0));

        Assert.Equal([1.0, 1.0, 0.0], host.Values("OUT"));
    }
}
