/*
 * Divides the first analog input by the second and publishes the quotient. A divisor within 1e-34
 * of zero yields 0 with BadTime instead of a division. Any other divisor yields the quotient
 * flagged Normal, whatever the inputs' own flags are.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>
/// Analog division operation.
/// 2 analog inputs in, 1 analog output out.
/// </summary>
[Description("Contoso SCADA Calc ANALOG_DIVISION (DIV,DIVC): Analog division calculation.")]
public class AnalogDivision : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["DIV", "DIVC"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override bool CommutativeVariableInputs => false;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Distinguished, "dividend", "DVD"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "divisor", "DVS"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "quotient", "QOT"),
        ]);

    // Input: [31] ARG3 = ARG1 / ARG2
    // Exception: If ARG2 == 0, then ARG3 = 0, BadTime flag
    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // No quality or presence check is made on either input before dividing.
        double dividend = GetValue(InputMeasurementKeys[0]);
        double divisor = GetValue(InputMeasurementKeys[1]);
        double quotient;
        MeasurementStateFlags flags;

        // The interval is open, so a divisor of exactly 1e-34 still divides. For example, 4 / 2
        // publishes 2 with Normal, while 4 / 1e-35 publishes 0 with BadTime.
        if (divisor > -1e-34 && divisor < 1e-34)
        {
            quotient = 0.0;
            flags = MeasurementStateFlags.BadTime;
        }
        else
        {
            quotient = dividend / divisor;
            // Normal replaces the inputs' flags rather than combining them, so input quality does
            // not reach the quotient.
            flags = MeasurementStateFlags.Normal;
        }

        PublishResult(quotient, flags);
    }
}
