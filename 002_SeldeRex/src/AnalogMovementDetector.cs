using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using static SeldeRex.SCADAHelpers;

namespace SeldeRex;

/// <summary>
/// ANALOG_MOVEMENT_DETECTOR (MVMT).
/// Fixed arguments: ARG1 sample (IN), ARG2 movement status (OUT) ON/OFF,
/// ARG3 amount-of-movement (tolerance/threshold), ARG4 initial previous sample value.
/// Emits 1 (ON) when |ARG1 - previous ARG1| &gt;= ARG3, else 0 (OFF).
/// The very first sample seeds the previous value and is published as OFF (0).
/// State (previous sample + status) is persisted in the Metadata table.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_MOVEMENT_DETECTOR (MVMT): ARG2=1 if |ARG1 - prev(ARG1)| >= ARG3 threshold, else 0.")]
public class AnalogMovementDetector : SCADACalcBase
{
    /// <summary>
    /// Meaningful only while m_hasPrevious is true; before that the field holds no sample.
    /// </summary>
    private double m_previous;
    private bool m_hasPrevious;
    private bool m_lastStatus;

    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["MVMT"];

    /// <summary>
    /// Gets the minimum number of arguments (3 input + 1 output = 4 fixed).
    /// </summary>
    public override int MinimumArgumentCount => 4;

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1 sample=Input (Analog), ARG2 movement=Output (Status, no ParameterType),
    /// ARG3 threshold=Input (Analog), ARG4 previous=Input (Analog).
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "sample",    "SMP"),
        new ArgumentSlot(2, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "movement",  "MVT"),
        new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "threshold", "TOL"),
        new ArgumentSlot(4, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "previous",  "PRV")
    ]);

    /// <summary>
    /// Restores the previous sample value and last movement status from metadata, if previously persisted.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // Restore previous sample value and last movement status from metadata, if previously persisted.
        if (!HasPersistedValue(nameof(m_previous)))
            return;

        m_previous = GetPersistedValue(nameof(m_previous), AnalogNullSentinel);
        m_lastStatus = GetPersistedStatus(nameof(m_lastStatus)) != 0;
        // Marking the previous value as present makes the first sample after a restart get
        // compared, not reseeded as OFF.
        m_hasPrevious = true;
    }

    /// <summary>
    /// Processes the incoming measurements: detects whether the sample moved more than the
    /// threshold compared to the previous sample value, and publishes the result.
    /// </summary>
    /// <param name="measurements">The incoming measurements, already filtered to known input measurement keys.</param>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Input keys follow the input slot order, so index 0 is the sample (ARG1) and index 1 the
        // threshold (ARG3).
        MeasurementKey sampleKey = InputMeasurementKeys[0];
        MeasurementKey thresholdKey = InputMeasurementKeys[1];

        // On bad sample quality neither the previous value nor the status changes, so the next
        // good sample is compared against the last good one. Before any good sample nothing is
        // published.
        if (IsQualityGarbage(sampleKey))
        {
            // Preserve the last known good movement status on bad quality.
            if (m_hasPrevious)
                PublishResult(BuildStatus(m_lastStatus), MeasurementStateFlags.BadTime);
            return;
        }

        double sample = GetValue(sampleKey);
        // Only the sample's quality gates the calc; the threshold is used as read.
        double threshold = GetValue(thresholdKey);

        // First sample: seed previous value and publish OFF.
        if (!m_hasPrevious)
        {
            m_previous = sample;
            m_hasPrevious = true;
            m_lastStatus = false;

            PersistState();

            PublishResult(BuildStatus(false));
            return;
        }

        // A change that meets or exceeds the tolerance indicates movement.
        bool moved = Math.Abs(sample - m_previous) >= threshold;

        // With previous 10.0 and threshold 2.5, a sample of 12.5 gives ON (the difference equals
        // the threshold) and 12.4 gives OFF. The previous value advances on every good sample, so
        // slow drift that stays under the threshold per step never reads as movement.
        m_lastStatus = moved;
        m_previous = sample;

        PersistState();

        PublishResult(BuildStatus(moved));
    }

    /// <summary>
    /// Persists the previous sample value and the last movement status to metadata.
    /// </summary>
    private void PersistState()
    {
        // Status is stored as 0 or 1, matching the "!= 0" test used when it is restored.
        SetPersistedValue(nameof(m_previous), m_previous);
        SetPersistedStatus(nameof(m_lastStatus), (ushort)(m_lastStatus ? 1 : 0));
    }
}
