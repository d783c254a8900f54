// Stand-in for Gemstone.Configuration.IDefineSettings, written from this repository's callers only.
namespace Gemstone.Configuration;

/// <summary>
/// Implemented by a class that defines the settings it reads from configuration.
/// </summary>
public interface IDefineSettings
{
    /// <summary>
    /// Defines the settings, with their defaults and descriptions, in the named section.
    /// </summary>
    /// <param name="settings">Settings to define them on.</param>
    /// <param name="settingsCategory">Name of the section.</param>
    static abstract void DefineSettings(Settings settings, string settingsCategory);
}
