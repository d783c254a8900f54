// Stand-in for Gemstone.Configuration.ConfigurationOperation, written from this repository's callers only.
namespace Gemstone.Configuration;

/// <summary>
/// How a configuration source is used.
/// </summary>
public enum ConfigurationOperation
{
    /// <summary>
    /// The source is not used.
    /// </summary>
    Disabled,

    /// <summary>
    /// The source is read when binding and written when saving.
    /// </summary>
    ReadWrite
}
