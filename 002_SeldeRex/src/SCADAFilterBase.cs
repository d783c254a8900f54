using Gemstone.IO.Collections;
using Gemstone.Numeric.EE;
using Gemstone.StringExtensions;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;
using Gemstone.Timeseries.Data;
using System.ComponentModel;
using System.Text;

namespace SeldeRex;

/// <summary>
/// Represents the abstract base class for SCADA filter actions capable of processing measurement data and performing
/// calculations within an action adapter framework.
/// </summary>
/// <remarks>Derive from this class to implement custom SCADA filter logic that integrates with Gemstone's
/// timeseries data processing infrastructure. SCADAFilterBase provides configurable properties for measurement tracking
/// and input validation, and exposes helpers for handling measurement latency and processed input tracking. Subclasses
/// should override OnProcessMeasurements to implement specific filtering or calculation behavior.</remarks>
public abstract class SCADAFilterBase : FilterAdapterBase, ISCADACalc
{
    // Constants

    /// <summary>
    /// Defines the default time deviation tolerance, in seconds.
    /// </summary>
    public const double DefaultValidTimeTolerance = 1200;

    /// <summary>
    /// Defines the default value for determining if measurement updates should be tracked in a *public* cache. 
    /// </summary>
    /// <remarks>
    /// This is useful for performing filter operations based on most recent measurement updates.
    /// </remarks>
    public const bool DefaultTrackLatestMeasurements = true;

    /// <summary>
    /// Defines the default value for determining if last processed inputs should be tracked for diagnostic purposes.
    /// </summary>
    public const bool DefaultTrackLastProcessedInputs = true;

    // Fields
    private FileBackedDictionary<string, double>? m_persistedStorage;
    /// <summary>
    /// Holds the latest value, timestamp and quality per input. It is always created, even when
    /// TrackLatestMeasurements is false, so LagTime and LeadTime can always forward to it.
    /// </summary>
    private readonly ImmediateMeasurements m_latestMeasurements;  // Latest measurement buffer
    /// <summary>
    /// Keyed by measurement key, so only the newest measurement seen for each input is kept. Reads
    /// and writes go through m_lastProcessedInputsLock, because Status can be read on a different
    /// thread from the one processing measurements.
    /// </summary>
    private readonly Dictionary<MeasurementKey, IMeasurement> m_lastProcessedInputs = new();
    private readonly System.Threading.Lock m_lastProcessedInputsLock = new();
    private bool m_disposed;

    // Constructors

    /// <summary>
    /// Creates a new <see cref="SCADAFilterBase"/>.
    /// </summary>
    protected SCADAFilterBase()
    {
        // The cache measures lag and lead against the wall clock in UTC. It does not use
        // measurement timestamps, so a burst of old data is judged against the current time.
        m_latestMeasurements = new ImmediateMeasurements
        {
            RealTimeFunction = () => DateTime.UtcNow
        };
    }

    // Properties

    /// <summary>
    /// Gets or sets the canonical EMS name(s) this calc is known by. Overridden per calc.
    /// </summary>
    public abstract IReadOnlyList<string> EMSNames { get; }

    /// <summary>
    /// Gets the ordered <see cref="ArgumentSlot"/> layout for the selected arity. Overridden per
    /// fixed-arity calc; coupled calcs typically ignore the argument and return the same layout
    /// for every arity.
    /// </summary>
    public abstract IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount);

    /// <summary>
    /// Gets or sets flag that determines whether or not to track the latest received measurement values in a cache accessible to filter logic.
    /// </summary>
    /// <remarks>
    /// In most cases, filter logic benefits from caching the most recent measurement values during execution, however
    /// there could be cases where maintaining the memory used for the inner measurement cache could be prohibitive.
    /// </remarks>
    [ConnectionStringParameter]
    [DefaultValue(true)]
    [Description("Defines flag that determines whether or not to track the latest received measurement values in a cache accessible to filter logic.")]
    public virtual bool TrackLatestMeasurements { get; set; } = true;

    /// <summary>
    /// Gets or sets flag that determines if last processed inputs should be tracked for
    /// diagnostic purposes (e.g. surfaced by <see cref="Status"/>).
    /// </summary>
    [ConnectionStringParameter]
    [Description("Defines flag that determines if last processed inputs should be tracked for diagnostic purposes (e.g. surfaced by Status property).")]
    [DefaultValue(DefaultTrackLastProcessedInputs)]
    public bool TrackLastProcessedInputs { get; set; } = DefaultTrackLastProcessedInputs;

    /// <summary>
    /// Exposes <see cref="ImmediateMeasurements"/> that contain the latest quality flags, timestamps and values along with
    /// relevant functions for query near real-time values on an internally managed cache. 
    /// </summary>
    /// <remarks>
    /// Set <see cref="TrackLatestMeasurements"/> to false to disable tracking the latest measurements - caching measurements can 
    /// consume a prohibitively large amount of memory when high measurement throughput or a large number of input measurements are present.
    /// </remarks>
    public virtual ImmediateMeasurements LatestMeasurements => m_latestMeasurements;

    /// <summary>
    /// Indicates whether the filter operation supports temporal processing constraints
    /// </summary>
    public override bool SupportsTemporalProcessing => false;

    /// <inheritdoc />
    public virtual int MinimumArgumentCount => 1;

    /// <inheritdoc />
    public virtual int MaximumArgumentCount => MinimumArgumentCount;

    /// <inheritdoc />
    public virtual bool CommutativeVariableInputs => true;

    /// <inheritdoc />
    public IReadOnlyList<int> OutputArgumentIndexes => [];

    /// <inheritdoc />
    public virtual IReadOnlyList<Type>? CompanionAdapters => null;

    /// <inheritdoc />
    public IReadOnlyList<AdditionalParameter>? AdditionalParameters => null;

    /// <inheritdoc />
    public bool IsSingleton => false;

    /// <inheritdoc />
    public string? SingletonConnectionStringTemplate => null;

    /// <inheritdoc />
    public IReadOnlyList<string>? AdditionalInputParameters => SCADAHelpers.FilterAdditionalParameterNames(AdditionalParameters, SlotDirection.Input);

    /// <inheritdoc />
    public IReadOnlyList<string>? AdditionalOutputParameters => SCADAHelpers.FilterAdditionalParameterNames(AdditionalParameters, SlotDirection.Output);

    /// <summary>
    /// Gets configured input measurements, ignored when parsing connection string since this is a required parameter.
    /// </summary>
    [ConnectionStringParameter(IgnoreWhenParsing = true)]
    [DefaultValue(null)]
    [Description("Defines primary keys of input measurements the action adapter expects; can be one of a filter expression, measurement key, point tag or Guid.")]
    public override MeasurementKey[] InputMeasurementKeys
    {
        get { return base.InputMeasurementKeys; }
        // The base setter runs first so the signal type lookup below works on the same key array
        // that the base class stores.
        set
        {
            base.InputMeasurementKeys = value;
            // Signal types are resolved in the same order as the keys. ValidateArgumentLayout
            // relies on this order to match each key to its layout slot.
            InputMeasurementKeyTypes = DataSource.GetSignalTypes(value, "ActiveMeasurements");

            // Clear measurement cache if input measurements selection has changed
            if (TrackLatestMeasurements)
                LatestMeasurements.ClearMeasurementCache();

            // Inputs processed under the old selection no longer count toward Status
            lock (m_lastProcessedInputsLock)
                m_lastProcessedInputs.Clear();
        }
    }

    /// <summary>
    /// Gets expected input signal types based on <see cref="InputMeasurementKeys"/>.
    /// </summary>
    public virtual SignalType[] InputMeasurementKeyTypes { get; private set; }

    /// <summary>
    /// Gets or sets the allowed past time deviation tolerance, in seconds.
    /// </summary>
    [ConnectionStringParameter]
    [DefaultValue(DefaultValidTimeTolerance)]
    [Description("Defines the allowed past time deviation tolerance, in seconds.")]
    public double LagTime
    {
        // LagTime and LeadTime have no backing field of their own. They live in the cache, so they
        // are kept even when tracking is disabled.
        get => LatestMeasurements.LagTime;
        set => LatestMeasurements.LagTime = value;
    }

    /// <summary>
    /// Gets or sets the allowed future time deviation tolerance, in seconds.
    /// </summary>
    [ConnectionStringParameter]
    [DefaultValue(DefaultValidTimeTolerance)]
    [Description("Defines the allowed future time deviation tolerance, in seconds (can be sub-second).")]
    public double LeadTime
    {
        get => LatestMeasurements.LeadTime;
        set => LatestMeasurements.LeadTime = value;
    }

    /// <summary>
    /// Subclasses may implement custom status values by overriding this function
    /// </summary>
    public override string Status
    {
        get
        {
            // Status is built fresh on each read. It can be called at any time, including before
            // Initialize.
            StringBuilder status = new();

            status.Append(base.Status);
            status.AppendLine($"      Measurement tracking: {(TrackLatestMeasurements ? "Enabled" : "Disabled")}");
            status.AppendLine($"    Track processed inputs: {TrackLastProcessedInputs}");

            if (TrackLastProcessedInputs)
            {
                MeasurementKey[] expectedKeys = InputMeasurementKeys;

                // The null-conditional check covers a null key array. It also skips the whole
                // section when there are no inputs, so the report never prints "0 of 0".
                if (expectedKeys?.Length > 0)
                {
                    Dictionary<MeasurementKey, IMeasurement> snapshot;

                    // The snapshot is copied under the lock and then formatted outside it. This
                    // keeps ProcessMeasurements from waiting while the report string is built.
                    lock (m_lastProcessedInputsLock)
                        snapshot = new Dictionary<MeasurementKey, IMeasurement>(m_lastProcessedInputs);

                    status.AppendLine();
                    status.AppendLine($"     Last processed inputs: {snapshot.Count:N0} of {expectedKeys.Length:N0} measurement(s) processed");
                    status.AppendLine();

                    // At most 10 inputs are listed in detail so the status text stays short for
                    // calcs with many operands. For example, 25 inputs print 10 rows followed by
                    // "... and 15 additional input(s)".
                    const int MaxDetailed = 10;
                    int detailCount = Math.Min(expectedKeys.Length, MaxDetailed);

                    // The rows follow the configured key order, not the order in the snapshot.
                    // Inputs with no data yet show a "not yet processed" marker.
                    for (int i = 0; i < detailCount; i++)
                        SCADAHelpers.WriteMeasurementDetail(status, expectedKeys[i], snapshot, "processed");

                    if (expectedKeys.Length > detailCount)
                        status.AppendLine($"... and {expectedKeys.Length - detailCount:N0} additional input(s) not shown".PadLeft(46));
                }
            }

            status.AppendLine();

            return status.ToString();
        }
    }

    /// <summary>
    /// The file-backed store is opened lazily on first use, so calcs that never persist anything
    /// never create a file. The file name comes from Name, so two adapters with the same Name share
    /// one file.
    /// </summary>
    private FileBackedDictionary<string, double> PersistedStorage => m_persistedStorage ??= SCADAHelpers.InitializePersistedStorage(Name);

    // Methods

    /// <summary>
    /// Initializes <see cref="SCADAFilterBase"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Configured inputs do not match the calculation's argument layout.
    /// </exception>
    public override void Initialize()
    {
        // The base class parses the connection string first, which fills in InputMeasurementKeys
        // and Settings before they are read below.
        base.Initialize();

        Dictionary<string, string> settings = Settings;

        // These flags are set again from Settings here, so their values are final before the cache
        // is configured in the next step.
        if (settings.TryGetValue(nameof(TrackLatestMeasurements), out string? setting))
            TrackLatestMeasurements = setting.ParseBoolean();

        if (settings.TryGetValue(nameof(TrackLastProcessedInputs), out setting))
            TrackLastProcessedInputs = setting.ParseBoolean();

        if (TrackLatestMeasurements)
        {
            // A missing LagTime or LeadTime setting resets the value to 1200 s. Any value set
            // earlier through the property is overwritten. double.Parse throws on non-numeric
            // text, which makes Initialize fail.
            LatestMeasurements.LagTime = settings.TryGetValue(nameof(LagTime), out setting) ? double.Parse(setting) : DefaultValidTimeTolerance;
            LatestMeasurements.LeadTime = settings.TryGetValue(nameof(LeadTime), out setting) ? double.Parse(setting) : DefaultValidTimeTolerance;
            // Measurements outside the lag/lead window are still stored, but marked with a bad
            // state rather than dropped. This means quality checks see them as bad, not as
            // missing.
            LatestMeasurements.OutlierOperation = TemporalOutlierOperation.PublishWithBadState;
        }

        // Validation runs last, after the keys and their signal types are known. Any mismatch
        // throws InvalidOperationException, and the adapter does not finish initializing.
        ValidateArgumentLayout();
    }

    /// <summary>
    /// Releases unmanaged resources and optionally releases managed resources.
    /// </summary>
    /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        // This guard makes Dispose safe to call more than once. The base class is only disposed
        // once.
        if (m_disposed)
            return;

        try
        {
            // The persisted store is a managed object, so it is released only when disposing is
            // true. The finally block still marks this object disposed and disposes the base
            // class.
            if (!disposing)
                return;

            m_persistedStorage?.Dispose();
            // Setting the field to null means any later access through PersistedStorage opens a
            // new store instead of using the disposed one.
            m_persistedStorage = null;
        }
        finally
        {
            m_disposed = true;
            base.Dispose(disposing);
        }
    }

    // Validate ARG layout and source data types
    // Very important operation when input source data is manually configured,
    // so that input types are validated against calc expectations.
    // Without this operation, the algorithm could apply calculations to the wrong
    // inputs which would very likely produce unexpected results.

    /// <summary>
    /// Validates the configured ARG layout against the calculation's expected layout.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Validates that input measurement key types match the expected
    /// <see cref="ArgumentSlot"/> and <see cref="AdditionalParameter"/> signal types using <see cref="SCADAHelpers.ValidateArgumentLayout"/>.
    /// </para>
    /// </remarks>
    protected virtual void ValidateArgumentLayout()
    {
        // This base class has no output slots, so the output count is 0 and the output type list
        // is empty. A layout that declares an output slot therefore fails the output-count check.
        SCADAHelpers.ValidateArgumentLayout(
            MinimumArgumentCount,
            MaximumArgumentCount,
            GetArgumentLayout,
            InputMeasurementKeys?.Length ?? 0,
            0,
            InputMeasurementKeyTypes,
            [],
            AdditionalParameters);
    }

    /// <summary>
    /// Convenience helper for fixed-count argument layout validation.
    /// </summary>
    protected static IReadOnlyList<ArgumentSlot> Validate(int populatedSlotCount, IReadOnlyList<ArgumentSlot> layout)
    {
        return SCADAHelpers.ValidateFixedLayout(populatedSlotCount, layout);
    }
    
    /// <summary>
    /// Gets a short status string with a specified maximum length that displays how many measurements have been filtered so far
    /// </summary>
    /// <param name="maxLength">Maximum number of available characters display.</param>
    /// <returns>Text based status.</returns>
    public override string GetShortStatus(int maxLength)
    {
        return $"Filtered {ProcessedMeasurements:N0} so far...".CenterText(maxLength);
    }
    
    /// <summary>
    /// Processes latest measurements, when <see cref="TrackLatestMeasurements"/> is enabled.
    /// </summary>
    /// <param name="measurements">Collection of measurements to process.</param>
    protected override void ProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
        // The measurements are turned into a list once, so a one-pass enumerable can be read by
        // both caches and then by OnProcessMeasurements.
        IList<IMeasurement> measurementList = measurements as IList<IMeasurement> ?? [.. measurements];

        if (TrackLatestMeasurements)
        {
            foreach (IMeasurement measurement in measurementList)
            {
                // The cache is updated before OnProcessMeasurements runs, so the subclass logic
                // sees values that include this batch.
                m_latestMeasurements.UpdateMeasurementValue(measurement);
            }
        }

        if (TrackLastProcessedInputs)
        {
            lock (m_lastProcessedInputsLock)
            {
                // When a batch holds the same key more than once, the later measurement wins.
                foreach (IMeasurement measurement in measurementList)
                    m_lastProcessedInputs[measurement.Key] = measurement;
            }
        }

        OnProcessMeasurements(measurementList);
    }

    /// <summary>
    /// Allows sub-classes to perform actions on measured data. This will get called when there is measured data to process.
    /// </summary>
    /// <param name="measurements">Measurements to process.</param>
    protected virtual void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
    {
    }

    /// <summary>
    /// Gets the last value written for a persisted variable, or a default value when there is no calc or none stored.
    /// </summary>
    /// <param name="variableName">Key for the persisted value.</param>
    /// <param name="defaultValue">Value to return when no calc value has been stored. Defaults to the CIM null sentinel.</param>
    protected double GetPersistedValue(string variableName, double defaultValue = SCADAHelpers.AnalogNullSentinel)
    {
        // Reading a persisted value opens the backing file on first use.
        return SCADAHelpers.GetPersistedValue(PersistedStorage, variableName, defaultValue);
    }

    /// <summary>
    /// Writes a value into the calc's persisted storage for the given key.
    /// </summary>
    /// <param name="variableName">Key for the persisted value.</param>
    /// <param name="value">The analog value to persist.</param>
    protected void SetPersistedValue(string variableName, double value)
    {
        // The value is written through the file-backed dictionary, so it can be read again on the
        // next run under the same Name.
        SCADAHelpers.SetPersistedValue(PersistedStorage, variableName, value);
    }

    /// <summary>
    /// Gets persisted calc status, or the default status when nothing is stored yet.
    /// </summary>
    /// <param name="variableName">Persisted status key.</param>
    /// <param name="defaultStatus">Status to return when no prior value exists.</param>
    protected ushort GetPersistedStatus(string variableName, ushort defaultStatus = 0)
    {
        // Status is stored as a double and cast back to ushort. A stored value outside 0 to 65535
        // does not round-trip.
        return SCADAHelpers.GetPersistedStatus(PersistedStorage, variableName, defaultStatus);
    }

    /// <summary>
    /// Writes a value into the calc's persisted storage for the given key.
    /// </summary>
    /// <param name="variableName">Key for the persisted status.</param>
    /// <param name="status">The status to persist.</param>
    protected void SetPersistedStatus(string variableName, ushort status)
    {
        SCADAHelpers.SetPersistedStatus(PersistedStorage, variableName, status);
    }

    /// <summary>
    /// True when a calc value was previously persisted for the given key.
    /// </summary>
    /// <param name="variableName">Key to check for a stored value.</param>
    protected bool HasPersistedValue(string variableName)
    {
        return SCADAHelpers.HasPersistedValue(PersistedStorage, variableName);
    }

    /// <summary>
    /// True when a latest value was received for the given input key.
    /// </summary>
    /// <param name="key">Input measurement key to check.</param>
    protected bool HasLatestMeasurement(MeasurementKey key)
    {
        // This reads the tracked cache, so it is always false when TrackLatestMeasurements is
        // disabled.
        return SCADAHelpers.HasLatestMeasurement(this, key);
    }

    /// <summary>
    /// True when the latest value for an analog input is within 1e30 of the CIM null sentinel (-1e34),
    /// or when nothing has been received yet.
    /// </summary>
    /// <param name="key">Input measurement key to check.</param>
    protected bool IsAnalogNull(MeasurementKey key)
    {
        // Any value within 1e30 of -1e34 counts as null. For example, -9.5e33 is null and -1e29 is
        // not.
        return SCADAHelpers.IsAnalogNull(this, key);
    }

    /// <summary>
    /// Latest value for an input key, or 0 when nothing has been received yet.
    /// </summary>
    /// <param name="key">Input measurement key to read.</param>
    protected double GetValue(MeasurementKey key)
    {
        return SCADAHelpers.GetValue(this, key);
    }

    /// <summary>
    /// Latest value for an input key truncated to a 16-bit CIM status word.
    /// </summary>
    /// <param name="key">Input measurement key to read.</param>
    protected ushort GetStatus(MeasurementKey key)
    {
        // A value with a fractional part is truncated by the cast. For example, 2.9 becomes status
        // 2.
        return SCADAHelpers.GetStatus(this, key);
    }

    /// <summary>
    /// Latest state flags for an input, or <c>BadData</c> when nothing has been received yet.
    /// </summary>
    /// <param name="key">Input measurement key to read.</param>
    protected MeasurementStateFlags GetStateFlags(MeasurementKey key)
    {
        return SCADAHelpers.GetStateFlags(this, key);
    }

    /// <summary>
    /// True when none of the <c>BadData</c>/<c>SuspectData</c>/<c>BadTime</c>/<c>SuspectTime</c> flags are set.
    /// </summary>
    /// <param name="key">Input measurement key to check.</param>
    protected bool IsQualityGood(MeasurementKey key)
    {
        return SCADAHelpers.IsQualityGood(this, key);
    }

    /// <summary>
    /// True when the GARBAGE (bad data) quality flag is set for an input.
    /// </summary>
    /// <param name="key">Input measurement key to check.</param>
    protected bool IsQualityGarbage(MeasurementKey key)
    {
        return SCADAHelpers.IsQualityGarbage(this, key);
    }

    /// <summary>
    /// True when the SUSPECT (suspect data) state flag is set for an input.
    /// </summary>
    /// <param name="key">Input measurement key to check.</param>
    protected bool IsQualitySuspect(MeasurementKey key)
    {
        return SCADAHelpers.IsQualitySuspect(this, key);
    }

    /// <summary>
    /// True when the OUT/INS row description matches the Measurement Import Utility
    /// <c> concatenated </c> marker (3-state status: 2 = open, 0 = closed, 1 = indeterminate).
    /// </summary>
    /// <param name="key">Input or output measurement key whose description is checked.</param>
    protected bool IsConcatenatedMeasurement(MeasurementKey key)
    {
        // The check reads the measurement description from DataSource metadata, not the live
        // values.
        return SCADAHelpers.IsConcatenatedMeasurement(DataSource, key);
    }

    /// <summary>
    /// True when the OUT analog description matches the Measurement Import Utility
    /// <c> constant </c> display marker (post-classifier constant sentinel).
    /// </summary>
    /// <param name="key">Output measurement key whose description is checked.</param>
    protected bool IsConstantMeasurement(MeasurementKey key)
    {
        return SCADAHelpers.IsConstantMeasurement(DataSource, key);
    }
}
