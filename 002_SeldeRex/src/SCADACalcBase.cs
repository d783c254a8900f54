using System.ComponentModel;
using System.Text;
using Gemstone;
using Gemstone.Diagnostics;
using Gemstone.IO.Collections;
using Gemstone.Numeric.EE;
using Gemstone.StringExtensions;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;
using Gemstone.Timeseries.Data;
using static SeldeRex.SCADAHelpers;
using Timer = System.Timers.Timer;

namespace SeldeRex;

/// <summary>
/// Represents the base class for a SCADA calculation, providing configuration properties, defaults, and shared helpers for input
/// resolution, last-published-output tracking, argument-layout validation/parsing, and measurement publishing.
/// </summary>
public abstract class SCADACalcBase : FacileActionAdapterBase, ISCADACalc
{
    /// <summary>
    /// Represents the default number of seconds that dynamic calculations will use to consider matching values as "in-sync".
    /// </summary>
    public const double DefaultValidTimeTolerance = 1200.0D; // 20 minutes

    /// <summary>
    /// Represents the default flag that determines if calculation should be executed only when a dynamic input value has changed.
    /// </summary>
    public const EvaluationMode DefaultEvaluationMode = EvaluationMode.OnValueChange;

    /// <summary>
    /// Represents the default timer interval, in milliseconds, at which the calculation runs when <see cref="EvaluationMode"/> is
    /// <see cref="EvaluationMode.Scheduled"/>. A zero value disables the timer and may cause <see cref="Initialize"/> to throw when
    /// <see cref="EvaluationMode.Scheduled"/>.
    /// </summary>
    public const int DefaultScheduleInterval = 0;

    /// <summary>
    /// Represents the default flag that determines whether outputs from each calculation should be tracked.
    /// </summary>
    public const bool DefaultTrackLastPublishedOutputs = true;

    private readonly Dictionary<MeasurementKey, IMeasurement> m_lastPublishedOutputs = new();
    private readonly Lock m_lastPublishedOutputsLock = new();

    private FileBackedDictionary<string, double>? m_persistedStorage;
    private Timer? m_scheduleTimer;
    private Dictionary<string, MeasurementKey>? m_additionalInputKeys;
    private bool m_disposed;

    /// <summary>
    /// Required additional point-name strings as they appear in the painted CIM config.
    /// Order must match <see cref="AdditionalParameters"/> where <see cref="SlotDirection.Input"/>.
    /// </summary>
    public abstract IReadOnlyList<string> EMSNames { get; }

    /// <summary>Returns layout for the populated slot count (subclasses use switch / if).</summary>
    public abstract IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount);

    /// <summary>Minimum number of populated calculation slots for this adapter. Default is one.</summary>
    public virtual int MinimumArgumentCount => 1;

    /// <summary>Maximum populated calculation slots for this adapter. Default equals <see cref="MinimumArgumentCount"/>.</summary>
    public virtual int MaximumArgumentCount => MinimumArgumentCount;

    /// <summary>
    /// Indicates whether populated <see cref="SlotDirection.Input"/> slots for this adapter may be accepted in any order,
    /// in which case the calculation itself is expected to keep its operand handling commutative. Default is <c>true</c>.
    /// </summary>
    public virtual bool CommutativeVariableInputs => true;

    /// <summary>Output slot indexes for routing (subclasses may cache).</summary>
    public virtual IReadOnlyList<int> OutputArgumentIndexes
    {
        get
        {
            // The slot count is recomputed from the current inputs, outputs and additional
            // parameters on every read; with nothing configured the layout is not consulted and
            // the list is empty.
            int slotCount = GetTotalCIMSlotCount(InputMeasurementKeys?.Length ?? 0, OutputMeasurements?.Length ?? 0, AdditionalParameters);

            return slotCount > 0 ? GetOutputArgumentIndexes(GetArgumentLayout(slotCount)) : [];
        }
    }

    /// <summary>
    /// For the "cim" paradigm: companion adapter types that must be running in the same CIM adapter
    /// collection before this adapter can start. Subclasses that need supporting adapters (for example
    /// a state-holder adapter) override this to list the required types. Shape is intentionally kept as
    /// an adapter-type list (no ordinal/lifecycle payload).
    /// </summary>
    public virtual IReadOnlyList<Type>? CompanionAdapters => null;

    /// <summary>Connection string / CIM additional parameters, or <c>null</c>.</summary>
    public virtual IReadOnlyList<AdditionalParameter>? AdditionalParameters => null;

    /// <summary>Input additional parameter names (<see cref="SlotDirection.Input"/>).</summary>
    public IReadOnlyList<string> AdditionalInputParameters => FilterAdditionalParameterNames(AdditionalParameters, SlotDirection.Input);

    /// <summary>Output additional parameter names (<see cref="SlotDirection.Output"/>).</summary>
    public IReadOnlyList<string> AdditionalOutputParameters => FilterAdditionalParameterNames(AdditionalParameters, SlotDirection.Output);

    /// <summary>Indicates a dynamic singleton adapter.</summary>
    public virtual bool IsSingleton => false;

    /// <summary>Connection string template for dynamic singleton.</summary>
    public virtual string? SingletonConnectionStringTemplate => null;

    /// <summary>Primary keys of input measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.</summary>
    [ConnectionStringParameter(IgnoreWhenParsing = true)]
    [DefaultValue(null)]
    [Description("Defines primary keys of input measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.")]
    public override MeasurementKey[] InputMeasurementKeys
    {
        get => base.InputMeasurementKeys;
        set
        {
            base.InputMeasurementKeys = value;
            // Signal types are looked up again every time the keys change so validation always
            // checks the types of the current keys.
            InputMeasurementKeyTypes = DataSourceLookups.GetSignalTypes(DataSource, value, "ActiveMeasurements");
        }
    }

    /// <summary>Collection of <see cref="SignalType"/> for the current <see cref="FacileActionAdapterBase.InputMeasurementKeys"/>.</summary>
    public virtual SignalType[] InputMeasurementKeyTypes { get; private set; }

    /// <summary>Primary keys of output measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.</summary>
    [ConnectionStringParameter(IgnoreWhenParsing = true)]
    [DefaultValue(null)]
    [Description("Defines primary keys of output measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.")]
    public override IMeasurement[] OutputMeasurements
    {
        get => base.OutputMeasurements;
        set
        {
            base.OutputMeasurements = value;
            // Output signal types are refreshed with each assignment for the same reason as the
            // input types.
            OutputMeasurementTypes = DataSourceLookups.GetSignalTypes(DataSource, value, "ActiveMeasurements");
        }
    }

    /// <summary>Collection of <see cref="SignalType"/> for the current <see cref="FacileActionAdapterBase.OutputMeasurements"/>.</summary>
    public virtual SignalType[] OutputMeasurementTypes { get; private set; }

    /// <summary>Defines the allowed past time deviation tolerance, in seconds.</summary>
    [ConnectionStringParameter]
    [DefaultValue(DefaultValidTimeTolerance)]
    [Description("Defines the allowed past time deviation tolerance, in seconds.")]
    public new double LagTime
    {
        get => base.LagTime;
        set => base.LagTime = value;
    }

    /// <summary>Defines the allowed future time deviation tolerance, in seconds (can be sub-second).</summary>
    [ConnectionStringParameter]
    [DefaultValue(DefaultValidTimeTolerance)]
    [Description("Defines the allowed future time deviation tolerance, in seconds (can be sub-second).")]
    public new double LeadTime
    {
        get => base.LeadTime;
        set => base.LeadTime = value;
    }

    /// <summary>Defines the evaluation cadence for the calculation: <see cref="SeldeRex.EvaluationMode.OnValueChange"/> (run per input update) or <see cref="SeldeRex.EvaluationMode.Scheduled"/> (run on a fixed timer interval).</summary>
    [ConnectionStringParameter(IgnoreWhenParsing = true)]
    [Description("Defines the evaluation cadence for the calculation: OnValueChange (run per input update) or Scheduled (run on a fixed timer interval).")]
    [DefaultValue(DefaultEvaluationMode)]
    public virtual EvaluationMode EvaluationMode { get; set; } = DefaultEvaluationMode;

    /// <summary>Defines the timer interval, in milliseconds, at which the calculation runs when <see cref="EvaluationMode"/> is <see cref="SeldeRex.EvaluationMode.Scheduled"/>. Required &gt; 0 in <see cref="SeldeRex.EvaluationMode.Scheduled"/> mode; ignored in <see cref="SeldeRex.EvaluationMode.OnValueChange"/> mode.</summary>
    [ConnectionStringParameter(IgnoreWhenParsing = true)]
    [Description("Defines the timer interval, in milliseconds, at which the calculation runs when EvaluationMode is Scheduled. Required > 0 in Scheduled mode; ignored in OnValueChange mode.")]
    [DefaultValue(DefaultScheduleInterval)]
    public virtual int ScheduleInterval { get; set; } = DefaultScheduleInterval;

    /// <summary>
    /// Defines flag that determines if last published outputs should be tracked for diagnostic purposes (e.g. surfaced by <see cref="Status"/>).
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines flag that determines if last published outputs should be tracked for diagnostic purposes (e.g. surfaced by Status property).")]
    [DefaultValue(DefaultTrackLastPublishedOutputs)]
    public bool TrackLastPublishedOutputs { get; set; } = DefaultTrackLastPublishedOutputs;

    /// <inheritdoc/>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DefaultValue(1)]
    public override int FramesPerSecond
    {
        get => base.FramesPerSecond;
        set => base.FramesPerSecond = value;
    }

    /// <inheritdoc/>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DefaultValue(true)]
    public override bool UseLocalClockAsRealTime
    {
        get => base.UseLocalClockAsRealTime;
        set => base.UseLocalClockAsRealTime = value;
    }

    /// <inheritdoc/>
    public override bool SupportsTemporalProcessing => false;

    /// <inheritdoc/>
    public override string Status
    {
        get
        {
            StringBuilder status = new();

            status.Append(base.Status);

            string evaluationStatus = EvaluationMode +
                (EvaluationMode == EvaluationMode.Scheduled ? $" on {ScheduleInterval:N0} ms interval" : "");

            status.AppendLine($"     Calculation eval mode: {evaluationStatus}");
            status.AppendLine($"   Track published outputs: {TrackLastPublishedOutputs}");

            if (TrackLatestMeasurements)
            {
                MeasurementKey[] inputKeys = InputMeasurementKeys;

                if (inputKeys is not null && inputKeys.Length > 0)
                {
                    // Snapshot latest measurements once so content lines match the counter for the same rendering.
                    Dictionary<MeasurementKey, IMeasurement> latest =
                        LatestMeasurements
                        .Select(tm => tm as IMeasurement)
                        .ToDictionary(tm => tm.Key, tm => tm);

                    status.AppendLine();
                    status.AppendLine($"       Latest measurements: {latest.Count:N0} of {inputKeys.Length:N0} measurements(s) received");
                    status.AppendLine();

                    // Sample up to 10 keys so the status string stays bounded for large input lists.
                    int inputCount = Math.Min(inputKeys.Length, 10);

                    for (int i = 0; i < inputCount; i++)
                        WriteMeasurementDetail(status, inputKeys[i], latest, "received");

                    if (inputKeys.Length > inputCount)
                        status.AppendLine($"... and {inputKeys.Length - inputCount:N0} additional inputs(s) not shown".PadLeft(46));
                }
            }

            if (TrackLastPublishedOutputs)
            {
                MeasurementKey[] outputKeys = this.OutputMeasurementKeys();

                if (outputKeys is not null && outputKeys.Length > 0)
                {
                    // Snapshot under lock once so the counter and content lines in this status string are consistent.
                    Dictionary<MeasurementKey, IMeasurement> lastPublished;

                    // The copy is taken under the same lock used by OnNewMeasurements, so the
                    // status never enumerates the dictionary while a publish is writing to it.
                    using (m_lastPublishedOutputsLock.EnterScope())
                        lastPublished = new Dictionary<MeasurementKey, IMeasurement>(m_lastPublishedOutputs);

                    status.AppendLine();
                    status.AppendLine($"   Last calculated outputs: {lastPublished.Count:N0} of {outputKeys.Length:N0} measurement(s) published");
                    status.AppendLine();

                    // Sample up to 10 output keys so the status string stays bounded for large output lists.
                    int publishedCount = Math.Min(outputKeys.Length, 10);

                    for (int i = 0; i < publishedCount; i++)
                        WriteMeasurementDetail(status, outputKeys[i], lastPublished, "published");

                    if (outputKeys.Length > publishedCount)
                        status.AppendLine($"... and {outputKeys.Length - publishedCount:N0} additional output(s) not shown".PadLeft(46));
                }
            }

            status.AppendLine();

            return status.ToString();
        }
    }

    /// <summary>
    /// Storage is opened lazily on first access and keyed by the adapter name, so adapters with
    /// distinct names keep separate persisted values.
    /// </summary>
    private FileBackedDictionary<string, double> PersistedStorage =>
        m_persistedStorage ??= InitializePersistedStorage(Name);

    /// <inheritdoc/>
    public override void Initialize()
    {
        Dictionary<string, string> settings = Settings;

        // These three settings are forced before base.Initialize parses the connection string, so
        // user values for frame rate, clock source and latest-measurement tracking never take
        // effect; the calculation depends on latest values always being tracked.
        settings["FramesPerSecond"] = "1";
        settings["UseLocalClockAsRealTime"] = "true";
        settings["TrackLatestMeasurements"] = "true";

        base.Initialize();

        // Both settings are parsed by hand because their properties are marked IgnoreWhenParsing;
        // a missing or unparsable value silently keeps the current default rather than failing.
        if (settings.TryGetValue(nameof(EvaluationMode), out string? stringValue) && Enum.TryParse<EvaluationMode>(stringValue, true, out EvaluationMode mode))
            EvaluationMode = mode; // Default EvaluationMode.OnValueChange if not set or set to an invalid value.

        if (settings.TryGetValue(nameof(ScheduleInterval), out stringValue) && int.TryParse(stringValue, out int scheduleInterval))
            ScheduleInterval = scheduleInterval; // Default ScheduleInterval 0 if not set or set to an invalid value.

        if (settings.TryGetValue(nameof(TrackLastPublishedOutputs), out stringValue))
            TrackLastPublishedOutputs = stringValue.ParseBoolean();

        // Measurements arriving outside the lag/lead window are dropped rather than stored, so a
        // stale or future-stamped value can never replace the latest good input.
        LatestMeasurements.OutlierOperation = TemporalOutlierOperation.DropData;

        // Layout validation runs after base.Initialize so that InputMeasurementKeys,
        // OutputMeasurements and their signal types have already been parsed; validating earlier
        // would see empty arrays and fail the minimum argument count.
        ValidateArgumentLayout();

        // Additional input keys are resolved once here and cached; GetAdditionalInputKey throws
        // for any name that was not resolved at this point, so it must run before the adapter
        // starts evaluating.
        ResolveAdditionalInputKeys();

        if (EvaluationMode == EvaluationMode.Scheduled)
        {
            // A scheduled calculation with no positive interval would never run, so initialization
            // fails here instead of leaving an idle adapter.
            if (ScheduleInterval <= 0)
                throw new InvalidOperationException($"{nameof(ScheduleInterval)} must be greater than zero when {nameof(EvaluationMode)} is {nameof(EvaluationMode.Scheduled)}.");

            // The timer is created disabled and only started in Start, so no scheduled evaluation
            // can fire before the adapter is running.
            m_scheduleTimer = new Timer(ScheduleInterval)
            {
                AutoReset = true,
                Enabled = false
            };

            m_scheduleTimer.Elapsed += ScheduleTimerElapsed;
        }
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        // Dispose is idempotent; the flag is set in the finally block so even an early return for
        // a finalizer call marks the instance as disposed and still reaches base.Dispose.
        if (m_disposed)
            return;

        try
        {
            if (!disposing)
                return;

            if (m_scheduleTimer is not null)
            {
                m_scheduleTimer.Stop();
                // The handler is detached before disposal so a tick already queued cannot call
                // back into a disposed adapter.
                m_scheduleTimer.Elapsed -= ScheduleTimerElapsed;
                m_scheduleTimer.Dispose();
                m_scheduleTimer = null;
            }

            // Persisted storage is only created on first use, so it may still be null here when no
            // persisted value was ever read or written.
            m_persistedStorage?.Dispose();
            m_persistedStorage = null;
        }
        finally
        {
            m_disposed = true;  // Prevent duplicate dispose.
            base.Dispose(disposing);
        }
    }

    /// <summary>Validates the configured inputs, outputs and additional parameters against the argument layout.</summary>
    protected virtual void ValidateArgumentLayout()
        => SCADAHelpers.ValidateArgumentLayout(
            MinimumArgumentCount,
            MaximumArgumentCount,
            GetArgumentLayout,
            InputMeasurementKeys?.Length ?? 0,
            OutputMeasurements?.Length ?? 0,
            InputMeasurementKeyTypes,
            OutputMeasurementTypes,
            AdditionalParameters);

    private void ResolveAdditionalInputKeys()
    {
        IReadOnlyList<AdditionalParameter>? parameters = AdditionalParameters;

        if (parameters is null)
            return;

        Dictionary<string, MeasurementKey>? resolved = null;

        foreach (AdditionalParameter parameter in parameters)
        {
            if (parameter.Direction != SlotDirection.Input)
                continue;

            // A missing or blank value means the connection string did not carry the paired point,
            // so startup fails rather than running with an unresolved input.
            if (!Settings.TryGetValue(parameter.Name, out string? raw) || string.IsNullOrWhiteSpace(raw))
                throw new InvalidOperationException($"Required additional input parameter \"{parameter.Name}\" is missing from the adapter connection string — cross-adapter pairing was not wired.");

            MeasurementKey[] parsedKeys = ParseInputMeasurementKeys(DataSource, false, raw, "ActiveMeasurements");

            if (parsedKeys.Length == 0)
                throw new InvalidOperationException($"Failed to parse additional input parameter \"{parameter.Name}\" value \"{raw}\" into a valid measurement key.");

            // Only one key is kept per parameter; extra keys from a filter expression are reported
            // and ignored.
            if (parsedKeys.Length > 1)
                OnStatusMessage(MessageLevel.Warning, $"Additional input parameter \"{parameter.Name}\" value \"{raw}\" parsed to {parsedKeys.Length:N0} measurement keys; using the first one ({parsedKeys[0]}).");

            MeasurementKey key = parsedKeys[0];

            // A key that parses but maps to no known measurement is rejected, so every cached key
            // refers to a real measurement.
            if (ReferenceEquals(key, MeasurementKey.Undefined))
                throw new InvalidOperationException($"Additional input parameter \"{parameter.Name}\" value \"{raw}\" did not resolve to a known measurement.");

            // Lookups by parameter name ignore case; the dictionary stays null when no
            // input-direction parameter exists, and GetAdditionalInputKey then throws for every
            // name.
            resolved ??= new Dictionary<string, MeasurementKey>(StringComparer.OrdinalIgnoreCase);
            resolved[parameter.Name] = key;
        }

        m_additionalInputKeys = resolved;
    }

    /// <summary>
    /// Resolved measurement key for an input-direction additional parameter by name (from <see cref="AdditionalParameters"/>).
    /// </summary>
    protected MeasurementKey GetAdditionalInputKey(string name)
    {
        // A null entry is treated the same as an absent one, so callers always receive a usable
        // key or an exception.
        if (m_additionalInputKeys is not null && m_additionalInputKeys.TryGetValue(name, out MeasurementKey? key) && key is not null)
            return key;

        throw new InvalidOperationException($"No input-direction additional parameter named \"{name}\" was resolved for this adapter.");
    }

    /// <summary>Validates a fixed argument layout for the populated slot count.</summary>
    protected static IReadOnlyList<ArgumentSlot> Validate(int populatedSlotCount, IReadOnlyList<ArgumentSlot> layout)
        => SCADAHelpers.ValidateFixedLayout(populatedSlotCount, layout);

    /// <inheritdoc/>
    public override void Start()
    {
        base.Start();
        // The timer starts only after the base has started so a tick cannot evaluate against an
        // adapter that is not yet running.
        m_scheduleTimer?.Start();
    }

    /// <inheritdoc/>
    public override void Stop()
    {
        // The timer stops before the base stops so no scheduled evaluation runs during or after
        // shutdown.
        m_scheduleTimer?.Stop();
        base.Stop();
    }

    private void ScheduleTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            // Exceptions are caught here because an exception escaping a System.Timers elapsed
            // handler would otherwise be swallowed without any report; a failed run is logged as a
            // warning and the timer keeps firing.
            OnProcessScheduledEvent();
        }
        catch (Exception ex)
        {
            OnProcessException(MessageLevel.Warning, new InvalidOperationException($"Scheduled evaluation failed: {ex.Message}", ex));
        }
    }

    /// <inheritdoc/>
    public override void QueueMeasurementsForProcessing(IEnumerable<IMeasurement> measurements)
    {
        // The sequence is materialized once so the base queue and OnProcessMeasurements see the
        // same items even when the caller passed a lazy, single-pass enumerable.
        IList<IMeasurement> measurementList = measurements as IList<IMeasurement> ?? [.. measurements];

        base.QueueMeasurementsForProcessing(measurementList);

        // Subclasses are notified after the base has queued the frame, so latest-measurement
        // lookups made inside OnProcessMeasurements already reflect these values.
        OnProcessMeasurements(measurementList);
    }

    /// <summary>Called for each incoming frame's measurements (default noop).</summary>
    protected virtual void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
    }

    /// <summary>Called each scheduled interval (default noop).</summary>
    protected virtual void OnProcessScheduledEvent()
    {
    }

    /// <inheritdoc/>
    protected override void OnNewMeasurements(ICollection<IMeasurement> measurements)
    {
        // Every measurement published through this adapter is recorded, keyed by output key, so
        // only the most recent value per output is kept for the status report.
        if (TrackLastPublishedOutputs)
        {
            using (m_lastPublishedOutputsLock.EnterScope())
            {
                foreach (IMeasurement measurement in measurements)
                    m_lastPublishedOutputs[measurement.Key] = measurement;
            }
        }

        // Tracking happens before the base call so the status reflects a value as soon as it is
        // handed on for publishing.
        base.OnNewMeasurements(measurements);
    }

    /// <inheritdoc/>
    public override string GetShortStatus(int maxLength) =>
        $"Calculated {ProcessedMeasurements:N0} so far...".CenterText(maxLength);

    #region Persisted values helpers

    /// <summary>
    /// Gets the persisted value for the specified <c>variableName</c> if it exists; otherwise returns the <c>defaultValue</c>.
    /// </summary>
    /// <param name="variableName">Name of the variable (whole value, no array syntax).</param>
    /// <param name="defaultValue">Value returned when <paramref name="variableName"/> is not present.</param>
    /// <returns>
    /// The stored value, or <paramref name="defaultValue"/> when <paramref name="variableName"/> is not present.
    /// </returns>
    protected double GetPersistedValue(string variableName, double defaultValue = AnalogNullSentinel) =>
        SCADAHelpers.GetPersistedValue(PersistedStorage, variableName, defaultValue);

    /// <summary>
    /// Sets or inserts a persisted value to the the specified <c>variableName</c>.
    /// </summary>
    /// <param name="variableName">The variable name of the persisted</param>
    /// <param name="value">Value to store.</param>
    protected void SetPersistedValue(string variableName, double value) =>
        SCADAHelpers.SetPersistedValue(PersistedStorage, variableName, value);

    /// <summary>
    /// Gets the persisted status for the specified <c>variableName</c> if it exists; otherwise returns the <c>defaultStatus</c>.
    /// </summary>
    /// <param name="variableName">Name of the variable.</param>
    /// <param name="defaultStatus">Status returned when <paramref name="variableName"/> is not present.</param>
    /// <returns>
    /// The stored status, or <paramref name="defaultStatus"/> when the storage has no entry for <paramref name="variableName"/>.
    /// </returns>
    protected ushort GetPersistedStatus(string variableName, ushort defaultStatus = 0) =>
        SCADAHelpers.GetPersistedStatus(PersistedStorage, variableName, defaultStatus);

    /// <summary>
    /// Sets or inserts a persisted status to the the specified <c>variableName</c>.
    /// </summary>
    /// <param name="variableName">The variable name of the persisted status.</param>
    /// <param name="status">The status value to persist.</param>
    protected void SetPersistedStatus(string variableName, ushort status) =>
        SCADAHelpers.SetPersistedStatus(PersistedStorage, variableName, status);

    /// <summary>
    /// Indicates whether the specified <paramref name="variableName"/> exists in the persisted dictionary.
    /// </summary>
    /// <param name="variableName">Name of the variable to test.</param>
    protected bool HasPersistedValue(string variableName) =>
        SCADAHelpers.HasPersistedValue(PersistedStorage, variableName);

    #endregion

    #region Protected Methods

    /// <summary>
    /// Determines whether the latest measurement set contains a measurement for the specified <paramref name="key"/>.
    /// </summary>
    /// <param name="key">The measurement key.</param>
    protected bool HasLatestMeasurement(MeasurementKey key) => SCADAHelpers.HasLatestMeasurement(this, key);

    /// <summary>
    /// Gets a value indicating whether the analog measurement for <paramref name="key"/> is missing or null.
    /// </summary>
    /// <param name="key">Key to evaluate (canonical input key, not a positional slot index).</param>
    protected bool IsAnalogNull(MeasurementKey key) => SCADAHelpers.IsAnalogNull(this, key);

    /// <summary>
    /// Publish a single value to the output at <paramref name="index"/> with the specified flags.
    /// </summary>
    /// <param name="value">The calculated value.</param>
    /// <param name="flags">The flags to apply to the measurement.</param>
    /// <param name="index">The index of the output slot to publish to.</param>
    protected void PublishResult(double value, MeasurementStateFlags flags = MeasurementStateFlags.Normal, int index = 0)
    {
        // The output's metadata is cloned with the new value and stamped with RealTime, which is
        // the local clock because UseLocalClockAsRealTime is forced true in Initialize.
        Measurement measurement = Measurement.Clone(OutputMeasurements[index], value, RealTime);
        measurement.StateFlags = flags;

        OnNewMeasurements([measurement]);
    }

    /// <summary>
    /// Publish zero or more calculated values to the corresponding outputs, one per entry of <paramref name="values"/> in positional order, all with the 
    /// same <paramref name="flags"/>. Mixed-state results (e.g., some values Normal flags, others Garbage flags) must be composed via
    /// <see cref="PublishResults(ValueTuple{double, MeasurementStateFlags?}[])"/>.
    /// </summary>
    /// <param name="values">Calculated values; this method does not store the reference beyond the call.</param>
    /// <param name="flags">Measurement state flags applied to each output.</param>
    protected void PublishResults(double[] values, MeasurementStateFlags flags = MeasurementStateFlags.Normal)
    {
        IMeasurement[] results = new IMeasurement[values.Length];

        for (int i = 0; i < values.Length; i++)
        {
            // Values map to outputs by position, so values must not be longer than
            // OutputMeasurements; a shorter array publishes only the leading outputs and an empty
            // array publishes an empty batch.
            Measurement measurement = Measurement.Clone(OutputMeasurements[i], values[i], RealTime);

            measurement.StateFlags = flags;

            results[i] = measurement;
        }

        OnNewMeasurements(results);
    }

    /// <summary>
    /// Publish zero or more calculated values to the corresponding outputs, one per tuple <c>Value</c> (position <c>0</c> ... <c>n-1</c>).
    /// Each output is stamped with <c>Value.Flags ?? MeasurementStateFlags.Normal</c>.
    /// </summary>
    /// <param name="args">One or more calculated values paired with optional measurement state flags.</param>
    /// <remarks>
    /// Mixed-state publishers build an args array where the normal slots leave <c>Flags</c> as <c>null</c>
    /// and the affected slots carry an explicit flag. This method does not store the reference beyond the call.
    /// </remarks>
    protected void PublishResults(params ValueTuple<double, MeasurementStateFlags?>[] args)
    {
        IMeasurement[] results = new IMeasurement[args.Length];

        for (int i = 0; i < args.Length; i++)
        {
            (double value, MeasurementStateFlags? flags) = args[i];
            
            // As with the array overload, tuple i always goes to output i, and a null flag is
            // published as Normal.
            Measurement measurement = Measurement.Clone(OutputMeasurements[i], value, RealTime);

            measurement.StateFlags = flags ?? MeasurementStateFlags.Normal;

            results[i] = measurement;
        }

        OnNewMeasurements(results);
    }

    /// <summary>
    /// Indicates whether the measurement for the given <paramref name="key"/> is concatenated in the source.
    /// </summary>
    /// <param name="key">Measurement key to test.</param>
    protected bool IsConcatenatedMeasurement(MeasurementKey key) =>
        SCADAHelpers.IsConcatenatedMeasurement(DataSource, key);

    /// <summary>
    /// Indicates whether the measurement for the given <paramref name="key"/> is backed by a constant source.
    /// </summary>
    /// <param name="key">Measurement key to test.</param>
    protected bool IsConstantMeasurement(MeasurementKey key) =>
        SCADAHelpers.IsConstantMeasurement(DataSource, key);

    /// <summary>
    /// Gets the status word for <paramref name="key"/>.
    /// </summary>
    /// <param name="key">Canonical <see cref="global::Gemstone.Timeseries.MeasurementKey"/> (same identity model the adapter uses at runtime).</param>
    /// <returns>The status word for the measurement located at <paramref name="key"/> in <see cref="FacileActionAdapterBase.LatestMeasurements"/>.</returns>
    protected ushort GetStatus(MeasurementKey key) => SCADAHelpers.GetStatus(this, key);

    /// <summary>
    /// Returns the associated measured value for the given key from the LatestMeasurements.
    /// </summary>
    /// <param name="key">Lookup key.</param>
    /// <returns>The latest value for <paramref name="key"/>.</returns>
    protected double GetValue(MeasurementKey key) => SCADAHelpers.GetValue(this, key);

    /// <summary>Returns <c>true</c> when the quality for <paramref name="key"/> is good.</summary>
    /// <param name="key">Lookup key.</param>
    protected bool IsQualityGood(MeasurementKey key) => SCADAHelpers.IsQualityGood(this, key);

    /// <summary>Returns <c>true</c> when the quality for <paramref name="key"/> is garbage.</summary>
    /// <param name="key">Lookup key.</param>
    protected bool IsQualityGarbage(MeasurementKey key) => SCADAHelpers.IsQualityGarbage(this, key);

    /// <summary>Returns <c>true</c> when <see cref="MeasurementStateFlags.BadData"/> or <see cref="MeasurementStateFlags.FlatlineAlarm"/> is set.</summary>
    /// <param name="key">Lookup key.</param>
    protected bool IsOld(MeasurementKey key)
    {
        // A key with no latest measurement reports false here, so these flag checks never treat a
        // missing value as bad; use IsAnalogNull or HasLatestMeasurement to detect absence.
        if (!HasLatestMeasurement(key))
            return false;

        MeasurementStateFlags flags = GetStateFlags(key);

        // Either flag counts; for example a value with only FlatlineAlarm set is reported as old.
        return (flags & (MeasurementStateFlags.BadData | MeasurementStateFlags.FlatlineAlarm)) != 0;
    }

    /// <summary>Returns <c>true</c> when <see cref="MeasurementStateFlags.ReceivedAsBad"/> is set.</summary>
    /// <param name="key">Lookup key.</param>
    protected bool IsTelemetryFailed(MeasurementKey key)
    {
        if (!HasLatestMeasurement(key))
            return false;

        MeasurementStateFlags flags = GetStateFlags(key);

        return (flags & MeasurementStateFlags.ReceivedAsBad) != 0;
    }

    /// <summary>Returns <c>true</c> when <see cref="MeasurementStateFlags.OverRangeError"/> or <see cref="MeasurementStateFlags.MeasurementError"/> is set.</summary>
    /// <param name="key">Lookup key.</param>
    protected bool IsUnreasonable(MeasurementKey key)
    {
        if (!HasLatestMeasurement(key))
            return false;

        MeasurementStateFlags flags = GetStateFlags(key);

        // Either over-range or measurement error is enough to treat the value as unreasonable.
        return (flags & UnreasonableMask) != 0;
    }

    /// <summary>Returns <c>true</c> when <see cref="MeasurementStateFlags.WarningHigh"/> or <see cref="MeasurementStateFlags.WarningLow"/> is set.</summary>
    /// <param name="key">Lookup key.</param>
    protected bool IsReplaced(MeasurementKey key)
    {
        if (!HasLatestMeasurement(key))
            return false;

        MeasurementStateFlags flags = GetStateFlags(key);

        // A value is treated as replaced when either warning-limit flag is set.
        return (flags & (MeasurementStateFlags.WarningHigh | MeasurementStateFlags.WarningLow)) != 0;
    }

    /// <summary>Returns <c>true</c> when the quality for <paramref name="key"/> is suspect.</summary>
    /// <param name="key">Lookup key.</param>
    protected bool IsQualitySuspect(MeasurementKey key) => SCADAHelpers.IsQualitySuspect(this, key);

    /// <summary>Returns the raw <see cref="MeasurementStateFlags"/> flags for the key.</summary>
    /// <param name="key">Lookup key.</param>
    protected MeasurementStateFlags GetStateFlags(MeasurementKey key) => SCADAHelpers.GetStateFlags(this, key);

    #endregion
}
