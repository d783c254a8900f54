/*
 * Reads a list of devices from a CSV file. For each device it obtains a device record, writes a
 * DNP3 communications file from a template with the host and port filled in, and turns each row of
 * the device's own tag map CSV into measurement records, optional filter and action adapters, and
 * entries for a mapping XML file that is written last. All work goes through one ProcessParameters
 * object: its lookups by acronym, signal reference, signal ID and adapter name are updated as
 * records come back, and its pending-insert lists are flushed at fixed points. The device record
 * is flushed before its tag map is read so that its ID can be used, and measurement inserts are
 * flushed before the unreferenced DIGI and ALOG measurements are checked. Per-device state (index
 * counters, map sections, kept signal references) is rebuilt for each device, while verified
 * adapter names and processed acronyms build up across the whole run.
 */
using Gemstone;
using Gemstone.Data.Model;
using Gemstone.Units;
using System.Diagnostics;
using System.Text;
using static DNP3ConfigLoader.TableOperations.CustomActionAdapterOperations;
using static DNP3ConfigLoader.TableOperations.CustomFilterAdapterOperations;
using static DNP3ConfigLoader.TableOperations.DeviceOperations;
using static DNP3ConfigLoader.TableOperations.MeasurementOperations;

namespace DNP3ConfigLoader;

/// <summary>
/// Defines functions that can process information from a device-specific CSV that can then be
/// used to generate a DNP3 configuration file and other supplemental configuration files.
/// </summary>
public static class DeviceCSVProcessor
{
    #region [ Members ]

    // Constants
    private const string FlagsSource = "DNP3 Flags Source";
    /// <summary>
    /// The four marker strings here are written into measurement descriptions and also appear
    /// inside the LIKE filters of the adapter connection strings built further down, which is how
    /// those adapters find their measurements; changing one text changes both sides together.
    /// </summary>
    private const string FlagsDestination = "DNP3 Flags Destination";
    private const string SBitInverted = "S-bit inverted";
    private const string XBitInverted = "X-bit inverted";

    // Maps the DNP3 tag map file MapType values to measurement signal types
    private static readonly Dictionary<string, string> s_mapTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["binary"]           = "DIGI",
        ["doubleBitBinary"]  = "DIGI",
        ["analog"]           = "ALOG",
        ["counter"]          = "ALOG",
        ["frozenCounter"]    = "ALOG",
        ["controlStatus"]    = "DIGI",
        ["setpointStatus"]   = "DIGI"
    };

    // Default IEEE C37.118 digital labels for 16 digitals
    private const string DefaultDigitalLabel = "DIGITAL00       DIGITAL01       DIGITAL02       DIGITAL03       DIGITAL04       DIGITAL05       DIGITAL06       DIGITAL07       " +
                                               "DIGITAL08       DIGITAL09       DIGITAL10       DIGITAL11       DIGITAL12       DIGITAL13       DIGITAL14       DIGITAL15       ";

    #endregion

    /// <summary>
    /// Processes the device CSV file, generating a DNP3 configuration file for each device defined in the
    /// file, in addition to any necessary device tag mapping files.
    /// </summary>
    /// <param name="processParams"><see cref="ProcessParameters"/> containing runtime configuration information.</param>
    public static void ProcessDeviceCSV(ProcessParameters processParams)
    {
        // The list already excludes the header, comment rows and nameless rows, so deviceCount is
        // the number of devices handed to ProcessDeviceCSVRow, including any that it later skips.
        List<CIMDevice> deviceList = ReadDeviceCSV(processParams.Settings.DeviceCSVFilePath, processParams.Settings.CommentChar);
        int deviceCount = deviceList.Count;

        Console.WriteLine($"\nProcessing device CSV file \"{processParams.Settings.DeviceCSVFilePath}\" with {deviceCount:N0} rows...");

        int deviceProcessedCount = 0;
        double totalSeconds = 0;
        int totalMeasurements = 0;

        foreach (CIMDevice deviceInfo in deviceList)
        {
            // Start processing time
            Stopwatch sw = Stopwatch.StartNew();

            // Process individual CSV row
            (string? deviceAcronym, int measurementCount) = ProcessDeviceCSVRow(processParams, deviceInfo);

            // A skipped row adds nothing to the time, row or device totals, so the estimate below
            // rests only on processed devices, while the row still counts in deviceCount for the
            // percentage.
            if (deviceAcronym is null)
                continue;

            // Calculate processing time
            sw.Stop();

            totalSeconds += sw.Elapsed.TotalSeconds;
            // measurementCount is the number of tag map rows read for the device, not the number
            // of measurement records created.
            totalMeasurements += measurementCount;
            deviceProcessedCount++;

            // Estimate timing
            string estimatedTime;

            if (totalMeasurements > 0)
            {
                // Estimate is seconds per tag map row times average rows per device times devices
                // left. Example: 2 of 10 devices done with 500 rows in 10 s gives 0.02 s per row,
                // 250 rows per device, 8 devices left, so 0.02 × 2000 = 40 s.
                double timePerMeas = totalSeconds / totalMeasurements;
                double measPerDevice = (double)totalMeasurements / deviceProcessedCount;
                double remainingMeas = (deviceCount - deviceProcessedCount) * measPerDevice;
                estimatedTime = Time.ToElapsedTimeString(timePerMeas * remainingMeas, 2);
            }
            else
            {
                // Reached while every processed device so far had an empty or missing tag map,
                // since rows are the only base for the rate.
                estimatedTime = "calculating...";
            }

            Console.WriteLine($"\nProcessing complete for {deviceAcronym}\n");

            // Display progress
            Console.WriteLine($"{deviceProcessedCount:N0} out of {deviceCount:N0} CSV device rows processed, {(double)deviceProcessedCount / deviceCount * 100.0D:F2}% complete...");
            Console.WriteLine($"{totalMeasurements:N0} total tag map rows processed");

            // The estimate is printed only while devices remain.
            if (deviceCount - deviceProcessedCount > 0)
                Console.WriteLine($"Estimated time remaining: {estimatedTime}");

            Console.WriteLine();
            Console.WriteLine(new string('-', 80));

            // ProcessedAcronyms also receives adapter runtime names from the tag map rows, so it
            // ends up holding both the device acronyms and the adapter names touched in this run.
            processParams.ProcessedAcronyms.Add(deviceAcronym);
        }
    }

    // Reads the CIM device CSV file into a list of CIMDevice structs.
    // Rows beginning with commentChar are skipped in addition to the header row.
    private static List<CIMDevice> ReadDeviceCSV(string csvPath, char commentChar)
    {
        List<CIMDevice> deviceList = [];

        using StreamReader reader = new(csvPath);

        // First line is a header row
        string? currentLine = reader.ReadLine();

        // An empty file yields an empty list, and the caller then reports zero rows and does
        // nothing else.
        if (currentLine is null)
            return deviceList;

        // Header names are trimmed when used as keys, so "Name " matches "Name"; if two headers
        // trim to the same text, the later column's value wins.
        string[] headers = Common.ParseCSVLine(currentLine);

        // Lines starting with the configured comment character or with ';' are dropped here, so a
        // ';' row never reaches the commented-out check in ProcessDeviceCSVRow.
        while ((currentLine = reader.ReadLine()) is not null)
        {
            // Skip comment rows
            if (currentLine.StartsWith(commentChar) || currentLine.StartsWith(';'))
                continue;

            string[] values = Common.ParseCSVLine(currentLine);

            Dictionary<string, string> row = new();

            // Values pair with headers by position and stop at the shorter array, so a short row
            // simply lacks its trailing columns and the defaults below apply; values past the last
            // header are ignored.
            for (int i = 0; i < headers.Length && i < values.Length; i++)
                row[headers[i].Trim()] = values[i].Trim();

            // Name is the only required column; a missing or blank value drops the row without a
            // message.
            if (!row.TryGetValue("Name", out string? name) || string.IsNullOrWhiteSpace(name))
                continue;

            // GetValueOrDefault supplies the fallback only when the column is absent; a present
            // but empty Substation stays empty and is replaced with the device name in
            // ProcessDeviceCSVRow.
            deviceList.Add(new CIMDevice
            {
                Name = name,
                Substation = row.GetValueOrDefault("Substation", name) ?? name,
                Connection = row.GetValueOrDefault("Connection", "") ?? "",
                TagMapFileName = row.GetValueOrDefault("TagMapFileName", "") ?? ""
            });
        }

        return deviceList;
    }

    // Processes a single device record from the CSV, generating the DNP3 config XML file and tag map XML file.
    // Returns a tuple of the host device acronym and total measurement count, or (null, 0) if the row is skipped.
    private static (string? deviceAcronym, int measurements) ProcessDeviceCSVRow(ProcessParameters processParams, CIMDevice deviceInfo)
    {
        string deviceName = deviceInfo.Name;

        // A name that still begins with '#' or ';' counts as commented out; ';' rows are already
        // filtered when read, so only '#' can reach here, and only when it is not the configured
        // comment character. The message drops the first character.
        if (deviceName.StartsWith('#') || deviceName.StartsWith(';'))
        {
            Console.WriteLine($">> Skipping device: {deviceName[1..]} -- row commented out in CSV file");
            return (null, 0);
        }

        // The acronym keys the device lookup, both output file names and the signal references of
        // every measurement of this device, so changing its format changes all of them.
        string deviceAcronym = $"{Common.GetCleanIdentifier(deviceName)}-DNP3";
        Console.WriteLine();
        Console.WriteLine($">> Processing device: {deviceName}");

        // OutputDirectory is joined by plain concatenation, so it must already end with a path
        // separator.
        string configOutputFile = processParams.OutputDirectory + deviceAcronym + "-config.xml";
        string mappingOutputFile = processParams.OutputDirectory + deviceAcronym + "-mapping.xml";

        // Forward slashes in the file paths become backslashes, booleans are written as lowercase
        // true or false, and the tripled braces emit one literal pair, so a PollingIntervals
        // setting of "a,b" is written as PollingIntervals={a,b}.
        string connectionString =
            $"CommsFilePath={configOutputFile.Replace('/', '\\')}; " +
            $"MappingFilePath={mappingOutputFile.Replace('/', '\\')}; " +
            $"MapQualityToStateFlags={processParams.Settings.MapQualityToStateFlags.ToString().ToLowerInvariant()}; " +
            $"PublishFlagsAsSeparateMeasurements={processParams.Settings.PublishFlagsAsSeparateMeasurements.ToString().ToLowerInvariant()}; " +
            $"TagMatchPattern={processParams.Settings.TagMatchPattern}; " +
            $"QualityTagSuffix={processParams.Settings.QualityTagSuffix}; " +
            $"PollingIntervals={{{processParams.Settings.PollingIntervals}}}";

        string substationName = string.IsNullOrWhiteSpace(deviceInfo.Substation)
            ? deviceName
            : deviceInfo.Substation;

        // A miss leaves currentDeviceRecord null, which GetDeviceRecord receives together with the
        // pending device insert list.
        processParams.DeviceByAcronym.TryGetValue(deviceAcronym, out Device? currentDeviceRecord);

        Device? deviceRecord = GetDeviceRecord(
            processParams.DeviceTable,
            processParams.NodeID,
            processParams.HistorianID,
            processParams.ProtocolID,
            deviceAcronym,
            substationName,
            connectionString,
            processParams.Settings.DefaultEnableDevices,
            currentDeviceRecord,
            processParams.PendingDeviceInserts);

        // A null record skips the device entirely: no config or mapping file is written and the
        // caller does not count it.
        if (deviceRecord is null)
            return (null, 0);

        processParams.DeviceByAcronym[deviceAcronym] = deviceRecord;

        // Flush device inserts right away so the device ID is available for the tag map below
        if (deviceRecord.ID == 0)
            FlushPendingInserts(processParams.Connection, processParams.PendingDeviceInserts, processParams.DeviceByAcronym);

        // Generate the DNP3 device configuration file from the device template
        string[] connInfo = deviceInfo.Connection.Split(':');
        string hostIP = connInfo[0].Length > 0 ? connInfo[0] : "127.0.0.1";
        string port = connInfo.Length > 1 ? connInfo[1] : processParams.Settings.DefaultDNP3Port.ToString();

        // Only the {HostIP} and {Port} placeholders are replaced; the rest of the template is
        // copied as is.
        string deviceConfiguration = processParams.DeviceTemplate
            .Replace("{HostIP}", hostIP)
            .Replace("{Port}", port);

        // An existing file of the same name is overwritten.
        File.WriteAllText(configOutputFile, deviceConfiguration);

        // Process device tag map file
        string tagMapFile = deviceInfo.TagMapFileName;

        // One section is created per map type up front, so ProcessTagMapCSVRow can add to
        // mapSections[mapTypeKey] without creating sections itself. Keys match ignoring case, as in
        // s_mapTypes, so a MapType of "Binary" adds to the "binary" section.
        Dictionary<string, List<IndexMapping>> mapSections = new(StringComparer.OrdinalIgnoreCase);

        foreach (string mapSectionName in s_mapTypes.Keys)
        {
            mapSections[mapSectionName] = [];
        }

        // A tag map file that does not exist yields no rows, so the device still gets its config
        // file, a mapping file with no sections, and both unreferenced checks run with an empty
        // kept set.
        List<TagMapRow> tagMapRows = ReadTagMapCSV(tagMapFile, processParams.Settings.CommentChar);
        int rowCount = tagMapRows.Count;

        Console.WriteLine($"      Processing tag map \"{Path.GetFileName(tagMapFile)}\" with {rowCount:N0} rows...");

        // Cleared for each device so that the two unreferenced checks below see only the signal
        // references recorded while processing this device's rows.
        processParams.KeptSignalReferences.Clear();

        // Both counters start at 0 and are incremented before use, so the first digital row gets
        // index 1 and the signal reference "<acronym>-DV1". They are shared by all rows of this
        // device and are also advanced for quality-flag measurements.
        Dictionary<string, int> indexes = new()
        {
            ["digitalIndex"] = 0,
            ["analogIndex"] = 0
        };

        int rowsProcessed = 0;
        DateTime lastReportTime = DateTime.Now;

        foreach (TagMapRow tagMapRow in tagMapRows)
        {
            List<string> adapterIDs = ProcessTagMapCSVRow(processParams, tagMapRow, deviceRecord, indexes, mapSections);
            // UnionWith merges names, so the shared inverter and state-flags adapter names, which
            // many rows return, are held once.
            processParams.ProcessedAcronyms.UnionWith(adapterIDs);
            rowsProcessed++;

            // Progress is printed at most once per two seconds of wall-clock time, not once per
            // row.
            if ((DateTime.Now - lastReportTime).TotalSeconds >= 2.0D)
            {
                Console.WriteLine($"         >> Processed {rowsProcessed:N0} tag map rows so far, {(double)rowsProcessed / rowCount * 100.0D:F2}% complete...");
                lastReportTime = DateTime.Now;
            }
        }

        Console.WriteLine($"      Done! Processed {rowsProcessed:N0} tag map rows for \"{Path.GetFileName(tagMapFile)}\"");

        // Flush pending measurement inserts before checking for unreferenced measurements
        FlushPendingInserts(processParams.Connection, processParams.PendingMeasurementInserts, processParams.MeasurementBySignalID);

        // Remove unreferenced measurements
        Console.WriteLine("\n      Checking for unreferenced DIGI measurements...");

        // Receives the kept references, this device's ID, the DIGI signal type ID and both
        // measurement lookups; the ALOG call below differs only in signal type.
        RemoveUnreferencedMeasurements(
            processParams.Connection,
            processParams.MeasurementBySignalReference,
            processParams.MeasurementBySignalID,
            processParams.KeptSignalReferences,
            deviceRecord.ID,
            processParams.SignalTypeIDs["DIGI"],
            "DIGI");

        Console.WriteLine("\n      Checking for unreferenced ALOG measurements...");

        RemoveUnreferencedMeasurements(
            processParams.Connection,
            processParams.MeasurementBySignalReference,
            processParams.MeasurementBySignalID,
            processParams.KeptSignalReferences,
            deviceRecord.ID,
            processParams.SignalTypeIDs["ALOG"],
            "ALOG");

        // Generate the DNP3 device tag map file from the mapping template
        StringBuilder updatedMapSections = new();

        // Map types with no entries produce no element; every other type is written as an element
        // such as "  <analogMap>", holding one filled row template per mapping.
        foreach ((string sectionName, List<IndexMapping> indexMappings) in mapSections)
        {
            if (indexMappings.Count == 0)
                continue;

            updatedMapSections.AppendLine($"  <{sectionName}Map>");

            foreach (IndexMapping indexMapping in indexMappings)
            {
                // The row template's {ID} takes the measurement's PointID, {Source} the configured
                // target source and {Index} the DNP3 point index.
                string mappingRow = processParams.IndexMapTemplate
                    .Replace("{ID}", indexMapping.Measurement.PointID.ToString())
                    .Replace("{Source}", indexMapping.Source)
                    .Replace("{Index}", indexMapping.Index.ToString());

                updatedMapSections.AppendLine(mappingRow);
            }

            updatedMapSections.AppendLine($"  </{sectionName}Map>");
        }

        // All sections go into the mapping template at its {MapSections} placeholder, and the
        // output file is overwritten.
        string deviceMapping = processParams.MappingTemplate.Replace("{MapSections}", updatedMapSections.ToString());
        File.WriteAllText(mappingOutputFile, deviceMapping);

        // rowsProcessed counts every tag map row read, including rows that ProcessTagMapCSVRow
        // rejected.
        return (deviceAcronym, rowsProcessed);
    }

    // Reads the device tag map CSV file into a list of TagMapRow structs.
    // Rows beginning with commentChar are skipped.
    private static List<TagMapRow> ReadTagMapCSV(string tagMapPath, char commentChar)
    {
        List<TagMapRow> tagMapRows = [];

        // A missing file is not treated as an error; it just gives an empty list.
        if (!File.Exists(tagMapPath))
            return tagMapRows;

        using StreamReader reader = new(tagMapPath);

        // First line is a header row
        string? currentLine = reader.ReadLine();

        if (currentLine is null)
            return tagMapRows;

        string[] headers = Common.ParseCSVLine(currentLine);

        while ((currentLine = reader.ReadLine()) is not null)
        {
            // Unlike the device CSV, only the configured comment character is skipped here; ';'
            // lines are parsed as data.
            if (currentLine.StartsWith(commentChar))
                continue;

            string[] values = Common.ParseCSVLine(currentLine);

            Dictionary<string, string> row = new();

            for (int i = 0; i < headers.Length && i < values.Length; i++)
                row[headers[i].Trim()] = values[i].Trim();

            // Require DNPIndex and TagName as a minimum
            if (!row.TryGetValue("DNPIndex", out string? dnpIndex) ||
                !int.TryParse(dnpIndex, out int dnpI))
            {
                // A missing or non-integer DNPIndex drops the row without a message, so it never
                // consumes an index counter.
                continue;
            }

            // A missing or blank TagName also drops the row.
            if (!row.TryGetValue("TagName", out string? tagName) || string.IsNullOrWhiteSpace(tagName))
                continue;

            // Scale falls back to 1 and Offset to 0 when absent or not parseable, which leaves
            // values unchanged.
            if (!row.TryGetValue("Scale", out string? scaleStr) || !double.TryParse(scaleStr, out double scale))
                scale = 1.0D;

            if (!row.TryGetValue("Offset", out string? offsetStr) || !double.TryParse(offsetStr, out double offset))
                offset = 0.0D;

            // MapType defaults to "binary" only when the column is absent; an empty value stays ""
            // and is rejected later as an invalid map type. The four flags are true only for the
            // text TRUE in any case, so "1" or "yes" read as false.
            tagMapRows.Add(new TagMapRow
            {
                MapType = row.GetValueOrDefault("MapType", "binary") ?? "binary",
                DNPIndex = dnpI,
                TagName = tagName,
                AlternateTag = row.GetValueOrDefault("AlternateTag", "") ?? "",
                Scale = scale,
                Offset = offset,
                Negate = string.Equals(row.GetValueOrDefault("Negate", "FALSE"), "TRUE", StringComparison.OrdinalIgnoreCase),
                Concatenate = string.Equals(row.GetValueOrDefault("Concatenate", "FALSE"), "TRUE", StringComparison.OrdinalIgnoreCase),
                InvertSBit = string.Equals(row.GetValueOrDefault("InvertSBit", "FALSE"), "TRUE", StringComparison.OrdinalIgnoreCase),
                InvertXBit = string.Equals(row.GetValueOrDefault("InvertXBit", "FALSE"), "TRUE", StringComparison.OrdinalIgnoreCase)
            });
        }

        return tagMapRows;
    }

    // Process device tag map row
    // Returns a list of filter adapter runtime IDs that were processed for this tag map row.
    // The caller is responsible for accumulating these IDs into processParams.ProcessedAcronyms.
    private static List<string> ProcessTagMapCSVRow(ProcessParameters processParams, TagMapRow tagMapRow, Device deviceRecord, Dictionary<string, int> indexes, Dictionary<string, List<IndexMapping>> mapSections)
    {
        // Collects the adapter names this row uses; early returns hand back whatever was added so
        // far.
        List<string> processedAdapterIDs = [];

        // Lookup tag map "MapType" mapping
        string mapTypeKey = tagMapRow.MapType;

        // The lookup ignores case; an unknown type is rejected before any index is consumed.
        if (!s_mapTypes.TryGetValue(mapTypeKey, out string? measurementSignalType))
        {
            Console.WriteLine($"     ERROR: invalid map type name \"{mapTypeKey}\" for device - mapping row skipped");
            return processedAdapterIDs;
        }

        // Only "binary" itself counts here; "doubleBitBinary" and the status types map to DIGI but
        // cannot use concatenation or S-bit inversion.
        bool isBinaryType = string.Equals(mapTypeKey, "binary", StringComparison.OrdinalIgnoreCase);

        // Lookup next device index by signal type
        int index;
        string signalType;

        // binary, doubleBitBinary, controlStatus and setpointStatus take the next digital index
        // with "DV" in the signal reference; analog, counter and frozenCounter take the next
        // analog index with "AV". The index is consumed before the concatenation checks, so a row
        // rejected there still uses up a number.
        if (measurementSignalType == "DIGI")
        {
            indexes["digitalIndex"]++;
            index = indexes["digitalIndex"];
            signalType = "DV";
        }
        else
        {
            indexes["analogIndex"]++;
            index = indexes["analogIndex"];
            signalType = "AV";
        }

        // Lookup other device info
        int dnpIndex = tagMapRow.DNPIndex;
        string tagName = Common.GetCleanIdentifier(tagMapRow.TagName);
        // Example: acronym "SUB1-DNP3" on the third digital row gives "SUB1-DNP3-DV3", and the
        // description ends with "[DIGI0003]" from the D4 format.
        string signalReference = $"{deviceRecord.Acronym}-{signalType}{index}";
        string description = $"{deviceRecord.Name} {mapTypeKey} {tagName}, DNP3 index: {dnpIndex} [{measurementSignalType}{index:D4}]";
        string alternateTag = tagMapRow.AlternateTag;

        bool negate = tagMapRow.Negate;
        bool concatenate = tagMapRow.Concatenate;
        bool invertSBit = tagMapRow.InvertSBit;
        bool invertXBit = tagMapRow.InvertXBit;

        // Limit alternate tag field length prior to IEEE C37.118 2011
        if (measurementSignalType != "DIGI")
        {
            // Make sure analog tag fields are limited to 16 characters for analog types
            if (processParams.Settings.IEEEC37_118Version < 2011)
            {
                // Before 2011 the analog label is made exactly 16 characters: longer text is cut
                // and shorter text is padded with spaces, so "BUS_V" gets 11 trailing spaces.
                alternateTag = alternateTag.Length > 16
                    ? alternateTag[..16]
                    : alternateTag.PadRight(16);
            }
        }
        else
        {
            // Make sure digital labels are updated to "DIGITALXX" for digital types less than 16 if using IEEE C37.118 2005
            if (processParams.Settings.IEEEC37_118Version < 2011)
            {
                string newLabel = alternateTag.Length > 16
                    ? alternateTag[..16]
                    : alternateTag.PadRight(16);

                // The digital label becomes 16 fields of 16 characters, 256 in all: the tag's own
                // label fitted to 16 as the first field, followed by the default DIGITAL01 to
                // DIGITAL15 fields.
                alternateTag = newLabel + DefaultDigitalLabel[16..];
            }
        }

        // Apply negation and scale/offset
        double scale = tagMapRow.Scale;

        // Negation flips only the sign of the scale; the offset is kept, so scale 2 with offset 5
        // becomes -2 with offset 5.
        if (negate)
            scale = -scale;

        double offset = tagMapRow.Offset;

        // Handle concatenation
        Measurement? firstIntermediateRecord = null;
        Measurement? secondIntermediateRecord = null;

        // A concatenated binary point spans two DNP3 indexes, DNPIndex and DNPIndex+1; each is
        // read into its own CALC intermediate measurement, and a calculation adapter set up later
        // combines them into the primary measurement.
        if (concatenate)
        {
            // Concatenation requires binary type
            if (!isBinaryType)
            {
                Console.WriteLine($"     ERROR: concatenation only supported for \"binary\" type - mapping row for \"{tagName}\" skipped");
                return processedAdapterIDs;
            }

            // Create first intermediate measurement
            string firstIntermediateSignalReference = $"{deviceRecord.Acronym}.{tagName}-CV1";
            // Intermediate references are built from the tag name with a -CV1 or -CV2 suffix, e.g.
            // "SUB1-DNP3.BRK1-CV1", rather than from an index counter like the DV and AV
            // references.
            processParams.MeasurementBySignalReference.TryGetValue(firstIntermediateSignalReference, out Measurement? currentFirstIntermediateRecord);

            // Only this first intermediate carries the flags-source marker in its description,
            // which is what the state-flags adapter's source filter matches.
            firstIntermediateRecord = GetMeasurementRecord(
                processParams.MeasurementTable,
                deviceRecord.ID,
                deviceRecord.HistorianID,
                processParams.SignalTypeIDs["CALC"],
                $"{tagName}!LOW",
                $"{alternateTag}!LOW",
                firstIntermediateSignalReference,
                1.0D,
                0.0D,
                $"{deviceRecord.Name} first intermediate {mapTypeKey} (low bit) of concatenated measurement for {tagName}, DNP3 index: {dnpIndex} ({FlagsSource})",
                currentFirstIntermediateRecord,
                processParams.PendingMeasurementInserts);

            // An intermediate that does come back is cached and kept even if the other is null;
            // the row is then rejected at the check after the inversion steps.
            if (firstIntermediateRecord is not null)
            {
                processParams.MeasurementBySignalReference[firstIntermediateSignalReference] = firstIntermediateRecord;
                processParams.MeasurementBySignalID[firstIntermediateRecord.SignalID] = firstIntermediateRecord;
                processParams.KeptSignalReferences.Add(firstIntermediateSignalReference);
            }

            // Create second intermediate measurement
            string secondIntermediateSignalReference = $"{deviceRecord.Acronym}.{tagName}-CV2";
            processParams.MeasurementBySignalReference.TryGetValue(secondIntermediateSignalReference, out Measurement? currentSecondIntermediateRecord);

            secondIntermediateRecord = GetMeasurementRecord(
                processParams.MeasurementTable,
                deviceRecord.ID,
                deviceRecord.HistorianID,
                processParams.SignalTypeIDs["CALC"],
                $"{tagName}!HIGH",
                $"{alternateTag}!HIGH",
                secondIntermediateSignalReference,
                1.0D,
                0.0D,
                $"{deviceRecord.Name} second intermediate {mapTypeKey} (high bit) of concatenated measurement for {tagName}, DNP3 index: {dnpIndex + 1}",
                currentSecondIntermediateRecord,
                processParams.PendingMeasurementInserts);

            if (secondIntermediateRecord is not null)
            {
                processParams.MeasurementBySignalReference[secondIntermediateSignalReference] = secondIntermediateRecord;
                processParams.MeasurementBySignalID[secondIntermediateRecord.SignalID] = secondIntermediateRecord;
                processParams.KeptSignalReferences.Add(secondIntermediateSignalReference);
            }

            // Replaces the earlier description; the flags-destination marker is what the
            // state-flags adapter's destination filter matches, and an S-bit or X-bit marker may
            // still be appended below.
            description = $"{deviceRecord.Name} concatenated {tagName}, DNP3 indexes: {dnpIndex} and {dnpIndex + 1} [{measurementSignalType}{index:D4}] ({FlagsDestination})";
        }

        // Handle S-bit inversion
        if (invertSBit)
        {
            // The appended marker is the text the S-bit inverter adapter's input filter matches,
            // so only measurements whose descriptions carry it are selected.
            if (isBinaryType)
            {
                description += $" ({SBitInverted})";
            }
            else
            {
                Console.WriteLine($"     WARNING: S-bit inversion only supported for \"binary\" type - S-bit inversion for \"{tagName}\" skipped");
                // Clearing the flag also keeps the inverter adapter lookup below from running for
                // this row.
                invertSBit = false;
            }
        }

        // Handle X-bit inversion
        if (invertXBit)
        {
            // X-bit inversion needs both the binary type and concatenation.
            if (isBinaryType && concatenate)
            {
                description += $" ({XBitInverted})";
            }
            else
            {
                Console.WriteLine($"     WARNING: X-bit inversion only supported for concatenated \"binary\" type - X-bit inversion for \"{tagName}\" skipped");
                invertXBit = false;
            }
        }

        // Create primary measurement record
        processParams.MeasurementBySignalReference.TryGetValue(signalReference, out Measurement? currentMeasurementRecord);

        Measurement? measurementRecord = GetMeasurementRecord(
            processParams.MeasurementTable,
            deviceRecord.ID,
            deviceRecord.HistorianID,
            processParams.SignalTypeIDs[measurementSignalType],
            tagName,
            alternateTag,
            signalReference,
            scale,
            offset,
            description,
            currentMeasurementRecord,
            processParams.PendingMeasurementInserts);

        // A null primary record ends the row with no index mapping, though intermediates created
        // above stay cached and kept.
        if (measurementRecord is null)
            return processedAdapterIDs;

        processParams.MeasurementBySignalReference[signalReference] = measurementRecord;
        processParams.MeasurementBySignalID[measurementRecord.SignalID] = measurementRecord;
        processParams.KeptSignalReferences.Add(signalReference);

        // Lookup custom filter adapter for s-bit inversion
        if (invertSBit)
        {
            const string sBitAdapterKeyName = "DNP3!S-BIT-INVERTER";

            // Add reports false for a name already in the set, so the shared S-bit inverter is
            // looked up and cached once in the run, and later rows only report its name.
            if (processParams.VerifiedAdapterNames.Add(sBitAdapterKeyName))
            {
                processParams.CustomFilterAdapterByName.TryGetValue(sBitAdapterKeyName, out CustomFilterAdapter? currentInverterAdapter);

                // This adapter and the X-bit one differ only in their name, their description
                // marker and TargetBits, 1 here and 2 there.
                CustomFilterAdapter? inverterAdapter = GetCustomFilterAdapterRecord(
                    processParams.CustomFilterAdapterTable,
                    processParams.NodeID,
                    sBitAdapterKeyName,
                    "SeldeRex.dll",
                    "SeldeRex.BitInverter",
                    $"InputMeasurementKeys=FILTER ActiveMeasurements WHERE Description LIKE '%{SBitInverted}%'; TargetBits=1",
                    currentInverterAdapter,
                    processParams.PendingFilterAdapterInserts);

                if (inverterAdapter is not null)
                    processParams.CustomFilterAdapterByName[sBitAdapterKeyName] = inverterAdapter;
            }

            // The name is returned on every row that uses inversion, even when the lookup was
            // skipped.
            processedAdapterIDs.Add(sBitAdapterKeyName);
        }

        //  Lookup custom filter adapter for x-bit inversion
        if (invertXBit)
        {
            const string xBitAdapterKeyName = "DNP3!X-BIT-INVERTER";

            if (processParams.VerifiedAdapterNames.Add(xBitAdapterKeyName))
            {
                processParams.CustomFilterAdapterByName.TryGetValue(xBitAdapterKeyName, out CustomFilterAdapter? currentInverterAdapter);

                CustomFilterAdapter? inverterAdapter = GetCustomFilterAdapterRecord(
                    processParams.CustomFilterAdapterTable,
                    processParams.NodeID,
                    xBitAdapterKeyName,
                    "SeldeRex.dll",
                    "SeldeRex.BitInverter",
                    $"InputMeasurementKeys=FILTER ActiveMeasurements WHERE Description LIKE '%{XBitInverted}%'; TargetBits=2",
                    currentInverterAdapter,
                    processParams.PendingFilterAdapterInserts);

                if (inverterAdapter is not null)
                    processParams.CustomFilterAdapterByName[xBitAdapterKeyName] = inverterAdapter;
            }

            processedAdapterIDs.Add(xBitAdapterKeyName);
        }

        // Set up concatenation bit-shift adapter
        if (concatenate)
        {
            // Reached only if an intermediate record came back null; any inverter names added
            // above are still returned.
            if (firstIntermediateRecord is null || secondIntermediateRecord is null)
            {
                Console.WriteLine($"     ERROR: concatenation specified for \"{tagName}\" but intermediate measurements not found - mapping row skipped");
                return processedAdapterIDs;
            }

            // A single state-flags adapter serves every concatenated point, selecting sources and
            // destinations by their description markers, with both lists ordered by AlternateTag.
            if (processParams.VerifiedAdapterNames.Add("DNP3!STATE-FLAGS-TRANSFERER"))
            {
                processParams.CustomFilterAdapterByName.TryGetValue("DNP3!STATE-FLAGS-TRANSFERER", out CustomFilterAdapter? currentFlagsAdapter);

                CustomFilterAdapter? flagsAdapter = GetCustomFilterAdapterRecord(
                    processParams.CustomFilterAdapterTable,
                    processParams.NodeID,
                    "DNP3!STATE-FLAGS-TRANSFERER",
                    "DataQualityMonitoring.dll",
                    "DataQualityMonitoring.StateFlagsTransferAdapter",
                    $"SourceMeasurements=FILTER ActiveMeasurements WHERE Description LIKE '%{FlagsSource}%' ORDER BY AlternateTag; " +
                    $"DestinationMeasurements=FILTER ActiveMeasurements WHERE Description LIKE '%{FlagsDestination}%' ORDER BY AlternateTag; Flags=0xFFFFFFFF",
                    currentFlagsAdapter,
                    processParams.PendingFilterAdapterInserts);

                if (flagsAdapter is not null)
                    processParams.CustomFilterAdapterByName["DNP3!STATE-FLAGS-TRANSFERER"] = flagsAdapter;
            }

            processedAdapterIDs.Add("DNP3!STATE-FLAGS-TRANSFERER");

            // Create mapping entries for intermediate measurements (no change required for the primary measurement record which IED expects)
            mapSections[mapTypeKey].Add(new IndexMapping { Measurement = firstIntermediateRecord, Source = processParams.Settings.TargetSource, Index = dnpIndex });
            mapSections[mapTypeKey].Add(new IndexMapping { Measurement = secondIntermediateRecord, Source = processParams.Settings.TargetSource, Index = dnpIndex + 1 });

            // The names first and second are bound to the intermediates' signal IDs and used by
            // the expression below.
            string variableList = $"first={firstIntermediateRecord.SignalID}; " +
                                  $"second={secondIntermediateRecord.SignalID}";

            // The expression packs two bits, the high one from second (!HIGH) and the low one from
            // first (!LOW). Example: second = 1 and first = 0 give (1 << 1) OR 0 = 2; both set gives 3.
            string parameters = $"VariableList={{{variableList}}}; " +
                                $"OutputMeasurements={measurementRecord.SignalID}; " +
                                $"ExpressionText={{(CAST(second, int) AND 1) << 1 OR ((CAST(first, int) AND 1))}}; " +
                                $"CalculationInterval={processParams.Settings.DigitalPollingInterval}; " +
                                $"LagTime={processParams.Settings.ValidTimeRange}; " +
                                $"LeadTime={processParams.Settings.ValidTimeRange}; " +
                                "FramesPerSecond=1; UsePrecisionTimer=false; UseLatestValues=true; TimestampSource=LocalClock; UseLocalClockAsRealTime=true; " +
                                "IgnoreBadTimestamps=true; RoundToNearestTimestamp=true; PerformTimestampReasonabilityCheck=false; OutlierOperation=PublishWithBadState";

            // Unlike the shared adapters, each concatenated tag has its own calculation adapter,
            // e.g. "SUB1-DNP3.BRK1!CONCAT-CALC", so it is looked up on every such row rather than
            // once per run.
            string runtimeName = deviceRecord.Acronym + "." + tagName + "!CONCAT-CALC";
            processParams.CustomActionAdapterByName.TryGetValue(runtimeName, out CustomActionAdapter? currentConcatenatorAdapter);

            CustomActionAdapter? concatenatorAdapter = GetCustomActionAdapterRecord(
                processParams.CustomActionAdapterTable,
                processParams.NodeID,
                runtimeName,
                "DynamicCalculator.dll",
                "DynamicCalculator.DynamicCalculator",
                parameters,
                currentConcatenatorAdapter,
                processParams.PendingActionAdapterInserts);

            if (concatenatorAdapter is not null)
                processParams.CustomActionAdapterByName[runtimeName] = concatenatorAdapter;

            processedAdapterIDs.Add(runtimeName);
        }
        else
        {
            // Create normal index mapping
            mapSections[mapTypeKey].Add(new IndexMapping { Measurement = measurementRecord, Source = processParams.Settings.TargetSource, Index = dnpIndex });
        }

        // Check to see if IEEE C37.118 flag publishing is enabled
        if (!processParams.Settings.PublishFlagsAsSeparateMeasurements)
            return processedAdapterIDs;

        // Generate a separate ALOG measurement to map state flags to
        measurementSignalType = "ALOG";
        // The quality measurement takes the next analog index, so with flag publishing on, a first
        // binary row gets DV1 and its flags AV1, and a following analog row gets AV2.
        indexes["analogIndex"]++;
        index = indexes["analogIndex"];
        signalType = "AV";

        // The point tag names the quality tag: with suffix "_Q", tag "BRK1" gives "BRK1_Q", or
        // "BRK1!LOW_Q" when concatenated.
        string sourceReference = tagName + (concatenate ? "!LOW" : "") + processParams.Settings.QualityTagSuffix;
        signalReference = $"{deviceRecord.Acronym}-{signalType}{index}";
        description = $"{deviceRecord.Name} {(concatenate ? "concatenated" : mapTypeKey)} {tagName} Quality Flags [{measurementSignalType}{index:D4}]";
        // Starts again from the raw alternate tag, discarding the 16-character or digital-label
        // form built above.
        alternateTag = tagMapRow.AlternateTag;

        // Only a version equal to 2011 appends the suffix with no length limit; any other version
        // takes the 16-character path.
        if (processParams.Settings.IEEEC37_118Version == 2011)
        {
            alternateTag += processParams.Settings.QualityTagSuffix;
        }
        else
        {
            // Make sure there is room in the alternate tag field for the suffix
            string qualityTagSuffix = processParams.Settings.QualityTagSuffix;
            // The suffix is capped at 10 characters and the tag fitted into the rest, for 16 in
            // total: suffix "QUAL" leaves 12 characters for the tag, padded or cut.
            int suffixLen = Math.Min(qualityTagSuffix.Length, 10);
            qualityTagSuffix = qualityTagSuffix[..suffixLen];

            int targetLength = 16 - suffixLen;

            alternateTag = (alternateTag.Length > targetLength
                ? alternateTag[..targetLength]
                : alternateTag.PadRight(targetLength)) + qualityTagSuffix;
        }

        processParams.MeasurementBySignalReference.TryGetValue(signalReference, out Measurement? currentQualityMeasurementRecord);

        Measurement? qualityMeasurementRecord = GetMeasurementRecord(
            processParams.MeasurementTable,
            deviceRecord.ID,
            deviceRecord.HistorianID,
            processParams.SignalTypeIDs[measurementSignalType],
            sourceReference,
            alternateTag,
            signalReference,
            1.0D,
            0.0D,
            description,
            currentQualityMeasurementRecord,
            processParams.PendingMeasurementInserts);

        // A null quality record is skipped without a message; the row's adapter names are still
        // returned.
        if (qualityMeasurementRecord is not null)
        {
            processParams.MeasurementBySignalReference[signalReference] = qualityMeasurementRecord;
            processParams.MeasurementBySignalID[qualityMeasurementRecord.SignalID] = qualityMeasurementRecord;
            processParams.KeptSignalReferences.Add(signalReference);
        }

        return processedAdapterIDs;
    }

    #region [ Struct Definitions ]

    // Represents a single device record from the CIM device CSV file
    private struct CIMDevice
    {
        /// <summary>
        /// Required; a row without it never becomes a CIMDevice.
        /// </summary>
        public string Name;
        public string Substation;
        public string Connection;       // IP address, optional ":port" suffix
        /// <summary>
        /// Path to the device's tag map CSV, used as given; a missing file yields an empty map.
        /// </summary>
        public string TagMapFileName;
    }

    // Represents a single row from a device tag map CSV file
    private struct TagMapRow
    {
        /// <summary>
        /// Key into the map type table, matched ignoring case; it also names the mapping section
        /// the row lands in.
        /// </summary>
        public string MapType;
        /// <summary>
        /// The row's DNP3 point index; a concatenated row also uses the next index.
        /// </summary>
        public int DNPIndex;
        public string TagName;
        public string AlternateTag;
        /// <summary>
        /// Defaults to 1 when absent or unparseable, and Offset to 0, so a bare row passes values
        /// through unchanged.
        /// </summary>
        public double Scale;
        public double Offset;
        public bool Negate;
        public bool Concatenate;
        public bool InvertSBit;
        public bool InvertXBit;
    }

    #endregion
}
