/*
 * Drives a digital output with hysteresis: it turns on when the value reaches the threshold and
 * turns off only once the value falls below the threshold minus the deadband. Between those levels
 * it holds its last state. That state lives in m_outputState. Initialize restores it from
 * persisted storage when a saved value exists, and processing writes it back only when it changes,
 * so the latch carries across restarts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc CSTATUS_GREATER_THAN_OR_EQUAL_DB => AGEA/AGEC
//     3-input driving STATUS_GREATER_THAN_OR_EQUAL_DB, manual page 77.
//     If ARG1 >= ARG2 the output is/becomes true. If ARG1 < ARG2 - ARG3 the output is/becomes false.
//     Else the output is unchanged.

/// <summary>
/// Prirero SCADA Calc CSTATUS_GREATER_THAN_OR_EQUAL_DB (AGEA,AGEC): Analog compare with deadband producing status output.
/// </summary>
[Description("Prirero SCADA Calc CSTATUS_GREATER_THAN_OR_EQUAL_DB (AGEA,AGEC): Analog compare with deadband producing status output.")]
public class StatusGreaterThanOrEqualDb : SCADACalcBase
{
    #region [ Constants ]

    /// <summary>
    /// Three inputs plus one output.
    /// </summary>
    private const int TotalSlots = 4;

    #endregion

    #region [ Members ]

    /// <summary>
    /// Stays false until the threshold is first reached, unless a persisted value restores it.
    /// </summary>
    private bool m_outputState;

    #endregion

    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["AGEA", "AGEC"];

    /// <inheritdoc cref="SCADACalcBase.MinimumArgumentCount" />
    public override int MinimumArgumentCount => TotalSlots;

    /// <inheritdoc cref="SCADACalcBase.CommutativeVariableInputs" />
    public override bool CommutativeVariableInputs => false;

    #endregion

    #region [ Methods ]

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        return Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "value", "IN"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "threshold", "GTE"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "deadband", "DB"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
        ]);
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // The persistence key is the field's name through nameof, so renaming the field would
        // change the key and lose the saved state.
        if (HasPersistedValue(nameof(m_outputState)))
            m_outputState = GetPersistedStatus(nameof(m_outputState), 0) != 0;
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        double sample = GetValue(InputMeasurementKeys[0]);
        double threshold = GetValue(InputMeasurementKeys[1]);
        double dbval = GetValue(InputMeasurementKeys[2]);
        bool priorState = m_outputState;

        // Example with threshold 100 and deadband 5: 100 sets true, 97 leaves the state unchanged,
        // and 94.9 clears it. A deadband of 0 leaves no hold band.
        if (sample >= threshold)
            m_outputState = true;
        else if (sample < threshold - dbval)
            m_outputState = false;

        // Persisting only on a transition avoids a write on every pass while the state holds.
        if (m_outputState != priorState)
            SetPersistedStatus(nameof(m_outputState), (ushort)(m_outputState ? 1 : 0));

        // The published X bit is always false for this calc.
        PublishResult(SCADAHelpers.BuildStatus(m_outputState, false));
    }

    #endregion
}
