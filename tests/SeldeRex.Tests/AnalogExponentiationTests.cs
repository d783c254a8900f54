using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogExponentiation"/>.
/// </summary>
public class AnalogExponentiationTests
{
    /// <summary>
    /// The first input raised to the power of the second is published.
    /// </summary>
    [Fact]
    public void PublishesBaseToThePowerOfExponent()
    {
        using AdapterHarness<AnalogExponentiation> host = new("InputMeasurementKeys={BAS; EXP}; OutputMeasurements=OUT", ["BAS ALOG", "EXP ALOG", "OUT ALOG"]);

        host.Feed(("BAS", 2.0), ("EXP", 10.0));
        host.Feed(("EXP", -1.0));

        Assert.Equal([1024.0, 0.5], host.Values("OUT"));
    }
}
