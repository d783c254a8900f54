// Stand-in for Gemstone.Data.AdoDataConnection, written from this repository's callers only.
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Gemstone.StringExtensions;

namespace Gemstone.Data;

/// <summary>
/// An open connection to a database of the provider named by a data provider string. SQL given to
/// it may hold <c>{0}</c>…<c>{n}</c> placeholders, which become real parameters.
/// </summary>
public partial class AdoDataConnection : IDisposable
{
    /// <summary>
    /// Loads the provider, creates its connection and opens it.
    /// </summary>
    /// <param name="connectionString">Connection string for the provider.</param>
    /// <param name="dataProviderString"><c>AssemblyName=…; ConnectionType=…</c>, naming the provider assembly and its connection type.</param>
    public AdoDataConnection(string connectionString, string dataProviderString)
    {
        Dictionary<string, string> provider = dataProviderString.ParseKeyValuePairs(';', '=', '{', '}', true);

        if (!provider.TryGetValue("AssemblyName", out string? assemblyName) || !provider.TryGetValue("ConnectionType", out string? connectionTypeName))
            throw new ArgumentException($"Data provider string \"{dataProviderString}\" must name an AssemblyName and a ConnectionType.", nameof(dataProviderString));

        // The provider is loaded by name, so it only has to be deployed with the application
        Type connectionType = Assembly.Load(assemblyName).GetType(connectionTypeName, true)!;

        Connection = (DbConnection)Activator.CreateInstance(connectionType)!;
        Connection.ConnectionString = connectionString;
        Connection.Open();

        DatabaseType = connectionType.Name switch
        {
            "SqlConnection" => DatabaseType.SqlServer,
            "SqliteConnection" => DatabaseType.SQLite,
            _ => DatabaseType.Other
        };
    }

    /// <summary>
    /// Gets the provider's open connection.
    /// </summary>
    public DbConnection Connection { get; }

    /// <summary>
    /// Gets the kind of database, known from the type of <see cref="Connection"/>.
    /// </summary>
    public DatabaseType DatabaseType { get; }

    /// <summary>
    /// Runs a query and gives the first column of its first row.
    /// </summary>
    /// <typeparam name="T">Type to convert the value to.</typeparam>
    /// <param name="sqlFormat">SQL with <c>{0}</c>…<c>{n}</c> parameter placeholders.</param>
    /// <param name="parameters">Values of the placeholders.</param>
    /// <returns>The value; <c>default</c> of <typeparamref name="T"/> (0, or null) when there is no row or the value is null.</returns>
    public T ExecuteScalar<T>(string sqlFormat, params object?[] parameters)
    {
        using DbCommand command = CreateCommand(sqlFormat, parameters);
        using DbDataReader reader = command.ExecuteReader();

        if (!reader.Read())
            return default!;

        return (T)ConvertValue(ReadValue(reader, 0), typeof(T))!;
    }

    /// <summary>
    /// Runs a statement or batch that gives no rows.
    /// </summary>
    /// <param name="sqlFormat">SQL with <c>{0}</c>…<c>{n}</c> parameter placeholders.</param>
    /// <param name="parameters">Values of the placeholders.</param>
    /// <returns>Number of rows affected.</returns>
    public int ExecuteNonQuery(string sqlFormat, params object?[] parameters)
    {
        using DbCommand command = CreateCommand(sqlFormat, parameters);
        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// Runs a query and gives its rows; values keep their provider types, except that a GUID
    /// column comes back as <see cref="Guid"/>.
    /// </summary>
    /// <param name="sqlFormat">SQL with <c>{0}</c>…<c>{n}</c> parameter placeholders.</param>
    /// <param name="parameters">Values of the placeholders.</param>
    /// <returns>The rows.</returns>
    public DataTable RetrieveData(string sqlFormat, params object?[] parameters)
    {
        using DbCommand command = CreateCommand(sqlFormat, parameters);
        using DbDataReader reader = command.ExecuteReader();
        DataTable table = new();

        for (int i = 0; i < reader.FieldCount; i++)
            table.Columns.Add(reader.GetName(i), typeof(object));

        while (reader.Read())
        {
            object[] values = new object[reader.FieldCount];

            for (int i = 0; i < values.Length; i++)
                values[i] = ReadValue(reader, i);

            table.Rows.Add(values);
        }

        return table;
    }

    /// <summary>
    /// Closes the connection.
    /// </summary>
    public void Dispose()
    {
        Connection.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Converts a database value to <paramref name="type"/>; null or <see cref="DBNull"/> gives the
    /// type's default, and a GUID may come as text or bytes.
    /// </summary>
    internal static object? ConvertValue(object? value, Type type)
    {
        Type target = Nullable.GetUnderlyingType(type) ?? type;

        if (value is null or DBNull)
            return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;

        if (target.IsInstanceOfType(value))
            return value;

        if (target == typeof(Guid))
            return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString()!);

        return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }

    private DbCommand CreateCommand(string sqlFormat, object?[] parameters)
    {
        DbCommand command = Connection.CreateCommand();

        // SQL without arguments is sent exactly as given
        if (parameters.Length == 0)
        {
            command.CommandText = sqlFormat;
            return command;
        }

        command.CommandText = PlaceholderRegex().Replace(sqlFormat, match => "@p" + match.Groups[1].Value);

        for (int i = 0; i < parameters.Length; i++)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@p" + i;

            // SQLite has no GUID type: GUIDs are stored and compared as their text form
            parameter.Value = parameters[i] switch
            {
                null => DBNull.Value,
                Guid guid when DatabaseType == DatabaseType.SQLite => guid.ToString(),
                object value => value
            };

            command.Parameters.Add(parameter);
        }

        return command;
    }

    private static object ReadValue(DbDataReader reader, int ordinal)
    {
        object value = reader.GetValue(ordinal);

        // A provider without a GUID type gives such a column as text or bytes; its declared type tells it apart
        if (value is string or byte[] && reader.GetDataTypeName(ordinal).Equals("UNIQUEIDENTIFIER", StringComparison.OrdinalIgnoreCase))
            return ConvertValue(value, typeof(Guid))!;

        return value;
    }

    [GeneratedRegex(@"\{(\d+)\}")]
    private static partial Regex PlaceholderRegex();
}
