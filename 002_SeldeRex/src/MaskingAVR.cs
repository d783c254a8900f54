/*
 * Publishes a masked AVR status. While the unit status input has its S bit set, the output follows
 * the AVR input's S bit; otherwise the output is forced to reported. The state flags come from
 * whichever input decided the output, or are BadData when that input has no latest value. Status
 * words are read and built through SCADAHelpers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex;

/// <summary>
/// Legacy: IF(C(1.S), OR(C(1.S),C(2.S)), UB) — masks AVR status when unit is offline.
/// In HScada, .S maps to S-bit checks.
/// </summary>
[Description("Prirero SCADA Calc MASKING_AVR (CMAVPS): Masks AVR status when unit is offline.")]
public class MaskingAVR : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames { get; } = ["CMAVPS"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.STAT, SlotArityRole.Fixed, "unit status", "UNIT"),
        new ArgumentSlot(2, SlotDirection.Input,  SignalType.STAT, SlotArityRole.Fixed, "AVR telemetry", "AVR"),
        new ArgumentSlot(3, SlotDirection.Output, SignalType.STAT, SlotArityRole.Fixed, "masked AVR", "AVR"),
    ]);

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey unitStatusKey = InputMeasurementKeys[0];
        MeasurementKey avrKey = InputMeasurementKeys[1];

        bool unitReported = HasLatestMeasurement(unitStatusKey);
        bool avrHasValue = HasLatestMeasurement(avrKey);
        // A unit with no latest value counts as inactive, so a missing unit status masks the AVR
        // rather than leaving the output undecided.
        bool unitActive = unitReported && SCADAHelpers.HasSBit(GetStatus(unitStatusKey));

        bool avrReported;
        MeasurementKey stateFlagSource;

        if (unitActive)
        {
            avrReported = avrHasValue && SCADAHelpers.HasSBit(GetStatus(avrKey));
            stateFlagSource = avrKey;
        }
        else
        {
            // With the unit inactive, the AVR value is not read at all; the output is built as
            // reported and its quality is taken from the unit status.
            avrReported = true;
            stateFlagSource = unitStatusKey;
        }

        // The presence check matches the source chosen above. If the unit is active but the AVR
        // has no value, the output is unreported and flagged BadData. If the unit is inactive
        // because it never reported, the output is reported but still flagged BadData.
        MeasurementStateFlags stateFlags = (stateFlagSource == avrKey ? avrHasValue : unitReported) ? GetStateFlags(stateFlagSource) : MeasurementStateFlags.BadData;

        PublishResult(SCADAHelpers.BuildStatus(avrReported, false), stateFlags);
    }
}
