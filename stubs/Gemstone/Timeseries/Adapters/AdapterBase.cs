// Stand-in for Gemstone.Timeseries.Adapters.AdapterBase, written from this repository's callers only.
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Gemstone.Diagnostics;
using Gemstone.StringExtensions;
using Gemstone.Timeseries.Data;

namespace Gemstone.Timeseries.Adapters;

/// <summary>
/// What action and filter adapters share. The host gives an adapter its <see cref="Name"/>,
/// <see cref="ConnectionString"/> and <see cref="DataSource"/>, calls <see cref="Initialize"/> and
/// <see cref="Start"/>, then hands it measurements through <see cref="QueueMeasurementsForProcessing"/>.
/// </summary>
public abstract partial class AdapterBase : IDisposable
{
    private Dictionary<string, string> m_settings = new(StringComparer.OrdinalIgnoreCase);
    private string m_connectionString = "";
    private MeasurementKey[] m_inputMeasurementKeys = [];
    private long m_processedMeasurements;

    /// <summary>
    /// Raised with every status message of the adapter.
    /// </summary>
    public event EventHandler<(MessageLevel Level, string Message)>? StatusMessage;

    /// <summary>
    /// Raised with every exception the adapter reports instead of throwing.
    /// </summary>
    public event EventHandler<(MessageLevel Level, Exception Exception)>? ProcessException;

    /// <summary>
    /// Gets or sets the adapter's name, unique within the host.
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// Gets or sets the connection string, <c>key=value</c> pairs separated by <c>;</c>, where a
    /// value in braces may hold <c>;</c>. Setting it fills <see cref="Settings"/>.
    /// </summary>
    public string ConnectionString
    {
        get => m_connectionString;
        set
        {
            m_connectionString = value;
            m_settings = value.ParseKeyValuePairs();
        }
    }

    /// <summary>
    /// Gets the settings parsed from <see cref="ConnectionString"/>, keyed without regard to case.
    /// <see cref="Initialize"/> reads them from this same dictionary, so entries changed before it
    /// runs take effect.
    /// </summary>
    public Dictionary<string, string> Settings => m_settings;

    /// <summary>
    /// Gets or sets the measurement metadata the host hands to the adapter, with a table such as
    /// <c>ActiveMeasurements</c> (columns <c>ID</c>, <c>SignalID</c>, <c>PointTag</c>,
    /// <c>SignalType</c>, <c>Description</c>, <c>Device</c>, and optionally <c>Adder</c> and
    /// <c>Multiplier</c>).
    /// </summary>
    public DataSet DataSource { get; set; } = new();

    /// <summary>
    /// Gets or sets the keys of the measurements the adapter takes in.
    /// </summary>
    public virtual MeasurementKey[] InputMeasurementKeys
    {
        get => m_inputMeasurementKeys;
        set => m_inputMeasurementKeys = value;
    }

    /// <summary>
    /// Gets a flag telling whether the adapter can work on measurements out of time order.
    /// </summary>
    public abstract bool SupportsTemporalProcessing { get; }

    /// <summary>
    /// Gets the number of measurements handed to the adapter so far.
    /// </summary>
    public long ProcessedMeasurements => Interlocked.Read(ref m_processedMeasurements);

    /// <summary>
    /// Gets a flag telling whether the adapter is started.
    /// </summary>
    public bool IsRunning { get; private set; }

    /// <summary>
    /// Gets a multi-line report of the adapter's state.
    /// </summary>
    public virtual string Status
    {
        get
        {
            StringBuilder status = new();

            status.AppendLine($"{"Name",26}: {Name}");
            status.AppendLine($"{"Type",26}: {GetType().FullName}");
            status.AppendLine($"{"Running",26}: {IsRunning}");
            status.AppendLine($"{"Processed measurements",26}: {ProcessedMeasurements:N0}");
            status.AppendLine($"{"Input measurements",26}: {InputMeasurementKeys?.Length ?? 0:N0}");

            return status.ToString();
        }
    }

    /// <summary>
    /// Reads the configuration from <see cref="Settings"/>: <c>InputMeasurementKeys</c> (through
    /// the property's setter), then every <see cref="ConnectionStringParameterAttribute"/> property
    /// not marked <see cref="ConnectionStringParameterAttribute.IgnoreWhenParsing"/>, from the
    /// setting of its name or else its <see cref="DefaultValueAttribute"/>.
    /// </summary>
    public virtual void Initialize()
    {
        InputMeasurementKeys = Settings.TryGetValue(nameof(InputMeasurementKeys), out string? setting)
            ? ParseInputMeasurementKeys(DataSource, false, setting)
            : [];

        foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Attribute.GetCustomAttribute also sees an attribute put on the overridden property
            if (!property.CanWrite || Attribute.GetCustomAttribute(property, typeof(ConnectionStringParameterAttribute), true) is not ConnectionStringParameterAttribute parameter || parameter.IgnoreWhenParsing)
                continue;

            if (Settings.TryGetValue(property.Name, out setting))
            {
                // A value that does not convert leaves the property as it is, for the adapter's own checks
                if (TryConvert(setting, property.PropertyType, out object? value))
                    property.SetValue(this, value);
                else
                    OnStatusMessage(MessageLevel.Warning, $"Setting \"{property.Name}\" value \"{setting}\" is not a valid {property.PropertyType.Name}; it was ignored.");
            }
            else if (Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute), true) is DefaultValueAttribute { Value: not null } defaultValue)
            {
                property.SetValue(this, Convert.ChangeType(defaultValue.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// Starts the adapter.
    /// </summary>
    public virtual void Start() => IsRunning = true;

    /// <summary>
    /// Stops the adapter.
    /// </summary>
    public virtual void Stop() => IsRunning = false;

    /// <summary>
    /// Hands measurements to the adapter; the call returns once the adapter has dealt with them.
    /// </summary>
    /// <param name="measurements">Measurements routed to this adapter.</param>
    public abstract void QueueMeasurementsForProcessing(IEnumerable<IMeasurement> measurements);

    /// <summary>
    /// Gets a one-line status that fits in <paramref name="maxLength"/> characters.
    /// </summary>
    /// <param name="maxLength">Largest length of the result.</param>
    /// <returns>The status line.</returns>
    public virtual string GetShortStatus(int maxLength) =>
        $"{ProcessedMeasurements:N0} measurements processed".CenterText(maxLength);

    /// <summary>
    /// Resolves keys from text: a filter expression <c>FILTER table WHERE condition [ORDER BY columns]</c>,
    /// or a list, separated by <c>;</c> or <c>,</c>, of measurement keys (<c>PPA:12</c>), point
    /// tags or signal IDs. The whole text may be in braces. Each key is the one canonical
    /// instance of its signal.
    /// </summary>
    /// <param name="dataSource">Metadata to resolve against.</param>
    /// <param name="skipUndefined">When <c>true</c>, entries that resolve to no measurement are left
    /// out; otherwise each gives <see cref="MeasurementKey.Undefined"/>.</param>
    /// <param name="value">Text to resolve.</param>
    /// <param name="measurementTable">Metadata table for keys, tags and signal IDs.</param>
    /// <returns>The keys, in the order given (a filter: in its row order).</returns>
    public static MeasurementKey[] ParseInputMeasurementKeys(DataSet? dataSource, bool skipUndefined, string value, string measurementTable = "ActiveMeasurements")
    {
        string text = value.Trim();

        if (text.StartsWith('{') && text.EndsWith('}'))
            text = text[1..^1].Trim();

        Match filter = FilterExpression().Match(text);
        IEnumerable<MeasurementKey> keys;

        if (filter.Success)
        {
            // DataTable.Select evaluates the condition and the sort order
            DataTable? filterTable = dataSource?.Tables[filter.Groups["table"].Value];

            keys = filterTable is null ? [] : filterTable.Select(filter.Groups["where"].Value, filter.Groups["order"].Value).Select(GetMeasurementKey);
        }
        else
        {
            keys = text.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(entry => FindRow(dataSource, measurementTable, entry) is DataRow row ? GetMeasurementKey(row) : MeasurementKey.Undefined);
        }

        return [.. keys.Where(key => !skipUndefined || !ReferenceEquals(key, MeasurementKey.Undefined))];
    }

    /// <summary>
    /// Releases the adapter.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the adapter; it is stopped.
    /// </summary>
    /// <param name="disposing"><c>true</c> when called from <see cref="Dispose()"/>.</param>
    protected virtual void Dispose(bool disposing) => IsRunning = false;

    /// <summary>
    /// Reports a status message to the host through <see cref="StatusMessage"/>.
    /// </summary>
    /// <param name="level">Level of the message.</param>
    /// <param name="status">The message.</param>
    protected void OnStatusMessage(MessageLevel level, string status) =>
        StatusMessage?.Invoke(this, (level, status));

    /// <summary>
    /// Reports an exception to the host through <see cref="ProcessException"/>.
    /// </summary>
    /// <param name="level">Level of the exception.</param>
    /// <param name="ex">The exception.</param>
    protected void OnProcessException(MessageLevel level, Exception ex) =>
        ProcessException?.Invoke(this, (level, ex));

    /// <summary>
    /// Adds to <see cref="ProcessedMeasurements"/>.
    /// </summary>
    private protected void CountProcessedMeasurements(int count) =>
        Interlocked.Add(ref m_processedMeasurements, count);

    private static bool TryConvert(string setting, Type type, out object? value)
    {
        try
        {
            value = type == typeof(string) ? setting
                : type == typeof(bool) ? setting.ParseBoolean()
                : type.IsEnum ? Enum.Parse(type, setting, true)
                : Convert.ChangeType(setting, type, CultureInfo.InvariantCulture);

            return true;
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            value = null;
            return false;
        }
    }

    // A signal ID, else the key text in the ID column, else the point tag
    private static DataRow? FindRow(DataSet? dataSource, string measurementTable, string entry) =>
        Guid.TryParse(entry, out Guid signalID)
            ? dataSource.LookupMetadata(signalID, measurementTable)
            : dataSource?.Tables[measurementTable]?.Rows.Cast<DataRow>().FirstOrDefault(row => string.Equals(row["ID"].ToString(), entry, StringComparison.OrdinalIgnoreCase) || string.Equals(row["PointTag"].ToString(), entry, StringComparison.OrdinalIgnoreCase));

    private static MeasurementKey GetMeasurementKey(DataRow row) =>
        MeasurementKey.LookUpOrCreate(DataSourceLookups.GetSignalID(row), row["ID"].ToString() ?? "", new MeasurementMetadata
        {
            TagName = row["PointTag"].ToString() ?? "",
            Adder = GetNumber(row, "Adder", 0.0D),
            Multiplier = GetNumber(row, "Multiplier", 1.0D)
        });

    private static double GetNumber(DataRow row, string column, double defaultValue) =>
        row.Table.Columns.Contains(column) && double.TryParse(row[column].ToString(), CultureInfo.InvariantCulture, out double number) ? number : defaultValue;

    [GeneratedRegex(@"^FILTER\s+(?<table>\w+)\s+WHERE\s+(?<where>.+?)(?:\s+ORDER\s+BY\s+(?<order>.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex FilterExpression();
}
