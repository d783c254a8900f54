using Gemstone.Configuration;
using Gemstone.Data;
using Gemstone.Expressions.Model;
using Gemstone.IO;
using Gemstone.StringExtensions;
using Gemstone.Units;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Transactions;
using System.Xml.Linq;

namespace DNP3ConfigLoader;

internal class Program
{
    //Path to host services .config file
    //example value: {0}.exe.config
    public const string ConfigFileNameTemplate = @"{0}.exe.config";
    /// <summary>
    /// Uses the registry to get the path to the installed host service's .config file.
    /// </summary>
    /// <param name="settings">Runtime settings.</param>
    /// <returns>Path to host service's .config file.</returns>
   
    private static string GetConfigFilePath(Settings settings)
    {
        using RegistryKey? hostServiceKey = Registry.LocalMachine?.OpenSubKey(@$"SOFTWARE\Grid Protection Alliance\{settings.HostService}");
        string? installPath = hostServiceKey?.GetValue("InstallPath") as string;
        string configPath = string.Format(ConfigFileNameTemplate, settings.HostService);

        // When the registry (Registry.LocalMachine is null off Windows), the key or its InstallPath
        // value is missing, the configured default install path is used, so the result always
        // points at "<HostService>.exe.config" in one of the two folders.
        return Path.Combine(installPath ?? settings.DefaultInstallPath, configPath);
    }
 
    /// <summary>
    /// Maps a legacy/provider data provider string to its core-library equivalent by swapping in the
    /// Microsoft.Data.Sqlite / Microsoft.Data.SqlClient assembly and connection type names.
    /// </summary>
    /// <param name="dataProviderString">Data provider string sourced from host service configuration.</param>
    /// <returns>Core-library data provider string suitable for <see cref="AdoDataConnection"/>.</returns>
    private static string GetCoreDataProviderString(string dataProviderString)
    {
        // Matching is by substring, so any provider string that mentions the legacy assembly
        // anywhere is replaced wholesale; any other text in it, such as extra keys, is dropped.
        if (dataProviderString.Contains("System.Data.SQLite"))
            return "AssemblyName=Microsoft.Data.Sqlite; ConnectionType=Microsoft.Data.Sqlite.SqliteConnection";

        if (dataProviderString.Contains("System.Data.SqlClient"))
            return "AssemblyName=Microsoft.Data.SqlClient; ConnectionType=Microsoft.Data.SqlClient.SqlConnection";

        // Provider strings naming neither legacy assembly pass through untouched.
        return dataProviderString;
    }

    /// <summary>
    /// Creates an <see cref="AdoDataConnection"/> instance from connection
    /// settings stored in the host service configuration file.
    /// </summary>
    /// <param name="settings">Runtime settings.</param>
    /// <returns>New <see cref="AdoDataConnection"/> instance.</returns>
    private static AdoDataConnection OpenConnection(Settings settings)
    {
        string connectionString;
        string dataProviderString;

        // Settings are used as-is only when both values are present; if either is blank, the host
        // config file must exist, even though the one non-blank value still takes precedence over
        // the file.
        if (!string.IsNullOrWhiteSpace(settings.ConnectionString) && !string.IsNullOrWhiteSpace(settings.DataProviderString))
        {
            connectionString = settings.ConnectionString;
            dataProviderString = settings.DataProviderString;
        }
        else
        {
            string configFilePath = GetConfigFilePath(settings);
            XDocument configFile;

            if (!File.Exists(configFilePath))
                throw new InvalidOperationException(settings.HostService + " configuration database cannot be opened, config file \"" + configFilePath + "\" cannot be found.");

            // Load settings from config file
            configFile = XDocument.Load(configFilePath);

            // Get connection string from file if it was not defined in settings
            connectionString =
                !string.IsNullOrWhiteSpace(settings.ConnectionString) ? settings.ConnectionString :
                configFile
                    .Descendants("systemSettings")
                    .SelectMany(systemSettings => systemSettings.Elements("add"))
                    .Where(element => "ConnectionString".Equals((string?)element.Attribute("name"), StringComparison.OrdinalIgnoreCase))
                    .Select(element => (string?)element.Attribute("value"))
                    .FirstOrDefault();

            // FirstOrDefault yields null when no matching "add" element exists, or when it has no
            // "value" attribute; an empty value string is not caught here.
            if (connectionString == null)
                throw new ArgumentNullException(nameof(connectionString), "Failed to load connection string from host service configuration.");

            // Get data provider string from file if it was not defined in settings
            dataProviderString =
                !string.IsNullOrWhiteSpace(settings.DataProviderString) ? settings.DataProviderString :
                configFile
                    .Descendants("systemSettings")
                    .SelectMany(systemSettings => systemSettings.Elements("add"))
                    .Where(element => "DataProviderString".Equals((string?)element.Attribute("name"), StringComparison.OrdinalIgnoreCase))
                    .Select(element => (string?)element.Attribute("value"))
                    .FirstOrDefault();

            if (dataProviderString == null)
                throw new ArgumentNullException(nameof(dataProviderString), "Failed to load data provider string from host service configuration.");

            // The connection string is split into a case-insensitive dictionary so the two keys
            // below overwrite any existing entry regardless of how it was cased in the config
            // file, instead of adding a duplicate key.
            Dictionary<string, string> connectionSettings = connectionString.ParseKeyValuePairs(';', '=', '{', '}', true);
            // A SQL Server connection string read from the host config file is forced to trust the
            // server certificate, and to use integrated security unless it names a SQL login; other
            // providers, such as SQLite, do not know these keywords. Strings supplied directly
            // through settings skip this block and are used unchanged.
            if (GetCoreDataProviderString(dataProviderString).Contains("Microsoft.Data.SqlClient"))
            {
                if (!connectionSettings.ContainsKey("User ID"))
                    connectionSettings["Trusted_Connection"] = "true";

                connectionSettings["TrustServerCertificate"] = "true";
            }

            // Rejoining with the same delimiters and brace quoting keeps values that contain ';'
            // or '=' wrapped in braces, so they survive the round trip.
            connectionString = connectionSettings.JoinKeyValuePairs(';', '=', '{', '}');
        }

        // The provider string is normalized only at this point, so a legacy System.Data.SQLite or
        // System.Data.SqlClient name is swapped whether it came from settings or from the file.
        return new AdoDataConnection(connectionString, GetCoreDataProviderString(dataProviderString));
    }

    private static void Main()
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        Settings settings = LoadSettings();

        // Registering the settings object under the name "Settings" lets value expressions
        // evaluated later refer to its properties.
        ValueExpressionParser.DefaultTypeRegistry.RegisterSymbol("Settings", settings);

        Console.WriteLine("Starting DNP3 Configuration Loader...");
        Console.WriteLine("    Parameters:");
        Console.WriteLine("        Host Service: " + settings.HostService);
        Console.WriteLine("        Default Install Path: " + settings.DefaultInstallPath);
        Console.WriteLine("        Host Console Path: " + settings.ConsolePath);
        Console.WriteLine("        CIM Export File Path: " + settings.CIMExportFilePath);
        Console.WriteLine("        Device CSV File Path: " + settings.DeviceCSVFilePath);
        Console.WriteLine($"        Default DNP3 Port: {settings.DefaultDNP3Port}");
        Console.WriteLine("        Target Source: " + settings.TargetSource);
        Console.WriteLine("        Company Acronym: " + settings.CompanyAcronym);
        Console.WriteLine($"        IEEE C37.118 Version: {settings.IEEEC37_118Version}");
        Console.WriteLine($"        Map Quality to State Flags: {settings.MapQualityToStateFlags}");
        Console.WriteLine($"        Publish Flags as Separate Measurements: {settings.PublishFlagsAsSeparateMeasurements}");
        Console.WriteLine("        Tag Match Pattern: " + settings.TagMatchPattern);
        Console.WriteLine("        Quality Tag Suffix: " + settings.QualityTagSuffix);
        Console.WriteLine("        Polling Intervals: " + settings.PollingIntervals);
        Console.WriteLine($"        Valid Time Range: {settings.ValidTimeRange:N2} seconds");
        Console.WriteLine("        Output Directory: " + settings.OutputDirectory);
        Console.WriteLine("        Template Directory: " + settings.TemplateDirectory);
        Console.WriteLine("        Tag Map Directory: " + settings.TagMapDirectory);
        Console.WriteLine($"        Initialize Adapters: {settings.InitializeAdapters}");
        Console.WriteLine($"        Comment Char: {settings.CommentChar}");
        Console.WriteLine($"        Default Access ID: {settings.DefaultAccessID}");
        Console.WriteLine($"        Default Frames Per Second: {settings.DefaultFramesPerSecond}");
        Console.WriteLine($"        Default Measurement Reporting Interval: {settings.DefaultMeasurementReportingInterval}");
        Console.WriteLine($"        Default Enable Devices: {settings.DefaultEnableDevices}");
        Console.WriteLine($"        Command Delay Milliseconds: {settings.CommandDelayMilliseconds}");
        Console.WriteLine($"        Process Timeout Milliseconds: {settings.ProcessTimeoutMilliseconds}");
        Console.WriteLine();

        Console.WriteLine("Opening database connection...");

        using (AdoDataConnection connection = OpenConnection(settings))
        {
            Dictionary<string, string> displayedConnectionSettings = connection.Connection.ConnectionString.ParseKeyValuePairs(';', '=', '{', '}', true);

            // Keys are copied into a list first because the loop writes back into the dictionary
            // it would otherwise be enumerating.
            foreach (string key in displayedConnectionSettings.Keys.ToList())
            {
                // Only "Password" and "Pwd" are masked for the console echo; the connection itself
                // keeps the real values.
                if (key.Equals("Password", StringComparison.OrdinalIgnoreCase) || key.Equals("Pwd", StringComparison.OrdinalIgnoreCase))
                    displayedConnectionSettings[key] = "********";
            }

            Console.WriteLine("        Database Connection String: " + displayedConnectionSettings.JoinKeyValuePairs(';', '=', '{', '}'));
            // Look up the default node ID
            Guid nodeID = connection.ExecuteScalar<Guid?>("SELECT ID FROM Node WHERE Name = 'Default'") ?? connection.ExecuteScalar<Guid?>("SELECT TOP 1 ID FROM Node") ?? throw new Exception("Failed to load default node ID");

            // Look up the target source ID
            int targetSourceID = connection.ExecuteScalar<int>("SELECT ID FROM Historian WHERE Acronym = {0}", settings.TargetSource);

            // ExecuteScalar<int> returns 0 when no row matches, so 0 is treated as "not found"; an
            // actual ID of 0 would be rejected too.
            if (targetSourceID == 0)
                throw new Exception($"Failed to load historian record for target source: \"{settings.TargetSource}\"");

            // Look up the protocol ID
            int protocolID = connection.ExecuteScalar<int>("SELECT ID FROM Protocol WHERE Acronym = 'DNP3'");

            if (protocolID == 0)
                throw new Exception("Failed to load DNP3 protocol ID");

            // Missing signal types are not checked here and would be stored as 0 in the lookup.
            Dictionary<string, int> signalTypeLookup = new()
            {
                ["ALOG"] = connection.ExecuteScalar<int>("SELECT ID FROM SignalType WHERE Acronym = 'ALOG'"),
                ["DIGI"] = connection.ExecuteScalar<int>("SELECT ID FROM SignalType WHERE Acronym = 'DIGI'"),
                ["CALC"] = connection.ExecuteScalar<int>("SELECT ID FROM SignalType WHERE Acronym = 'CALC'")
            };

            ProcessParameters processParameters = new(settings, connection, nodeID, targetSourceID, protocolID, signalTypeLookup);

            // Create indexes if they don't exist
            CreateIndexes(connection);

            Console.WriteLine();

            // Bulk-load the existing DNP3 records up front into in-memory caches
            Console.WriteLine("Bulk-loading existing DNP3 records into in-memory caches...");

            // Caches are filled before any file is processed so the processors can tell existing
            // records from new ones without a query per row.
            DNP3ConfigLoader.TableOperations.DeviceOperations.LoadAllForDNP3(processParameters.DeviceTable, processParameters.ProtocolID, processParameters.DeviceByAcronym);
            DNP3ConfigLoader.TableOperations.MeasurementOperations.LoadAllForDNP3(processParameters.MeasurementTable, processParameters.MeasurementBySignalReference, processParameters.MeasurementBySignalID);
            DNP3ConfigLoader.TableOperations.CustomActionAdapterOperations.LoadAll(processParameters.CustomActionAdapterTable, processParameters.CustomActionAdapterByName);
            DNP3ConfigLoader.TableOperations.CustomFilterAdapterOperations.LoadAll(processParameters.CustomFilterAdapterTable, processParameters.CustomFilterAdapterByName);

            Console.WriteLine($"    Devices loaded: {processParameters.DeviceByAcronym.Count:N0}");
            Console.WriteLine($"    Measurements loaded: {processParameters.MeasurementBySignalReference.Count:N0}");
            Console.WriteLine($"    Action adapters loaded: {processParameters.CustomActionAdapterByName.Count:N0}");
            Console.WriteLine($"    Filter adapters loaded: {processParameters.CustomFilterAdapterByName.Count:N0}");

            // Process CIM export file first if it exists
            if (!string.IsNullOrEmpty(settings.CIMExportFilePath))
            {
                if (File.Exists(settings.CIMExportFilePath))
                {
                    Console.WriteLine("Processing CIM export file...");
                    CIMExportProcessor.ProcessCIMExportFile(processParameters);
                }
                else
                {
                    Console.WriteLine($"     CIM export file not found: {settings.CIMExportFilePath}");
                    Console.WriteLine("     Skipping CIM export processing...");
                }
            }

            // Process CSV file - required to exist (will either be provided or generated from CIM processing)
            if (!File.Exists(settings.DeviceCSVFilePath))
            {
                Console.WriteLine($"ERROR: Device CSV file not found: {settings.DeviceCSVFilePath}");
                Console.WriteLine("       Either provide a Devices.csv file or specify a valid CIM export file.");
                return;
            }

            Console.WriteLine("Processing device CSV file...");
            DeviceCSVProcessor.ProcessDeviceCSV(processParameters);

            Console.WriteLine();
            Console.WriteLine("Flushing any remaining pending device, action-adapter, and filter-adapter inserts...");

            // Inserts are queued in batches during processing; this final flush writes whatever
            // did not fill a last batch. The device flush also receives the acronym cache, unlike
            // the adapter flushes.
            int flushedDevices = DNP3ConfigLoader.TableOperations.DeviceOperations.FlushPendingInserts(processParameters.Connection, processParameters.PendingDeviceInserts, processParameters.DeviceByAcronym);
            int flushedActionAdapters = DNP3ConfigLoader.TableOperations.CustomActionAdapterOperations.FlushPendingInserts(processParameters.Connection, processParameters.PendingActionAdapterInserts);
            int flushedFilterAdapters = DNP3ConfigLoader.TableOperations.CustomFilterAdapterOperations.FlushPendingInserts(processParameters.Connection, processParameters.PendingFilterAdapterInserts);

            Console.WriteLine($"    Devices flushed: {flushedDevices:N0}");
            Console.WriteLine($"    Action adapters flushed: {flushedActionAdapters:N0}");
            Console.WriteLine($"    Filter adapters flushed: {flushedFilterAdapters:N0}");

            Console.WriteLine();

            Console.WriteLine("Closing database connection...");

            // Initialize adapters if enabled
            if (settings.InitializeAdapters)
                AdapterInitializer.InitializeAdapters(processParameters);

            stopwatch.Stop();
            Console.WriteLine();
            Console.WriteLine("DNP3 Configuration Loader complete!");
            Console.WriteLine("    Total runtime: " + Time.ToElapsedTimeString(stopwatch.Elapsed.TotalSeconds, 2));
            Console.WriteLine();
        }
    }

    private static Settings LoadSettings()
    {
        // Configuration is read from an INI file located by an absolute path built from an empty
        // relative path; SQLite-backed settings are turned off.
        Gemstone.Configuration.Settings loader = new Gemstone.Configuration.Settings()
        {
            SQLite = ConfigurationOperation.Disabled,
            INIFile = ConfigurationOperation.ReadWrite,
            ConfiguredINIPath = FilePath.GetAbsolutePath(""),
            INIGenerationOption = INIConfigurationExtensions.INIGenerationOption.CreateDefaultSectionFile
        };

        // Setting definitions must be registered on the loader before Bind, or their values would
        // not be picked up from the configuration sources.
        Settings.DefineSettings(loader, "System");

        // Binds to all configuration sources, including INI file settings
        loader.Bind(new ConfigurationBuilder().ConfigureGemstoneDefaults(loader));
        // Saving after binding writes the INI file back, creating a default section file when one
        // does not exist yet.
        loader.Save(true, false);

        // The returned object reads its values from the configuration that was just bound.
        return new Settings();
    }

    /// <summary>
    /// Creates indexes on the Measurement and Device tables if they don't already exist.
    /// Note: These indexes may not be removed when closing this application to avoid any conflict with the host application.
    /// </summary>
    /// <param name="connection">Database connection</param>
    private static void CreateIndexes(AdoDataConnection connection)
    {
        // Every statement below uses SQL Server catalog views and T-SQL, so other database types
        // get no indexes.
        if (connection.DatabaseType != DatabaseType.SqlServer)
            return;

        // Create index on PointTag if it doesn't exist
        Console.WriteLine("Creating database index on Measurement.PointTag...");
        // Each block checks sys.indexes by name first, so rerunning the tool leaves existing
        // indexes in place and does not fail.
        connection.ExecuteNonQuery(@"
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Measurement_PointTag' AND object_id = OBJECT_ID('Measurement'))
            BEGIN
                CREATE INDEX IX_Measurement_PointTag ON Measurement (PointTag)
            END");

        // Create index on AlternateTag if it doesn't exist
        Console.WriteLine("Creating database index on Measurement.AlternateTag...");
        // The AlternateTag column cannot be used directly as an index key, so a persisted computed column
        // over a length-restricted left portion of the value is added and indexed instead.
        connection.ExecuteNonQuery(@"
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Measurement_AlternateTag' AND object_id = OBJECT_ID('Measurement'))
            BEGIN
                ALTER TABLE Measurement
                ADD AlternateTagIndexed AS CAST(LEFT(AlternateTag, 900) AS varchar(900)) PERSISTED;
                
                CREATE INDEX IX_Measurement_AlternateTag ON Measurement (AlternateTagIndexed);
            END");

        // Create indexes on SignalReference table if it doesn't exist
        Console.WriteLine("Creating database index on Measurement.SignalReference...");
        connection.ExecuteNonQuery(@"
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Measurement_SignalReference' AND object_id = OBJECT_ID('Measurement'))
            BEGIN
                CREATE INDEX IX_Measurement_SignalReference ON Measurement (SignalReference)
            END");

        // Create index on DeviceID and SignalTypeID if it doesn't exist
        Console.WriteLine("Creating database index on Measurement.DeviceID, Measurement.SignalTypeID...");
        // This composite index leads with DeviceID, so the single-column DeviceID index below
        // duplicates its leading key.
        connection.ExecuteNonQuery(@"
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Measurement_DeviceID_SignalTypeID' AND object_id = OBJECT_ID('Measurement'))
            BEGIN
                CREATE INDEX IX_Measurement_DeviceID_SignalTypeID ON Measurement (DeviceID, SignalTypeID)
            END");

        // Create index on DeviceID if it doesn't exist
        Console.WriteLine("Creating database index on Measurement.DeviceID...");
        connection.ExecuteNonQuery(@"
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Measurement_DeviceID' AND object_id = OBJECT_ID('Measurement'))
            BEGIN
                CREATE INDEX IX_Measurement_DeviceID ON Measurement (DeviceID)
            END");

        // Create index on Device Acronym if it doesn't exist
        Console.WriteLine("Creating database index on Device.Acronym...");
        connection.ExecuteNonQuery(@"
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_Device_Acronym' AND object_id = OBJECT_ID('Device'))
            BEGIN
                CREATE INDEX IX_Device_Acronym ON Device (Acronym)
            END");

        // Create index on AdapterName if it doesn't exist
        Console.WriteLine("Creating database index on CustomActionAdapter.AdapterName...");
        connection.ExecuteNonQuery(@"
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CustomActionAdapter_AdapterName' AND object_id = OBJECT_ID('CustomActionAdapter'))
            BEGIN
                CREATE INDEX IX_CustomActionAdapter_AdapterName ON CustomActionAdapter (AdapterName)
            END");

        // Create index on AdapterName if it doesn't exist
        Console.WriteLine("Creating database index on CustomFilterAdapter.AdapterName...");
        connection.ExecuteNonQuery(@"
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_CustomFilterAdapter_AdapterName' AND object_id = OBJECT_ID('CustomFilterAdapter'))
            BEGIN
                CREATE INDEX IX_CustomFilterAdapter_AdapterName ON CustomFilterAdapter (AdapterName)
            END");
    }
}
