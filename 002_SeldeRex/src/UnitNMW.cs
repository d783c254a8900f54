using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc UNIT_N_MW => CUNITNMW
//     2-input driving UNIT_N_MW, manual page 116
//     ARG1 = MW of plant total
//     ARG2 = MW of the output of the total
//     The pattern is ARG1, N(ARG2), N(ARG3), N(OUTPUT)
//     Each slot is evaluated in turn, with ARG1 being the MW of the value of the ARG2, evaluated via ARG3 status indications. If the breaker indicates
//     off, the output of the slot in that position will be 0.0

/// <summary>
/// Prirero SCADA Calc UNIT_N_MW (CUNITNMW): Prorated unit net MW from plant total.
/// </summary>
[Description("Prirero SCADA Calc UNIT_N_MW (CUNITNMW): Prorated unit net MW from plant total.")]
public class UnitNMW : SCADACalcBase
{
    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["CUNITNMW"];

    /// <inheritdoc cref="SCADACalcBase.MinimumArgumentCount" />
    public override int MinimumArgumentCount => 4;

    /// <inheritdoc cref="SCADACalcBase.MaximumArgumentCount" />
    public override int MaximumArgumentCount => int.MaxValue;

    /// <inheritdoc cref="SCADACalcBase.CommutativeVariableInputs" />
    public override bool CommutativeVariableInputs => false;

    #endregion

    #region [ Methods ]

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // The layout is 1 plant total, then N unit MWs, N breakers and N outputs; for example, 7
        // slots gives N = 2. Any other count is refused here, before a slot is left unfilled.
        if ((populatedSlotCount - 1) % 3 != 0)
            throw new InvalidOperationException("Total CIM slot count must be of the form 3N+1 (plant total plus N unit MWs, N unit breakers, and N outputs).");

        int units = (populatedSlotCount - 1) / 3;
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        layout[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "plant total MW", "MW");

        for (int i = 0; i < units; i++)
            layout[1 + i] = new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "unit MW", "MW");

        for (int i = 0; i < units; i++)
            layout[1 + units + i] = new ArgumentSlot(3, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "unit breaker", "STAT");

        for (int i = 0; i < units; i++)
            layout[1 + (units * 2) + i] = new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Repeatable, "unit net MW", "NMW");

        return layout;
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        double totalMW = GetValue(InputMeasurementKeys[0]);
        // The input keys exclude the outputs, so the inputs are 1 + 2N and N = (inputs - 1) / 2.
        int units = (InputMeasurementKeys.Length - 1) / 2;
        double[] results = new double[units];
        bool hasSuspectData = false;
        double sumMWs = 0.0D;

        for (int i = 0; i < units; i++)
        {
            MeasurementKey unitMWKey = InputMeasurementKeys[1 + i];
            MeasurementKey unitBreakerKey = InputMeasurementKeys[1 + units + i];

            // Any garbage unit MW or breaker flags every output, but the calculation still goes
            // ahead.
            if (IsQualityGarbage(unitMWKey) || IsQualityGarbage(unitBreakerKey))
                hasSuspectData = true;

            // Only units with a closed breaker count toward the sharing base.
            if (SCADAHelpers.HasSBit(GetStatus(unitBreakerKey)))
                sumMWs += GetValue(unitMWKey);
        }

        for (int i = 0; i < units; i++)
        {
            MeasurementKey unitMWKey = InputMeasurementKeys[1 + i];
            MeasurementKey unitBreakerKey = InputMeasurementKeys[1 + units + i];

            // Each online unit gets its share of the plant total. For example, with units at 30
            // and 70 and a total of 90, the outputs are 27 and 63. A sum of about zero gives 0 for
            // all units, which avoids dividing by it.
            if (SCADAHelpers.HasSBit(GetStatus(unitBreakerKey)) && Math.Abs(sumMWs) > 0.001D)
                results[i] = GetValue(unitMWKey) / sumMWs * totalMW;
            else
                results[i] = 0.0D;
        }

        PublishResults(results, hasSuspectData ? MeasurementStateFlags.BadData : MeasurementStateFlags.Normal);
    }

    #endregion
}
