namespace DNP3ConfigLoader;

public static class CIMExportProcessor
{
    /// <summary>
    /// Processes a CIM export file and generates a device CSV file, and
    /// a tag map file for each device found in the CIM export file.
    /// </summary>
    public static void ProcessCIMExportFile(ProcessParameters processParams)
    {
        Dictionary<string, CIMDevice> devices = new();

        using (StreamReader reader = new(processParams.Settings.CIMExportFilePath))
        {
            // Read all non-comment lines into memory once so the header and each
            // data row can be processed without rewinding the stream.
            List<string> lines = [];

            while (reader.ReadLine() is { } line)
            {
                // Lines starting with the comment prefix are dropped before the header is chosen,
                // so a leading comment block cannot become the header.
                if (!line.StartsWith(processParams.Settings.CommentChar))
                    lines.Add(line);
            }

            if (lines.Count == 0)
                return;

            // Use the first non-comment line as the CSV header.
            string[] columns = Common.ParseCSVLine(lines[0]);

            for (int rowIndex = 1; rowIndex < lines.Count; rowIndex++)
            {
                string[] values = Common.ParseCSVLine(lines[rowIndex]);
                Dictionary<string, string> row = new();

                // Short rows leave trailing columns absent from the dictionary, and extra values
                // beyond the header are ignored.
                for (int i = 0; i < columns.Length && i < values.Length; i++)
                    row[columns[i].Trim()] = values[i].Trim();

                // Extract RTU name
                if (!row.TryGetValue("RTU Name", out string? rtuName) || string.IsNullOrWhiteSpace(rtuName))
                    continue;

                // Get or create device entry, keyed by RTU name
                if (!devices.TryGetValue(rtuName, out CIMDevice? device))
                {
                    // Extract IP address
                    if (!row.TryGetValue("IP address", out string? ipAddress) || string.IsNullOrWhiteSpace(ipAddress))
                        continue;

                    // Extract substation
                    string substation = row.TryGetValue("Substation", out string? substationValue) && !string.IsNullOrWhiteSpace(substationValue) ? substationValue : rtuName;

                    string connection = $"{ipAddress}:{processParams.Settings.DefaultDNP3Port}";

                    device = new CIMDevice
                    {
                        Name = rtuName,
                        Substation = substation,
                        Connection = connection,
                        TagMapFileName = processParams.TagMapDirectory + rtuName + "-tagmap.csv"
                    };

                    devices[rtuName] = device;
                }

                device.Rows.Add(row);
            }
        }

        if (devices.Count == 0)
        {
            Console.WriteLine("     WARNING: No devices found in CIM export file.");
            return;
        }

        Console.WriteLine($"     Found {devices.Count:N0} devices in CIM export file");

        // Generate device CSV file
        using (StreamWriter csvWriter = new(processParams.Settings.DeviceCSVFilePath))
        {
            csvWriter.WriteLine("Name,Substation,Connection,TagMapFileName");

            foreach (CIMDevice device in devices.Values)
                csvWriter.WriteLine($"{CSVField(device.Name)},{CSVField(device.Substation)},{device.Connection},{CSVField(device.TagMapFileName)}");
        }

        // Generate tag map file for each device
        int processedDeviceCount = 0;

        foreach (CIMDevice device in devices.Values)
        {
            using StreamWriter tagMapWriter = new(device.TagMapFileName);

            tagMapWriter.WriteLine("MapType,DNPIndex,TagName,AlternateTag,Scale,Offset,Negate,Concatenate,InvertSBit,InvertXBit");

            foreach (Dictionary<string, string> row in device.Rows)
            {
                // Extract telemetry type and map it to the adapter's mapType value
                string? telemetryType = row.GetValueOrDefault("Telemetry Type", "")?.Trim().ToLowerInvariant() ?? "";
                string mapType;

                switch (telemetryType)
                {
                    case "analog":
                        mapType = "analog";
                        break;
                    case "discrete":
                        mapType = "binary";
                        break;
                    // Rows whose telemetry type is neither analog nor discrete produce no tag map
                    // line; "continue" here skips to the next row.
                    default:
                        continue;
                }

                // Extract physical address/DNP3 index
                string pseudoIndex = row.GetValueOrDefault("PhysicalAddress", "0")?.Trim() ?? "0";
                
                // Extract tag (state variable) name
                string tagName = row.GetValueOrDefault("Output name Slow", "")?.Trim() ?? "";

                // The misspelt "Ouput" column is tried only when the correctly spelt column is
                // missing or blank.
                if (string.IsNullOrWhiteSpace(tagName))
                    tagName = row.GetValueOrDefault("Ouput name Slow", "")?.Trim() ?? "";

                // Extract composite ID for alternate tag name
                string alternateTag = row.GetValueOrDefault("Telemetry SCADA CompositeID", "")?.Trim() ?? "";

                // Extract custom adapter options and normalize blanks to sensible defaults.
                string scale = row.GetValueOrDefault("Scale", "1.0")?.Trim() ?? "";
                // GetValueOrDefault covers a missing column; this covers a column that is present
                // but blank, which would otherwise be written as an empty field.
                string adjustedScale = string.IsNullOrEmpty(scale) ? "1.0" : scale;

                string offset = row.GetValueOrDefault("Offset", "0.0")?.Trim() ?? "";
                string adjustedOffset = string.IsNullOrEmpty(offset) ? "0.0" : offset;

                string negate = row.GetValueOrDefault("Negate", "FALSE")?.Trim() ?? "";
                string adjustedNegate = string.IsNullOrEmpty(negate) ? "FALSE" : negate;

                string concatenate = row.GetValueOrDefault("Concatenate", "FALSE")?.Trim() ?? "";
                string adjustedConcatenate = string.IsNullOrEmpty(concatenate) ? "FALSE" : concatenate;

                string invertSBit = row.GetValueOrDefault("InvertSBit", "FALSE")?.Trim() ?? "";
                string adjustedInvertSBit = string.IsNullOrEmpty(invertSBit) ? "FALSE" : invertSBit;

                string invertXBit = row.GetValueOrDefault("InvertXBit", "FALSE")?.Trim() ?? "";
                string adjustedInvertXBit = string.IsNullOrEmpty(invertXBit) ? "FALSE" : invertXBit;

                tagMapWriter.WriteLine($"{mapType},{pseudoIndex},{CSVField(tagName)},{CSVField(alternateTag)},{adjustedScale},{adjustedOffset},{adjustedNegate},{adjustedConcatenate},{adjustedInvertSBit},{adjustedInvertXBit}");
            }

            processedDeviceCount++;

            // Progress is printed every 25 devices.
            if (processedDeviceCount % 25 == 0)
                Console.WriteLine($"     Processed {processedDeviceCount:N0} devices...");
        }

        Console.WriteLine($"     Processed {processedDeviceCount:N0} devices and created tag map files in \"{processParams.TagMapDirectory}\" directory");
    }

    /// <summary>
    /// Quotes a CSV field that holds a comma or a double quote, doubling its quotes, so that
    /// <see cref="Common.ParseCSVLine"/> reads it back as one field.
    /// </summary>
    private static string CSVField(string value) =>
        value.Contains(',') || value.Contains('"') ? $"\"{value.Replace("\"", "\"\"")}\"" : value;
}
