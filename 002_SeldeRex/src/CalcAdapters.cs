//******************************************************************************************************
//  SeldeRex/CalcAdapters.cs
//******************************************************************************************************

using System.ComponentModel;
using Gemstone.Numeric;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex;

/// <summary>
/// Implements the Prirero SCADA <c>BIT_INVERTER</c> calc: inverts one or more bits on every input measurement.
/// </summary>
[Description("Bit Inverter: Inverts specified bits on all target input measurements.")]
public class BitInverter : FilterAdapterBase
{
    /// <summary>
    /// Defines the default value for the <see cref="FilterAdapterBase.ExecutionOrder"/> property.
    /// </summary>
    public const int DefaultExecutionOrder = 0;

    /// <summary>
    /// Gets or sets the value that determines the order in which filter adapters are executed.
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines the value that determines the order in which filter adapters are executed.")]
    [DefaultValue(DefaultExecutionOrder)]
    public override int ExecutionOrder { get; set; }

    /// <summary>
    /// Gets or sets the bits to invert.
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines bits which should be inverted, e.g., 1 for bit 01, 2 for bit 10, 3 for bits 11, etc.")]
    public int TargetBits { get; set; }

    /// <summary>
    /// Gets a flag indicating such the measurements in a set can be processed independently.
    /// </summary>
    public override bool SupportsTemporalProcessing => false;

    /// <summary>
    /// Initializes this <see cref="BitInverter"/>.
    /// </summary>
    public override void Initialize()
    {
        // base.Initialize runs before anything reads Settings, so the values below come from the
        // adapter's prepared settings.
        base.Initialize();

        var settings = Settings;

        // Validate settings.

        ExecutionOrder = settings.TryGetValue("ExecutionOrder", out string? setting) && int.TryParse(setting, out int value) ? value : DefaultExecutionOrder;

        // TargetBits is required: a missing key or a non-integer value stops initialization with
        // an exception. ExecutionOrder is different and falls back to DefaultExecutionOrder (0)
        // when it is absent or unparsable.
        if (!settings.TryGetValue("TargetBits", out setting))
            throw new InvalidOperationException($"Value for \"{nameof(TargetBits)}\" property was not defined. Cannot initialize \"{nameof(BitInverter)}\" adapter.");

        if (!int.TryParse(setting, out int targetBits))
            throw new InvalidOperationException($"Failed to parse specified \"{nameof(TargetBits)}\" property value \"{setting}\" as an integer. Cannot initialize \"{nameof(BitInverter)}\" adapter.");

        // Update local variables.
        TargetBits = targetBits;
    }

    /// <summary>
    /// Queues a collection of measurements for processing.
    /// </summary>
    /// <param name="measurements">Measurements to queue for processing.</param>
    protected override void ProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // Each value is cast to int, XORed with TargetBits and written back in place, so every bit
        // set in the mask flips and the others stay. A value of 5 (101) with TargetBits 3 (011)
        // becomes 6 (110), and 5.7 also becomes 6 because the cast drops the fraction.
        foreach (IMeasurement measurement in measurements)
            measurement.Value = (int)measurement.Value ^ TargetBits;
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CONSTANT_PUBLISHER</c> (self-timed): Publishes a zero-valued
/// sample on a schedule for each configured constant measurement so Adder-applied routing
/// yields the constant value downstream.
/// </summary>
[Description("Prirero SCADA Calc CONSTANT_PUBLISHER: Publishes a zero-valued sample on a schedule for each configured constant measurement so Adder-applied routing yields the constant value downstream.")]
public class ConstantPublisher : SCADACalcBase
{
    /// <summary>
    /// Default schedule interval in milliseconds (1 minute).
    /// </summary>
    public const int DefaultScheduleInterval = 60000;

    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames => ["CONSTANT_PUBLISHER"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 0;

    /// <inheritdoc />
    public override int MaximumArgumentCount => 0;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, []);

    /// <inheritdoc />
    public override bool IsSingleton => true;

    /// <inheritdoc />
    public override string SingletonConnectionStringTemplate =>
        $"OutputMeasurements={{FILTER ActiveMeasurements WHERE Description LIKE '% constant %'}}; " +
        $"EvaluationMode=Scheduled; ScheduleInterval={DefaultScheduleInterval}; UseLocalClockAsRealTime=true";

    /// <inheritdoc />
    protected override void ValidateArgumentLayout()
    {
        // This calc takes no arguments, so its outputs come from the singleton template's filter.
        // Validation throws unless at least one output exists and every output is ALOG.
        if (OutputMeasurements is not { Length: >= 1 })
            throw new InvalidOperationException("At least one output measurement must be defined for the calculation.");

        foreach (SignalType signalType in OutputMeasurementTypes)
        {
            if (signalType != SignalType.ALOG)
                throw new InvalidOperationException("All output measurements must be of type ALOG.");
        }
    }

    /// <inheritdoc />
    public override void Initialize()
    {
        // Force the eval-mode shape even if user supplied another value: the settings are
        // replaced, because base.Initialize reads both from them.
        Settings["EvaluationMode"] = "Scheduled";
        Settings["ScheduleInterval"] = $"{DefaultScheduleInterval}";

        base.Initialize();

        // OutputMeasurements is checked only after base initialization has resolved it. A single
        // output whose metadata does not qualify as constant fails the whole adapter; it is not
        // skipped.
        foreach (MeasurementKey outputKey in OutputMeasurements.Select(measurement => measurement.Key))
        {
            if (!IsConstantMeasurement(outputKey))
                throw new InvalidOperationException($"Output measurement '{outputKey}' is not marked as a constant — metadata Description must contain ' constant '.");
        }
    }

    /// <inheritdoc />
    protected override void OnProcessScheduledEvent()
    {
        // Each scheduled tick builds one array holding a measurement per output, in output order,
        // and hands them all to OnNewMeasurements in one call.
        IMeasurement[] measurements = new IMeasurement[OutputMeasurements.Length];

        for (int i = 0; i < OutputMeasurements.Length; i++)
        {
            // Single value of 0 per output: zero-IN + constant → constant.
            Measurement measurement = Measurement.Clone(OutputMeasurements[i], 0.0D, RealTime);
            // Clone takes the output's identity with value 0.0 stamped at RealTime, and the flags
            // are set explicitly to Normal.
            measurement.StateFlags = MeasurementStateFlags.Normal;
            measurements[i] = measurement;
        }

        OnNewMeasurements(measurements);
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CUSTOM_3_STATE_TO_ANALOG</c> (<c>3TOA</c>): Set an analog to the value of a 3-state point.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_3_STATE_TO_ANALOG (3TOA): Set an analog to the value of a 3-state point.")]
public class Custom3StateToAnalog : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames =>
        ["3TOA"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 2;

    /// <inheritdoc />
    public override int MaximumArgumentCount => 2;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, new[]
        {
            new ArgumentSlot(1, SlotDirection.Input,  SignalType.DIGI, SlotArityRole.Fixed, "status", "3TOA"),
            new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "analog", "ALOG")
        });

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        // The 3-state point must arrive as one concatenated input, so any other input is rejected
        // at startup.
        if (!IsConcatenatedMeasurement(InputMeasurementKeys[0]))
            throw new InvalidOperationException("Input measurement must be a concatenated measurement with two digital bits representing the 3-state point.");
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // GetStatus reads the status word for the single input, and the S and X bits are then
        // tested separately.
        ushort status = GetStatus(InputMeasurementKeys[0]);

        bool sBit = SCADAHelpers.HasSBit(status);
        bool xBit = SCADAHelpers.HasXBit(status);

        // The two bits map to a code equal to 2 × S + X. Neither bit gives 0, X alone gives 1, S
        // alone gives 2 and both give 3; for example, S set with X clear publishes 2.0.
        double result = (!sBit && !xBit) ? 0.0D
            : (!sBit && xBit) ? 1.0D
            : (sBit && !xBit) ? 2.0D
            : 3.0D;

        PublishResult(result);
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CUSTOM_AMPS_NO_UNREAS</c> (<c>AWVA</c>, <c>AWVV</c>): Amps from MW/MVAR/KV without setting UNREAS.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_AMPS_NO_UNREAS (AWVA,AWVV): Amps from MW/MVAR/KV without setting UNREAS.")]
public class CustomAmpsNoUnreas : SCADACalcBase
{
    /// <summary>
    /// Minimum KV magnitude: a reading whose absolute value is below 2.5 publishes 0 amps instead
    /// of dividing by a tiny voltage.
    /// </summary>
    private const double MvaThreshold = 2.5D;

    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames =>
        ["AWVA", "AWVV"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 4;

    /// <inheritdoc />
    public override int MaximumArgumentCount => 4;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, new[]
        {
            new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "mw", "MW"),
            new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "mvar", "MVAR"),
            new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "kv", "KV"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "amps", "AMPS")
        });

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey mwKey = InputMeasurementKeys[0];
        MeasurementKey mvarKey = InputMeasurementKeys[1];
        MeasurementKey kvKey = InputMeasurementKeys[2];

        // If any of the three inputs has no latest value, 0 is published and nothing else is
        // computed.
        if (!HasLatestMeasurement(mwKey) || !HasLatestMeasurement(mvarKey) || !HasLatestMeasurement(kvKey))
        {
            PublishResult(0.0D);
            return;
        }

        double mwValue = LatestMeasurements[mwKey];
        double mvarValue = LatestMeasurements[mvarKey];
        double kvValue = LatestMeasurements[kvKey];

        // The KV test uses the absolute value, but kvValue keeps its sign. A reading of -138
        // therefore passes and later yields negative amps.
        if (Math.Abs(kvValue) < MvaThreshold)
        {
            PublishResult(0.0D);
            return;
        }

        // The signs of MW and MVAR are dropped, so only magnitudes enter the apparent-power
        // estimate.
        mwValue = Math.Abs(mwValue);
        mvarValue = Math.Abs(mvarValue);

        double perUnitValue;

        // When one component is below 0.1, the other alone stands for the total. Otherwise the
        // larger component is scaled as large × (1 + (0.53208 − 0.11753 r) r²), with r the smaller
        // over the larger. This stays close to √(MW² + MVAR²): equal values of 100 give 141.455
        // against 141.421, and r = 0 returns the larger value unchanged.
        if (mwValue < 0.1D)
        {
            perUnitValue = mvarValue;
        }
        else if (mvarValue < 0.1D)
        {
            perUnitValue = mwValue;
        }
        else if (mwValue > mvarValue)
        {
            double ratio = mvarValue / mwValue;
            perUnitValue = mwValue * (1.0D + (0.53208D - 0.11753D * ratio) * ratio * ratio);
        }
        else
        {
            // Mirror of the branch above with MVAR as the larger component; equal MW and MVAR also
            // land here.
            double ratio = mwValue / mvarValue;
            perUnitValue = mvarValue * (1.0D + (0.53208D - 0.11753D * ratio) * ratio * ratio);
        }

        double amps;

        // A kV inside ±1e-34 gives 0 amps; otherwise amps = 1000 × MVA / (√3 × kV). For 141.455 at
        // 138 kV that is 141455 / 239.02 ≈ 591.8.
        if (kvValue > -1.0E-34D && kvValue < 1.0E-34D)
            amps = 0.0D;
        else
            amps = 1000.0D * perUnitValue / (Math.Sqrt(3.0D) * kvValue);

        PublishResult(amps);
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CUSTOM_ANALOG_ALTERNATE_VALUES</c> (VAC1, VAC2, VACA, VACM, VCA1, VCA2, VCA3, VCA4, VCM2): Analog alternate values - selects first good input, flags inconsistency.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_ANALOG_ALTERNATE_VALUES (VAC1,VAC2,VACA,VACM,VCA1,VCA2,VCA3,VCA4,VCM2): Analog alternate values - selects first good input, flags inconsistency.")]
public class CustomAnalogAlternateValues : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames =>
        ["VAC1", "VAC2", "VACA", "VACM", "VCA1", "VCA2", "VCA3", "VCA4", "VCM2"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 4;

    /// <inheritdoc />
    public override int MaximumArgumentCount => int.MaxValue;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // The layout is sized to the populated slot count. The first three slots are fixed (alarm
        // output, tolerance input, selected output), and every later slot is a repeatable
        // alternate input. Slot numbers are one-based, so array index i holds slot i + 1.
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        layout[0] = new ArgumentSlot(1, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "inconsistency_alarm", "ALM");
        layout[1] = new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "tolerance", "TOL");
        layout[2] = new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "selected", "SEL");

        for (int i = 3; i < populatedSlotCount; i++)
            layout[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "alternate", "ALT");

        return layout;
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // The layout lists the tolerance as the first input and the alternates after it, and these
        // indexes follow that order. The loop below therefore starts at index 1.
        double tolerance = GetValue(InputMeasurementKeys[0]);

        double selected = 0.0D;
        bool selectedFound = false;

        int variableCount = 0;
        // Min and max start at opposite extremes, so the first counted value sets both.
        double min = double.MaxValue;
        double max = double.MinValue;

        MeasurementStateFlags selectedStateFlags = MeasurementStateFlags.Normal;

        for (int i = 1; i < InputMeasurementKeys.Length; i++)
        {
            MeasurementKey key = InputMeasurementKeys[i];

            // Garbage and suspect inputs are skipped outright. They are not counted, not included
            // in the spread and not eligible for selection.
            if (IsQualityGarbage(key))
                continue;

            if (IsQualitySuspect(key))
                continue;

            double value = GetValue(key);
            variableCount++;

            if (value > max) max = value;
            if (value < min) min = value;

            // A replaced value still counts toward the spread, but only the first non-replaced
            // input in slot order is selected, and its state flags travel with it. With tolerance
            // 2 and alternates 10 (replaced), 13 and 11, all three are counted. The spread of 3
            // exceeds 2, so the inconsistency bit is set, and 13 is selected.
            if (!selectedFound && !IsReplaced(key))
            {
                selected = value;
                selectedStateFlags = GetStateFlags(key);
                selectedFound = true;
            }
        }

        // Inconsistency needs at least two counted inputs and a positive tolerance; a tolerance of
        // 0 or less disables it.
        bool inconsistent = variableCount >= 2
            && tolerance > 0.0D
            && (max - min) > tolerance;

        // The second status bit is raised whenever fewer than two alternates are usable, including
        // when none are.
        bool biggerAlarm = variableCount < 2;

        // With no selectable input, the published value stays 0.0 and is marked BadValue and
        // BadTime.
        MeasurementStateFlags outputFlags = selectedFound
            ? selectedStateFlags
            : MeasurementStateFlags.BadValue | MeasurementStateFlags.BadTime;

        // The status goes first and the selected value second, the same order in which the layout
        // lists its two output slots. The status passes null flags.
        PublishResults(
            (SCADAHelpers.BuildStatus(inconsistent, biggerAlarm), null),
            (selected, outputFlags));
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CUSTOM_AVG_N_INPUTS</c> (<c>AKV</c>): Average of N analog inputs.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_AVG_N_INPUTS (AKV): Average of N analog inputs.")]
public class CustomAvgNInputs : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames =>
        ["AKV"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 2;

    /// <inheritdoc />
    public override int MaximumArgumentCount => int.MaxValue;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // Slot 1 is the output and every other populated slot becomes a repeatable input, so a
        // populatedSlotCount of 4 gives one output and three inputs.
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        layout[0] = new ArgumentSlot(1, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "average", "AVG");

        for (int i = 1; i < populatedSlotCount; i++)
            layout[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "input", "IN");

        return layout;
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        double total = 0.0D;
        int count = 0;

        // Every input key is averaged regardless of quality; inputs 4, 5 and 9 give 18 / 3 = 6.
        // The count guard returns 0 when there are no input keys.
        foreach (MeasurementKey inputKey in InputMeasurementKeys)
        {
            total += GetValue(inputKey);
            count++;
        }

        double average = count > 0 ? total / count : 0.0D;

        PublishResult(average);
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CUSTOM_BUS_SUMMATION</c> (<c>BUSS</c>): Bus summation tolerance check.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_BUS_SUMMATION (BUSS): Bus summation tolerance check.")]
public class CustomBusSummation : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames =>
        ["BUSS"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override int MaximumArgumentCount => int.MaxValue;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
    {
        // Tolerance and status take slots 1 and 2, and all remaining slots are summands. The input
        // keys therefore hold the tolerance at index 0 and the summands from index 1.
        ArgumentSlot[] layout = new ArgumentSlot[populatedSlotCount];

        layout[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Fixed, "tolerance", "TOL");
        layout[1] = new ArgumentSlot(2, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "status", "STA");

        for (int i = 2; i < populatedSlotCount; i++)
            layout[i] = new ArgumentSlot(i + 1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "summand", "SUM");

        return layout;
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        double tolerance = GetValue(InputMeasurementKeys[0]);

        double sum = 0.0D;
        MeasurementStateFlags stateFlags = MeasurementStateFlags.Normal;

        // Summand state flags are ORed together, so the published status carries every flag raised
        // by any summand.
        for (int i = 1; i < InputMeasurementKeys.Length; i++)
        {
            MeasurementKey substationKey = InputMeasurementKeys[i];
            sum += GetValue(substationKey);
            stateFlags |= GetStateFlags(substationKey);
        }

        // The alarm compares the absolute sum and is inclusive. With tolerance 5, summands 3 and
        // -1 sum to 2 and raise no alarm, while 4 and 1 reach 5 and alarm. A tolerance of 0 alarms
        // on every pass.
        bool alarm = Math.Abs(sum) >= tolerance;

        PublishResult(SCADAHelpers.BuildStatus(alarm), stateFlags);
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CUSTOM_DEADMAN_MONITOR</c> (<c>DMA</c>): Deadman monitor for remote-computer control signal.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_DEADMAN_MONITOR (DMA): Deadman monitor for remote-computer control signal.")]
public class CustomDeadmanMonitor : SCADACalcBase
{
    /// <summary>
    /// Deadman value seen on the previous scheduled pass; it has no meaning while
    /// m_hasPreviousDeadman is false.
    /// </summary>
    private double m_previousDeadman;
    private bool m_hasPreviousDeadman;
    /// <summary>
    /// Count of consecutive passes judged stuck. It is held as a double and compared directly with
    /// the max-cycles input.
    /// </summary>
    private double m_noChangeCycles;

    /// <inheritdoc />
    public override EvaluationMode EvaluationMode { get; set; } = EvaluationMode.Scheduled;

    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames =>
        ["DMA"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 8;

    /// <inheritdoc />
    public override int MaximumArgumentCount => 8;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, new[]
        {
            new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "deadman", "CLK"),
            new ArgumentSlot(2, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "previous_deadman", "PREV"),
            new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "required_change", "DLTA"),
            new ArgumentSlot(4, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "cycle_count", "CNT"),
            new ArgumentSlot(5, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "max_cycles", "CYCS"),
            new ArgumentSlot(6, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "operative", "RAWR"),
            new ArgumentSlot(7, SlotDirection.Output, SignalType.DIGI, SlotArityRole.Fixed, "alarm", "ALM"),
            new ArgumentSlot(8, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "resultant", "REQ")
        });

    /// <inheritdoc />
    public override void Initialize()
    {
        // Scheduled evaluation and the 60 s interval are forced into the settings before base
        // initialization reads them, so every pass covers one minute whatever the connection
        // string says.
        Settings["EvaluationMode"] = "Scheduled";
        Settings["ScheduleInterval"] = "60000";
        base.Initialize();

        // Restoring persisted state lets the baseline and cycle count carry across a restart. With
        // nothing persisted, the first pass has no previous value and counts as stuck.
        if (HasPersistedValue(nameof(m_previousDeadman)))
        {
            m_previousDeadman = GetPersistedValue(nameof(m_previousDeadman), SCADAHelpers.AnalogNullSentinel);
            m_noChangeCycles = GetPersistedValue(nameof(m_noChangeCycles), 0.0D);
            m_hasPreviousDeadman = true;
        }
    }

    /// <inheritdoc />
    protected override void OnProcessScheduledEvent()
    {
        MeasurementKey deadManKey = InputMeasurementKeys[0];

        // The layout lists its inputs as deadman, required change, max cycles and operative, and
        // these indexes follow that order.
        double required = GetValue(InputMeasurementKeys[1]);
        double maxCycles = GetValue(InputMeasurementKeys[2]);
        double operative = GetValue(InputMeasurementKeys[3]);

        double current = GetValue(deadManKey);
        // The signal counts as stuck if its telemetry failed or is old, if there is no earlier
        // value, or if it moved by less than the required change since the last pass.
        bool stuck = IsTelemetryFailed(deadManKey) || IsOld(deadManKey) || !m_hasPreviousDeadman
            || Math.Abs(current - m_previousDeadman) < required;

        bool statusOk;
        MeasurementStateFlags outputFlags = MeasurementStateFlags.Normal;

        if (stuck)
        {
            // Stuck passes raise the counter until it reaches max cycles. From then on the counter
            // stays put, the status turns to alarm and the operative value is flagged BadValue.
            // With max cycles 3, stuck passes 1 to 3 raise the count to 3 with status OK, and the
            // fourth alarms; any real change resets the count to 0.
            if (m_noChangeCycles >= maxCycles)
            {
                statusOk = false;
                outputFlags = MeasurementStateFlags.BadValue;
            }
            else
            {
                m_noChangeCycles++;
                statusOk = true;
            }
        }
        else
        {
            m_noChangeCycles = 0.0D;
            statusOk = true;
        }

        // The current reading becomes the baseline on every pass, stuck or not, and both values
        // are persisted each minute.
        m_previousDeadman = current;
        m_hasPreviousDeadman = true;
        SetPersistedValue(nameof(m_previousDeadman), m_previousDeadman);
        SetPersistedValue(nameof(m_noChangeCycles), m_noChangeCycles);

        // Outputs go out as previous deadman, cycle count, alarm status and resultant, the order
        // of output slots in the layout. Only the resultant carries the computed flags.
        PublishResults(
            (current, null),
            (m_noChangeCycles, null),
            (SCADAHelpers.BuildStatus(statusOk), null),
            (operative, outputFlags));
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CUSTOM_DEMAND_SCAN</c> (<c>VRTU</c>, <c>VADS</c>): Emit scan-trigger pulse when ARG1 changes state and is good.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_DEMAND_SCAN (VRTU, VADS): Emit scan-trigger pulse when ARG1 changes state and is good.")]
public class CustomDemandScan : SCADACalcBase
{
    /// <summary>
    /// Name of the extra digital output declared in AdditionalParameters.
    /// </summary>
    internal const string ScanTriggerName = "scan_trigger";

    /// <summary>
    /// Last trigger value seen. It is persisted, so after a restart the stored value is the
    /// baseline for the next comparison.
    /// </summary>
    private double m_previousValue;
    private bool m_hasPreviousValue;

    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames =>
        ["VADS", "VRTU"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override int MaximumArgumentCount => 3;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, new[]
        {
            new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "trigger", "TRIG"),
            new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "target_id_1", "TG1"),
            new ArgumentSlot(3, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Fixed, "target_id_2", "TG2")
        });

    /// <inheritdoc />
    public override IReadOnlyList<AdditionalParameter> AdditionalParameters =>
        [
            new AdditionalParameter(ScanTriggerName, SlotDirection.Output, SignalType.DIGI, 0)
        ];

    /// <inheritdoc />
    public override void Initialize()
    {
        base.Initialize();

        if (HasPersistedValue(nameof(m_previousValue)))
        {
            m_previousValue = GetPersistedValue(nameof(m_previousValue), SCADAHelpers.AnalogNullSentinel);
            m_hasPreviousValue = true;
        }
    }

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // The batch is materialized once, and is used directly when it is already a list.
        IList<IMeasurement> measurementList = measurements as IList<IMeasurement> ?? [.. measurements];

        MeasurementKey key = InputMeasurementKeys[0];
        bool isOwnMessage = false;

        // The batch must contain the trigger key itself, or it is ignored. The match is by
        // reference, so it holds only for the same key instance.
        foreach (IMeasurement measurement in measurementList)
        {
            if (ReferenceEquals(measurement.Key, key))
            {
                isOwnMessage = true;
                break;
            }
        }

        if (!isOwnMessage)
            return;

        double current = GetValue(key);

        // The first value after a start with nothing persisted only seeds the baseline and never
        // pulses.
        if (!m_hasPreviousValue)
        {
            m_previousValue = current;
            m_hasPreviousValue = true;
            SetPersistedValue(nameof(m_previousValue), m_previousValue);
            return;
        }

        // Any difference counts as a change, and the baseline moves to the current value.
        // Persistence is written only when it changed.
        bool changed = current != m_previousValue;
        m_previousValue = current;

        if (changed)
            SetPersistedValue(nameof(m_previousValue), m_previousValue);

        if (!changed)
            return;

        // A change carried by a garbage or suspect sample still moves the baseline but emits no
        // pulse, so the next change is measured from it.
        if (IsQualityGarbage(key) || IsQualitySuspect(key))
            return;

        // A pulse is a single status with the bit set; nothing is published when the trigger is
        // unchanged.
        PublishResult(SCADAHelpers.BuildStatus(true));
    }
}

/// <summary>
/// Prirero SCADA Calc <c>CUSTOM_DIV_NO_UNREAS</c> (<c>DIVZ</c>): Division without setting unreasonable flag.
/// </summary>
[Description("Prirero SCADA Calc CUSTOM_DIV_NO_UNREAS (DIVZ): Division without setting unreasonable flag.")]
public class CustomDivNoUnreas : SCADACalcBase
{
    /// <inheritdoc />
    public override IReadOnlyList<string> EMSNames =>
        ["DIVZ"];

    /// <inheritdoc />
    public override int MinimumArgumentCount => 3;

    /// <inheritdoc />
    public override int MaximumArgumentCount => 3;

    /// <inheritdoc />
    public override bool CommutativeVariableInputs => false;

    /// <inheritdoc />
    public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount) =>
        Validate(populatedSlotCount, new[]
        {
            new ArgumentSlot(1, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Distinguished, "dividend", "TOP"),
            new ArgumentSlot(2, SlotDirection.Input,  SignalType.ALOG, SlotArityRole.Repeatable, "divisor", "BOT"),
            new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "quotient", "DIV")
        });

    /// <inheritdoc />
    protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        MeasurementKey topKey = InputMeasurementKeys[0];
        MeasurementKey bottomKey = InputMeasurementKeys[1];

        // If the dividend or divisor has no latest value, 0 is published.
        if (!HasLatestMeasurement(topKey) || !HasLatestMeasurement(bottomKey))
        {
            PublishResult(0.0D);
            return;
        }

        double topValue = LatestMeasurements[topKey];
        double bottomValue = LatestMeasurements[bottomKey];

        // Divisors within ±1e-34, zero included, publish 0 instead of dividing. For example, 10
        // over 4 gives 2.5, while 10 over 1e-40 gives 0.
        bool divisorOkay = !((bottomValue == 0.0D) || (bottomValue > -1.0E-34 && bottomValue < 1.0E-34));

        double quotient = divisorOkay ? topValue / bottomValue : 0.0D;

        PublishResult(quotient);
    }
}
