/*
 * Derives a unit online status from one MW input, any number of breaker status inputs, and four
 * limit inputs. GetArgumentLayout puts MW first, then the repeatable breakers, then the four
 * limits and the status output. OnProcessMeasurements reads the limits from the last four input
 * keys and the breakers from every key between MW and those limits.
 */
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using System.ComponentModel;

namespace SeldeRex;

[Description("Contoso SCADA Calc UNIT_ONLINE_SERIES (CUOLS): Unit online detection from MW and series breakers.")]
public class UnitOnlineSeries : SCADACalcBase
{
    public override IReadOnlyList<string> EMSNames => ["CUOLS"];
    public override int MinimumArgumentCount => 7;
    public override int MaximumArgumentCount => int.MaxValue;

    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // Every slot except the repeatable breakers is fixed, so the breaker count is what remains
        // after the six fixed slots. At the minimum of 7 this gives one breaker, and 9 gives
        // three.
        int seriesCount = populatedSlotCount - 6;
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];
        layout[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "unit MW", "MW");
        for (int k = 0; k < seriesCount; k++)
            layout[1 + k] = new ArgumentSlot(2, SlotDirection.Input, SignalType.STAT, SlotArityRole.Repeatable, "unit breaker", "OLS");
        int j = 1 + seriesCount;
        layout[j]     = new ArgumentSlot(3, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "lower threshold", "TOL");
        layout[j + 1] = new ArgumentSlot(4, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "upper threshold", "TOL");
        layout[j + 2] = new ArgumentSlot(5, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "nameplate MW", "MW");
        layout[j + 3] = new ArgumentSlot(6, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "nameplate percent", "TOL");
        layout[j + 4] = new ArgumentSlot(7, SlotDirection.Output, SignalType.STAT, SlotArityRole.Fixed, "unit online status", "STAT");


        return layout;
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        int totalInputs = InputMeasurementKeys.Length;

        MeasurementKey mwKey = InputMeasurementKeys[0];
        double threshLower = GetValue(InputMeasurementKeys[totalInputs - 4]);
        double threshUpper = GetValue(InputMeasurementKeys[totalInputs - 3]);
        double fullLoad    = GetValue(InputMeasurementKeys[totalInputs - 2]);
        // The minimum MW is the nameplate percent of full load, clamped to the thresholds. For
        // example, 40% of 200 gives 80, which an upper threshold of 50 clamps to 50. The upper
        // check runs second, so it wins if the lower threshold exceeds the upper.
        double minMw       = GetValue(InputMeasurementKeys[totalInputs - 1]) / 100d * fullLoad;
        if (minMw <= threshLower) minMw = threshLower;
        if (minMw >= threshUpper) minMw = threshUpper;

        bool mwQualityGood = IsQualityGood(mwKey);
        bool mwHigh = mwQualityGood && GetValue(mwKey) >= minMw;

        bool breakersGood = false, breakerBad = false;
        // Breakers occupy indexes 1 through totalInputs-5.
        for (int i = 1; i < totalInputs - 4; i++)
        {
            MeasurementKey k = InputMeasurementKeys[i];
            bool good = IsQualityGood(k);
            if (good) breakersGood = true;
            // Only good-quality breakers can set breakerBad.
            if (!SCADAHelpers.HasSBit(GetStatus(k)) && good) breakerBad = true;
        }

        bool newState = false;
        bool qualityFlag = !mwQualityGood || !breakersGood;
        if (breakerBad) newState = false;
        // The output state is true only when the MW quality is good and the MW is at or above the
        // minimum. The breakers only change the quality flag.
        if (mwQualityGood && mwHigh)
        {
            newState = true;
            if (breakerBad) qualityFlag = true;
        }
        if (mwQualityGood && !mwHigh) newState = false;

        // BadData is set when the MW quality is bad, when no breaker has good quality, or when the
        // unit is online while breakerBad is set.
        PublishResult(SCADAHelpers.BuildStatus(newState, false),
            qualityFlag ? MeasurementStateFlags.BadData : MeasurementStateFlags.Normal, 0);
    }

}
