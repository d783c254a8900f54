using Gemstone.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DNP3ConfigLoader;

/// <summary>
/// Represents settings from configuration for this application.
/// </summary>
public class Settings : IDefineSettings
{
    /// <summary>
    /// The section is dynamic, so property assignments and reads are resolved at runtime by
    /// Gemstone.Configuration. A misspelled member name compiles without error. This field is null
    /// until DefineSettings runs.
    /// </summary>
    private static dynamic s_section = null!;
    /// <summary>
    /// This map holds the parsed PollingIntervals for each class. It is static and shared by all
    /// instances, and it is replaced as a whole each time the constructor parses a non-blank value.
    /// </summary>
    private static Dictionary<PointClass, double> s_pollingIntervals = [];

    // Constructors

    /// <summary>
    /// Creates a new <see cref="Settings"/> carrying the values bound to the section that
    /// <see cref="DefineSettings"/> defined, and parses the bound PollingIntervals.
    /// </summary>
    public Settings()
    {
        // Each settable property takes the bound value of the setting with the same name
        foreach (PropertyInfo property in typeof(Settings).GetProperties().Where(property => property.CanWrite))
            property.SetValue(this, s_section[property.Name]);

        // Parse polling interval configuration when available
        string? pollingIntervals = s_section.PollingIntervals as string;
        // A blank or whitespace-only setting leaves s_pollingIntervals as it was, so every class
        // then reports an interval of 0 from GetPollingInterval.
        if (string.IsNullOrWhiteSpace(pollingIntervals))
            return;

        // Every class named in an entry maps to that entry's interval, so "Class1,Class2=2" yields
        // Class1 -> 2 and Class2 -> 2. If a class appears in more than one entry, ToDictionary
        // throws ArgumentException, so each class may be listed only once across the whole string.
        s_pollingIntervals = ParsePollingIntervals(pollingIntervals)
            .SelectMany(intervalClasses => intervalClasses.PointClasses.Select(pointClass => (pointClass, intervalClasses.Interval)))
            .ToDictionary(item => item.pointClass, item => item.Interval);
    }

    // Properties

    /// <summary>
    /// Name of the host service to load configuration from.
    /// </summary>
    public string HostService { get; set; } = "";

    /// <summary>
    /// Default installation path for the host service.
    /// </summary>
    public string DefaultInstallPath { get; set; } = "";

    /// <summary>
    /// Path to host service console application.
    /// </summary>
    public string ConsolePath { get; set; } = "";

    /// <summary>
    /// Host service database connection string override -- leave blank to use host service configuration.
    /// </summary>
    public string ConnectionString { get; set; } = "";

    /// <summary>
    /// Host service database data provider string override -- leave blank to use host service configuration.
    /// </summary>
    public string DataProviderString { get; set; } = "";

    /// <summary>
    /// CIM export file path.
    /// </summary>
    public string CIMExportFilePath { get; set; } = "";

    /// <summary>
    /// Source devices CSV file (include path if not in same directory as executable).
    /// </summary>
    public string DeviceCSVFilePath { get; set; } = "";

    /// <summary>
    /// Default DNP3 port for devices.
    /// </summary>
    public int DefaultDNP3Port { get; set; }

    /// <summary>
    /// Target historian for measurements.
    /// </summary>
    public string TargetSource { get; set; } = "";

    /// <summary>
    /// Default company acronym.
    /// </summary>
    public string CompanyAcronym { get; set; } = "";

    /// <summary>
    /// Version 2011 of IEEE C37.118 allows analog and digital fields to be 255 characters long 
    /// </summary>
    /// <remarks>
    /// Older versions of the standard only allow 16 characters.
    /// </remarks>
    public int IEEEC37_118Version { get; set; }

    /// <summary>
    /// Determines if DNP3 quality flags should be mapped to measurement state flags.
    /// </summary>
    public bool MapQualityToStateFlags { get; set; }

    /// <summary>
    /// Determines if DNP3 quality flags should be published as separate measurement outputs.
    /// </summary>
    public bool PublishFlagsAsSeparateMeasurements { get; set; }

    /// <summary>
    /// Regular expression pattern used to match tag names for quality flag outputs.
    /// </summary>
    /// <remarks>
    /// Expression expects capture groups "TagName" and "SignalType".
    /// </remarks>
    public string TagMatchPattern { get; set; } = "";

    /// <summary>
    /// Suffix to append to the tag name for DNP3 quality flag measurement outputs.
    /// </summary>
    public string QualityTagSuffix { get; set; } = "";

    /// <summary>
    /// Gets or sets the string representation of the list of intervals, in seconds, at 
    /// which the adapter will poll each class of data from the DNP3 device.
    /// </summary>
    /// <remarks>
    /// This setting is based on the configuration string:
    /// 
    /// classList1 = value1; classList2 = value2; ... ; classListN = valueN
    /// 
    /// For example, the string "Class1,Class2=2;Class0=30" can be used to configure
    /// the adapter to poll Class 1 & Class 2 together every 2 seconds and Class 0 by
    /// itself every 30 seconds.
    /// </remarks>
    public string PollingIntervals { get; set; } = "";

    /// <summary>
    /// Gets the expected polling class for digital measurements.
    /// </summary>
    public PointClass DigitalClass { get; set; }

    /// <summary>
    /// Gets the polling interval, in seconds, for the <see cref="DigitalClass"/>.
    /// </summary>
    public double DigitalPollingInterval => GetPollingInterval(DigitalClass);

    /// <summary>
    /// Gets the expected polling class for analog measurements.
    /// </summary>
    public PointClass AnalogClass { get; set; }

    /// <summary>
    /// Gets the polling interval, in seconds, for the <see cref="AnalogClass"/>.
    /// </summary>
    public double AnalogPollingInterval => GetPollingInterval(AnalogClass);

    /// <summary>
    /// Valid +/- time range, in seconds, for calculation input measurement values before they are considered stale.
    /// </summary>
    public double ValidTimeRange { get; set; }

    /// <summary>
    /// Output directory for DNP3 configuration files.
    /// </summary>
    /// <remarks>
    /// Use "C:\Program Files\openPDC\DNP3Config\" for live updates. 
    /// </remarks>
    public string OutputDirectory { get; set; } = "";

    /// <summary>
    /// Template directory.
    /// </summary>
    public string TemplateDirectory { get; set; } = "";

    /// <summary>
    /// Tag map directory.
    /// </summary>
    public string TagMapDirectory { get; set; } = "";

    /// <summary>
    /// Determines if adapters should be initialized after configuration.
    /// </summary>
    /// <remarks>
    /// Updated DNP3 config files must be loaded into host installation folder before adapter can be initialized.
    /// </remarks>
    public bool InitializeAdapters { get; set; }

    /// <summary>
    /// Comment character for CSV file rows.
    /// </summary>
    public char CommentChar { get; set; }

    /// <summary>
    /// Default access ID for devices.
    /// </summary>
    public int DefaultAccessID { get; set; }

    /// <summary>
    /// Default frames per second for devices.
    /// </summary>
    public int DefaultFramesPerSecond { get; set; }

    /// <summary>
    /// Default measurement reporting interval for devices.
    /// </summary>
    public int DefaultMeasurementReportingInterval { get; set; }

    /// <summary>
    /// Default value for determining if new devices should be enabled.
    /// </summary>
    public bool DefaultEnableDevices { get; set; }

    /// <summary>
    /// Delay, in milliseconds, between commands sent to host console process.
    /// </summary>
    public int CommandDelayMilliseconds { get; set; }

    /// <summary>
    /// Timeout, in milliseconds, for host console process.
    /// </summary>
    public int ProcessTimeoutMilliseconds { get; set; }

    // Methods
    /// <summary>
    /// Defines the configuration parameters for the <see cref="Settings"/>.
    /// </summary>
    /// <param name="settings">The settings being defined.</param>
    /// <param name="settingsCategory">The settings category to use.</param>
    public static void DefineSettings(Gemstone.Configuration.Settings settings, string settingsCategory)
    {
        // Every assignment below depends on this section, as do the reads in the constructor.
        // It must therefore be captured before any of them run.
        s_section = settings[settingsCategory];

        // Each assignment takes a tuple whose element name is the setting's key, followed by its
        // default value and then its description. The tuple element name should match the property
        // name so the value binds back to this class.
        s_section.HostService = (HostService: "openPDC", "Name of the host service to load configuration from");
        s_section.DefaultInstallPath = (DefaultInstallPath: @"C:\Program Files\openPDC\", "Default installation path for the host service");
        s_section.ConsolePath = (ConsolePath: @"C:\Program Files\openPDC\openPDCConsole.exe", "Path to host service console application");
        s_section.ConnectionString = (ConnectionString: "", "Host service database connection string override -- leave blank to use host service configuration");
        s_section.DataProviderString = (DataProviderString: "", "Host service database data provider string override -- leave blank to use host service configuration");
        s_section.CIMExportFilePath = (CIMExportFilePath: string.Empty, "CIM export file path");
        s_section.DeviceCSVFilePath = (DeviceCSVFilePath: "Devices.csv", "Source devices CSV file (include path if not in same directory as executable)");
        s_section.DefaultDNP3Port = (DefaultDNP3Port: 20006, "Default DNP3 port for devices");
        s_section.TargetSource = (TargetSource: "PPA", "Target historian for measurements");
        s_section.CompanyAcronym = (CompanyAcronym: "XYZ", "Default company acronym");
        s_section.IEEEC37_118Version = (IEEEC37_118Version: 2011, "Version 2011 of IEEE C37.118 allows analog and digital fields to be 255 characters long, older versions of the standard only allow 16 characters");
        s_section.MapQualityToStateFlags = (MapQualityToStateFlags: true, "Determines if DNP3 quality flags should be mapped to measurement state flags");
        s_section.PublishFlagsAsSeparateMeasurements = (PublishFlagsAsSeparateMeasurements: false, "Determines if DNP3 quality flags should be published as separate measurement outputs");
        // The lazy ".+?" combined with the optional SignalType group lets a tag with no ":ALOG" or
        // ":DIGI" suffix still match as a whole TagName. The group names must remain "TagName" and
        // "SignalType".
        s_section.TagMatchPattern = (TagMatchPattern: @"(?<TagName>.+?)((?<SignalType>:(ALOG|DIGI))\d+)?", "Regular expression pattern used to match tag names for quality flag outputs -- expression expects capture groups \"TagName\" and \"SignalType\"");
        s_section.QualityTagSuffix = (QualityTagSuffix: "!FLAGS", "Suffix to append to the tag name for DNP3 quality flag measurement outputs");
        // The default of "Class1,Class2=2" polls Class1 and Class2 every 2 seconds. Class0 and
        // Class3 get no entry, so GetPollingInterval returns 0 for them.
        s_section.PollingIntervals = (PollingIntervals: "Class1,Class2=2", "Gets or sets the string representation of the list of intervals, in seconds, at which the adapter will poll each class of data from the DNP3 device.");
        // With the defaults, DigitalClass is Class1 and AnalogClass is Class2, so both
        // DigitalPollingInterval and AnalogPollingInterval resolve to 2 seconds.
        s_section.DigitalClass = (DigitalClass: PointClass.Class1, "Gets the expected polling class for digital measurements");
        s_section.AnalogClass = (AnalogClass: PointClass.Class2, "Gets the expected polling class for analog measurements");
        s_section.ValidTimeRange = (ValidTimeRange: 4.0D, "Valid +/- time range, in seconds, for calculation input measurement values before they are considered stale");
        s_section.OutputDirectory = (OutputDirectory: "dnp3config/", "Output directory for DNP3 configuration files -- use \"C:\\Program Files\\openPDC\\DNP3Config\\\" for live updates");
        s_section.TemplateDirectory = (TemplateDirectory: "template/", "Template directory for XML templates");
        s_section.TagMapDirectory = (TagMapDirectory: "tagmaps/", "Tag map directory");
        s_section.InitializeAdapters = (InitializeAdapters: false, "Determines if adapters should be initialized after configuration -- Updated DNP3 config files must be loaded into host installation folder before adapter can be initialized");
        s_section.CommentChar = (CommentChar: '#', "Comment character for CSV file rows");
        s_section.DefaultAccessID = (DefaultAccessID: 1, "Default access ID for devices");
        s_section.DefaultFramesPerSecond = (DefaultFramesPerSecond: 30, "Default frames per second for devices");
        // This is 100_000, i.e. one hundred thousand. The unit is not given by this setting's
        // description.
        s_section.DefaultMeasurementReportingInterval = (DefaultMeasurementReportingInterval: 100_000, "Default measurement reporting interval for devices");
        s_section.DefaultEnableDevices = (DefaultEnableDevices: false, "Default value for determining if new devices should be enabled");
        s_section.CommandDelayMilliseconds = (CommandDelayMilliseconds: 1000, "Delay in milliseconds between commands sent to host console process");
        // The 30_000 ms default is 30 seconds, and the 1000 ms command delay is 1 second between
        // console commands.
        s_section.ProcessTimeoutMilliseconds = (ProcessTimeoutMilliseconds: 30_000, "Timeout in milliseconds for host console process");
    }

    /// <summary>
    /// Gets the configured polling interval, in seconds, for the specified <paramref name="pointClass"/> class.
    /// </summary>
    /// <param name="pointClass">Measurement class for which to get polling interval.</param>
    /// <returns>Polling interval, in seconds, for the specified <paramref name="pointClass"/>.</returns>
    public static double GetPollingInterval(PointClass pointClass) =>
        s_pollingIntervals.GetValueOrDefault(pointClass);

    /// <summary>
    /// Entries are separated by ';'. Surrounding whitespace is trimmed and empty entries are
    /// dropped, so a trailing ';' or ";;" is tolerated. Parsing is lazy and runs only when the
    /// caller enumerates the sequence.
    /// </summary>
    private static IEnumerable<(PointClass[] PointClasses, double Interval)> ParsePollingIntervals(string pollingIntervals) =>
        pollingIntervals
            .Split(';')
            .Select(interval => interval.Trim())
            .Where(interval => !string.IsNullOrEmpty(interval))
            .Select(ParseIntervalEntry);

    /// <summary>
    /// Returns the classes and their shared interval in seconds. Any malformed entry throws
    /// FormatException, which stops the constructor before s_pollingIntervals is assigned, so the
    /// previous map stays in place.
    /// </summary>
    private static (PointClass[], double) ParseIntervalEntry(string pollingInterval)
    {
        // An entry must contain exactly one '='. Both "Class1" and "Class1=2=3" are rejected as
        // malformed rather than silently defaulted.
        string[] parts = pollingInterval.Split('=');

        if (parts.Length != 2)
            throw new FormatException($"Expected polling interval in the form \"<ClassList>=<Interval>\", got \"{pollingInterval}\"");

        // Whitespace around each class name is trimmed before parsing, so "Class1 , Class2" is
        // accepted. An empty name, as in "Class1,,Class2", fails with a FormatException.
        PointClass[] pointClasses = [.. parts[0].Trim().Split(',').Select(ParsePointClass)];

        // The interval is read with the invariant culture, so "0.5" is half a second whatever the
        // machine's culture. Zero and negative values are not rejected.
        if (!double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            throw new FormatException($"Expected interval number of seconds, got {parts[1]}");

        return (pointClasses, result);
    }

    private static PointClass ParsePointClass(string className)
    {
        // Matching ignores case, so "class1" and "CLASS1" both parse. Enum.TryParse also accepts
        // numeric text, so "1" parses to whichever PointClass member has that underlying value.
        if (!Enum.TryParse(className.Trim(), true, out PointClass result))
            throw new FormatException($"Expected valid point class name, got {className}");

        return result;
    }

}
