// Stand-in for Gemstone.Timeseries.Data.DataSourceLookups, written from this repository's callers only.
using System.Data;
using Gemstone.Numeric.EE;

namespace Gemstone.Timeseries.Data;

/// <summary>
/// Look-ups in the measurement metadata a host hands to its adapters: a table such as
/// <c>ActiveMeasurements</c> with the columns <c>SignalID</c> and <c>SignalType</c>, among others.
/// </summary>
public static class DataSourceLookups
{
    /// <summary>
    /// Gets the signal type of each key, in the order of the keys; a key without a row, or whose
    /// row names no known type, gives <see cref="SignalType.UNKN"/>.
    /// </summary>
    /// <param name="dataSource">Metadata; may be <c>null</c>.</param>
    /// <param name="keys">Keys to look up; <c>null</c> gives an empty array.</param>
    /// <param name="measurementTable">Name of the metadata table.</param>
    /// <returns>One signal type per key.</returns>
    public static SignalType[] GetSignalTypes(this DataSet? dataSource, MeasurementKey[]? keys, string measurementTable) =>
        keys is null ? [] : [.. keys.Select(key => GetSignalType(dataSource.LookupMetadata(key.SignalID, measurementTable)))];

    /// <summary>
    /// Gets the signal type of each measurement's key, in the order of the measurements.
    /// </summary>
    /// <param name="dataSource">Metadata; may be <c>null</c>.</param>
    /// <param name="measurements">Measurements to look up; <c>null</c> gives an empty array.</param>
    /// <param name="measurementTable">Name of the metadata table.</param>
    /// <returns>One signal type per measurement.</returns>
    public static SignalType[] GetSignalTypes(this DataSet? dataSource, IMeasurement[]? measurements, string measurementTable) =>
        dataSource.GetSignalTypes(measurements?.Select(measurement => measurement.Key).ToArray(), measurementTable);

    /// <summary>
    /// Gets the metadata row of <paramref name="signalID"/>, or <c>null</c> when there is none.
    /// </summary>
    /// <param name="dataSource">Metadata; may be <c>null</c>.</param>
    /// <param name="signalID">Signal ID to find in the <c>SignalID</c> column.</param>
    /// <param name="measurementTable">Name of the metadata table.</param>
    /// <returns>The row or <c>null</c>.</returns>
    public static DataRow? LookupMetadata(this DataSet? dataSource, Guid signalID, string measurementTable)
    {
        DataTable? table = dataSource?.Tables[measurementTable];

        if (table is null || signalID == Guid.Empty)
            return null;

        return table.Rows.Cast<DataRow>().FirstOrDefault(row => GetSignalID(row) == signalID);
    }

    /// <summary>
    /// Gets the signal ID of a metadata row, whether its column holds a <see cref="Guid"/> or text.
    /// </summary>
    internal static Guid GetSignalID(DataRow row) =>
        Guid.TryParse(row["SignalID"].ToString(), out Guid signalID) ? signalID : Guid.Empty;

    private static SignalType GetSignalType(DataRow? row) =>
        row is not null && Enum.TryParse(row["SignalType"].ToString(), true, out SignalType signalType) && Enum.IsDefined(signalType) ? signalType : SignalType.UNKN;
}
