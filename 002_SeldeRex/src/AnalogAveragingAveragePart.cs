/*
 * Divides a sum input by a count input on a fixed schedule (interval 60000) rather than on each
 * arrival. It publishes the average together with a reset-trigger status on the extra digital
 * output. Both outputs are published as 0 with BadTime when either input's quality is garbage or
 * when the count is too near zero to divide by. Flags on the average are the OR of both inputs'
 * flags, with BadData standing in for any input that has no latest measurement.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>
/// Conducting analog averaging: the average part calculation.
///
/// Input [IAVE] : ARG3 = ARG1 / ARG2; reset-trigger output = 0
/// ISUM : input pulse and publish previous sum/count; reset to 0/0
/// </summary>
[Description("Contoso SCADA Calc ANALOG_AVERAGING__AVERAGE_PART (IAVG): Analog averaging average part with reset-trigger output to zero paired ISUM sum/count.")]
public class AnalogAveragingAveragePart : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["IAVG"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "sum", "SUM"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "count", "CNT"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "average", "AVG"),
        ]);

    /// <inheritdoc />
    public override IReadOnlyList<AdditionalParameter> AdditionalParameters =>
    [
        new AdditionalParameter("reset_trigger", SlotDirection.Output, SignalType.DIGI, 1)
    ];

    /// <inheritdoc />
    public override void Initialize()
    {
        // The scheduled mode and its interval are assigned before base.Initialize is called.
        EvaluationMode = EvaluationMode.Scheduled;
        ScheduleInterval = 60000;
        base.Initialize();
    }

    // Input: [IAVE] ARG3 = ARG1 / ARG2; reset-trigger output = 0
    /// <inheritdoc />
    protected override void OnProcessScheduledEvent()
    {
        var sumKey = InputMeasurementKeys[0];
        var countKey = InputMeasurementKeys[1];

        bool hasSum = HasLatestMeasurement(sumKey);
        bool hasCount = HasLatestMeasurement(countKey);

        if (IsQualityGarbage(sumKey) || IsQualityGarbage(countKey))
        {
            // Two zeros are published, one for the average and one for the reset-trigger output.
            PublishResults([0d, 0d], MeasurementStateFlags.BadTime);
            return;
        }

        double sum = GetValue(sumKey);
        double count = GetValue(countKey);

        // Any count strictly between -1e-34 and 1e-34, including 0, is treated as zero. For
        // example, a count of 5e-35 publishes 0 with BadTime instead of dividing.
        if (count > -1e-34 && count < 1e-34)
        {
            PublishResults([0d, 0d], MeasurementStateFlags.BadTime);
            return;
        }

        double average = sum / count;
        // A missing input contributes BadData, so the average always carries BadData when either
        // input has no latest measurement.
        var averageFlags = (hasSum ? GetStateFlags(sumKey) : MeasurementStateFlags.BadData)
                         | (hasCount ? GetStateFlags(countKey) : MeasurementStateFlags.BadData);

        // Results are listed in output order: first the average, then the reset-trigger status
        // from BuildStatus(true, false) with no explicit flags.
        PublishResults(
        [
            (average, averageFlags),
            (SCADAHelpers.BuildStatus(true, false), null)
        ]);
    }
}
