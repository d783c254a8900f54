using System.ComponentModel;
using Gemstone.Numeric.EE;

namespace SeldeRex;

/// <summary>
/// ANALOG_OES (OES, CES).
/// ARG1: sum output (OUT) - Analog, no ParameterType.
/// ARG2...ARGn: addend inputs (IN) - Analog, no ParameterType.
/// Delegates to <see cref="AnalogAdd"/>, differing only in the argument layout:
/// OES/CES lists the sum output (OUT) first and then the repeatable addends.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_OES (OES,CES): Analog OES calculation.")]
public class AnalogOes : AnalogAdd
{
    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames =>
    [
        "OES", "CES"
    ];

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1 is Output (Analog) (the sum), always the first slot.
    /// ARG2..ARGn are Input (Analog) (the addends, 1..N).
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // Every slot after the first is an addend. With 4 populated slots this gives one sum
        // output followed by three addends. Only the layout differs from AnalogAdd; the summation
        // itself is inherited.
        int inputCount = populatedSlotCount - 1;
        ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];

        // ARG1 is Output (Analog) (the sum), always the first slot.
        slots[0] = new ArgumentSlot(1, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "sum", "SUM");

        // ARG2..ARGn are Input (Analog) (the addends, 1..N).
        for (int slot = 0; slot < inputCount; slot++)
            slots[1 + slot] = new ArgumentSlot(2 + slot, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "addend", "ADD");

        return slots;
    }
}
