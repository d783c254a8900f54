/*
 * Computes two outputs from MW, MVAR and KV: MVA as √(MW² + MVAR²), and amps as 1000·MVA /
 * (√3·KV). Both share one set of flags. Any null input zeroes both outputs with BadTime. A KV at
 * or near zero zeroes only amps but still flags both outputs BadTime. The outputs are published
 * together in slot order, MVA then amps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc ELECTRIC_MVA_AND_AMPS_FROM_MW_MVAR_KV (MVAA)
    /// Dual output — MVA from MW/MVAR and AMPS from MVA/KV.
    /// </summary>
    [Description("Prirero SCADA Calc ELECTRIC_MVA_AND_AMPS_FROM_MW_MVAR_KV (MVAA): Dual output — MVA from MW/MVAR and AMPS from MVA/KV.")]
    public class ElectricMvaAndAmpsFromMwMvarKv : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["MVAA"];
        public override int MinimumArgumentCount => 5;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, [
                new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "MW",   "MW"),
                new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "MVAR", "MVAR"),
                new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "KV",   "KV"),
                new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "MVA",  "MVA"),
                new ArgumentSlot(5, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "amps", "AMP"),
            ]);
        }


        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey mwKey   = InputMeasurementKeys[0];
            MeasurementKey mvarKey = InputMeasurementKeys[1];
            MeasurementKey kvKey   = InputMeasurementKeys[2];

            double mva, amps;
            // A single flag value covers both outputs, so a problem with either one marks both.
            MeasurementStateFlags outFlags = MeasurementStateFlags.Normal;

            if (IsAnalogNull(mwKey) || IsAnalogNull(mvarKey) || IsAnalogNull(kvKey))
            {
                mva = 0.0D;
                amps = 0.0D;
                outFlags = MeasurementStateFlags.BadTime;
            }
            else
            {
                double mw   = LatestMeasurements[mwKey];
                double mvar = LatestMeasurements[mvarKey];
                double kv   = LatestMeasurements[kvKey];

                // MVA is computed before the KV check so it keeps its value when only the current
                // cannot be derived.
                mva = Math.Sqrt(mw * mw + mvar * mvar);

                if (kv == 0.0D || (kv > -1e-34 && kv < 1e-34))
                {
                    // For example, MW = 30, MVAR = 40 and KV = 0 publish (50, 0), and the valid
                    // MVA of 50 also carries BadTime.
                    amps = 0.0D;
                    outFlags = MeasurementStateFlags.BadTime;
                }
                else
                {
                    // With KV = 115 and the MVA of 50 from the example above, this gives about
                    // 251.0 amps and leaves the flags Normal.
                    amps = 1000.0D * mva / (SCADAHelpers.SquareRootOf3 * kv);
                }
            }

            // Array order must match the output slots, MVA in slot 4 then amps in slot 5.
            PublishResults([mva, amps], outFlags);
        }
    }
}
