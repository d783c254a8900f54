/*
 * Computes an MVA value from three phase currents and a KV input, reading the inputs in slot order
 * from the base class's latest-value cache and publishing one result per processing pass. A phase
 * current that reads as null adds nothing to the sum. A null KV makes the whole result zero.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex;

/// <summary>
/// MVA from 3-phase amps and KV.
/// Legacy: (C(2)+C(3)+C(4))*C(1)/(3^0.5)
/// </summary>
[Description("Prirero SCADA Calc ELECTRIC_MVA_FROM_3_AMPS_AND_KV (MVA3): MVA from 3-phase Amps and KV.")]
public class ElectricMvaFrom3AmpsAndKv : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames { get; } = ["MVA3"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 5;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "amps A", "AMP"),
        new ArgumentSlot(2, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "amps B", "AMP"),
        new ArgumentSlot(3, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "amps C", "AMP"),
        new ArgumentSlot(4, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "KV", "KV"),
        new ArgumentSlot(5, SlotDirection.Output, SignalType.CALC, SlotArityRole.Fixed, "MVA", "MVA"),
    ]);

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey ampsA = InputMeasurementKeys[0];
        MeasurementKey ampsB = InputMeasurementKeys[1];
        MeasurementKey ampsC = InputMeasurementKeys[2];
        MeasurementKey kv = InputMeasurementKeys[3];

        // A null phase is summed as 0.0 instead of blocking the result, so a missing phase lowers
        // the MVA rather than suppressing it.
        double a = IsAnalogNull(ampsA) ? 0.0 : LatestMeasurements[ampsA];
        double b = IsAnalogNull(ampsB) ? 0.0 : LatestMeasurements[ampsB];
        double c = IsAnalogNull(ampsC) ? 0.0 : LatestMeasurements[ampsC];

        double mva = 0.0;

        // Example: 100 A on each phase at 13.8 KV gives 300 × 13.8 / 1732.0508 ≈ 2.39, while a
        // null KV leaves the published value at 0.0 whatever the currents are.
        if (!IsAnalogNull(kv))
        {
            double kvValue = LatestMeasurements[kv];
            mva = (a + b + c) * kvValue / 1732.0508075688772;
        }

        PublishResult(mva);
    }
}
