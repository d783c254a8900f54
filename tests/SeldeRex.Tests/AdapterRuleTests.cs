using Xunit;

namespace SeldeRex.Tests;

/// <summary>
/// Tests of the rules the adapters share: layout validation, required settings, persisted values.
/// </summary>
public class AdapterRuleTests
{
    /// <summary>
    /// A slot count outside the layout's range and an input of the wrong signal type both stop Initialize.
    /// </summary>
    [Fact]
    public void LayoutValidationRejectsWrongSlotCountAndSignalType()
    {
        InvalidOperationException count = Assert.Throws<InvalidOperationException>(() => new AdapterHarness<AnalogAbsoluteValue>("InputMeasurementKeys={A; B}; OutputMeasurements=OUT", ["A ALOG", "B ALOG", "OUT ALOG"]));
        InvalidOperationException type = Assert.Throws<InvalidOperationException>(() => new AdapterHarness<AnalogAdd>("InputMeasurementKeys={A; S}; OutputMeasurements=SUM", ["A ALOG", "S DIGI", "SUM ALOG"]));

        Assert.Contains("outside the declared range", count.Message);
        Assert.Contains("Input slot 2", type.Message);
    }

    /// <summary>
    /// Initialize stops on a missing additional input, a scheduled calc without a positive
    /// interval, a BitInverter without TargetBits and a NominalKVs count that does not match the inputs.
    /// </summary>
    [Fact]
    public void InitializeRejectsMissingOrMismatchedSettings()
    {
        string[] integration = ["SMP ALOG", "RST DIGI", "CNT ALOG", "SUM ALOG"];

        Assert.Contains("reset_trigger", Assert.Throws<InvalidOperationException>(() => new AdapterHarness<CustomIntegrationSum>("InputMeasurementKeys={SMP; RST}; OutputMeasurements={CNT; SUM}", integration)).Message);
        Assert.Contains("ScheduleInterval", Assert.Throws<InvalidOperationException>(() => new AdapterHarness<AnalogAdd>("InputMeasurementKeys={A; B}; OutputMeasurements=SUM; EvaluationMode=Scheduled; ScheduleInterval=0", ["A ALOG", "B ALOG", "SUM ALOG"])).Message);
        Assert.Contains("TargetBits", Assert.Throws<InvalidOperationException>(() => new AdapterHarness<BitInverter>("InputMeasurementKeys=S1", ["S1 DIGI"])).Message);
        Assert.Contains("NominalKVs count (1)", Assert.Throws<InvalidOperationException>(() => new AdapterHarness<CustomKVSelection>("InputMeasurementKeys={KV1; KV2}; OutputMeasurements=SEL; NominalKVs=115", ["KV1 ALOG", "KV2 ALOG", "SEL ALOG"])).Message);
    }

    /// <summary>
    /// A new adapter of the same Name resumes from the values the previous one persisted.
    /// </summary>
    [Fact]
    public void PersistedValuesAreReadBackByNewInstanceOfSameName()
    {
        const string ConnectionString = "InputMeasurementKeys={SMP; RST}; OutputMeasurements={CNT; SUM}; reset_trigger=RST";
        string[] points = ["SMP ALOG", "RST DIGI", "CNT ALOG", "SUM ALOG"];

        using (AdapterHarness<CustomIntegrationSum> first = new(ConnectionString, points))
            first.Feed(("SMP", 2.0));

        using AdapterHarness<CustomIntegrationSum> second = new(ConnectionString, points, keepPersisted: true);
        second.Feed(("SMP", 3.0));

        Assert.Equal([2.0], second.Values("CNT"));
        Assert.Equal([5.0], second.Values("SUM"));
    }
}
