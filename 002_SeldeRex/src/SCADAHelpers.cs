using Gemstone.IO.Collections;
using Gemstone.IO;
using Gemstone.StringExtensions;
using System.Data;
using System.Text;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Data;
using Gemstone.Numeric.EE;

namespace SeldeRex;

internal static class SCADAHelpers
{
    /// <summary>
    /// This mirrors the filter's default so helper code can use it without referring to the adapter
    /// type.
    /// </summary>
    public const double DefaultValidTimeTolerance = SCADAFilterBase.DefaultValidTimeTolerance;
    internal const bool DefaultTrackLatestMeasurements = SCADAFilterBase.DefaultTrackLatestMeasurements;

    public const double AnalogNullSentinel = -1E34;
    public const double AnalogNullEpsilon = 1E30;
    public const double SquareRootOf3 = 1.73205080756887729352744634151;
    public const double SineOf30 = 0.5;
    public const double CosineOf30 = 0.86602540378443864676372317075;

    /// <summary>
    /// These flags are combined so that one bitwise test can check for either an error or an
    /// over-range reading.
    /// </summary>
    public const MeasurementStateFlags UnreasonableMask = MeasurementStateFlags.MeasurementError | MeasurementStateFlags.OverRangeError;

    private static string? s_configurationCachePath;

    public static string ConfigurationCachePath
    {
        get
        {
            // The directory is computed and created on first access. Concurrent first calls may
            // both run this, which is harmless because creating a directory that already exists is
            // a no-op; the path is kept only once its directory exists, so no caller gets it early.
            if (string.IsNullOrEmpty(s_configurationCachePath))
            {
                string configurationCachePath = $"{FilePath.GetAbsolutePath("")}{Path.DirectorySeparatorChar}ConfigurationCache{Path.DirectorySeparatorChar}";

                if (!Directory.Exists(configurationCachePath))
                    Directory.CreateDirectory(configurationCachePath);

                s_configurationCachePath = configurationCachePath;
            }

            return s_configurationCachePath;
        }
    }

    /// <summary>
    /// Lookup which device a measurement id is associated with.
    /// </summary>
    public static string? LookupDevice(this DataSet dataSource, Guid signalID)
    {
        DataRow? row = dataSource.LookupMetadata(signalID, "ActiveMeasurements");
        string? device = null;

        if (row is not null)
            device = row["Device"].ToString();

        // The result is upper-cased so device comparisons do not depend on case. A null is
        // returned when the signal has no ActiveMeasurements row.
        return device?.ToUpper();
    }

    /// <summary>
    /// Determines whether the status word indicates Closed or the interim state.
    /// </summary>
    public static bool HasSBit(ushort value)
    {
        // Bit 0 is the S bit and bit 1 is the X bit. For example, 3 has both set, 2 has only X and
        // 1 has only S.
        return (value & 0x0001) != 0;
    }

    /// <summary>
    /// Determines whether the status word indicates Open (only meaningful for 3-state calcs).
    /// </summary>
    public static bool HasXBit(ushort value)
    {
        return (value & 0x0002) != 0;
    }

    /// <summary>
    /// Build a SCADA status word.
    /// </summary>
    /// <param name="sBit">True if status word indicates Close or interim state otherwise only valid when xBit = true.</param>
    /// <param name="xBit">True if status word indicates Open.</param>
    public static ushort BuildStatus(bool sBit, bool xBit = false)
    {
        // The result is built with bitwise OR, so both flags can be set at once. For example,
        // BuildStatus(true, true) returns 3.
        ushort status = 0;

        if (sBit)
            status |= 0x0001;

        if (xBit)
            status |= 0x0002;

        return status;
    }

    /// <summary>
    /// Initializes the persisted storage dictionary for this DLL, used for persisting timer state and certain filter values.
    /// </summary>
    /// <param name="name">Name used to build the persisted storage file name.</param>
    internal static FileBackedDictionary<string, double> InitializePersistedStorage(string name) =>
        new(Path.Combine(ConfigurationCachePath, name + "-PersistedStorage.bin"));

    internal static int GetTotalCIMSlotCount(int inputCount, int outputCount,
        IReadOnlyList<AdditionalParameter>? additionalParameters)
    {
        // Anything that is not Input is counted as an output here. The same rule is used in the
        // layout checks below.
        int extraInputs = 0;
        int extraOutputs = 0;

        if (additionalParameters is not null)
        {
            foreach (AdditionalParameter parameter in additionalParameters)
            {
                if (parameter.Direction == SlotDirection.Input)
                    extraInputs++;
                else
                    extraOutputs++;
            }
        }

        // CIM argument count excludes configured additional parameters
        return inputCount + outputCount - extraInputs - extraOutputs;
    }

    /// <summary>
    /// Verifies that a fixed layout matches the raw CIM <c>populatedSlotCount</c>, not allowing any invalid cases.
    /// </summary>
    /// <param name="populatedSlotCount">Populated ARG count.</param>
    /// <param name="layout">Fixed layout to verify arity against (normally from the calc).</param>
    /// <returns>The verified layout.</returns>
    internal static IReadOnlyList<ArgumentSlot> ValidateFixedLayout(int populatedSlotCount,
        IReadOnlyList<ArgumentSlot> layout)
    {
        // This only checks the count. The slot types are checked later, in ValidateArgumentLayout.
        if (layout.Count != populatedSlotCount)
        {
            throw new InvalidOperationException(
                $"Fixed-arity calculation expects exactly {layout.Count:N0} CIM argument slot(s) but was invoked with {populatedSlotCount:N0}.");
        }

        return layout;
    }

    internal static IReadOnlyList<int> GetOutputArgumentIndexes(IReadOnlyList<ArgumentSlot> layout)
    {
        List<int> indexes = [];

        foreach (ArgumentSlot slot in layout)
        {
            if (slot.Direction == SlotDirection.Output)
                indexes.Add(slot.CIMSlot);
        }

        return indexes;
    }

    internal static IReadOnlyList<string>? FilterAdditionalParameterNames(
        IReadOnlyList<AdditionalParameter>? parameters,
        SlotDirection direction)
    {
        if (parameters is null)
            return null;

        List<string> names = [];

        foreach (AdditionalParameter parameter in parameters)
        {
            if (parameter.Direction == direction)
                names.Add(parameter.Name);
        }

        // When no parameter matches, the method returns null rather than an empty list, so callers
        // can treat null as "none".
        return names.Count > 0 ? names : null;
    }

    /// <summary>
    /// Validates the configured input/output slot count and signal types against the calc's
    /// <c>GetArgumentLayout</c>, ensuring we get a correct CIM ARG layout
    /// based on source data. Pass the resolved
    /// input/output types after normal configuration has completed.
    /// </summary>
    /// <param name="minArgCount">Minimum total CIM ARG slot count.</param>
    /// <param name="maxArgCount">Maximum total CIM ARG slot count.</param>
    /// <param name="getArgumentLayout">Function of total CIM ARG slot count to the calc's <c>GetArgumentLayout</c>.</param>
    /// <param name="actualInputs">Configured input count from <see cref="AdapterBase.InputMeasurementKeys"/>.</param>
    /// <param name="actualOutputs">Configured output count, e.g. <see cref="AdapterBase.OutputMeasurements"/>.</param>
    /// <param name="inputMeasurementKeyTypes">Signal types for inputs in <see cref="AdapterBase.InputMeasurementKeys"/> order.</param>
    /// <param name="outputMeasurementTypes">Signal types for outputs in <see cref="AdapterBase.OutputMeasurements"/> order.</param>
    /// <param name="additionalParameters">Configured additional parameters on the adapter.</param>
    internal static void ValidateArgumentLayout(
        int minArgCount,
        int maxArgCount,
        Func<int, IReadOnlyList<ArgumentSlot>> getArgumentLayout,
        int actualInputs,
        int actualOutputs,
        SignalType[] inputMeasurementKeyTypes,
        SignalType[] outputMeasurementTypes,
        IReadOnlyList<AdditionalParameter>? additionalParameters)
    {
        // Additional parameters are not counted as CIM slots. For example, 3 inputs plus 1 output
        // with 1 additional input gives 3 CIM slots.
        int totalCimSlots = GetTotalCIMSlotCount(actualInputs, actualOutputs, additionalParameters);

        if (totalCimSlots < minArgCount || totalCimSlots > maxArgCount)
        {
            // int.MaxValue is treated as having no upper bound, and the error message then says
            // "at least".
            string expected = minArgCount == maxArgCount
                ? $"exactly {minArgCount:N0}"
                : maxArgCount == int.MaxValue
                    ? $"at least {minArgCount:N0}"
                    : $"between {minArgCount:N0} and {maxArgCount:N0}";

            throw new InvalidOperationException(
                $"Total CIM argument slot count {totalCimSlots:N0} is outside the declared range for this calculation ({expected}).");
        }

        IReadOnlyList<ArgumentSlot> layout = getArgumentLayout(totalCimSlots);

        // This catches a calc whose GetArgumentLayout ignores the requested arity, before the
        // per-slot walk indexes past its end.
        if (layout.Count != totalCimSlots)
            throw new InvalidOperationException($"'GetArgumentLayout({totalCimSlots:N0})' returned {layout.Count:N0} slots — expected exactly {totalCimSlots:N0}.");

        int cimInputs = 0;
        int cimOutputs = 0;

        foreach (ArgumentSlot slot in layout)
        {
            if (slot.Direction == SlotDirection.Input)
                cimInputs++;
            else
                cimOutputs++;
        }

        int addInputs = 0;
        int addOutputs = 0;

        if (additionalParameters is not null)
        {
            foreach (AdditionalParameter parameter in additionalParameters)
            {
                if (parameter.Direction == SlotDirection.Input)
                    addInputs++;
                else
                    addOutputs++;
            }
        }

        // Additional parameters take the configured positions after all CIM slots in each
        // direction. The count check guarantees both type walks below stay inside the arrays.
        if (actualInputs != cimInputs + addInputs)
        {
            throw new InvalidOperationException(
                $"Configured input count {actualInputs:N0} does not match layout's {cimInputs:N0} CIM input slot(s) plus {addInputs:N0} additional input parameter(s).");
        }

        if (actualOutputs != cimOutputs + addOutputs)
        {
            throw new InvalidOperationException(
                $"Configured output count {actualOutputs:N0} does not match layout's {cimOutputs:N0} CIM output slot(s) plus {addOutputs:N0} additional output parameter(s).");
        }

        int configuredInputIndex = 0;
        int configuredOutputIndex = 0;

        // The layout order decides which configured key is matched to which slot. Inputs and
        // outputs advance separate indexes, so they can be interleaved in the layout.
        foreach (ArgumentSlot slot in layout)
        {
            if (slot.Direction == SlotDirection.Input)
            {
                SignalType configured = inputMeasurementKeyTypes[configuredInputIndex];

                if (configured != slot.SignalType)
                {
                    throw new InvalidOperationException(
                        $"Input slot {configuredInputIndex + 1:N0} ({slot.RoleName}, CIM ARG{slot.CIMSlot:000}) must be of type {slot.SignalType} but is {configured}.");
                }

                configuredInputIndex++;
            }
            else
            {
                SignalType configured = outputMeasurementTypes[configuredOutputIndex];

                if (configured != slot.SignalType)
                {
                    throw new InvalidOperationException(
                        $"Output slot {configuredOutputIndex + 1:N0} ({slot.RoleName}, CIM ARG{slot.CIMSlot:000}) must be of type {slot.SignalType} but is {configured}.");
                }

                configuredOutputIndex++;
            }
        }

        if (additionalParameters is not null)
        {
            foreach (AdditionalParameter parameter in additionalParameters)
            {
                if (parameter.Direction == SlotDirection.Input)
                {
                    SignalType configured = inputMeasurementKeyTypes[configuredInputIndex];

                    if (configured != parameter.SignalType)
                    {
                        throw new InvalidOperationException(
                            $"Additional input parameter '{parameter.Name}' must be of type {parameter.SignalType} but is {configured}.");
                    }

                    configuredInputIndex++;
                }
                else
                {
                    SignalType configured = outputMeasurementTypes[configuredOutputIndex];

                    if (configured != parameter.SignalType)
                    {
                        throw new InvalidOperationException(
                            $"Additional output parameter '{parameter.Name}' must be of type {parameter.SignalType} but is {configured}.");
                    }

                    configuredOutputIndex++;
                }
            }
        }
    }

    /// <summary>
    /// True when the OUT/INS row description contains the Measurement Import Utility
    /// <c> concatenated </c> marker (3-state status: 2 = open, 0 = closed, 1 = indeterminate).
    /// </summary>
    internal static bool IsConcatenatedMeasurement(this DataSet dataSource, MeasurementKey key)
    {
        DataRow? row = dataSource.LookupMetadata(key.SignalID, "ActiveMeasurements");

        if (row is null)
            return false;

        string? description = row.Field<string?>("Description");
        // The spaces on each side of the marker word mean it only matches as a separate word
        // inside the description.
        return description is not null && description.Contains(" concatenated ");
    }

    /// <summary>
    /// True when the OUT analog description contains the Measurement Import Utility
    /// <c> constant </c> display marker (post-classifier constant sentinel).
    /// </summary>
    internal static bool IsConstantMeasurement(this DataSet dataSource, MeasurementKey key)
    {
        DataRow? row = dataSource.LookupMetadata(key.SignalID, "ActiveMeasurements");

        if (row is null)
            return false;

        string? description = row.Field<string?>("Description");
        return description is not null && description.Contains(" constant ");
    }

    /// <summary>
    /// True when the filter has a latest value for the given input key.
    /// </summary>
    internal static bool HasLatestMeasurement(this ISCADACalc adapter, MeasurementKey key)
    {
        // All current IDs are copied into a set on every call. The cost grows with the number of
        // cached inputs and is paid again by each quality or value helper.
        HashSet<MeasurementKey> keys = [];

        foreach (MeasurementKey measurementKey in adapter.LatestMeasurements.MeasurementIDs)
            keys.Add(measurementKey);

        return keys.Contains(key);
    }

    /// <summary>
    /// True when the latest value for an analog input is within 1e30 of the CIM null sentinel (-1e34),
    /// or when nothing has been received yet.
    /// </summary>
    internal static bool IsAnalogNull(this ISCADACalc adapter, MeasurementKey key)
    {
        if (!HasLatestMeasurement(adapter, key))
            return true;

        // This uses 1e30 instead of an exact equality check, so values that only roughly reach the
        // sentinel still count as null.
        return Math.Abs(adapter.LatestMeasurements[key] - AnalogNullSentinel) < AnalogNullEpsilon;
    }

    /// <summary>
    /// Latest value for an input key, or 0 when nothing has been received yet.
    /// </summary>
    internal static double GetValue(this ISCADACalc adapter, MeasurementKey key)
    {
        // Missing data reads as 0, so it cannot be told apart from a real zero. Use
        // HasLatestMeasurement or a quality check to tell them apart.
        if (!HasLatestMeasurement(adapter, key))
            return 0.0D;

        return adapter.LatestMeasurements[key];
    }

    /// <summary>
    /// Latest value for an input key truncated to a 16-bit CIM status word.
    /// </summary>
    internal static ushort GetStatus(this ISCADACalc adapter, MeasurementKey key)
    {
        return (ushort)GetValue(adapter, key);
    }

    /// <summary>
    /// Latest state flags for an input, or <c>BadData</c> when nothing has been received yet.
    /// </summary>
    internal static MeasurementStateFlags GetStateFlags(this ISCADACalc adapter, MeasurementKey key)
    {
        // An input with no data counts as bad data, never as good.
        if (!HasLatestMeasurement(adapter, key))
            return MeasurementStateFlags.BadData;

        return adapter.LatestMeasurements.Measurement(key)?.StateFlags ?? MeasurementStateFlags.BadData;
    }

    /// <summary>
    /// True when none of the <c>BadData</c>/<c>SuspectData</c>/<c>BadTime</c>/<c>SuspectTime</c> flags are set.
    /// </summary>
    internal static bool IsQualityGood(this ISCADACalc adapter, MeasurementKey key)
    {
        if (!HasLatestMeasurement(adapter, key))
            return false;

        TemporalMeasurement? measurement = adapter.LatestMeasurements.Measurement(key);

        if (measurement is null)
            return false;

        return (measurement.StateFlags & (MeasurementStateFlags.BadData | MeasurementStateFlags.SuspectData | MeasurementStateFlags.BadTime | MeasurementStateFlags.SuspectTime)) == 0;
    }

    /// <summary>
    /// True when the GARBAGE (bad data) quality flag is set for an input.
    /// </summary>
    internal static bool IsQualityGarbage(this ISCADACalc adapter, MeasurementKey key)
    {
        // When no value is present, IsQualityGarbage returns true while IsQualitySuspect returns
        // false, so missing data is classed as garbage, not as suspect.
        if (!HasLatestMeasurement(adapter, key))
            return true;

        TemporalMeasurement? measurement = adapter.LatestMeasurements.Measurement(key);

        if (measurement is null)
            return true;

        return (measurement.StateFlags & MeasurementStateFlags.BadData) != 0;
    }

    /// <summary>
    /// True when the SUSPECT (suspect data) state flag is set for an input.
    /// </summary>
    internal static bool IsQualitySuspect(this ISCADACalc adapter, MeasurementKey key)
    {
        if (!HasLatestMeasurement(adapter, key))
            return false;

        TemporalMeasurement? measurement = adapter.LatestMeasurements.Measurement(key);

        if (measurement is null)
            return false;

        return (measurement.StateFlags & MeasurementStateFlags.SuspectData) != 0;
    }

    /// <summary>
    /// Gets the last value written for a persisted variable, or a default value when there is no calc or none stored.
    /// </summary>
    /// <param name="persistedStorage">Persisted calc storage.</param>
    /// <param name="variableName">Key for the persisted value.</param>
    /// <param name="defaultValue">Value to return when no calc value has been stored.</param>
    internal static double GetPersistedValue(FileBackedDictionary<string, double> persistedStorage, string variableName, double defaultValue) =>
        persistedStorage.TryGetValue(variableName, out double value) ? value : defaultValue;

    /// <summary>
    /// True when a calc value was previously persisted for the given key.
    /// </summary>
    /// <param name="persistedStorage">Persisted calc storage.</param>
    /// <param name="variableName">Key to check for a stored value.</param>
    internal static bool HasPersistedValue(FileBackedDictionary<string, double> persistedStorage, string variableName) =>
        persistedStorage.ContainsKey(variableName);

    /// <summary>
    /// Writes a value into the calc's persisted storage for the given key.
    /// </summary>
    /// <param name="persistedStorage">Persisted calc storage.</param>
    /// <param name="variableName">Key for the persisted value.</param>
    /// <param name="value">The analog value to persist.</param>
    internal static void SetPersistedValue(FileBackedDictionary<string, double> persistedStorage, string variableName, double value) =>
        persistedStorage[variableName] = value;

    /// <summary>
    /// Gets persisted calc status, or the default status when nothing is stored yet.
    /// </summary>
    /// <param name="persistedStorage">Persisted calc storage.</param>
    /// <param name="variableName">Persisted status key.</param>
    /// <param name="defaultStatus">Status to return when no prior value exists.</param>
    internal static ushort GetPersistedStatus(FileBackedDictionary<string, double> persistedStorage, string variableName, ushort defaultStatus) =>
        (ushort)GetPersistedValue(persistedStorage, variableName, defaultStatus);

    /// <summary>
    /// Writes a value into the calc's persisted storage for the given key.
    /// </summary>
    /// <param name="persistedStorage">Persisted calc storage.</param>
    /// <param name="variableName">Key for the persisted status.</param>
    /// <param name="status">The status to persist.</param>
    internal static void SetPersistedStatus(FileBackedDictionary<string, double> persistedStorage, string variableName, ushort status) =>
        SetPersistedValue(persistedStorage, variableName, status);

    internal static void WriteMeasurementDetail(StringBuilder status, MeasurementKey key,
        Dictionary<MeasurementKey, IMeasurement> snapshot, string operation)
    {
        MeasurementMetadata metadata = key.Metadata;

        // The tag name is used when there is one; otherwise the key text is shown. The label is
        // cut or padded to 40 characters so the values line up.
        string desc = string.IsNullOrEmpty(metadata.TagName) ? key.ToString() : metadata.TagName;
        string valueTxt;

        if (snapshot.TryGetValue(key, out IMeasurement? m))
            valueTxt = $"{m.AdjustedValue:G6} @ {(DateTime)m.Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{m.StateFlags}]";
        else
            valueTxt = $"<not yet {operation}>";

        status.Append(desc.TruncateRight(40).PadLeft(40));
        status.Append(" = ");
        status.AppendLine(valueTxt);
    }
}
