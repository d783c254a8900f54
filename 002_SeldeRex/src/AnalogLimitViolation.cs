/*
 * Sets a digital status output when any analog input is missing or carries a measurement,
 * over-range or under-range error flag. The output occupies the first slot and every later slot is
 * a repeatable analog input, so each slot number is its array index plus one. If no input has a
 * latest measurement, 0 is published with BadData instead of a status.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Analog limit violation.
// Output 1 = 1 if ANY of the remaining arguments has violations, otherwise 0
[Description("Contoso SCADA Calc ANALOG_LIMIT_VIOLATION (ADC): ARG1 = 1 (open) if ANY of ARG2..ARGN is in limit violation.")]
public class AnalogLimitViolation : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["ADC"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 2;
    /// <inheritdoc />
    public override int MaximumArgumentCount => int.MaxValue;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        var slots = new ArgumentSlot[populatedSlotCount];
        slots[0] = new ArgumentSlot(1, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "violation", "VIO");
        // Starts at slot number 2 and writes to array index i - 1. For example, 4 populated slots
        // fill indices 1 to 3 with slots 2 to 4.
        for (int i = 2; i <= populatedSlotCount; i++)
        {
            slots[i - 1] = new ArgumentSlot(i, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "input", "IN");
        }
        return slots;
    }

    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // invalidCount counts only missing inputs. Because an error flag breaks the loop early,
        // missing inputs after that point are not counted.
        int invalidCount = 0;
        bool currentlyInViolation = false;

        foreach (var key in InputMeasurementKeys)
        {
            if (!HasLatestMeasurement(key))
            {
                invalidCount++;
                currentlyInViolation = true;
            }
            else
            {
                var flags = GetStateFlags(key);
                // Any one of the three error flags is enough; an input flagged OverRangeError
                // alone sets the violation.
                if ((flags & (MeasurementStateFlags.MeasurementError | MeasurementStateFlags.OverRangeError | MeasurementStateFlags.UnderRangeError)) != 0)
                {
                    currentlyInViolation = true;
                    break;
                }
            }
        }

        // Equal only when every input is missing, since a present input never increments the
        // count. For example, 3 inputs all missing give a count of 3 and the BadData result.
        if (invalidCount == InputMeasurementKeys.Length)
        {
            // Input: [29] Status: Bad
            PublishResult(0, MeasurementStateFlags.BadData);
        }
        else
        {
            // Input: [29] Status: Good
            PublishResult(SCADAHelpers.BuildStatus(currentlyInViolation, false));
        }
    }
}
