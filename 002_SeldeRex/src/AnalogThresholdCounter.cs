using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>
/// ANALOG_THRESHOLD_COUNTER (TCNT).
/// ARG1..ARGn-2 are the analog values (IN), ARGn-1 is the threshold (IN) and
/// ARGn is the count output (OUT). Each value is compared against the threshold;
/// values strictly greater than the threshold are counted.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_THRESHOLD_COUNTER (TCNT): Counts analog inputs exceeding a threshold.")]
public class AnalogThresholdCounter : SCADACalcBase
{
    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["TCNT"];

    /// <summary>
    /// Gets the minimum number of arguments (1 value + 1 threshold + 1 output = 3).
    /// </summary>
    public override int MinimumArgumentCount => 3;

    /// <summary>
    /// Gets the maximum number of arguments (variable number of extra analog values).
    /// </summary>
    public override int MaximumArgumentCount => int.MaxValue;

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1..ARGn-2 are Input (Analog); ARGn-1 is the Input threshold (Analog); ARGn is the Output (Analog).
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // With 5 populated slots, CIM slots 1 to 3 are values, CIM slot 4 is the threshold and CIM
        // slot 5 is the count. At the minimum of 3 slots there is exactly one value.
        ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];

        // ARG1..ARGn-2 are Input (Analog); ARGn-1 is the Input threshold (Analog).
        for (int slot = 1; slot < populatedSlotCount - 1; slot++)
            slots[slot - 1] = new ArgumentSlot(slot, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "value", "VAL");

        slots[populatedSlotCount - 2] = new ArgumentSlot(populatedSlotCount - 1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "threshold", "TOL");

        // ARGn is the Output (Analog), always the last slot (CIMSlot == populatedSlotCount).
        slots[populatedSlotCount - 1] = new ArgumentSlot(populatedSlotCount, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "count", "CNT");

        return slots;
    }

    /// <summary>
    /// Processes the incoming measurements: counts the analog value inputs (ARG1..ARGn-2) strictly greater
    /// than the threshold (ARGn-1), and publishes the tally.
    /// </summary>
    /// <param name="measurements">The incoming measurements, already filtered to known input measurement keys.</param>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // The last input is the threshold (TOL) used to count the other values.
        int inputCount = InputMeasurementKeys.Length;
        // The threshold must be the last input key, which holds only while the input keys follow
        // slot order.
        int thresholdIndex = inputCount - 1;
        double threshold = GetValue(InputMeasurementKeys[thresholdIndex]);
        // The count is kept as a double because it is published as an analog value.
        double count = 0;

        // Ignore the threshold slot (the last input), count only the value slots.
        for (int i = 0; i < thresholdIndex; i++)
        {
            double value = GetValue(InputMeasurementKeys[i]);

            // The comparison is strict, so a value equal to the threshold is not counted. With a
            // threshold of 10, values 9, 10 and 11 give a count of 1.
            if (value > threshold)
                count++;
        }

        PublishResult(count);
    }
}
