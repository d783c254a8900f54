using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using static SeldeRex.SCADAHelpers;

namespace SeldeRex;

/// <summary>
/// ANALOG_RUNNING_MINIMUM (MIN).
/// Fixed arguments: ARG1 (Value, IN), ARG2 (Min, OUT).
/// The running minimum is updated whenever the value is less than the stored minimum,
/// and persisted in the Metadata table.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_RUNNING_MINIMUM (MIN): Running minimum of input value.")]
public class AnalogRunningMinimum : SCADACalcBase
{
    /// <summary>
    /// The extreme starting value never shows through, because m_hasValue is false until the first
    /// good value replaces it.
    /// </summary>
    private double m_min = double.MaxValue;
    private MeasurementStateFlags m_minFlags = MeasurementStateFlags.BadData;
    private bool m_hasValue;

    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["MIN"];

    /// <summary>
    /// Gets the minimum number of arguments (1 input + 1 output = 2).
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1 value=Input (Analog), ARG2 min=Output (Analog).
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "value", "VAL"),
        new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "min",   "MIN")
    ]);

    /// <summary>
    /// Restores the persisted running minimum and its quality flags from metadata, if previously persisted.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // Restore the persisted running minimum and its flags from metadata, if previously persisted.
        if (!HasPersistedValue(nameof(m_min)))
            return;

        m_min = GetPersistedValue(nameof(m_min), AnalogNullSentinel);
        // The flags are stored as uint and cast back, so after a restart the held minimum is
        // republished with the quality of the sample that set it.
        m_minFlags = (MeasurementStateFlags)(uint)GetPersistedValue(nameof(m_minFlags));
        m_hasValue = true;
    }

    /// <summary>
    /// Processes the incoming measurements: updates the running minimum if the new value is less than
    /// the current minimum, and publishes the running minimum.
    /// </summary>
    /// <param name="measurements">The incoming measurements, already filtered to known input measurement keys.</param>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey key = InputMeasurementKeys[0];

        // If the input quality is bad or null, mark the running min's quality as bad too.
        if (IsQualityGarbage(key) || IsAnalogNull(key))
        {
            // The held minimum is republished with BadTime added, but the stored flags are left
            // untouched, so the next good publish carries no BadTime. Before any good value,
            // nothing is published.
            if (m_hasValue)
                PublishResult(m_min, m_minFlags | MeasurementStateFlags.BadTime);
            return;
        }

        double value = GetValue(key);
        MeasurementStateFlags valueFlags = GetStateFlags(key);

        // The comparison is strict, so a tie keeps the original flags. With a min of 5 held, a new
        // 5 changes nothing.
        if (!m_hasValue || value < m_min)
        {
            m_min = value;
            m_minFlags = valueFlags;
            m_hasValue = true;

            // State is persisted only when the minimum changes, not on every sample.
            SetPersistedValue(nameof(m_min), m_min);
            SetPersistedValue(nameof(m_minFlags), (uint)m_minFlags);
        }

        PublishResult(m_min, m_minFlags);
    }
}
