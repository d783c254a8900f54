/*
 * Computes apparent power as the vector magnitude of the MW and MVAR inputs, read in slot order
 * through the base class's GetValue, and publishes it once per processing pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex;

/// <summary>
/// MVA from MW and MVAR.
/// Legacy: SQRT(C(1)^2 + C(2)^2)
/// </summary>
[Description("Prirero SCADA Calc ELECTRIC_MVA_FROM_MW_AND_MVAR (MVA,MVA1,MVA4): MVA from MW and MVAR (forward direction).")]
public class ElectricMvaFromMwAndMvar : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames { get; } = ["MVA", "MVA1", "MVA4"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "MW", "MW"),
        new ArgumentSlot(2, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "MVAR", "MVAR"),
        new ArgumentSlot(3, SlotDirection.Output, SignalType.CALC, SlotArityRole.Fixed, "MVA", "MVA"),
    ]);

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Example: 30 MW and 40 MVAR give sqrt(900 + 1600) = 50 MVA; squaring makes the result
        // non-negative, so the sign of either input does not carry through.
        double mw = GetValue(InputMeasurementKeys[0]);
        double mvar = GetValue(InputMeasurementKeys[1]);

        // MVA = sqrt(MW^2 + MVAR^2)
        double mva = Math.Sqrt(mw * mw + mvar * mvar);

        PublishResult(mva);
    }
}
