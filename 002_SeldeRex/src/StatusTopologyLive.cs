using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc STATUS_TOPOLOGY_LIVE => LIVE
//     Placeholder calc; no processing is performed.

/// <summary>
/// Prirero SCADA Calc STATUS_TOPOLOGY_LIVE (LIVE): Topology-based live status filter for a DNP3-backed DIGI point.
/// </summary>
[Description("Prirero SCADA Calc STATUS_TOPOLOGY_LIVE (LIVE): Topology-based live status filter for a DNP3-backed DIGI point.")]
public class StatusTopologyLive : SCADAFilterBase
{
    #region [ Properties ]

    /// <inheritdoc cref="SCADAFilterBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["LIVE"];

    /// <inheritdoc cref="SCADAFilterBase.MinimumArgumentCount" />
    public override int MinimumArgumentCount => 1;

    /// <inheritdoc cref="SCADAFilterBase.MaximumArgumentCount" />
    public override int MaximumArgumentCount => int.MaxValue;

    #endregion

    #region [ Methods ]

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // Every slot is a DIGI input, numbered 1 to N; this calc defines no output slot.
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        for (int i = 1; i <= populatedSlotCount; i++)
            layout[i - 1] = new ArgumentSlot(i, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Repeatable, "live-status", "LIVE");

        return layout;
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
    }

    #endregion
}
