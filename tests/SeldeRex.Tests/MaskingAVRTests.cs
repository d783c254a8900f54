using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="MaskingAVR"/>.
/// </summary>
public class MaskingAVRTests
{
    /// <summary>
    /// While the unit is online the output follows the AVR S bit; with the unit offline the AVR
    /// status is masked to set.
    /// </summary>
    [Fact]
    public void FollowsAvrWhileUnitOnlineAndMasksItOtherwise()
    {
        using AdapterHarness<MaskingAVR> host = new("InputMeasurementKeys={UNIT; AVR}; OutputMeasurements=OUT", ["UNIT STAT", "AVR STAT", "OUT STAT"]);

        host.Feed(("UNIT", 1.0), ("AVR", 0.0));
        host.Feed(("UNIT", 0.0));

        Assert.Equal([0.0, 1.0], host.Values("OUT"));
    }
}
