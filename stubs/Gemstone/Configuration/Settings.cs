// Stand-in for Gemstone.Configuration.Settings, written from this repository's callers only.
using System.Dynamic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace Gemstone.Configuration;

/// <summary>
/// Application settings defined in named sections, bound from configuration sources and saved
/// back to an INI file.
/// </summary>
public class Settings
{
    /// <summary>
    /// Name of the INI file kept in <see cref="ConfiguredINIPath"/>.
    /// </summary>
    public const string INIFileName = "settings.ini";

    private readonly Dictionary<string, SettingsSection> m_sections = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Use of a SQLite settings store; only <see cref="ConfigurationOperation.Disabled"/> is supported.
    /// </summary>
    public ConfigurationOperation SQLite { get; set; }

    /// <summary>
    /// Use of the INI file.
    /// </summary>
    public ConfigurationOperation INIFile { get; set; }

    /// <summary>
    /// Folder that holds the INI file.
    /// </summary>
    public string ConfiguredINIPath { get; set; } = "";

    /// <summary>
    /// What saving does with the INI file.
    /// </summary>
    public INIConfigurationExtensions.INIGenerationOption INIGenerationOption { get; set; }

    /// <summary>
    /// Full path of the INI file.
    /// </summary>
    public string INIFilePath => Path.Combine(ConfiguredINIPath, INIFileName);

    /// <summary>
    /// Gets the named section, creating it when it does not exist. Assigning
    /// <c>(Name: default, "description")</c> to a member of the section defines that setting;
    /// reading a member returns the setting's current value.
    /// </summary>
    /// <param name="sectionName">Name of the section.</param>
    public dynamic this[string sectionName]
    {
        get
        {
            if (!m_sections.TryGetValue(sectionName, out SettingsSection? section))
            {
                section = new SettingsSection(sectionName);
                m_sections.Add(sectionName, section);
            }

            return section;
        }
    }

    /// <summary>
    /// Gets the default value of every defined setting, keyed "Section:Name".
    /// </summary>
    /// <returns>The defaults as configuration strings.</returns>
    public IEnumerable<KeyValuePair<string, string?>> GetDefaultValues() =>
        m_sections.Values.SelectMany(section => section.Settings.Select(setting =>
            new KeyValuePair<string, string?>($"{section.Name}:{setting.Name}", FormatValue(setting.DefaultValue))));

    /// <summary>
    /// Binds every defined setting to its value in the configuration built by <paramref name="builder"/>.
    /// </summary>
    /// <param name="builder">Builder holding the configuration sources.</param>
    public void Bind(IConfigurationBuilder builder)
    {
        IConfiguration configuration = builder.Build();

        foreach (SettingsSection section in m_sections.Values)
        {
            foreach (SettingDefinition setting in section.Settings)
            {
                string? text = configuration[$"{section.Name}:{setting.Name}"];

                // A missing value keeps the default; a blank one does too unless the setting is text
                if (text is not null && (text.Length > 0 || setting.DefaultValue is string))
                    setting.Value = ParseValue(text, setting.DefaultValue.GetType());
            }
        }
    }

    /// <summary>
    /// Saves the settings.
    /// </summary>
    /// <param name="writeINIFile">Writes the INI file, when it is enabled: every defined section with each setting's description and current value.</param>
    /// <param name="writeSQLite">Writes the SQLite store, which is not supported.</param>
    public void Save(bool writeINIFile, bool writeSQLite)
    {
        if (writeSQLite && SQLite != ConfigurationOperation.Disabled)
            throw new NotSupportedException("A SQLite settings store is not supported.");

        if (!writeINIFile || INIFile == ConfigurationOperation.Disabled)
            return;

        StringBuilder ini = new();

        foreach (SettingsSection section in m_sections.Values)
        {
            ini.AppendLine($"[{section.Name}]");

            foreach (SettingDefinition setting in section.Settings)
            {
                ini.AppendLine($"; {setting.Description}");
                ini.AppendLine($"{setting.Name}={FormatValue(setting.Value)}");
                ini.AppendLine();
            }
        }

        Directory.CreateDirectory(ConfiguredINIPath);
        File.WriteAllText(INIFilePath, ini.ToString());
    }

    private static string FormatValue(object value) =>
        Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

    private static object ParseValue(string text, Type type)
    {
        if (type == typeof(string))
            return text;

        if (type.IsEnum)
            return Enum.Parse(type, text.Trim(), true);

        if (type == typeof(char))
            return text[0];

        return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One defined setting.
    /// </summary>
    private sealed class SettingDefinition(string name, object defaultValue, string description)
    {
        public string Name { get; } = name;

        public object DefaultValue { get; } = defaultValue;

        public string Description { get; } = description;

        public object Value { get; set; } = defaultValue;
    }

    /// <summary>
    /// A named section of settings, used through <c>dynamic</c>.
    /// </summary>
    private sealed class SettingsSection(string name) : DynamicObject
    {
        private readonly Dictionary<string, SettingDefinition> m_settings = new(StringComparer.OrdinalIgnoreCase);

        public string Name { get; } = name;

        public IEnumerable<SettingDefinition> Settings => m_settings.Values;

        public override bool TrySetMember(SetMemberBinder binder, object? value)
        {
            // Element names of a tuple are not kept at run time, so the member name is the key
            if (value is not ITuple { Length: 2 } definition || definition[0] is null || definition[1] is not string description)
                throw new ArgumentException($"Setting \"{binder.Name}\" must be defined as (Name: defaultValue, \"description\").");

            m_settings[binder.Name] = new SettingDefinition(binder.Name, definition[0]!, description);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object? result)
        {
            result = m_settings.TryGetValue(binder.Name, out SettingDefinition? setting) ? setting.Value : null;
            return setting is not null;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object? result)
        {
            // Indexing by name gives null for a setting that is not defined
            result = indexes is [string settingName] && m_settings.TryGetValue(settingName, out SettingDefinition? setting) ? setting.Value : null;
            return true;
        }
    }
}
