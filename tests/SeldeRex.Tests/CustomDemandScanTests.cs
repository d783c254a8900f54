using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="CustomDemandScan"/>.
/// </summary>
public class CustomDemandScanTests
{
    /// <summary>
    /// A scan-trigger pulse is published only when the trigger input itself changes after its
    /// first sample; target-ID updates and unchanged values publish nothing.
    /// </summary>
    [Fact]
    public void PulsesOnlyWhenTriggerChanges()
    {
        using AdapterHarness<CustomDemandScan> host = new("InputMeasurementKeys={TRIG; TG1; TG2}; OutputMeasurements=SCAN", ["TRIG ALOG", "TG1 ALOG", "TG2 ALOG", "SCAN DIGI"]);

        host.Feed(("TRIG", 1.0));
        host.Feed(("TG1", 5.0));
        host.Feed(("TRIG", 2.0));
        host.Feed(("TRIG", 2.0));

        Assert.Equal([1.0], host.Values("SCAN"));
    }
}
