using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of <see cref="StatusNot"/>.
/// </summary>
public class StatusNotTests
{
    /// <summary>
    /// For a concatenated (three-state) output, the S and X bits of the input are each inverted.
    /// </summary>
    [Fact]
    public void InvertsSAndXBitsForThreeStateOutput()
    {
        using AdapterHarness<StatusNot> host = new("InputMeasurementKeys=IN; OutputMeasurements=OUT", ["IN DIGI", "OUT DIGI concatenated"]);

        host.Feed(("IN", 1.0));
        host.Feed(("IN", 2.0));

        Assert.Equal([2.0, 1.0], host.Values("OUT"));
    }
}
