/*
 * Computes KVA as (A + B + C)·KV / √3 from three phase currents and a KV input, and always
 * publishes with Normal flags. Null phase currents are taken as 0, and a null KV forces the result
 * to 0. Unlike the MW/MVAR calculations here, no condition marks the output BadTime.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc ELECTRIC_KVA_FROM_3_AMPS_AND_KV (KVA)
    /// KVA from 3-phase Amps and KV.
    /// </summary>
    [Description("Prirero SCADA Calc ELECTRIC_KVA_FROM_3_AMPS_AND_KV (KVA): KVA from 3-phase Amps and KV.")]
    public class ElectricKvaFrom3AmpsAndKv : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["KVA"];
        public override int MinimumArgumentCount => 5;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, [
                new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "amps A", "AMP"),
                new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "amps B", "AMP"),
                new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "amps C", "AMP"),
                new ArgumentSlot(4, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "KV",     "KV"),
                new ArgumentSlot(5, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "KVA",    "KVA"),
            ]);
        }


        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey aKey = InputMeasurementKeys[0];
            MeasurementKey bKey = InputMeasurementKeys[1];
            MeasurementKey cKey = InputMeasurementKeys[2];
            MeasurementKey kvKey = InputMeasurementKeys[3];

            // Null phases drop out of the sum instead of invalidating it, so two good phases still
            // give a partial KVA.
            double a = IsAnalogNull(aKey) ? 0.0D : LatestMeasurements[aKey];
            double b = IsAnalogNull(bKey) ? 0.0D : LatestMeasurements[bKey];
            double c = IsAnalogNull(cKey) ? 0.0D : LatestMeasurements[cKey];

            double kva;
            // Only KV gates the result, because without it the product has no meaningful value.
            if (IsAnalogNull(kvKey))
            {
                kva = 0.0D;
            }
            else
            {
                double kv = LatestMeasurements[kvKey];
                // For example, 100 amps on each phase at 13.8 KV gives 300·13.8 / √3 = 4140 /
                // 1.732, about 2390.2.
                kva = ((a + b + c) * kv) / SCADAHelpers.SquareRootOf3;
            }

            PublishResult(kva, MeasurementStateFlags.Normal);
        }
    }
}
