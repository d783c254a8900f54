using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using static SeldeRex.SCADAHelpers;

namespace SeldeRex;

/// <summary>
/// ANALOG_RUNNING_MAXIMUM (MAX).
/// Fixed arguments: ARG1 (Value, IN), ARG2 (Max, OUT).
/// The running maximum is updated whenever the value is greater than the stored maximum,
/// and persisted in the Metadata table.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_RUNNING_MAXIMUM (MAX): Running maximum of input value.")]
public class AnalogRunningMaximum : SCADACalcBase
{
    /// <summary>
    /// The extreme starting value never shows through, because m_hasValue is false until the first
    /// good value replaces it.
    /// </summary>
    private double m_max = double.MinValue;
    private MeasurementStateFlags m_maxFlags = MeasurementStateFlags.BadData;
    private bool m_hasValue;

    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["MAX"];

    /// <summary>
    /// Gets the minimum number of arguments (1 input + 1 output = 2).
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1 value=Input (Analog), ARG2 max=Output (Analog).
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "value", "VAL"),
        new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "max",   "MAX")
    ]);

    /// <summary>
    /// Restores the persisted running maximum and its quality flags from metadata, if previously persisted.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // Restore the persisted running maximum and its flags from metadata, if previously persisted.
        if (!HasPersistedValue(nameof(m_max)))
            return;

        m_max = GetPersistedValue(nameof(m_max), AnalogNullSentinel);
        // The flags are stored as uint and cast back, so after a restart the held maximum is
        // republished with the quality of the sample that set it.
        m_maxFlags = (MeasurementStateFlags)(uint)GetPersistedValue(nameof(m_maxFlags));
        m_hasValue = true;
    }

    /// <summary>
    /// Processes the incoming measurements: updates the running maximum if the new value exceeds
    /// the current maximum, and publishes the running maximum.
    /// </summary>
    /// <param name="measurements">The incoming measurements, already filtered to known input measurement keys.</param>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey key = InputMeasurementKeys[0];

        // If the input quality is bad or null, mark the running max's quality as bad too.
        if (IsQualityGarbage(key) || IsAnalogNull(key))
        {
            // The held maximum is republished with BadTime added, but the stored flags are left
            // untouched, so the next good publish carries no BadTime. Before any good value,
            // nothing is published.
            if (m_hasValue)
                PublishResult(m_max, m_maxFlags | MeasurementStateFlags.BadTime);
            return;
        }

        double value = GetValue(key);
        MeasurementStateFlags valueFlags = GetStateFlags(key);

        // The comparison is strict, so a tie keeps the original flags. With a max of 50 held, a
        // new 50 changes nothing.
        if (!m_hasValue || value > m_max)
        {
            m_max = value;
            m_maxFlags = valueFlags;
            m_hasValue = true;

            // State is persisted only when the maximum changes, not on every sample.
            SetPersistedValue(nameof(m_max), m_max);
            SetPersistedValue(nameof(m_maxFlags), (uint)m_maxFlags);
        }

        PublishResult(m_max, m_maxFlags);
    }
}
