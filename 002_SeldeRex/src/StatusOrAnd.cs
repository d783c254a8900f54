/*
 * Computes (first OR second) AND third over the S bits of three digital inputs and publishes the
 * result as one status. When the output is a concatenated measurement, it applies the same
 * expression to the X bits. Initialize must run first so that m_isThreeState reflects the output
 * key. Each pass reads the latest status of all three inputs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc STATUS_OR_AND => ORAD
//     3-input driving calc, manual page 61.
//     (ARG1 OR ARG2) AND ARG3.

/// <summary>
/// Prirero SCADA Calc STATUS_OR_AND (ORAD): (Input1 OR Input2) AND Input3.
/// </summary>
[Description("Prirero SCADA Calc STATUS_OR_AND (ORAD): (Input1 OR Input2) AND Input3.")]
public class StatusOrAnd : SCADACalcBase
{
    #region [ Constants ]

    /// <summary>
    /// Three inputs and one output; this value is also MinimumArgumentCount.
    /// </summary>
    private const int TotalSlots = 4;

    #endregion

    #region [ Members ]

    /// <summary>
    /// Gates the X bit expression; while false, the published X bit is always false.
    /// </summary>
    private bool m_isThreeState;

    #endregion

    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["ORAD"];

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
            new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "OR"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "OR"),
            new ArgumentSlot(3, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "operand", "AND"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
        ]);
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // Only the first output key is checked to choose three-state mode.
        m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        ushort arg1Status = GetStatus(InputMeasurementKeys[0]);
        ushort arg2Status = GetStatus(InputMeasurementKeys[1]);
        ushort arg3Status = GetStatus(InputMeasurementKeys[2]);

        // Example: first clear, second set and third set gives true; with the third clear, the
        // result is false whatever the first two hold.
        bool output = (SCADAHelpers.HasSBit(arg1Status) || SCADAHelpers.HasSBit(arg2Status)) && SCADAHelpers.HasSBit(arg3Status);
        // The X bits are combined separately from the S bits, so a true S result can pair with a
        // false X result.
        bool outputExtended = m_isThreeState && (SCADAHelpers.HasXBit(arg1Status) || SCADAHelpers.HasXBit(arg2Status)) && SCADAHelpers.HasXBit(arg3Status);
        PublishResult(SCADAHelpers.BuildStatus(output, outputExtended));
    }

    #endregion
}
