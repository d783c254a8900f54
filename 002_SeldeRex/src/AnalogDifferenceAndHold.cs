/*
 * Publishes the change in an analog sample since the previous accepted sample. The previous sample
 * and its flags are kept in fields that are persisted and restored by Initialize. A garbage,
 * suspect or null sample publishes 0 with BadTime and leaves the kept sample untouched. On the
 * first usable sample with nothing kept, the second input can seed the previous value. Without a
 * usable seed, the sample itself becomes the previous value and 0 with BadTime is published.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>
/// Analog difference and hold.
/// ARG1 = value to difference against previous ARG1..; ARG2 = previous stored value ARG1..; ARG3 = most recent difference.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_DIFFERENCE_AND_HOLD (SCDF): ARG3 = ARG1 - prev(ARG1); retained-state diff.")]
public class AnalogDifferenceAndHold : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["SCDF"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "sample", "SMP"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "previous", "PRV"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "difference", "DIF"),
        ]);

    // Persistence
    private double m_previous;
    private bool m_hasPrevious;
    private MeasurementStateFlags m_previousFlags;

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        if (HasPersistedValue("m_previous"))
        {
            m_previous = GetPersistedValue("m_previous", SCADAHelpers.AnalogNullSentinel);
            m_previousFlags = (MeasurementStateFlags)(uint)GetPersistedValue("m_previousFlags", 0d);
            m_hasPrevious = true;
        }
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        var sampleKey = InputMeasurementKeys[0];
        var previousKey = InputMeasurementKeys[1];

        // Rejected samples are never stored, so the next good sample is differenced against the
        // last good one.
        if (IsQualityGarbage(sampleKey) || IsQualitySuspect(sampleKey) || IsAnalogNull(sampleKey))
        {
            PublishResult(0d, MeasurementStateFlags.BadTime);
            return;
        }

        double sample = GetValue(sampleKey);
        var sampleFlags = GetStateFlags(sampleKey);

        if (!m_hasPrevious)
        {
            // Start-up: optional ARG2 seed.
            if (HasLatestMeasurement(previousKey)
                && !IsQualityGarbage(previousKey)
                && !IsAnalogNull(previousKey))
            {
                m_previous = GetValue(previousKey);
                m_previousFlags = GetStateFlags(previousKey);
                m_hasPrevious = true;
            }
            else
            {
                // Storing the sample here gives the next sample a real difference. For example,
                // samples 10 then 13 publish 0 with BadTime, then 3.
                m_previous = sample;
                m_previousFlags = sampleFlags;
                m_hasPrevious = true;
                PersistPrevious();
                PublishResult(0d, MeasurementStateFlags.BadTime);
                return;
            }
        }


        // Worked example: a seed of 100 from ARG2 and a sample of 104 give a diff of 4, flagged
        // with the OR of the sample and seed flags; the sample then replaces the seed.
        double diff = sample - m_previous;
        var diffFlags = sampleFlags | m_previousFlags;

        m_previous = sample;
        m_previousFlags = sampleFlags;
        PersistPrevious();

        PublishResult(diff, diffFlags);
    }

    /// <summary>
    /// Value and flags are written together so that Initialize restores a matching pair.
    /// </summary>
    private void PersistPrevious()
    {
        SetPersistedValue("m_previous", m_previous);
        SetPersistedValue("m_previousFlags", (uint)m_previousFlags);
    }
}
