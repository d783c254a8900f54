using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="Custom3StateToAnalog"/>.
/// </summary>
public class Custom3StateToAnalogTests
{
    /// <summary>
    /// The concatenated status word is published as an analog with the S bit worth 2 and the X
    /// bit worth 1, so status words 1 and 2 come out as 2 and 1.
    /// </summary>
    [Fact]
    public void PublishesStatusWithSBitWorthTwoAndXBitWorthOne()
    {
        using AdapterHarness<Custom3StateToAnalog> host = new("InputMeasurementKeys=ST; OutputMeasurements=AN", ["ST DIGI concatenated", "AN ALOG"]);

        host.Feed(("ST", 0.0));
        host.Feed(("ST", 1.0));
        host.Feed(("ST", 2.0));
        host.Feed(("ST", 3.0));

        Assert.Equal([0.0, 2.0, 1.0, 3.0], host.Values("AN"));
    }
}
