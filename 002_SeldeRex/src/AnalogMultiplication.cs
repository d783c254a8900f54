using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>
/// ANALOG_MULTIPLICATION (CMLC, MULC, MULT, MULX).
/// ARG1..ARGn-1 are the analog factor inputs (IN), all of which are multiplied together.
/// ARGn is the product output (OUT). Null input factors are skipped (treated as 1,
/// the multiplicative identity).
/// </summary>
[Description("Contoso SCADA Calc ANALOG_MULTIPLICATION (CMLC,MULC,MULT,MULX): Analog multiplication calculation.")]
public class AnalogMultiplication : SCADACalcBase
{
    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames =>
    [
        "CMLC", "MULC", "MULT", "MULX"
    ];

    /// <summary>
    /// Gets the minimum number of arguments (1 input + 1 output = 2).
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <summary>
    /// Gets the maximum number of arguments (variable number of extra analog factors).
    /// </summary>
    public override int MaximumArgumentCount => int.MaxValue;

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1..ARGn-1 are Input (Analog) factors; ARGn is Output (Analog), always the last slot.
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // With 4 populated slots, CIM slots 1 to 3 are factors and CIM slot 4 is the product. The
        // output is always the last array entry.
        ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];

        // ARG1..ARGn-1 are Input (Analog).
        for (int slot = 1; slot < populatedSlotCount; slot++)
            slots[slot - 1] = new ArgumentSlot(slot, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "factor", "MUL");

        // ARGn is Output (Analog), always the last slot (CIMSlot == populatedSlotCount).
        slots[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "product", "PRD");

        return slots;
    }

    /// <summary>
    /// Processes the incoming measurements: multiplies all analog factor inputs together and
    /// publishes the product. Null inputs are skipped (treated as 1, the multiplicative identity).
    /// </summary>
    /// <param name="measurements">The incoming measurements, already filtered to known input measurement keys.</param>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Starting at 1 means that if every factor is null, the published product is 1.0.
        double product = 1.0D;

        foreach (MeasurementKey key in InputMeasurementKeys)
        {
            // A null factor is left out rather than zeroing the product. Factors 2, null and 3
            // give 6.
            if (IsAnalogNull(key))
                continue;

            // The latest value is used directly, with no quality check on the factor.
            product *= LatestMeasurements[key];
        }

        PublishResult(product);
    }
}
