/*
 * Computes a digital status that is true when the first input's S bit is set and the second
 * input's S bit is clear. When the output is a concatenated measurement, it applies the same test
 * to the X bits. Initialize records whether the output is concatenated in m_isThreeState, so it
 * has to run before OnProcessMeasurements. Each pass reads the latest status of both inputs and
 * publishes one combined status.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc STATUS_AND_NOT => ADNT
//     2-input driving AND-NOT calc, manual page 57.
//     ARG1 AND (NOT ARG2) produces status output.

/// <summary>
/// Prirero SCADA Calc STATUS_AND_NOT (ADNT): Input1 AND NOT Input2.
/// </summary>
[Description("Prirero SCADA Calc STATUS_AND_NOT (ADNT): Input1 AND NOT Input2.")]
public class StatusAndNot : SCADACalcBase
{
    #region [ Constants ]

    /// <summary>
    /// Two inputs and one output; this value also serves as MinimumArgumentCount.
    /// </summary>
    private const int TotalSlots = 3;

    #endregion

    #region [ Members ]

    /// <summary>
    /// Set once in Initialize and read on every pass; while false, the published X bit stays false
    /// whatever the inputs hold.
    /// </summary>
    private bool m_isThreeState;

    #endregion

    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["ADNT"];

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
            new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "AND"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "NOT"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
        ]);
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // Only the first output key decides the three-state mode.
        m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        ushort arg1Status = GetStatus(InputMeasurementKeys[0]);
        ushort arg2Status = GetStatus(InputMeasurementKeys[1]);

        // Example: first S set and second S clear gives true; if both are set, the result is
        // false.
        bool output = SCADAHelpers.HasSBit(arg1Status) && !SCADAHelpers.HasSBit(arg2Status);
        // The extended result needs the first X bit set and the second X bit clear, and applies
        // only in three-state mode.
        bool outputExtended = m_isThreeState && SCADAHelpers.HasXBit(arg1Status) && !SCADAHelpers.HasXBit(arg2Status);
        PublishResult(SCADAHelpers.BuildStatus(output, outputExtended));
    }

    #endregion
}
