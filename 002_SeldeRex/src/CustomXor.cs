/*
 * Publishes a digital status that is true when the inputs' S bits are mixed, meaning at least one
 * is set and at least one is clear. Initialize decides once whether the output is three-state,
 * from whether the output key is a concatenated measurement. In that mode, a second status bit is
 * set when the inputs' X bits are also mixed. Each batch rescans the status of every input and
 * publishes one value flagged Normal.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc CUSTOM_XOR (VXOR)
    /// True when inputs contain at least one true AND at least one false.
    /// </summary>
    [Description("Prirero SCADA Calc CUSTOM_XOR (VXOR): True when inputs contain at least one true AND at least one false.")]
    public class CustomXor : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["VXOR"];
        public override int MinimumArgumentCount => 3;
        /// <summary>
        /// The three-argument minimum means at least two inputs plus the output, the fewest for a
        /// mixed result to be possible.
        /// </summary>
        public override int MaximumArgumentCount => int.MaxValue;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];
            for (int i = 0; i < populatedSlotCount - 1; i++)
                slots[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "input_status", "IN");
            slots[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "xor", "XOR");
            return slots;
        }


        /// <summary>
        /// Fixed at initialization from the output key, so changing the output type requires
        /// re-initializing.
        /// </summary>
        private bool m_isThreeState;

        public override void Initialize()
        {
            base.Initialize();
            // Requires at least one output measurement to be configured before this runs.
            m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            bool hasTrue = false;
            bool hasFalse = false;
            bool status1 = false;
            bool status2 = false;

            foreach (MeasurementKey key in InputMeasurementKeys)
            {
                // Each input's S bit sorts it into the true or false side; for example S bits 1,
                // 0, 1 set both flags and give xorValue = true, while 1, 1, 1 give false.
                ushort statusValue = GetStatus(key);

                if (SCADAHelpers.HasSBit(statusValue))
                    hasTrue = true;
                else
                    hasFalse = true;

                if (m_isThreeState)
                {
                    // X bits are tracked only in three-state mode, so status stays false otherwise
                    // even if X bits differ.
                    if (SCADAHelpers.HasXBit(statusValue))
                        status1 = true;
                    else
                        status2 = true;
                }
            }

            bool xorValue = hasTrue && hasFalse;
            bool status = m_isThreeState && status1 && status2;
            PublishResult(SCADAHelpers.BuildStatus(xorValue, status), MeasurementStateFlags.Normal);
        }
    }
}
