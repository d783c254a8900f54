// Stand-in for Gemstone.Configuration.INIConfigurationExtensions, written from this repository's callers only.
using Microsoft.Extensions.Configuration;

namespace Gemstone.Configuration;

/// <summary>
/// INI file support for <see cref="Settings"/>.
/// </summary>
public static class INIConfigurationExtensions
{
    /// <summary>
    /// What saving does with the INI file.
    /// </summary>
    public enum INIGenerationOption
    {
        /// <summary>
        /// Saving writes every defined section with each setting's value and description,
        /// creating the file when it does not exist yet.
        /// </summary>
        CreateDefaultSectionFile
    }

    /// <summary>
    /// Adds the configuration sources of <paramref name="settings"/> to a builder: the defaults
    /// of every defined setting, then the INI file when it is enabled, whose values win.
    /// </summary>
    /// <param name="builder">Builder to add the sources to.</param>
    /// <param name="settings">Settings whose sources are added.</param>
    /// <returns>The same builder.</returns>
    public static IConfigurationBuilder ConfigureGemstoneDefaults(this IConfigurationBuilder builder, Settings settings)
    {
        builder.AddInMemoryCollection(settings.GetDefaultValues());

        if (settings.INIFile != ConfigurationOperation.Disabled)
            builder.AddIniFile(settings.INIFilePath, optional: true, reloadOnChange: false);

        return builder;
    }
}
