// Stand-in for Gemstone.Timeseries.Adapters.ConnectionStringParameterAttribute, written from this repository's callers only.
namespace Gemstone.Timeseries.Adapters;

/// <summary>
/// Marks an adapter property that <see cref="AdapterBase.Initialize"/> sets from the connection
/// setting of the same name, or from its <see cref="System.ComponentModel.DefaultValueAttribute"/>
/// when the setting is absent.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ConnectionStringParameterAttribute : Attribute
{
    /// <summary>
    /// Gets or sets a flag that leaves the property to the adapter's own parsing.
    /// </summary>
    public bool IgnoreWhenParsing { get; set; }
}
