/*
 * Republishes the second input: its value when the output is analog, or its rebuilt status when
 * the output is digital. The state flags combine the second input's own flags with quality taken
 * from the first, driver, input. GetArgumentLayout types slots 2 and 3 from the second input's
 * configured type, and Initialize then rejects any type other than ALOG or DIGI. On each pass, a
 * missing driver marks the output ReceivedAsBad and BadData. A present driver adds flags only when
 * it is old, its telemetry has failed, or its quality is suspect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;

namespace SeldeRex;

// Prirero SCADA Calc STATUS_DRIVES_QUALITY_OF_REAL => SFNR
//     2-input driving calc, manual page 63.
//     If ARG1 has alarm GARBAGE, no input, or "not connected", output's state flags
//     gets INVALID and BAD DATA. Otherwise output's state flags is what ARG2 is.

/// <summary>
/// Prirero SCADA Calc STATUS_DRIVES_QUALITY_OF_REAL (SFNR): Status drives quality of real or status value.
/// </summary>
[Description("Prirero SCADA Calc STATUS_DRIVES_QUALITY_OF_REAL (SFNR): Status drives quality of real or status value.")]
public class StatusDrivesQualityOfReal : SCADACalcBase
{
    #region [ Constants ]

    private const int TotalSlots = 3;

    #endregion

    #region [ Properties ]

    /// <inheritdoc cref="SCADACalcBase.EMSNames" />
    public override IReadOnlyList<string> EMSNames => ["SFNR"];

    /// <inheritdoc cref="SCADACalcBase.MinimumArgumentCount" />
    public override int MinimumArgumentCount => TotalSlots;

    /// <inheritdoc cref="SCADACalcBase.CommutativeVariableInputs" />
    public override bool CommutativeVariableInputs => false;

    #endregion

    #region [ Methods ]

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // When fewer than two input types are known, ALOG is assumed so that a layout can still be
        // built; slots 2 and 3 always share one type.
        SignalType passthroughType = InputMeasurementKeyTypes != null && InputMeasurementKeyTypes.Length >= 2
            ? InputMeasurementKeyTypes[1]
            : SignalType.ALOG;

        return
        [
            new ArgumentSlot(1, SlotDirection.Input, SignalType.DIGI, SlotArityRole.Fixed, "driver", "IN"),
            new ArgumentSlot(2, SlotDirection.Input, passthroughType, SlotArityRole.Fixed, "value", "IN"),
            new ArgumentSlot(3, SlotDirection.Output, passthroughType, SlotArityRole.Fixed, "result", "OUT")
        ];
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // Checked at startup, so a wrongly typed value input throws here instead of producing odd
        // output while running.
        if (InputMeasurementKeyTypes[1] != SignalType.ALOG && InputMeasurementKeyTypes[1] != SignalType.DIGI)
            throw new InvalidOperationException("Second input measurement (value) must be of type ALOG or DIGI.");
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey driverKey = InputMeasurementKeys[0];
        MeasurementKey passthroughKey = InputMeasurementKeys[1];

        bool driverPresent = HasLatestMeasurement(driverKey);

        // A missing passthrough still publishes, starting from BadData; otherwise its own flags
        // are kept and the driver's effects are OR-ed in below.
        MeasurementStateFlags outputFlags = HasLatestMeasurement(passthroughKey)
            ? GetStateFlags(passthroughKey)
            : MeasurementStateFlags.BadData;

        if (!driverPresent)
        {
            // OR-ed in so that whatever flags the passthrough already carries are kept.
            outputFlags |= MeasurementStateFlags.ReceivedAsBad | MeasurementStateFlags.BadData;
        }
        else
        {
            // Only the driver's BadData and FlatlineAlarm bits are copied, and only when it is
            // old; its other flags never reach the output.
            if (IsOld(driverKey))
                outputFlags |= GetStateFlags(driverKey) & (MeasurementStateFlags.BadData | MeasurementStateFlags.FlatlineAlarm);

            if (IsTelemetryFailed(driverKey))
                outputFlags |= MeasurementStateFlags.ReceivedAsBad;

            if (IsQualitySuspect(driverKey))
                outputFlags |= MeasurementStateFlags.SuspectData;
        }

        // The output type picks the publish form; a DIGI result is rebuilt from just the S and X
        // bits of the passthrough status.
        if (OutputMeasurementTypes[0] == SignalType.DIGI)
        {
            ushort statusValue = GetStatus(passthroughKey);
            PublishResult(SCADAHelpers.BuildStatus(SCADAHelpers.HasSBit(statusValue), SCADAHelpers.HasXBit(statusValue)), outputFlags);
        }
        else
        {
            // An analog passthrough goes out unchanged, with the flags built above.
            PublishResult(GetValue(passthroughKey), outputFlags);
        }
    }

    #endregion
}
