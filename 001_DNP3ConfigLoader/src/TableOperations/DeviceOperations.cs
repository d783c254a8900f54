using Gemstone.Data;
using Gemstone.Data.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace DNP3ConfigLoader.TableOperations;

/// <summary>
/// Static helper methods for Device table operations.
/// </summary>
public static class DeviceOperations
{
    /// <summary>
    /// Loads all DNP3 Device records into the acronym dictionary.
    /// </summary>
    public static void LoadAllForDNP3(
        Gemstone.Data.Model.TableOperations<Device> deviceOps,
        int dnp3ProtocolID,
        Dictionary<string, Device> byAcronym)
    {
        // Only devices with the given protocol are loaded, keyed by Acronym. If two devices share
        // an acronym, the one read later wins.
        foreach (Device record in deviceOps.QueryRecordsWhere("ProtocolID = {0}", dnp3ProtocolID))
        {
            if (record is not null && !string.IsNullOrEmpty(record.Acronym))
                byAcronym[record.Acronym] = record;
        }
    }

    /// <summary>
    /// Finds or creates a Device record based on NodeID, HistorianID, ProtocolID, and Name.
    /// </summary>
    /// <param name="deviceOps">The TableOperations instance for Device.</param>
    /// <param name="nodeID">The NodeID to search for.</param>
    /// <param name="historianID">The HistorianID (FileHistorianID) to search for, or null.</param>
    /// <param name="protocolID">The ProtocolID to search for.</param>
    /// <param name="deviceName">The device name.</param>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="enabled">Whether the device is enabled.</param>
    /// <param name="pendingInserts">
    /// Optional list to collect new records for bulk insert instead of per-row AddNewRecord.
    /// </param>
    /// <returns>The Device record (existing, new, or null on error).</returns>
    public static Device GetDeviceRecord(
        Gemstone.Data.Model.TableOperations<Device> deviceOps,
        Guid nodeID,
        int? historianID,
        int? protocolID,
        string deviceAcronym,
        string deviceName,
        string connectionString,
        bool enabled,
        Device existingRecord = null,
        List<Device> pendingInserts = null)
    {
        try
        {
            // With no existingRecord, NewRecord supplies a blank record whose ID is 0, so it goes
            // down the insert path below.
            Device record = existingRecord ?? deviceOps.NewRecord();

            // Acronym is not compared here because the caller found existingRecord by it.
            // IsConcentrator is not compared either, so a stored true value is kept unless some
            // other field differs.
            if (existingRecord != null)
            {
                // Existing record just needs value checks - no database roundtrip
                if (record.NodeID == nodeID && 
                    record.HistorianID == historianID && 
                    record.ProtocolID == protocolID &&
                    record.Name == deviceName &&
                    record.ConnectionString == connectionString)
                    return record;
            }

            // Set or update values
            record.NodeID = nodeID;
            record.Acronym = deviceAcronym;
            record.Name = deviceName;
            record.HistorianID = historianID;
            record.ProtocolID = protocolID;
            record.ConnectionString = connectionString;
            // Every device written by this method is stored as a non-concentrator.
            record.IsConcentrator = false;

            if (record.ID == 0)
            {
                // The enabled flag is applied only to new devices. An update never changes the
                // Enabled state already stored.
                record.Enabled = enabled;

                // The caller must put queued devices into byAcronym before calling
                // FlushPendingInserts, because that is the only way the flush can fill in their
                // IDs.
                if (pendingInserts != null)
                {
                    // Collect for bulk insert later
                    pendingInserts.Add(record);
                }
                else
                {
                    // Fallback to per-row insert
                    deviceOps.AddNewRecord(record);
                }
            }
            else
            {
                // Update existing record
                deviceOps.UpdateRecord(record);
            }

            return record;
        }
        catch (Exception ex)
        {
            // Any failure is logged and turned into a null return, so the caller must check for
            // null.
            Console.WriteLine($"Error occurred while reading or creating Device record for \"{deviceName}\": {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Flushes all pending inserts to the database using bulk copy.
    /// </summary>
    /// <param name="connection">The ADO data connection.</param>
    /// <param name="pendingInserts">The list of records to insert.</param>
    /// <param name="byAcronym">Dictionary to update with inserted record IDs.</param>
    /// <returns>The number of records inserted.</returns>
    public static int FlushPendingInserts(
        AdoDataConnection connection,
        List<Device> pendingInserts,
        Dictionary<string, Device> byAcronym)
    {
        if (pendingInserts.Count == 0)
            return 0;

        int count = pendingInserts.Count;

        // Use SqlBulkCopy if connected to SQL Server
        if (connection is { DatabaseType: DatabaseType.SqlServer } &&
            connection.Connection is SqlConnection sqlConnection)
        {
            // Prepare DataTable for bulk insert
            var dataTable = new DataTable();
            // There is no ID column, so SQL Server assigns the identity and the keys are read back
            // below.
            dataTable.Columns.Add("NodeID", typeof(Guid));
            dataTable.Columns.Add("UniqueID", typeof(Guid));
            dataTable.Columns.Add("Acronym", typeof(string));
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("IsConcentrator", typeof(bool));
            dataTable.Columns.Add("HistorianID", typeof(int));
            dataTable.Columns.Add("AccessID", typeof(int));
            dataTable.Columns.Add("ProtocolID", typeof(int));
            dataTable.Columns.Add("ConnectionString", typeof(string));
            dataTable.Columns.Add("FramesPerSecond", typeof(int));
            dataTable.Columns.Add("TimeAdjustmentTicks", typeof(long));
            dataTable.Columns.Add("DataLossInterval", typeof(double));
            dataTable.Columns.Add("AllowedParsingExceptions", typeof(int));
            dataTable.Columns.Add("ParsingExceptionWindow", typeof(double));
            dataTable.Columns.Add("DelayedConnectionInterval", typeof(double));
            dataTable.Columns.Add("AllowUseOfCachedConfiguration", typeof(bool));
            dataTable.Columns.Add("AutoStartDataParsingSequence", typeof(bool));
            dataTable.Columns.Add("SkipDisableRealTimeData", typeof(bool));
            dataTable.Columns.Add("MeasurementReportingInterval", typeof(int));
            dataTable.Columns.Add("ConnectOnDemand", typeof(bool));
            dataTable.Columns.Add("LoadOrder", typeof(int));
            dataTable.Columns.Add("Enabled", typeof(bool));
            dataTable.Columns.Add("CreatedOn", typeof(DateTime));
            dataTable.Columns.Add("CreatedBy", typeof(string));
            dataTable.Columns.Add("UpdatedOn", typeof(DateTime));
            dataTable.Columns.Add("UpdatedBy", typeof(string));

            // Populate DataTable
            foreach (var record in pendingInserts)
            {
                // The Rows.Add arguments must stay in the same order as the columns above. The
                // nullable or reference fields are sent as DBNull when they are null.
                dataTable.Rows.Add(
                    record.NodeID,
                    record.UniqueID,
                    record.Acronym,
                    record.Name ?? (object)DBNull.Value,
                    record.IsConcentrator,
                    record.HistorianID ?? (object)DBNull.Value,
                    record.AccessID,
                    record.ProtocolID ?? (object)DBNull.Value,
                    record.ConnectionString ?? (object)DBNull.Value,
                    record.FramesPerSecond,
                    record.TimeAdjustmentTicks,
                    record.DataLossInterval,
                    record.AllowedParsingExceptions,
                    record.ParsingExceptionWindow,
                    record.DelayedConnectionInterval,
                    record.AllowUseOfCachedConfiguration,
                    record.AutoStartDataParsingSequence,
                    record.SkipDisableRealTimeData,
                    record.MeasurementReportingInterval,
                    record.ConnectOnDemand,
                    record.LoadOrder,
                    record.Enabled,
                    record.CreatedOn,
                    record.CreatedBy,
                    record.UpdatedOn,
                    record.UpdatedBy
                );
            }

            // Perform bulk copy
            using var bulkCopy = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.KeepIdentity, null);
            bulkCopy.DestinationTableName = "Device";
            bulkCopy.BatchSize = 1000;

            // Map columns explicitly
            foreach (DataColumn column in dataTable.Columns)
            {
                // Columns are mapped by name, so their order in the destination table does not
                // matter.
                bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
            }

            bulkCopy.WriteToServer(dataTable);
        }
        else
        {
            // Fallback to per-row insert for non-SQL Server connections
            var deviceOps = new Gemstone.Data.Model.TableOperations<Device>(connection);
            foreach (var record in pendingInserts)
                deviceOps.AddNewRecord(record);
        }
        
        // Update byAcronym dictionary with the inserted IDs
        // Query back in batches to avoid SQL "IN" clause size limits
        for (int i = 0; i < pendingInserts.Count; i += 500)
        {
            // Keys are read back 500 acronyms at a time to keep the number of parameters per query
            // bounded. For example, 1,234 pending devices give batches of 500, 500 and 234.
            int batchSize = Math.Min(500, pendingInserts.Count - i);
            var acronyms = new object[batchSize];
            var parameterPlaceholders = new string[batchSize];
            for (int j = 0; j < batchSize; j++)
            {
                acronyms[j] = pendingInserts[i + j].Acronym;
                // The placeholders are numbered from 0 within each batch to match the acronyms
                // array, for example "{0},{1},{2}".
                parameterPlaceholders[j] = "{" + j + "}";
            }

            string query = $"SELECT ID, Acronym FROM Device WHERE Acronym IN ({string.Join(",", parameterPlaceholders)})";
            DataTable results = connection.RetrieveData(query, acronyms);

            foreach (DataRow row in results.Rows)
            {
                int id = Convert.ToInt32(row["ID"]);
                // The lookup goes through byAcronym rather than pendingInserts. A returned acronym
                // that is missing from the dictionary leaves its record with an ID of 0.
                string acronym = (string)row["Acronym"];

                if (byAcronym.TryGetValue(acronym, out Device device))
                    device.ID = id;
            }
        }

        // The list is cleared only after the inserts and the key read-back have both finished.
        pendingInserts.Clear();
        return count;
    }
}
