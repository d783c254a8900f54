// Stand-in for Gemstone.Data.Model.TableOperations, written from this repository's callers only.
using System.Data;
using System.Reflection;
using Gemstone.Expressions.Model;

namespace Gemstone.Data.Model;

/// <summary>
/// Reads and writes the records of the table named like <typeparamref name="T"/>; every public
/// read/write property of <typeparamref name="T"/> is a column of that name.
/// </summary>
/// <typeparam name="T">Model of a table row.</typeparam>
/// <param name="connection">Connection the table is reached through; the caller keeps ownership of it.</param>
public class TableOperations<T>(AdoDataConnection connection) where T : class, new()
{
    private static readonly string s_tableName = typeof(T).Name;
    private static readonly PropertyInfo[] s_columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => property.CanRead && property.CanWrite).ToArray();
    private static readonly PropertyInfo[] s_primaryKeys = s_columns.Where(property => property.GetCustomAttribute<PrimaryKeyAttribute>() is not null).ToArray();

    private readonly AdoDataConnection m_connection = connection;

    /// <summary>
    /// Queries the records that match a filter.
    /// </summary>
    /// <param name="filterExpression">WHERE clause body with <c>{0}</c>…<c>{n}</c> parameter placeholders.</param>
    /// <param name="parameters">Values of the placeholders.</param>
    /// <returns>The matching records.</returns>
    public IEnumerable<T> QueryRecordsWhere(string filterExpression, params object?[] parameters)
    {
        DataTable table = m_connection.RetrieveData($"SELECT * FROM {s_tableName} WHERE {filterExpression}", parameters);

        foreach (DataRow row in table.Rows)
        {
            T record = new();

            // Result columns without a matching property are ignored
            foreach (PropertyInfo property in s_columns.Where(property => table.Columns.Contains(property.Name)))
                property.SetValue(record, AdoDataConnection.ConvertValue(row[property.Name], property.PropertyType));

            yield return record;
        }
    }

    /// <summary>
    /// Creates a record that is not stored yet: property initializers apply, then every
    /// <see cref="DefaultValueExpressionAttribute"/> in <see cref="DefaultValueExpressionAttribute.EvaluationOrder"/>.
    /// </summary>
    /// <returns>The new record.</returns>
    public T NewRecord()
    {
        T record = new();

        IEnumerable<(PropertyInfo property, DefaultValueExpressionAttribute attribute)> defaults = s_columns
            .SelectMany(property => property.GetCustomAttributes<DefaultValueExpressionAttribute>().Select(attribute => (property, attribute)))
            .OrderBy(item => item.attribute.EvaluationOrder);

        foreach ((PropertyInfo property, DefaultValueExpressionAttribute attribute) in defaults)
            SetExpressionValue(record, property, attribute.Expression);

        return record;
    }

    /// <summary>
    /// Inserts a record; an identity primary key is left to the database.
    /// </summary>
    /// <param name="record">Record to insert.</param>
    /// <returns>Number of rows affected.</returns>
    public int AddNewRecord(T record)
    {
        PropertyInfo[] columns = s_columns.Where(property => property.GetCustomAttribute<PrimaryKeyAttribute>() is not { IsIdentity: true }).ToArray();
        string values = string.Join(", ", columns.Select((_, index) => $"{{{index}}}"));

        return m_connection.ExecuteNonQuery($"INSERT INTO {s_tableName} ({string.Join(", ", columns.Select(property => property.Name))}) VALUES ({values})", [.. columns.Select(property => property.GetValue(record))]);
    }

    /// <summary>
    /// Updates the stored record with the same primary key, after applying every
    /// <see cref="UpdateValueExpressionAttribute"/>.
    /// </summary>
    /// <param name="record">Record to update.</param>
    /// <returns>Number of rows affected.</returns>
    public int UpdateRecord(T record)
    {
        if (s_primaryKeys.Length == 0)
            throw new InvalidOperationException($"Model \"{s_tableName}\" has no primary key to update by.");

        foreach (PropertyInfo property in s_columns)
        {
            if (property.GetCustomAttribute<UpdateValueExpressionAttribute>() is { } attribute)
                SetExpressionValue(record, property, attribute.Expression);
        }

        PropertyInfo[] columns = [.. s_columns.Except(s_primaryKeys)];
        string assignments = string.Join(", ", columns.Select((property, index) => $"{property.Name} = {{{index}}}"));
        string keys = string.Join(" AND ", s_primaryKeys.Select((property, index) => $"{property.Name} = {{{columns.Length + index}}}"));

        return m_connection.ExecuteNonQuery($"UPDATE {s_tableName} SET {assignments} WHERE {keys}", [.. columns.Concat(s_primaryKeys).Select(property => property.GetValue(record))]);
    }

    private static void SetExpressionValue(T record, PropertyInfo property, string expression) =>
        property.SetValue(record, AdoDataConnection.ConvertValue(ValueExpressionParser.Evaluate(expression, record), property.PropertyType));
}
