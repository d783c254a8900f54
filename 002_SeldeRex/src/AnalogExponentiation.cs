/*
 * Raises the first analog input to the power of the second with Math.Pow and publishes the result
 * through the single-argument PublishResult. Because order matters, CommutativeVariableInputs is
 * false and the base slot is marked Distinguished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using static System.Math;

namespace SeldeRex;

/// <summary>
/// Analog exponentiation operation.
/// 2 analog inputs in, 1 analog output out.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_EXPONENTIATION (EXP): Analog exponentiation calculation.")]
public class AnalogExponentiation : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["EXP"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override bool CommutativeVariableInputs => false;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Distinguished, "base", "BAS"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "exponent", "EXP"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "result", "OUT"),
        ]);

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Math.Pow results pass through unchanged, for example Pow(2, 3) = 8, Pow(-8, 0.5) = NaN
        // and Pow(0, -1) = positive infinity. Nothing filters these values before they are
        // published.
        double result = Pow(GetValue(InputMeasurementKeys[0]), GetValue(InputMeasurementKeys[1]));
        PublishResult(result);
    }
}
