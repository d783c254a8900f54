/*
 * Publishes the largest of three phase analog inputs, carrying the flags of the input that won.
 * The last maximum and its flags are kept in fields, persisted after each new maximum and restored
 * by Initialize. If any phase is old, telemetry-failed or garbage quality, no new maximum is
 * computed. In that case the kept value is republished with BadTime added, or nothing is published
 * when none is kept.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Maximum analog value across 3 phases.
// 3 analog inputs in, 1 analog output out.
[Description("Contoso SCADA Calc ANALOG_MAXIMUM_ACROSS_PHASES (AMPS): Maximum analog across 3 phases.")]
public class AnalogMaximumAcrossPhases : SCADACalcBase
{
    // Persistence
    private double m_previousMax;
    /// <summary>
    /// Starts as BadData and is replaced by the winning phase's flags on each update.
    /// </summary>
    private MeasurementStateFlags m_previousFlags = MeasurementStateFlags.BadData;
    private bool m_hasPreviousMax;

    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["AMPS"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 4;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "phaseA", "PHA"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "phaseB", "PHB"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "phaseC", "PHC"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "max", "MAX"),
        ]);

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        if (HasPersistedValue("m_previousMax"))
        {
            m_previousMax = GetPersistedValue("m_previousMax", SCADAHelpers.AnalogNullSentinel);
            m_previousFlags = (MeasurementStateFlags)(uint)GetPersistedValue("m_previousFlags", 0d);
            m_hasPreviousMax = true;
        }
    }

    // Input: [28A]
    // ARG4 = MAX(ARG1:3)
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        var key1 = InputMeasurementKeys[0];
        var key2 = InputMeasurementKeys[1];
        var key3 = InputMeasurementKeys[2];

        bool hasSrc1 = HasLatestMeasurement(key1);
        bool hasSrc2 = HasLatestMeasurement(key2);
        bool hasSrc3 = HasLatestMeasurement(key3);

        // Flags are gathered before the quality check; a phase with no latest measurement gets
        // BadData.
        var src1Flags = hasSrc1 ? GetStateFlags(key1) : MeasurementStateFlags.BadData;
        var src2Flags = hasSrc2 ? GetStateFlags(key2) : MeasurementStateFlags.BadData;
        var src3Flags = hasSrc3 ? GetStateFlags(key3) : MeasurementStateFlags.BadData;

        // A single bad phase blocks the new maximum; the other two phases are not compared on
        // their own.
        if (IsOld(key1) || IsTelemetryFailed(key1) || IsQualityGarbage(key1)
            || IsOld(key2) || IsTelemetryFailed(key2) || IsQualityGarbage(key2)
            || IsOld(key3) || IsTelemetryFailed(key3) || IsQualityGarbage(key3))
        {
            if (m_hasPreviousMax)
            {
                PublishResult(m_previousMax, m_previousFlags | MeasurementStateFlags.BadTime);
            }
            // When nothing has been kept, this return leaves the output unpublished for this pass.
            return;
        }

        // Values are read straight from LatestMeasurements here, not through GetValue.
        double source1 = LatestMeasurements[key1];
        double source2 = LatestMeasurements[key2];
        double source3 = LatestMeasurements[key3];

        double newMax;
        MeasurementStateFlags newFlags;

        // Ties go to the earlier phase: A beats B or C when equal, and B beats C. For example,
        // A=5, B=7, C=7 fails the first test, then B >= C holds, so B wins with B's flags.
        if (source1 >= source2)
        {
            if (source1 >= source3)
            {
                newMax = source1;
                newFlags = src1Flags;
            }
            else
            {
                newMax = source3;
                newFlags = src3Flags;
            }
        }
        else if (source2 >= source3)
        {
            newMax = source2;
            newFlags = src2Flags;
        }
        else
        {
            newMax = source3;
            newFlags = src3Flags;
        }

        m_previousMax = newMax;
        m_previousFlags = newFlags;
        m_hasPreviousMax = true;

        // Persisted after every new maximum, so after a restart this value can be republished if
        // the first pass is blocked.
        SetPersistedValue("m_previousMax", m_previousMax);
        SetPersistedValue("m_previousFlags", (uint)m_previousFlags);

        PublishResult(newMax, newFlags);
    }
}
