using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using static SeldeRex.SCADAHelpers;

namespace SeldeRex;

/// <summary>
/// ANALOG_STATUS_POINT_COUNTER (SCNT).
/// Fixed arguments: ARG1 status in1 (IN), ARG2 count (OUT).
/// Counts the inputs whose most recent status is set TRUE. Inputs are the calc's full
/// set of remote status points; the latest value per input is taken from the
/// latest-measurement map.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_STATUS_POINT_COUNTER (SCNT): Counts status points that are set TRUE.")]
public class AnalogStatusPointCounter : SCADACalcBase
{
    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["SCNT"];

    /// <summary>
    /// Gets the minimum number of arguments (2 for a single input + 1 output).
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <summary>
    /// Gets the maximum number of arguments (unbounded variable number of input status points).
    /// </summary>
    public override int MaximumArgumentCount => int.MaxValue;

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1..ARGn-1 are remote status Input points (Status); ARGn is the Output (Analog).
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // ARG1..ARGn-1 are the remote status Input points.
        int inputCount = populatedSlotCount - 1;
        // Every status input reuses CIM slot 1 and the output uses CIM slot 2, however many inputs
        // there are.
        ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];

        // With 5 populated slots there are 4 status inputs at array positions 0 to 3, and the
        // count output is at position 4.
        for (int slot = 0; slot < inputCount; slot++)
            slots[slot] = new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "status", "STS");

        // ARGn is the Output (Analog).
        slots[populatedSlotCount - 1] = new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "count", "CNT");

        return slots;
    }

    /// <summary>
    /// Processes the incoming measurements: counts the inputs whose most recent status is set TRUE
    /// and publishes the count.
    /// </summary>
    /// <param name="measurements">The incoming measurements, already filtered to known input measurement keys.</param>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Count the inputs whose status is set TRUE for the Analog output ARGn.
        double count = 0;

        foreach (MeasurementKey key in InputMeasurementKeys)
        {
            // Only the latest status of each input counts. Three inputs with the S bit set on two
            // of them publish 2.0.
            if (HasSBit(GetStatus(key)))
                count++;
        }

        // The count is published on every call, including when it is 0.
        PublishResult(count);
    }
}
