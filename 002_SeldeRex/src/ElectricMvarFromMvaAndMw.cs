/*
 * Recovers MVAR from MVA and MW inputs by taking the square root of the difference of their
 * squares, the reverse of the MW-and-MVAR-to-MVA calculation. Only a magnitude is produced, so the
 * output is never negative. A pair whose difference is negative is published as 0.0 flagged
 * BadData. A valid result carries the combined state flags of both inputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex;

/// <summary>
/// MVAR from MVA and MW.
/// Legacy: SQRT(C(1)^2 - C(2)^2), multiplier=-1, offset=-1
/// </summary>
[Description("Prirero SCADA Calc ELECTRIC_MVA_FROM_MW_AND_MVAR (MVAR): MVAR from MVA and MW (inverse direction).")]
public class ElectricMvarFromMvaAndMw : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames { get; } = ["MVAR"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) => Validate(populatedSlotCount,
    [
        new ArgumentSlot(1, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "MVA", "MVA"),
        new ArgumentSlot(2, SlotDirection.Input,  SignalType.CALC, SlotArityRole.Fixed, "MW", "MW"),
        new ArgumentSlot(3, SlotDirection.Output, SignalType.CALC, SlotArityRole.Fixed, "MVAR", "MVAR"),
    ]);

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey mvaKey = InputMeasurementKeys[0];
        MeasurementKey mwKey = InputMeasurementKeys[1];

        double mva = GetValue(mvaKey);
        double mw = GetValue(mwKey);

        // MVAR = sqrt(MVA^2 - MW^2) (zero flagged as bad data if negative)
        double sumOfSquares = (mva * mva) - (mw * mw);

        // This happens when MW exceeds MVA in magnitude, e.g. MVA 40 and MW 50 give 1600 − 2500 =
        // −900; Math.Sqrt would return NaN, so zero with BadData is published and the pass returns
        // early.
        if (sumOfSquares < 0.0)
        {
            PublishResult(0.0, MeasurementStateFlags.BadData);
            return;
        }

        double mvar = Math.Sqrt(sumOfSquares);

        // OR-ing the flags carries any condition set on either input onto the output; e.g. MVA 50
        // and MW 30 yield 40 with both inputs' flags merged.
        MeasurementStateFlags stateFlags = GetStateFlags(mvaKey) | GetStateFlags(mwKey);

        PublishResult(mvar, stateFlags);
    }
}
