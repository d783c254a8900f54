using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc STATUS_SR_FLIP_FLOP => VPFF
//     2-input driving Set Reset Flip Flop, manual page 131.
//     Reset = ARG2 (takes priority), Set = ARG1 and not ARG2,
//     otherwise hold prior latched state.

/// <summary>
/// Prirero SCADA Calc STATUS_SR_FLIP_FLOP (VPFF): Set-Reset latch. ARG1 sets, ARG2 resets, latch otherwise.
/// </summary>
[Description("Prirero SCADA Calc STATUS_SR_FLIP_FLOP (VPFF): Set-Reset latch. ARG1 sets, ARG2 resets, latch otherwise.")]
public class StatusSrFlipFlop : SCADACalcBase
{
    #region [ Constants ]

    private const int TotalSlots = 3;

    #endregion

    #region [ Members ]

    /// <summary>
    /// The latch state lives across runs and across restarts by way of persisted status.
    /// </summary>
    private bool m_latched;

    #endregion

    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["VPFF"];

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
            new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "set", "SET"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "reset", "RST"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
        ]);
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        if (HasPersistedValue(nameof(m_latched)))
            m_latched = GetPersistedStatus(nameof(m_latched), 0) != 0;
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey setKey = InputMeasurementKeys[0];
        MeasurementKey resetKey = InputMeasurementKeys[1];

        // An input of garbage quality counts as inactive, so bad data can neither set nor reset
        // the latch.
        bool setActive = !IsQualityGarbage(setKey) && GetValue(setKey) != 0.0D;
        bool resetActive = !IsQualityGarbage(resetKey) && GetValue(resetKey) != 0.0D;

        bool priorLatched = m_latched;

        // Reset wins when both inputs are active.
        if (resetActive)
            m_latched = false;
        else if (setActive)
            m_latched = true;

        // Storage is written only on a transition.
        if (m_latched != priorLatched)
            SetPersistedStatus(nameof(m_latched), (ushort)(m_latched ? 1 : 0));

        PublishResult(SCADAHelpers.BuildStatus(m_latched, false));
    }

    #endregion
}
