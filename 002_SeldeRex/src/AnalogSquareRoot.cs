using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>
/// ANALOG_SQUARE_ROOT (SQRT).
/// Fixed arguments: ARG1 input (IN)/PARMIN1, ARG2 output (OUT)/PARMOUT1.
/// Computes the square root of the input. A negative or missing input
/// returns 0 and the result flagged as bad quality.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_SQUARE_ROOT (SQRT): Analog square root calculation.")]
public class AnalogSquareRoot : SCADACalcBase
{
    /// <summary>
    /// Gets the EMS calc name(s) for this calc type.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["SQRT"];

    /// <summary>
    /// Gets the minimum number of arguments (1 input + 1 output = 2).
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <summary>
    /// Maps the populated slot count to (CIMSlot, Direction, Role) assignments.
    /// ARG1 (input) = Input (Analog), ARG2 (result) = Output (Analog).
    /// </summary>
    /// <param name="populatedSlotCount">Number of argument strings in the CalculateStatus message.</param>
    /// <returns>The validated argument slot layout.</returns>
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "input",  "IN"),
        new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "result", "OUT")
    ]);

    /// <summary>
    /// Processes the incoming measurements: computes the square root of the input, or returns 0 with a bad
    /// quality flag if the input is negative or missing.
    /// </summary>
    /// <param name="measurements">The incoming measurements, already filtered to known input measurement keys.</param>
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey key = InputMeasurementKeys[0];

        // Check for a missing or negative input.
        bool hasValue = HasLatestMeasurement(key);
        // The 0 substituted for a missing input is never rooted; the hasValue test below routes
        // that case to the bad result.
        double input = hasValue ? LatestMeasurements[key] : 0;

        double result;
        MeasurementStateFlags flags;

        // Math.Sqrt of a negative number returns NaN, so negatives publish 0 with BadTime instead.
        // For example, 16 gives 4 (Normal) and -4 gives 0 (BadTime). An input of exactly 0 also
        // yields 0, but Normal, so only the flags tell the two apart.
        if (!hasValue || input < 0)
        {
            result = 0;
            flags = MeasurementStateFlags.BadTime;
        }
        else
        {
            result = Math.Sqrt(input);
            // The result is Normal whatever quality flags the input carried.
            flags = MeasurementStateFlags.Normal;
        }

        PublishResult(result, flags);
    }
}
