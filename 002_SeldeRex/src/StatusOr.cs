using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc STATUS_OR => MOR
//     N-input driving OR, manual pages 61/131.
//     The output's TRUE bit is set if any input has TRUE.
//     The output's PU bit is set if any input has PU.

/// <summary>
/// Prirero SCADA Calc STATUS_OR (MOR): Logical OR of status inputs.
/// </summary>
[Description("Prirero SCADA Calc STATUS_OR (MOR): Logical OR of status inputs.")]
public class StatusOr : SCADACalcBase
{
    #region [ Members ]

    /// <summary>
    /// Set when the output key is concatenated; this turns on OR-ing of the X bits.
    /// </summary>
    private bool m_isThreeState;

    #endregion

    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["MOR"];

    /// <inheritdoc cref="SCADACalcBase.MinimumArgumentCount" />
    public override int MinimumArgumentCount => 2;

    /// <inheritdoc cref="SCADACalcBase.MaximumArgumentCount" />
    public override int MaximumArgumentCount => int.MaxValue;

    #endregion

    #region [ Methods ]

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // The last slot is the output and every slot before it is an OR input, so with 4 slots
        // there are 3 inputs.
        int inputCount = populatedSlotCount - 1;
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        for (int i = 0; i < inputCount; i++)
            layout[i] = new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "operand", "OR");

        layout[populatedSlotCount - 1] = new ArgumentSlot(2, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT");

        return layout;
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Both flags start false, so an input set with no S bits gives false.
        bool output = false;
        bool outputExtended = false;

        foreach (MeasurementKey inputMeasurementKey in InputMeasurementKeys)
        {
            ushort inputStatus = GetStatus(inputMeasurementKey);

            if (SCADAHelpers.HasSBit(inputStatus))
                output = true;

            // X bits are OR-ed only for three-state outputs, matching the other gates.
            if (m_isThreeState && SCADAHelpers.HasXBit(inputStatus))
                outputExtended = true;
        }

        PublishResult(SCADAHelpers.BuildStatus(output, outputExtended));
    }

    #endregion
}
