using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="AnalogStatusPointCounter"/>.
/// </summary>
public class AnalogStatusPointCounterTests
{
    /// <summary>
    /// The number of status inputs whose latest value has the S bit set is published.
    /// </summary>
    [Fact]
    public void PublishesCountOfInputsWithSBit()
    {
        using AdapterHarness<AnalogStatusPointCounter> host = new("InputMeasurementKeys={S1; S2; S3}; OutputMeasurements=CNT", ["S1 DIGI", "S2 DIGI", "S3 DIGI", "CNT ALOG"]);

        host.Feed(("S1", 1.0), ("S2", 3.0), ("S3", 2.0));
        host.Feed(("S3", 1.0));

        Assert.Equal([2.0, 3.0], host.Values("CNT"));
    }
}
