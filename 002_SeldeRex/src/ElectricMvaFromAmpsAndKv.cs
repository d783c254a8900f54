/*
 * Computes MVA from a single current and a KV value, reading the two inputs in slot order from the
 * base class's latest-value cache and publishing one result per processing pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex;

/// <summary>
/// MVA from amps and KV.
/// Legacy: SQRT(3)*C(1)*C(2)/1000
/// </summary>
[Description("Prirero SCADA Calc ELECTRIC_MVA_FROM_AMPS_AND_KV (MVA2,MVA5): MVA from Amps and KV.")]
public class ElectricMvaFromAmpsAndKv : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames { get; } = ["MVA2", "MVA5"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "amps", "AMP"),
        new ArgumentSlot(2, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "KV", "KV"),
        new ArgumentSlot(3, SlotDirection.Output, SignalType.CALC, SlotArityRole.Fixed, "MVA", "MVA"),
    ]);

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey ampsKey = InputMeasurementKeys[0];
        MeasurementKey kvKey = InputMeasurementKeys[1];

        double mva = 0.0;

        // Both inputs must have a latest value; if either is absent, the published MVA stays 0.0
        // instead of being built from a partial product.
        if (HasLatestMeasurement(ampsKey) && HasLatestMeasurement(kvKey))
        {
            double amps = LatestMeasurements[ampsKey];
            double kvValue = LatestMeasurements[kvKey];
            // Example: 200 A at 13.8 KV gives 1.732 × 200 × 13.8 / 1000 ≈ 4.78.
            mva = Math.Sqrt(3.0) * amps * kvValue / 1000.0;
        }

        PublishResult(mva);
    }
}
