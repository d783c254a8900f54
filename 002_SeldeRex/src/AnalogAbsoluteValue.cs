using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using static System.Math;

namespace SeldeRex;

/// <summary>
/// Analog absolute value operation.
/// 1 analog input in, 1 analog output out.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_ABSOLUTE_VALUE (ABS): Analog absolute value calculation.")]
public class AnalogAbsoluteValue : SCADACalcBase
{
    /// <summary>
    /// Gets the recognized process targets in the order given.
    /// </summary>
    public override IReadOnlyList<string> EMSNames => ["ABS"];

    /// <summary>
    /// Gets the minimum number of calc argument slots (1 input, 1 output).
    /// </summary>
    public override int MinimumArgumentCount => 2;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "input", "IN"),
            new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "result", "OUT"),
        ]);

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Input: [30A] ARG2 = | ARG1 |
        double result = Abs(GetValue(InputMeasurementKeys[0]));
        // Publishes the bare value without flags, so the output's quality does not follow the
        // input's. The sign of NaN or infinity is dropped, but NaN passes through unchanged.
        PublishResult(result);
    }
}
