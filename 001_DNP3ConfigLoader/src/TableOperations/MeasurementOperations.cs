using Gemstone;
using Gemstone.Data;
using Gemstone.Data.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DNP3ConfigLoader.TableOperations;

/// <summary>
/// Static helper methods for Measurement table operations.
/// </summary>
public static class MeasurementOperations
{
    /// <summary>
    /// Loads all DNP3 Device Measurement records into the signal-reference and signal-ID dictionaries.
    /// </summary>
    public static void LoadAllForDNP3(
        Gemstone.Data.Model.TableOperations<Measurement> measurementOps,
        Dictionary<string, Measurement> bySignalReference,
        Dictionary<Guid, Measurement> bySignalID)
    {
        // Measurements are restricted to devices whose protocol acronym is 'DNP3' by a subquery.
        // This does not depend on the protocol ID the caller uses for devices.
        const string query = """
            DeviceID IN (
                SELECT D.ID FROM Device D
                INNER JOIN Protocol P ON D.ProtocolID = P.ID WHERE P.Acronym = 'DNP3'
            )
            """;

        foreach (Measurement record in measurementOps.QueryRecordsWhere(query))
        {
            if (record is null)
                continue;
            // Every measurement goes into bySignalID, but only those with a SignalReference go
            // into bySignalReference.
            if (!string.IsNullOrEmpty(record.SignalReference))
                bySignalReference[record.SignalReference] = record;
            bySignalID[record.SignalID] = record;
        }
    }

    /// <summary>
    /// Finds or creates a Measurement record based on DeviceID and SignalReference.
    /// </summary>
    /// <param name="measurementOps">The TableOperations instance for Measurement.</param>
    /// <param name="deviceID">The DeviceID to search for.</param>
    /// <param name="historianID">The HistorianID (FileHistorianID) to search for, or null.</param>
    /// <param name="signalTypeID">The SignalTypeID for the measurement.</param>
    /// <param name="pointTag">The Point Tag value.</param>
    /// <param name="alternateTag">The Alternate Tag value.</param>
    /// <param name="signalReference">The SignalReference to search for.</param>
    /// <param name="scale">The scale factor (Multiplier).</param>
    /// <param name="offset">The offset (Adder).</param>
    /// <param name="description">The Description value.</param>
    /// <param name="existingRecord">Optional pre-loaded record; if null, a new one is created.</param>
    /// <param name="pendingInserts">
    /// Optional list to collect new records for bulk insert instead of per-row AddNewRecord.
    /// </param>
    /// <returns>The Measurement record (existing, new, or null on error).</returns>
    public static Measurement GetMeasurementRecord(
        Gemstone.Data.Model.TableOperations<Measurement> measurementOps,
        int deviceID,
        int? historianID,
        int signalTypeID,
        string pointTag,
        string alternateTag,
        string signalReference,
        double scale,
        double offset,
        string description,
        Measurement existingRecord = null,
        List<Measurement> pendingInserts = null)
    {
        try
        {
            // With no existingRecord, NewRecord supplies a blank record whose PointID is 0, so it
            // goes down the insert path below.
            Measurement record = existingRecord ?? measurementOps.NewRecord();

            // SignalReference is not compared because the caller found existingRecord by it. Scale
            // and offset count as equal within 0.0001, so 1.00005 against 1.0 causes no update.
            // The Internal, Subscribed and Enabled flags are not compared.
            if (existingRecord != null)
            {
                // Existing record just needs value checks - no database roundtrip
                if (record.DeviceID == deviceID &&
                    record.HistorianID == historianID &&
                    record.SignalTypeID == signalTypeID &&
                    record.PointTag == pointTag &&
                    record.AlternateTag == alternateTag &&
                    Math.Abs(record.Multiplier - scale) < 0.0001 &&
                    Math.Abs(record.Adder - offset) < 0.0001 &&
                    record.Description == description
                    )
                    return record;
            }

            // Set or update values
            record.HistorianID = historianID;
            record.DeviceID = deviceID;
            record.PointTag = pointTag;
            record.AlternateTag = alternateTag;
            record.SignalReference = signalReference;
            record.SignalTypeID = signalTypeID;
            record.Multiplier = scale;
            record.Adder = offset;
            record.Description = description;
            // Any write from this method sets Internal and Enabled to true and Subscribed to
            // false, so these flags are reset on every update.
            record.Internal = true;
            record.Subscribed = false;
            record.Enabled = true;

            // A PointID of 0 means the measurement has never been stored. The caller must put
            // queued measurements into bySignalID before the flush so their PointIDs can be filled
            // in.
            if (record.PointID == 0)
            {
                if (pendingInserts != null)
                    pendingInserts.Add(record);
                else
                    measurementOps.AddNewRecord(record);
            }
            else
            {
                measurementOps.UpdateRecord(record);
            }

            return record;
        }
        catch (Exception ex)
        {
            // Any failure is logged and turned into a null return, so the caller must check for
            // null.
            Console.WriteLine($"Error occurred while reading or creating Measurement record for \"{pointTag}: {description}\": {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Flushes all pending inserts to the database using bulk copy.
    /// </summary>
    /// <param name="connection">The ADO data connection.</param>
    /// <param name="pendingInserts">The list of records to insert.</param>
    /// <param name="bySignalID">Dictionary to update with inserted PointIDs (keyed by SignalID).</param>
    /// <returns>The number of records inserted.</returns>
    public static int FlushPendingInserts(
        AdoDataConnection connection,
        List<Measurement> pendingInserts,
        Dictionary<Guid, Measurement> bySignalID)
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
            // SignalID is written from the record, so it must already be set on every queued
            // measurement. The read-back below matches rows on it.
            dataTable.Columns.Add("SignalID", typeof(Guid));
            dataTable.Columns.Add("HistorianID", typeof(int));
            dataTable.Columns.Add("DeviceID", typeof(int));
            dataTable.Columns.Add("PointTag", typeof(string));
            dataTable.Columns.Add("AlternateTag", typeof(string));
            dataTable.Columns.Add("SignalTypeID", typeof(int));
            dataTable.Columns.Add("SignalReference", typeof(string));
            dataTable.Columns.Add("Adder", typeof(double));
            dataTable.Columns.Add("Multiplier", typeof(double));
            dataTable.Columns.Add("Description", typeof(string));
            dataTable.Columns.Add("Internal", typeof(bool));
            dataTable.Columns.Add("Subscribed", typeof(bool));
            dataTable.Columns.Add("Enabled", typeof(bool));
            dataTable.Columns.Add("CreatedOn", typeof(DateTime));
            dataTable.Columns.Add("CreatedBy", typeof(string));
            dataTable.Columns.Add("UpdatedOn", typeof(DateTime));
            dataTable.Columns.Add("UpdatedBy", typeof(string));

            // Populate DataTable
            foreach (var record in pendingInserts)
            {
                // The Rows.Add arguments must stay in the same order as the columns above.
                // PointTag and SignalReference are passed without a DBNull substitution.
                dataTable.Rows.Add(
                    record.SignalID,
                    record.HistorianID ?? (object)DBNull.Value,
                    record.DeviceID ?? (object)DBNull.Value,
                    record.PointTag,
                    record.AlternateTag ?? (object)DBNull.Value,
                    record.SignalTypeID,
                    record.SignalReference,
                    record.Adder,
                    record.Multiplier,
                    record.Description ?? (object)DBNull.Value,
                    record.Internal,
                    record.Subscribed,
                    record.Enabled,
                    record.CreatedOn,
                    record.CreatedBy,
                    record.UpdatedOn,
                    record.UpdatedBy
                );
            }

            // Perform bulk copy
            using var bulkCopy = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.KeepIdentity, null);
            bulkCopy.DestinationTableName = "Measurement";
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
            var measurementOps = new Gemstone.Data.Model.TableOperations<Measurement>(connection);
            foreach (var record in pendingInserts)
                measurementOps.AddNewRecord(record);
        }
        
        // Update bySignalID dictionary with the inserted PointIDs
        // Query back in batches to avoid SQL "IN" clause size limits
        for (int i = 0; i < pendingInserts.Count; i += 1000)
        {
            // Keys are read back in batches of 1000 SignalIDs. For example, 2,500 pending
            // measurements give batches of 1000, 1000 and 500.
            int batchSize = Math.Min(1000, pendingInserts.Count - i);
            var signalIDs = new object[batchSize];
            var parameterPlaceholders = new string[batchSize];
            for (int j = 0; j < batchSize; j++)
            {
                signalIDs[j] = pendingInserts[i + j].SignalID;
                parameterPlaceholders[j] = "{" + j + "}";
            }

            string query = $"SELECT PointID, SignalID FROM Measurement WHERE SignalID IN ({string.Join(",", parameterPlaceholders)})";
            DataTable results = connection.RetrieveData(query, signalIDs);

            foreach (DataRow row in results.Rows)
            {
                int pointID = Convert.ToInt32(row["PointID"]);
                // The SignalID column is cast directly to Guid, so the provider must return that
                // column as a Guid.
                Guid signalID = (Guid)row["SignalID"];

                // The lookup goes through bySignalID. A measurement missing from it keeps a
                // PointID of 0.
                if (bySignalID.TryGetValue(signalID, out Measurement measurement))
                    measurement.PointID = pointID;
            }
        }

        // The list is cleared only after the inserts and the key read-back have both finished.
        pendingInserts.Clear();
        return count;
    }

    /// <summary>
    /// Deletes all records in <paramref name="bySignalReference"/> for the given
    /// device and signal type that are not in <paramref name="keptSignalReferences"/>.
    /// Deletion is performed in batches of up to 500 row-values to stay within
    /// SQL Server's 2,100-parameter limit.
    /// </summary>
    /// <param name="connection">The ADO data connection used to execute the delete.</param>
    /// <param name="bySignalReference">The in-memory dictionary of existing imported records, keyed by SignalReference. Deleted entries are removed from this dictionary.</param>
    /// <param name="bySignalID">The in-memory dictionary of existing imported records, keyed by SignalID. Deleted entries are removed from this dictionary.</param>
    /// <param name="keptSignalReferences">The set of SignalReferences that were successfully processed and should be retained.</param>
    /// <param name="deviceID">The local device ID to filter deletions to.</param>
    /// <param name="signalTypeID">The local signal type ID to filter deletions to.</param>
    /// <param name="signalType">The signal type label (e.g. "Digital" or "Analog") used in console output.</param>
    /// <returns>The count of deleted records.</returns>
    public static int RemoveUnreferencedMeasurements(
        AdoDataConnection connection,
        Dictionary<string, Measurement> bySignalReference,
        Dictionary<Guid, Measurement> bySignalID,
        HashSet<string> keptSignalReferences,
        int deviceID,
        int signalTypeID,
        string signalType)
    {
        // Find all records in byReference that are not in the keptSignalReferences set
        List<Measurement> deletions = bySignalReference.Values.Where(record => 
            record.DeviceID == deviceID && 
            record.SignalTypeID == signalTypeID && 
            !string.IsNullOrEmpty(record.SignalReference) &&
            !keptSignalReferences.Contains(record.SignalReference)).ToList();

        // When nothing matches, the method logs the fact and returns without touching the
        // database.
        if (deletions.Count == 0)
        {
            Console.WriteLine("        Done! No unreferenced " + signalType + " measurements found");
            return 0;
        }

        // Delete in batches to stay within SQL Server's 2,100-value parameter limit.
        const int batchSize = 500;
        for (int i = 0; i < deletions.Count; i += batchSize)
        {
            // Each batch takes 500 references plus one parameter for the device ID, which is 501
            // parameters in all. For example, 1,200 deletions run as batches of 500, 500 and 200.
            int count = Math.Min(batchSize, deletions.Count - i);
            object[] deleteParams = new object[count + 1];
            string[] deleteParamPlaceholders = new string[count];
            
            // Parameter {0} is the device ID, so the SignalReference placeholders start at {1}.
            deleteParams[0] = deviceID;
            
            for (int j = 0; j < count; j++)
            {
                deleteParams[j + 1] = deletions[i + j].SignalReference;
                deleteParamPlaceholders[j] = "{" + (j + 1) + "}";
            }

            // The SQL filter does not include signal type. A row of another signal type on the
            // same device that shares a listed reference would also be deleted.
            string deleteQuery = "DELETE FROM Measurement WHERE DeviceID = {0} AND SignalReference IN (" + string.Join(",", deleteParamPlaceholders) + ")";
            connection.ExecuteNonQuery(deleteQuery, deleteParams);

            // Remove from dictionaries after successful deletion
            for (int j = 0; j < count; j++)
            {
                Measurement measurement = deletions[i + j];
                bySignalReference.Remove(measurement.SignalReference);
                bySignalID.Remove(measurement.SignalID);
            }
        }

        Console.WriteLine($"        Done! Removed {deletions.Count:N0} unreferenced {signalType} measurements");
        return deletions.Count;
    }
}
