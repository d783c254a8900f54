/*
 * Adds up every analog input for which IsAnalogNull is false and publishes the total as the single
 * output. The argument layout is sized to the populated slot count. It puts one fixed addend
 * first, then any number of repeatable addends, and the sum last, so the output is always the
 * final slot.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Analog addition operation.
// 2 - N analog inputs in, 1 analog output out.
[Description("Contoso SCADA Calc ANALOG_ADD (ADD,ADDC,ADDT,CADD,CNTADD): Analog add calculation.")]
public class AnalogAdd : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => ["ADD", "ADDC", "ADDT", "CADD", "CNTADD"];

    public override int MinimumArgumentCount => 2;
    public override int MaximumArgumentCount => int.MaxValue;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // Counts the slots left after the first addend and the output. For example, 5 populated
        // slots give 3 repeatable addends at array positions 1 to 3, with the sum at position 4.
        int repeatable = populatedSlotCount - 2;
        var slots = new ArgumentSlot[populatedSlotCount];
        slots[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "addend", "ADD");
        for (int i = 0; i < repeatable; i++)
            slots[1 + i] = new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "addend", "ADD");
        slots[populatedSlotCount - 1] = new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "sum", "SUM");
        return slots;
    }

    // Input: [28] ARG3 = ARG1 + ARG2 + ... + ARGN
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // If every input is null, the Where yields nothing and Sum returns 0, so 0 is published.
        double result = InputMeasurementKeys.Where(key => !IsAnalogNull(key)).Sum(GetValue);
        PublishResult(result);
    }
}
