/*
 * Computes the magnitude of the vector sum of three phase currents. Phases B and C are projected
 * onto A's axis and its perpendicular, and the two components are combined as a magnitude. Any
 * phase that is analog-null is taken as 0 rather than suppressing the output, so the result is
 * always published with Normal flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc ELECTRIC_GROUND_CURRENT (GNDC)
    /// Magnitude of vector sum of 3-phase amps.
    /// </summary>
    [Description("Prirero SCADA Calc ELECTRIC_GROUND_CURRENT (GNDC): Magnitude of vector sum of 3-phase amps.")]
    public class ElectricGroundCurrent : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["GNDC"];
        public override int MinimumArgumentCount => 4;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, [
                new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "amps A",         "AMP"),
                new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "amps B",         "AMP"),
                new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "amps C",         "AMP"),
                new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "ground current", "GND"),
            ]);
        }


        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey aKey = InputMeasurementKeys[0];
            MeasurementKey bKey = InputMeasurementKeys[1];
            MeasurementKey cKey = InputMeasurementKeys[2];

            // Substituting 0 for a null phase means one missing phase reads as an imbalance
            // instead of producing a bad-quality output.
            double a = IsAnalogNull(aKey) ? 0.0D : LatestMeasurements[aKey];
            double b = IsAnalogNull(bKey) ? 0.0D : LatestMeasurements[bKey];
            double c = IsAnalogNull(cKey) ? 0.0D : LatestMeasurements[cKey];

            // Formula:
            //   Active = A − ½·(B + C)
            //   Reactive = √3·½·(B − C)
            //   Total = √(Active² + Reactive²)
            double active = a - (b + c) * SCADAHelpers.SineOf30;
            // With the factors in the formula comment, balanced phases of 100 each give active = 0
            // and reactive = 0, so total = 0.
            double reactive = (b - c) * SCADAHelpers.CosineOf30;
            // With A = 100 and B = C = 0, active = 100 and reactive = 0, so total = 100.
            double total = Math.Sqrt(active * active + reactive * reactive);

            PublishResult(total, MeasurementStateFlags.Normal);
        }
    }
}
