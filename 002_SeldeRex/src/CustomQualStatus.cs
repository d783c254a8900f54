/*
 * Publishes a digital alarm that is raised when none of the digital inputs currently has good
 * quality. It runs on each processed batch and looks only at the quality of the latest input
 * values, not at the batch contents. The output is always flagged Normal.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc CUSTOM_QUAL_STATUS (PQUA)
    /// Partial RTU Fail - raises alarm when all inputs are bad quality.
    /// </summary>
    [Description("Prirero SCADA Calc CUSTOM_QUAL_STATUS (PQUA): Partial RTU Fail - raises alarm when all inputs are bad quality.")]
    public class CustomQualStatus : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["PQUA"];
        public override int MinimumArgumentCount => 2;
        public override int MaximumArgumentCount => int.MaxValue;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];
            // Every slot except the last is a repeatable status input numbered from 1; the final
            // slot is the single alarm output, so a layout of 4 slots has 3 inputs.
            for (int i = 0; i < populatedSlotCount - 1; i++)
                slots[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "input_status", "IN");
            slots[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "alarm", "ALM");
            return slots;
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            // BAD if no input has good quality.
            bool allBad = !InputMeasurementKeys.Any(IsQualityGood);
            PublishResult(SCADAHelpers.BuildStatus(allBad, false), MeasurementStateFlags.Normal);
        }
    }
}
