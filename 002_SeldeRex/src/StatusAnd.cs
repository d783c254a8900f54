namespace SeldeRex;

using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

/// <summary>
/// Logical AND of status of input measurements.
/// </summary>
/// <remarks>
/// 
/// <para>
/// Operands (counts from 2): L1 StatusPointType 2, L2 StatusPointType 2, ...
/// </para>
/// 
/// <para>
/// Outputs (counts from 1): 1 StatusPointType 2
/// </para>
/// 
/// </remarks>
[Description("Northwind SCADA Calc STATUS_AND (MAND): Logical AND of status inputs.")]
public class StatusAnd : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => [ "MAND" ];
    public override int MinimumArgumentCount => 2;

    public override int MaximumArgumentCount => int.MaxValue;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // The last slot is the single output, and every slot before it is an operand. For example,
        // 4 slots give 3 DIGI inputs followed by 1 DIGI output.
        int inputCount = populatedSlotCount - 1;
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        for (int i = 0; i < inputCount; i++)
        {
            // Every operand shares CIM slot 1 as a repeatable role. Only the output uses slot 2.
            layout[i] = new ArgumentSlot(
                CIMSlot: 1,
                Direction: SlotDirection.Input,
                SignalType: SignalType.DIGI,
                Arity: SlotArityRole.Repeatable,
                RoleName: "operand",
                ShortToken: "AND");
        }

        layout[populatedSlotCount - 1] = new ArgumentSlot(
            CIMSlot: 2,
            Direction: SlotDirection.Output,
            SignalType: SignalType.DIGI,
            Arity: SlotArityRole.Fixed,
            RoleName: "result",
            ShortToken: "OUT");

        return layout;
    }

    private bool m_isThreeState;

    /// <summary>
    /// Initializes <see cref="StatusAnd"/>.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // Three-state mode is decided once, from the output's metadata. Changing the description
        // later has no effect until Initialize runs again.
        m_isThreeState = IsConcatenatedMeasurement(OutputMeasurements[0].Key);
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // The result starts true and any operand without the S bit clears it, so an empty input
        // set would give true. Initialize requires at least one operand.
        bool result = true;
        // In two-state mode the X bit starts false and stays false, so the output never reports
        // open.
        bool xBit = m_isThreeState;

        // Every configured input is read from the latest cache, not only the ones in this batch.
        // Inputs with no data read as 0, which clears both bits.
        foreach (MeasurementKey key in InputMeasurementKeys)
        {
            ushort inputStatus = GetStatus(key);

            if (!SCADAHelpers.HasSBit(inputStatus))
                result = false;

            // 3-state STATUS_AND (MAND): open iff all operands open — both operands
            // must be "open" (2) for the output to also be "open" (2).
            if (m_isThreeState && !SCADAHelpers.HasXBit(inputStatus))
                xBit = false;
        }

        PublishResult(SCADAHelpers.BuildStatus(result, xBit));
    }
}
