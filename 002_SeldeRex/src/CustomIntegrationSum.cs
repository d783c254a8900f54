/*
 * Accumulates a running sum and sample count from one analog input, driven by arriving
 * measurements. A digital reset-trigger input clears the accumulators. Each batch is first scanned
 * to see whether a nonzero reset and a sample are present. The reset is applied before the sample,
 * and either step publishes the current count and sum. The accumulators and a sticky union of
 * sample state flags live in three fields. They are written to persisted storage after every
 * change and restored in Initialize, so they carry over between instances.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc CUSTOM_INTEGRATION_SUM (VSUM, ISUM)
    /// Integration sum accumulator with reset-trigger input.
    /// </summary>
    [Description("Prirero SCADA Calc CUSTOM_INTEGRATION_SUM (VSUM,ISUM): Integration sum accumulator with reset-trigger input.")]
    public class CustomIntegrationSum : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["VSUM", "ISUM"];
        public override int MinimumArgumentCount => 3;
        public override int MaximumArgumentCount => 3;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            return Validate(populatedSlotCount, [
                new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "sample", "SMP"),
                new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "count",  "CNT"),
                new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "sum",    "SUM"),
            ]);
        }
        
        public override IReadOnlyList<AdditionalParameter> AdditionalParameters => [
            new(ResetTriggerName, SlotDirection.Input, SignalType.DIGI, 3),
        ];


        /// <summary>
        /// Shared constant for the reset input's name, also used in the additional-parameter
        /// declaration above.
        /// </summary>
        internal const string ResetTriggerName = "reset_trigger";

        private double m_sum;
        private double m_count;
        /// <summary>
        /// Sticky OR of every accepted sample's state flags since the last reset, so one flagged
        /// sample keeps marking the sum until the next reset.
        /// </summary>
        private MeasurementStateFlags m_sumFlags;

        public override void Initialize()
        {
            base.Initialize();
            // Restore accumulator state persisted by a prior service instance.
            if (HasPersistedValue("m_sum"))
            {
                // Restoration is gated only on the "m_sum" key; m_count and m_sumFlags fall back
                // to 0 if they were never written.
                m_sum = GetPersistedValue("m_sum", default(double));
                m_count = GetPersistedValue("m_count", default(double));
                // Flags are persisted as a double holding a uint and converted back through uint
                // here, reversing the cast in PersistState.
                m_sumFlags = (MeasurementStateFlags)(uint)GetPersistedValue("m_sumFlags", default(double));
            }
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            // Reuses the batch when it already is a list; otherwise it copies it into a List.
            if (measurements is not IList<IMeasurement> measurementList)
            {
                // A collection expression targeting IList<T> creates a List<T>, which is what
                // makes the cast to List<IMeasurement> on the next line valid.
                measurementList = [];
                ((List<IMeasurement>)measurementList).AddRange(measurements);
            }

            // INPUTS[0] = sample, INPUTS[1] = reset_trigger
            MeasurementKey resetTriggerKey = InputMeasurementKeys[1];
            MeasurementKey sampleKey       = InputMeasurementKeys[0];

            bool resetInBatch  = false;
            bool sampleInBatch = false;

            foreach (IMeasurement item in measurementList)
            {
                if (item.Key == resetTriggerKey)
                {
                    // Any nonzero reset value counts, and several reset measurements in one batch
                    // act as one reset; a reset value of 0 is ignored.
                    if (item.AdjustedValue != 0.0D)
                        resetInBatch = true;
                }
                else if (item.Key == sampleKey)
                    sampleInBatch = true;
            }

            // Reset → result = (CNT=0, SUM=0).
            if (resetInBatch)
            {
                // Clearing before the sample is handled means a sample in the same batch starts
                // the new accumulation: with sum 10 and count 2, a batch with a reset and a sample
                // of 4 publishes (0, 0) and then (1, 4).
                m_sum      = 0.0D;
                m_count    = 0.0D;
                m_sumFlags = MeasurementStateFlags.Normal;
                PersistState();
                PublishResults([m_count, m_sum], MeasurementStateFlags.Normal);
            }

            // Process the sample only when it arrived in this batch.
            if (!sampleInBatch)
                return;

            // Bad or suspect sample: publish the accumulated values unchanged
            // without adding the sample.
            if (IsQualityGarbage(sampleKey) || IsQualitySuspect(sampleKey))
            {
                // The sample is neither added nor counted, but the unchanged totals are still
                // republished with BadTime.
                PublishResults([m_count, m_sum], MeasurementStateFlags.BadTime);
                return;
            }

            m_sum     += GetValue(sampleKey);
            m_count   += 1.0D;
            // Merges this sample's flags into the sticky set before persisting, so the restored
            // flags match what is published.
            m_sumFlags |= GetStateFlags(sampleKey);
            PersistState();

            // The count is published with null flags, and the sum with the accumulated flags minus
            // the unreasonable-value bits.
            PublishResults([
                (m_count, null),
                (m_sum,   m_sumFlags & ~SCADAHelpers.UnreasonableMask),
            ]);
        }

        /// <summary>
        /// Called after each reset and each accepted sample so that persisted state never lags the
        /// published totals.
        /// </summary>
        private void PersistState()
        {
            SetPersistedValue("m_sum",      m_sum);
            SetPersistedValue("m_count",    m_count);
            SetPersistedValue("m_sumFlags", (uint)m_sumFlags);
        }
    }
}
