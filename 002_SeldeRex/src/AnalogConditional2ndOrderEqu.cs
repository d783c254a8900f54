using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Conditional 2nd order equation.
// ARG1 = coefficient, ARG2 = value to square, ARG3 = control (S-bit=run), ARG4 = result
[Description("Contoso SCADA Calc ANALOG_CONDITIONAL_2ND_ORDER_EQU (CCLC): Conditional 2nd order equation.")]
public class AnalogConditional2ndOrderEqu : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["CCLC"];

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
    /// The flags start as BadData, so a hold with no prior value never looks good.
    /// </summary>
    private MeasurementStateFlags m_previousFlags = MeasurementStateFlags.BadData;
    private bool m_hasPrevious;

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        if (HasPersistedValue("m_previousValue"))
        {
            // The persisted flags are stored as a uint inside a double, so they are cast back
            // through uint. The -1e34 default is only used if the key is missing.
            m_previousValue = GetPersistedValue("m_previousValue", SCADAHelpers.AnalogNullSentinel);
            m_previousFlags = (MeasurementStateFlags)(uint)GetPersistedValue("m_previousFlags", 0d);
            m_hasPrevious = true;
        }
    }

    // Input: [30C]
    // IF ARG3 has an “S” (run) in second digit:
    //   ARG4 = ARG2 * ARG1^2
    // ELSE (“N” in second digit)
    //   ARG4 = 0
    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        var coeffKey = InputMeasurementKeys[0];
        var valueKey = InputMeasurementKeys[1];
        var switchKey = InputMeasurementKeys[2];

        bool hasCoeff = HasLatestMeasurement(coeffKey);
        bool hasValue = HasLatestMeasurement(valueKey);
        bool hasSwitch = HasLatestMeasurement(switchKey);

        // A bad quality switch/control input means the substation CPU is failing, need to hold previous ARG4 (Holds or PublishResult)
        if (IsQualityGarbage(switchKey))
        {
            // If the switch quality is bad, nothing is recomputed, and the previous ARG4 is
            // republished with BadTime added.
            PublishHold();
            return;
        }

        if (SCADAHelpers.HasSBit(GetStatus(switchKey)))
        {
            // The analog inputs are only checked in run mode. In stop mode the output is 0 no
            // matter what their quality is.
            if (IsQualityGarbage(coeffKey) || IsQualityGarbage(valueKey))
            {
                // Bad quality coefficient or second-order value inputs, causes hold on previous value
                PublishHold();
                return;
            }

            // Run: ARG4 = ARG2 * ARG1^2
            double coeff = GetValue(coeffKey);
            double value = GetValue(valueKey);
            var flags = (hasCoeff ? GetStateFlags(coeffKey) : MeasurementStateFlags.BadData)
                      | (hasValue ? GetStateFlags(valueKey) : MeasurementStateFlags.BadData)
                      | (hasSwitch ? GetStateFlags(switchKey) : MeasurementStateFlags.BadData);

            // The result is ARG2 times ARG1 squared, so the coefficient's sign drops out. For
            // example, coeff -3 and value 2 give 18.
            UpdateHold(value * coeff * coeff, flags);
            PublishResult(m_previousValue, flags);
            return;
        }

        // Don't run: ARG4 = 0
        var holdFlags = hasSwitch ? GetStateFlags(switchKey) : MeasurementStateFlags.BadData;
        // Stop mode also updates the hold, so a later hold publishes 0 rather than an older run
        // value.
        UpdateHold(0d, holdFlags);
        PublishResult(0d, holdFlags);
    }

    // Unconditionally update retained state
    private void UpdateHold(double value, MeasurementStateFlags flags)
    {
        // The new value is persisted on every evaluation so that a restart resumes from the last
        // published value.
        m_previousValue = value;
        m_previousFlags = flags;
        m_hasPrevious = true;

        SetPersistedValue("m_previousValue", m_previousValue);
        SetPersistedValue("m_previousFlags", (uint)m_previousFlags);
    }

    // Hold last value
    private void PublishHold()
    {
        if (m_hasPrevious)
        {
            PublishResult(m_previousValue, m_previousFlags | MeasurementStateFlags.BadTime);
        }
        else
        {
            // If no value has ever been retained, including after a restart with nothing
            // persisted, the hold publishes 0 with BadTime.
            PublishResult(0d, MeasurementStateFlags.BadTime);
        }
    }
}
