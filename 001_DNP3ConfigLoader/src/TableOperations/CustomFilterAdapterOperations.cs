using Gemstone.Data;
using Gemstone.Data.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace DNP3ConfigLoader.TableOperations;

/// <summary>
/// Static helper methods for CustomFilterAdapter table operations.
/// </summary>
public static class CustomFilterAdapterOperations
{
    /// <summary>
    /// Loads all existing CustomFilterAdapter records into the name dictionary.
    /// </summary>
    public static void LoadAll(
        Gemstone.Data.Model.TableOperations<CustomFilterAdapter> adapterOps,
        Dictionary<string, CustomFilterAdapter> byName)
    {
        // Every row with a positive ID is loaded. If two rows share an AdapterName, the one read
        // later replaces the earlier one in the dictionary.
        foreach (CustomFilterAdapter record in adapterOps.QueryRecordsWhere("ID > 0"))
        {
            // Rows with no AdapterName are skipped because they cannot be matched by name.
            if (record is not null && !string.IsNullOrEmpty(record.AdapterName))
                byName[record.AdapterName] = record;
        }
    }

    /// <summary>
    /// Finds or creates a CustomFilterAdapter record based on NodeID and AdapterName.
    /// </summary>
    /// <param name="adapterOps">The TableOperations instance for CustomFilterAdapter.</param>
    /// <param name="nodeID">The NodeID to search for.</param>
    /// <param name="adapterName">The AdapterName to search for.</param>
    /// <param name="assemblyName">The AssemblyName value.</param>
    /// <param name="typeName">The TypeName value.</param>
    /// <param name="connectionString">The ConnectionString value (constructed by caller).</param>
    /// <param name="existingRecord">Optional pre-loaded record; if null, a new one is created.</param>
    /// <param name="pendingInserts">
    /// Optional list to collect new records for bulk insert instead of per-row AddNewRecord.
    /// </param>
    /// <returns>The CustomFilterAdapter record (existing, new, or null on error).</returns>
    public static CustomFilterAdapter GetCustomFilterAdapterRecord(
        Gemstone.Data.Model.TableOperations<CustomFilterAdapter> adapterOps,
        Guid nodeID,
        string adapterName,
        string assemblyName,
        string typeName,
        string connectionString,
        CustomFilterAdapter existingRecord = null,
        List<CustomFilterAdapter> pendingInserts = null)
    {
        try
        {
            // With no existingRecord, NewRecord supplies a blank record whose ID is 0, so it goes
            // down the insert path below.
            CustomFilterAdapter record = existingRecord ?? adapterOps.NewRecord();

            // AdapterName is not compared here because the caller found existingRecord by that
            // name. If every other field matches, the method returns without writing anything.
            if (existingRecord != null)
            {
                // Existing record just needs value checks - no database roundtrip
                if (record.NodeID == nodeID && 
                    record.AssemblyName == assemblyName &&
                    record.TypeName == typeName &&
                    record.ConnectionString == connectionString)
                    return record;
            }

            // Set or update values
            record.NodeID = nodeID;
            record.AdapterName = adapterName;
            record.AssemblyName = assemblyName;
            record.TypeName = typeName;
            record.ConnectionString = connectionString;

            // An ID of 0 means the record has never been stored. LoadOrder and Enabled are set
            // only here, so an update leaves the stored values alone.
            if (record.ID == 0)
            {
                record.LoadOrder = 0;
                record.Enabled = true;

                // A queued record keeps ID 0 after FlushPendingInserts, because this type's flush
                // reads no keys back.
                if (pendingInserts != null)
                    pendingInserts.Add(record);
                else
                    adapterOps.AddNewRecord(record);
            }
            else
            {
                adapterOps.UpdateRecord(record);
            }

            return record;
        }
        catch (Exception ex)
        {
            // Any failure is logged and turned into a null return, so the caller must check for
            // null and go on to the next adapter.
            Console.WriteLine($"Error occurred while reading or creating CustomFilterAdapter record for \"{adapterName}\": {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Flushes all pending inserts to the database using bulk copy.
    /// </summary>
    /// <param name="connection">The ADO data connection.</param>
    /// <param name="pendingInserts">The list of records to insert.</param>
    /// <returns>The number of records inserted.</returns>
    public static int FlushPendingInserts(
        AdoDataConnection connection,
        List<CustomFilterAdapter> pendingInserts)
    {
        if (pendingInserts.Count == 0)
            return 0;

        int count = pendingInserts.Count;

        // The bulk path needs both a SQL Server database type and an underlying SqlConnection.
        // Anything else falls back to inserting one row at a time.
        if (connection is { DatabaseType: DatabaseType.SqlServer } &&
            connection.Connection is SqlConnection sqlConnection)
        {
            // There is no ID column, so SQL Server assigns the identity values even though
            // KeepIdentity is set.
            var dataTable = new DataTable();
            dataTable.Columns.Add("NodeID", typeof(Guid));
            dataTable.Columns.Add("AdapterName", typeof(string));
            dataTable.Columns.Add("AssemblyName", typeof(string));
            dataTable.Columns.Add("TypeName", typeof(string));
            dataTable.Columns.Add("ConnectionString", typeof(string));
            dataTable.Columns.Add("LoadOrder", typeof(int));
            dataTable.Columns.Add("Enabled", typeof(bool));
            dataTable.Columns.Add("CreatedOn", typeof(DateTime));
            dataTable.Columns.Add("CreatedBy", typeof(string));
            dataTable.Columns.Add("UpdatedOn", typeof(DateTime));
            dataTable.Columns.Add("UpdatedBy", typeof(string));

            foreach (var record in pendingInserts)
            {
                // The Rows.Add arguments must stay in the same order as the columns added above. A
                // null ConnectionString is sent as DBNull so the column becomes NULL in the
                // database.
                dataTable.Rows.Add(
                    record.NodeID, record.AdapterName, record.AssemblyName, record.TypeName,
                    record.ConnectionString ?? (object)DBNull.Value,
                    record.LoadOrder, record.Enabled,
                    record.CreatedOn, record.CreatedBy, record.UpdatedOn, record.UpdatedBy);
            }

            using var bulkCopy = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.KeepIdentity, null);
            bulkCopy.DestinationTableName = "CustomFilterAdapter";
            bulkCopy.BatchSize = 1000;

            // Columns are mapped by name, so their order in the destination table does not matter.
            foreach (DataColumn column in dataTable.Columns)
            {
                bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
            }

            bulkCopy.WriteToServer(dataTable);
        }
        else
        {
            // Fallback to per-row insert for non-SQL Server connections
            var adapterOps = new Gemstone.Data.Model.TableOperations<CustomFilterAdapter>(connection);
            foreach (var record in pendingInserts)
                adapterOps.AddNewRecord(record);
        }

        // The list is cleared only after every insert has succeeded. If an insert throws, the
        // records stay queued.
        pendingInserts.Clear();
        return count;
    }
}
