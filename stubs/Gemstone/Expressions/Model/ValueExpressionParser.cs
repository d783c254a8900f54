// Stand-in for Gemstone.Expressions.Model.ValueExpressionParser, written from this repository's callers only.
using System.Reflection;

namespace Gemstone.Expressions.Model;

/// <summary>
/// Evaluates the value expressions of model attributes.
/// </summary>
public static class ValueExpressionParser
{
    /// <summary>
    /// Gets the symbols that expressions can refer to by name.
    /// </summary>
    public static TypeRegistry DefaultTypeRegistry { get; } = new();

    /// <summary>
    /// Evaluates the expressions used here: <c>DateTime.UtcNow</c>, <c>UserInfo.CurrentUserID</c>,
    /// <c>Guid.NewGuid()</c>, <c>this.Property</c> on <paramref name="instance"/>, and
    /// <c>Symbol.Property</c> on a registered symbol.
    /// </summary>
    internal static object? Evaluate(string expression, object instance)
    {
        switch (expression.Trim())
        {
            case "DateTime.UtcNow":
                return DateTime.UtcNow;
            case "UserInfo.CurrentUserID":
                return Environment.UserName;
            case "Guid.NewGuid()":
                return Guid.NewGuid();
        }

        string[] parts = expression.Trim().Split('.');
        object? target = parts is not [_, _] ? null : parts[0] == "this" ? instance : DefaultTypeRegistry.GetSymbol(parts[0]);
        PropertyInfo? property = target?.GetType().GetProperty(parts[^1]);

        return property is not null ? property.GetValue(target) : throw new NotSupportedException($"Value expression \"{expression}\" is not supported.");
    }
}

/// <summary>
/// Named objects that value expressions can refer to.
/// </summary>
public class TypeRegistry
{
    private readonly Dictionary<string, object> m_symbols = [];

    /// <summary>
    /// Registers an object under a name, replacing any object registered under it before.
    /// </summary>
    /// <param name="name">Name that expressions use.</param>
    /// <param name="value">Object whose properties expressions read.</param>
    public void RegisterSymbol(string name, object value) =>
        m_symbols[name] = value;

    internal object? GetSymbol(string name) =>
        m_symbols.GetValueOrDefault(name);
}
