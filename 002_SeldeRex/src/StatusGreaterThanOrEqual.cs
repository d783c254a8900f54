using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc STATUS_GREATER_THAN_OR_EQUAL => AGED
//     2-input driving STATUS_GREATER_THAN_OR_EQUAL, manual page 76.
//     If ARG1 >= ARG2 the output is/becomes true, otherwise it becomes false.

/// <summary>
/// Prirero SCADA Calc STATUS_GREATER_THAN_OR_EQUAL (AGED): Produces status point based on analog comparison.
/// </summary>
[Description("Prirero SCADA Calc STATUS_GREATER_THAN_OR_EQUAL (AGED): Produces status point based on analog comparison.")]
public class StatusGreaterThanOrEqual : SCADACalcBase
{
    #region [ Constants ]

    private const int TotalSlots = 3;

    #endregion

    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["AGED"];

    /// <inheritdoc cref="SCADACalcBase.MinimumArgumentCount" />
    public override int MinimumArgumentCount => TotalSlots;

    /// <inheritdoc cref="SCADACalcBase.CommutativeVariableInputs" />
    public override bool CommutativeVariableInputs => false;

    #endregion

    #region [ Methods ]

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        return Validate(populatedSlotCount,
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "value", "IN"),
            new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "threshold", "GTE"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "result", "OUT")
        ]);
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Slot 1 holds the sample and slot 2 the threshold; the order matters because the calc is
        // not commutative.
        double sample = GetValue(InputMeasurementKeys[0]);
        double threshold = GetValue(InputMeasurementKeys[1]);

        // Equality counts as true; for example, sample 5.0 against threshold 5.0 gives true. The X
        // bit is never set.
        PublishResult(SCADAHelpers.BuildStatus(sample >= threshold, false));
    }

    #endregion
}
