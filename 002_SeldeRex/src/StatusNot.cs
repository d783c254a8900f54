using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc STATUS_NOT => NOT
//     1-input semi-driving STATUS_NOT, manual page 59.
//     The output is the logical NOT of the input.

/// <summary>
/// Prirero SCADA Calc STATUS_NOT (NOT): Logical NOT of a status input.
/// </summary>
[Description("Prirero SCADA Calc STATUS_NOT (NOT): Logical NOT of a status input.")]
public class StatusNot : SCADACalcBase
{
    #region [ Constants ]

    /// <summary>
    /// One DIGI input and one DIGI output.
    /// </summary>
    private const int TotalSlots = 2;

    #endregion

    #region [ Members ]

    private bool m_isThreeState;

    #endregion

    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["NOT"];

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
            new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "NOT"),
            new ArgumentSlot(2, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
        ]);
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // Extended inversion is done only for concatenated outputs; otherwise the X bit stays
        // false.
        m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        ushort inputStatus = GetStatus(InputMeasurementKeys[0]);

        // Both bits are inverted on their own, so a three-state input with S and X clear gives an
        // output with both bits set.
        bool output = !SCADAHelpers.HasSBit(inputStatus);
        bool outputExtended = m_isThreeState && !SCADAHelpers.HasXBit(inputStatus);
        PublishResult(SCADAHelpers.BuildStatus(output, outputExtended));
    }

    #endregion
}
