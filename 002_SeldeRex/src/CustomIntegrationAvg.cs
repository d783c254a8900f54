/*
 * Averages a sum and a count that arrive as inputs, on a fixed schedule rather than on each new
 * measurement. On each tick it publishes two values: the average and a digital reset trigger. The
 * inputs are read in a set order: a garbage-quality gate on sum and count, then a zero-count and
 * minimum-samples gate, then the division. Both gates publish two zeros flagged BadTime, so the
 * trigger is raised only when an average is actually published. The sum/count inputs and the
 * reset_trigger output match the count and sum outputs and reset_trigger input that
 * CustomIntegrationSum declares.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc CUSTOM_INTEGRATION_AVG (VAVG)
    /// Integration average with minimum-samples gate and reset-trigger output to zero
    /// paired sum/count.
    /// </summary>
    [Description("Prirero SCADA Calc CUSTOM_INTEGRATION_AVG (VAVG): Integration average with minimum-samples gate and reset-trigger output to zero paired sum/count.")]
    public class CustomIntegrationAvg : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["VAVG"];
        public override int MinimumArgumentCount => 4;
        public override int MaximumArgumentCount => 4;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, [
                new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "sum",             "SUM"),
                new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "count",           "CNT"),
                new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "minimum_samples", "MIN"),
                new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "average",         "AVG"),
            ]);
        }
        
        public override IReadOnlyList<AdditionalParameter> AdditionalParameters => [
            new("reset_trigger", SlotDirection.Output, SignalType.DIGI, 1),
        ];


        public override void Initialize()
        {
            EvaluationMode = EvaluationMode.Scheduled;
            // Sets the schedule period before base initialization runs, since Initialize here only
            // fixes the evaluation mode and interval.
            ScheduleInterval = 60000;
            base.Initialize();
        }

        protected override void OnProcessScheduledEvent()
        {
            MeasurementKey sumKey   = InputMeasurementKeys[0];
            MeasurementKey countKey = InputMeasurementKeys[1];

            // Presence is sampled before the quality gate and used only later to pick output
            // flags; a missing input contributes BadData instead of its own state flags.
            bool sumPresent   = HasLatestMeasurement(sumKey);
            bool countPresent = HasLatestMeasurement(countKey);

            if (IsQualityGarbage(sumKey) || IsQualityGarbage(countKey))
            {
                // A two-element zero array clears both the average and the reset-trigger output,
                // so no reset is signalled for bad inputs.
                PublishResults(new double[2], MeasurementStateFlags.BadTime);
                return;
            }

            double sum = GetValue(sumKey);
            double cnt = GetValue(countKey);
            // The cast truncates toward zero, so a configured minimum of 2.9 behaves as 2.
            int minSamples = (int)GetValue(InputMeasurementKeys[2]);

            // Zero output when
            //   count is zero within ±1e-34
            //   OR count < MinimumSamples
            // Otherwise AVG = sum / count.
            if ((cnt > -1e-34 && cnt < 1e-34) || cnt < minSamples)
            {
                // For example, with cnt = 1 and minSamples = 2 this branch publishes (0, 0) with
                // BadTime; with cnt = 0 it does so regardless of the minimum, which keeps the
                // division below from running on a zero count.
                PublishResults(new double[2], MeasurementStateFlags.BadTime);
                return;
            }
            // For example, sum = 150 and cnt = 3 with minSamples = 2 passes both gates and gives
            // avg = 50.
            double avg = sum / cnt;

            // Output flags: state flags of present inputs, bad data for missing ones.
            MeasurementStateFlags outFlags =
                  (sumPresent   ? GetStateFlags(sumKey)   : MeasurementStateFlags.BadData)
                | (countPresent ? GetStateFlags(countKey) : MeasurementStateFlags.BadData);

            // Second output raises the reset trigger.
            PublishResults([
                (avg,                                      outFlags),
                (SCADAHelpers.BuildStatus(true, false), null),
            ]);
        }
    }
}
