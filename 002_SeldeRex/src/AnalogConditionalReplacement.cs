/*
 * Passes one of two analog inputs through to the output, chosen by the S bit of a digital switch
 * input: when the bit is set the first input is used, otherwise the second. The chosen value and
 * its flags are kept in fields and persisted, so after a restart Initialize restores them and the
 * last result can be republished. When the switch or the selected input has garbage quality,
 * PublishHold republishes the kept value with BadTime added, or 0 with BadTime if nothing has been
 * kept yet.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>
/// Conditional analog replacement.
/// ARG1 = analog value 1, ARG2 = analog value 2, ARG3 = control, ARG4 = result.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_CONDITIONAL_REPLACEMENT (CREP,CRPA): Conditional analog replacement based on status.")]
public class AnalogConditionalReplacement : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["CREP", "CRPA"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 4;

    /// <inheritdoc />
    public override bool CommutativeVariableInputs => false;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "analog1", "A1"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "analog2", "A2"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "switch", "SW"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "result", "OUT"),
        ]);

    // Persistence
    private double m_previousValue;
    /// <summary>
    /// Starts as BadData. It is only read once m_hasPrevious is true, which a restore or a
    /// successful selection sets.
    /// </summary>
    private MeasurementStateFlags m_previousFlags = MeasurementStateFlags.BadData;
    private bool m_hasPrevious;

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // Only the value key decides whether to restore. If the flags key is absent, its 0d
        // default is cast through uint to MeasurementStateFlags.
        if (HasPersistedValue("m_previousValue"))
        {
            m_previousValue = GetPersistedValue("m_previousValue", SCADAHelpers.AnalogNullSentinel);
            m_previousFlags = (MeasurementStateFlags)(uint)GetPersistedValue("m_previousFlags", 0d);
            m_hasPrevious = true;
        }
    }

    // IF ARG3 has an “S” in second digit, ARG4 = ARG1.
    // ELSE ARG4 = ARG2.
    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        var key1 = InputMeasurementKeys[0];
        var key2 = InputMeasurementKeys[1];
        var switchKey = InputMeasurementKeys[2];

        bool hasAnalog1 = HasLatestMeasurement(key1);
        bool hasAnalog2 = HasLatestMeasurement(key2);
        bool hasSwitch = HasLatestMeasurement(switchKey);

        // Switch quality is checked before its status is read, because a garbage switch leaves no
        // basis for choosing an input.
        if (IsQualityGarbage(switchKey))
        {
            PublishHold();
            return;
        }

        // S-bit selects ARG1; otherwise ARG2.
        bool sBit = SCADAHelpers.HasSBit(GetStatus(switchKey));
        var selectedKey = sBit ? key1 : key2;
        bool hasSelected = sBit ? hasAnalog1 : hasAnalog2;

        // Only the selected input's quality matters here, so a garbage input that is not selected
        // does not stop the output.
        if (IsQualityGarbage(selectedKey))
        {
            PublishHold();
            return;
        }

        // Result flags are the OR of the selected input's flags and the switch's flags; either one
        // lacking a latest measurement adds BadData.
        var flags =
            (hasSelected ? GetStateFlags(selectedKey) : MeasurementStateFlags.BadData)
            | (hasSwitch ? GetStateFlags(switchKey) : MeasurementStateFlags.BadData);

        double value = GetValue(selectedKey);

        // Update hold
        m_previousValue = value;
        m_previousFlags = flags;
        m_hasPrevious = true;

        // Value and flags are persisted together on every successful selection, so a restart
        // restores the exact last output.
        SetPersistedValue("m_previousValue", m_previousValue);
        SetPersistedValue("m_previousFlags", (uint)m_previousFlags);

        PublishResult(value, flags);
    }

    private void PublishHold()
    {
        if (m_hasPrevious)
        {
            PublishResult(m_previousValue, m_previousFlags | MeasurementStateFlags.BadTime);
        }
        else
        {
            // With nothing kept, for example on a fresh start with nothing persisted, 0 is
            // published with BadTime rather than skipping the output.
            PublishResult(0d, MeasurementStateFlags.BadTime);
        }
    }
}
