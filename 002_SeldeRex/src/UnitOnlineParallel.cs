using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc UNIT_ONLINE_PARALLEL => CUOLP
//     7-input driving UNIT_ONLINE_PARALLEL, manual page 117.
//     ARG1 = Unit MW, N-size segment = N Unit Parallel Breakers, then 4 more 
//     inputs (Low Threshold, High Threshold, Nameplate, Nameplate percent)
//     Output's status is TRUE if any good breaker is TRUE, or if a good ARG1 is at or above the
//     tolerance threshold; a good ARG1 below the threshold makes it FALSE. BAD data is set when
//     ARG1 or all breakers are not good, or when ARG1 alone drives the output TRUE.
//     Equations:
//     Tolerance threshold = Nameplate x Nameplate percent, clamped between Low Threshold and High Threshold

/// <summary>
/// Prirero SCADA Calc UNIT_ONLINE_PARALLEL (CUOLP): Unit online detection from MW and parallel breakers.
/// </summary>
[Description("Prirero SCADA Calc UNIT_ONLINE_PARALLEL (CUOLP): Unit online detection from MW and parallel breakers.")]
public class UnitOnlineParallel : SCADACalcBase
{
    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["CUOLP"];

    /// <inheritdoc cref="SCADACalcBase.MinimumArgumentCount" />
    public override int MinimumArgumentCount => 7;

    /// <inheritdoc cref="SCADACalcBase.MaximumArgumentCount" />
    public override int MaximumArgumentCount => int.MaxValue;

    #endregion

    #region [ Methods ]

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // The layout is 1 MW slot, then N breakers, 4 scalar inputs and 1 output, so N = slots -
        // 6.
        int breakerCount = populatedSlotCount - 6;
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        layout[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "unit MW", "MW");

        for (int i = 0; i < breakerCount; i++)
            layout[1 + i] = new ArgumentSlot(2, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "unit breaker", "OLP");

        int scalarBase = 1 + breakerCount;
        layout[scalarBase + 0] = new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "lower threshold", "TOL");
        layout[scalarBase + 1] = new ArgumentSlot(4, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "upper threshold", "TOL");
        layout[scalarBase + 2] = new ArgumentSlot(5, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "nameplate MW", "MW");
        layout[scalarBase + 3] = new ArgumentSlot(6, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "nameplate percent", "TOL");
        layout[scalarBase + 4] = new ArgumentSlot(7, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "unit online status", "STAT");

        return layout;
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        int slotCount = InputMeasurementKeys.Length;
        MeasurementKey unitMWKey = InputMeasurementKeys[0];
        // The scalar inputs are the last four input keys, because the output is not among the
        // input keys.
        double lowThreshold = GetValue(InputMeasurementKeys[slotCount - 4]);
        double highThreshold = GetValue(InputMeasurementKeys[slotCount - 3]);
        double nameplateMW = GetValue(InputMeasurementKeys[slotCount - 2]);
        // The percent input is in percent: 5 against a nameplate of 200 gives 10 MW.
        double lowToleranceThreshold = GetValue(InputMeasurementKeys[slotCount - 1]) / 100.0D * nameplateMW;

        // The result is clamped to the range from low to high. The high limit is checked last, so
        // it wins if the low limit is above it.
        if (lowToleranceThreshold <= lowThreshold)
            lowToleranceThreshold = lowThreshold;

        if (lowToleranceThreshold >= highThreshold)
            lowToleranceThreshold = highThreshold;

        bool unitMWGood = IsQualityGood(unitMWKey);
        bool unitMWHighLimitValid = unitMWGood && GetValue(unitMWKey) >= lowToleranceThreshold;
        bool anyBreakerGood = false;
        bool anyBreakerPositive = false;

        // Breakers fill the input indexes from 1 up to, but not including, the scalar block.
        for (int i = 1; i < slotCount - 4; i++)
        {
            MeasurementKey breakerKey = InputMeasurementKeys[i];
            bool breakerGood = IsQualityGood(breakerKey);

            if (breakerGood)
                anyBreakerGood = true;

            // A closed breaker counts only when its quality is good.
            if (SCADAHelpers.HasSBit(GetStatus(breakerKey)) && breakerGood)
                anyBreakerPositive = true;
        }

        bool outputState = false;
        bool outputDataBad = false;

        if (anyBreakerPositive)
            outputState = true;

        // Bad MW quality, or no breaker with good quality, marks the result BadData even when the
        // output is true.
        if (!unitMWGood || !anyBreakerGood)
            outputDataBad = true;

        // MW at or above the tolerance makes the unit online. It is flagged BadData when no good
        // breaker confirms it.
        if (unitMWGood && unitMWHighLimitValid)
        {
            outputState = true;

            if (!anyBreakerPositive)
                outputDataBad = true;
        }

        // Good MW below the tolerance overrides a closed breaker and forces the output false. The
        // BadData flag is not changed.
        if (unitMWGood && !unitMWHighLimitValid)
            outputState = false;

        PublishResult(SCADAHelpers.BuildStatus(outputState, false), outputDataBad ? MeasurementStateFlags.BadData : MeasurementStateFlags.Normal);
    }

    #endregion
}
