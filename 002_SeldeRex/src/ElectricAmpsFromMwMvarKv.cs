/*
 * Computes line current from MW, MVAR and KV inputs as amps = 1000·√(MW² + MVAR²) / (√3·KV) and
 * publishes it with Normal flags. When any input is analog-null, or KV is zero or within ±1e-34 of
 * it, it publishes 0 flagged BadTime instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc ELECTRIC_AMPS_FROM_MW_MVAR_KV (AMPC)
    /// Electric Amps from MW, MVAR, and KV.
    /// </summary>
    [Description("Prirero SCADA Calc ELECTRIC_AMPS_FROM_MW_MVAR_KV (AMPC): Electric Amps from MW, MVAR, and KV.")]
    public class ElectricAmpsFromMwMvarKv : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["AMPC"];
        public override int MinimumArgumentCount => 4;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, [
                new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "MW",   "MW"),
                new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "MVAR", "MVAR"),
                new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "KV",   "KV"),
                new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "amps", "AMP"),
            ]);
        }


        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            MeasurementKey mwKey   = InputMeasurementKeys[0];
            MeasurementKey mvarKey = InputMeasurementKeys[1];
            MeasurementKey kvKey   = InputMeasurementKeys[2];

            double amps;
            MeasurementStateFlags outFlags;

            // Any single null input makes the whole result 0 with BadTime; values are read from
            // LatestMeasurements only after this check passes.
            if (IsAnalogNull(mwKey) || IsAnalogNull(mvarKey) || IsAnalogNull(kvKey))
            {
                amps = 0.0D;
                outFlags = MeasurementStateFlags.BadTime;
            }
            else
            {
                double mw   = LatestMeasurements[mwKey];
                double mvar = LatestMeasurements[mvarKey];
                double kv   = LatestMeasurements[kvKey];

                // The band check also rejects denormal-sized KV values that would produce a huge
                // or infinite current.
                if (kv == 0.0D || (kv > -1e-34 && kv < 1e-34))
                {
                    amps = 0.0D;
                    outFlags = MeasurementStateFlags.BadTime;
                }
                else
                {
                    // Apparent power from the power triangle; for example MW = 30 and MVAR = 40
                    // give 50.
                    double mva = Math.Sqrt(mw * mw + mvar * mvar);
                    // Continuing the example, 1000·50 / (√3·115 KV) is about 50000 / 199.19,
                    // roughly 251.0 amps.
                    amps = 1000.0D * mva / (SCADAHelpers.SquareRootOf3 * kv);
                    outFlags = MeasurementStateFlags.Normal;
                }
            }

            PublishResult(amps, outFlags);
        }
    }
}
