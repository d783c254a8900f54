using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>
/// ANALOG_SUBTRACT (SUB, SUBAC, SUBC, CSBC, CSBA, CSUB).
/// ARG1 (Minuend) and ARG2..ARGn-1 (Subtrahends) are Input (Analog, no ParameterType).
/// ARGn (Difference) is Output (Analog, no ParameterType).
/// </summary>
[Description("Contoso SCADA Calc ANALOG_SUBTRACT (SUB,SUBAC,SUBC,CSBC,CSBA,CSUB): Analog subtract calculation.")]
public class AnalogSubtract : SCADACalcBase
{
    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames =>
    [
        "SUB", "SUBAC", "SUBC", "CSBC", "CSBA", "CSUB"
    ];

    /// <summary>
    /// Gets the minimum number of arguments (2 inputs + 1 output = 3).
    /// </summary>
    public override int MinimumArgumentCount => 3;

    /// <summary>
    /// Gets the maximum number of arguments (variable number of subtrahends).
    /// </summary>
    public override int MaximumArgumentCount => int.MaxValue;

    /// <summary>
    /// Gets a value indicating whether the variable input arguments are commutative
    /// (the subtrahends are a repeatable set which could appear in any order).
    /// SUBTRACT must NOT opt into sorting because re-ordering would change its result.
    /// </summary>
    public override bool CommutativeVariableInputs => false;

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1 (Minuend) and ARG2..ARGn-1 (Subtrahends) are Input (Analog); ARGn is Output (Analog).
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // With 4 populated slots, CIM slot 1 is the minuend, CIM slots 2 and 3 are subtrahends and
        // CIM slot 4 is the difference. The minuend is Distinguished so it is never grouped with
        // the repeatable subtrahends.
        ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];

        // ARG1 is Input (Analog) (the Minuend), distinguished from the repeatable Subtrahends.
        slots[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Distinguished, "minuend", "MIN");

        // ARG2..ARGn-1 are Input (Analog) (the Subtrahends).
        for (int slot = 2; slot < populatedSlotCount; slot++)
            slots[slot - 1] = new ArgumentSlot(slot, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "subtrahend", "SUB");

        // ARGn is Output (Analog), always the last slot (CIMSlot == populatedSlotCount).
        slots[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "difference", "DIF");

        return slots;
    }

    /// <summary>
    /// Processes the incoming measurements: subtracts each subtrahend input from the minuend (ARG1)
    /// and publishes the difference.
    /// </summary>
    /// <param name="measurements">The incoming measurements, already filtered to known input measurement keys.</param>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // This relies on the input keys keeping slot order, with index 0 as the minuend. Inputs
        // 100, 30 and 20 give 50. If keys were reordered, a subtrahend would become the minuend
        // and the result would change.
        double diff = GetValue(InputMeasurementKeys[0]);

        // Subtract all subtrahend inputs from the minuend (ARG1).
        for (int i = 1; i < InputMeasurementKeys.Length; i++)
            diff -= GetValue(InputMeasurementKeys[i]);

        // The difference is published on every call; there is no quality or null handling at this
        // level.
        PublishResult(diff);
    }
}
