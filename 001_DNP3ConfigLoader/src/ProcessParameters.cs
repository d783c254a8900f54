using Gemstone.Data;
using Gemstone.Data.Model;

namespace DNP3ConfigLoader;

/// <summary>
/// Holds context for a single XML file processing run.
/// </summary>
public class ProcessParameters
{
    /// <summary>
    /// Format template for device acronyms.
    /// </summary>
    public const string DeviceAcronymTemplate = "{0}-DNP3";

    /// <summary>
    /// Creates a new <see cref="ProcessParameters"/> instance.
    /// </summary>
    public ProcessParameters(
        Settings settings,
        AdoDataConnection connection,
        Guid nodeID,
        int historianID,
        int protocolID,
        Dictionary<string, int> signalTypeIDs)
    {
        // Settings, IDs and the signal type lookup are stored as given, with no null or range
        // checks; the dictionary is kept by reference, so later changes by the caller show here.
        Connection = connection;
        Settings = settings;
        NodeID = nodeID;
        HistorianID = historianID;
        ProtocolID = protocolID;
        SignalTypeIDs = signalTypeIDs;
        // Cleaned to ASCII letters, digits and whitespace; for example "AB-C" becomes "ABC", which
        // DeviceAcronymTemplate would format as "ABC-DNP3".
        CompanyAcronym = Common.GetCleanAlphanumeric(settings.CompanyAcronym);

        // Create TableOperations instances for each model
        MeasurementTable = new TableOperations<Measurement>(connection);
        // All table helpers share the one connection passed in; this class has no Dispose, so the
        // caller keeps ownership of it.
        DeviceTable = new TableOperations<Device>(connection);
        CustomFilterAdapterTable = new TableOperations<CustomFilterAdapter>(connection);
        CustomActionAdapterTable = new TableOperations<CustomActionAdapter>(connection);

        // Accepts either slash, so a path already ending in '/' or '\\' does not get a second
        // separator, and file names can be appended by plain concatenation.
        static string withTrailingSeparator(string path) =>
            path.EndsWith('/') || path.EndsWith('\\') ? path : path + Path.DirectorySeparatorChar;

        // The output and tag map folders are created here, parents included, so a fresh run can
        // write files without a separate setup step; an I/O or permission failure throws from the
        // constructor.
        if (!Directory.Exists(settings.OutputDirectory))
            Directory.CreateDirectory(settings.OutputDirectory);

        OutputDirectory = withTrailingSeparator(settings.OutputDirectory);

        if (!Directory.Exists(settings.TagMapDirectory))
            Directory.CreateDirectory(settings.TagMapDirectory);

        TagMapDirectory = withTrailingSeparator(settings.TagMapDirectory);

        // Unlike the other two folders, the template folder is not created: it must already hold
        // Device.xml, IndexMap.xml and Mapping.xml.
        string templateDirectory = withTrailingSeparator(settings.TemplateDirectory);

        // Templates are read once per run and kept as text; a missing file throws here, before any
        // database work that uses this object.
        DeviceTemplate = File.ReadAllText(templateDirectory + "Device.xml");
        IndexMapTemplate = File.ReadAllText(templateDirectory + "IndexMap.xml");
        MappingTemplate = File.ReadAllText(templateDirectory + "Mapping.xml");
    }

    /// <summary>
    /// Gets the data access connection.
    /// </summary>
    public AdoDataConnection Connection { get; }

    /// <summary>
    /// Gets the settings.
    /// </summary>
    public Settings Settings { get; }

    /// <summary>
    /// Gets the node ID.
    /// </summary>
    public Guid NodeID { get; }

    /// <summary>
    /// Gets the historian ID.
    /// </summary>
    public int HistorianID { get; }

    /// <summary>
    /// Gets the DNP3 protocol ID.
    /// </summary>
    public int ProtocolID { get; }

    /// <summary>
    /// Gets the signal type ID lookup dictionary.
    /// </summary>
    public Dictionary<string, int> SignalTypeIDs { get; }

    /// <summary>
    /// Gets the cleaned company acronym for device naming.
    /// </summary>
    public string CompanyAcronym { get; }

    /// <summary>
    /// Gets the normalized output directory path.
    /// </summary>
    public string OutputDirectory { get; }

    /// <summary>
    /// Gets the normalized tag map directory path.
    /// </summary>
    public string TagMapDirectory { get; }

    // Tracked protocol adapters and signal reference identifiers
    /// <summary>
    /// Gets the set of adapter names already verified against the database.
    /// </summary>
    public HashSet<string> VerifiedAdapterNames { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the acronyms processed in the current file.
    /// </summary>
    public HashSet<string> ProcessedAcronyms { get; } = [];

    /// <summary>
    /// Gets the primary key table operations for the <see cref="Measurement"/> model.
    /// </summary>
    public TableOperations<Measurement> MeasurementTable { get; }

    /// <summary>
    /// Gets the measurement lookup by signal reference.
    /// </summary>
    public Dictionary<string, Measurement> MeasurementBySignalReference { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the measurement lookup by signal ID.
    /// </summary>
    public Dictionary<Guid, Measurement> MeasurementBySignalID { get; } = [];

    /// <summary>
    /// Gets the device lookup by acronym.
    /// </summary>
    public Dictionary<string, Device> DeviceByAcronym { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Gets the primary key table operations for the <see cref="Device"/> model.
    /// </summary>
    public TableOperations<Device> DeviceTable { get; }
    /// <summary>
    /// Gets the primary key table operations for the <see cref="CustomFilterAdapter"/> model.
    /// </summary>
    public TableOperations<CustomFilterAdapter> CustomFilterAdapterTable { get; }
    /// <summary>
    /// Gets the primary key table operations for the <see cref="CustomActionAdapter"/> model.
    /// </summary>
    public TableOperations<CustomActionAdapter> CustomActionAdapterTable { get; }
    /// <summary>
    /// Gets the custom action adapter lookup by name.
    /// </summary>
    public Dictionary<string, CustomActionAdapter> CustomActionAdapterByName { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the custom filter adapter lookup by name.
    /// </summary>
    public Dictionary<string, CustomFilterAdapter> CustomFilterAdapterByName { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the pending measurement inserts.
    /// </summary>
    public List<Measurement> PendingMeasurementInserts { get; } = [];

    /// <summary>
    /// Gets the pending device inserts.
    /// </summary>
    public List<Device> PendingDeviceInserts { get; } = [];

    /// <summary>
    /// Gets the pending action adapter inserts.
    /// </summary>
    public List<CustomActionAdapter> PendingActionAdapterInserts { get; } = [];

    /// <summary>
    /// Gets the pending filter adapter inserts.
    /// </summary>
    public List<CustomFilterAdapter> PendingFilterAdapterInserts { get; } = [];

    /// <summary>
    /// Gets the kept signal references for a strict-sync capture process.
    /// </summary>
    public HashSet<string> KeptSignalReferences { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the DNP3 device XML template.
    /// </summary>
    public string DeviceTemplate { get; }

    /// <summary>
    /// Gets the index map XML template.
    /// </summary>
    public string IndexMapTemplate { get; }

    /// <summary>
    /// Gets the mapping XML template.
    /// </summary>
    public string MappingTemplate { get; }
}
