namespace DNP3ConfigLoader;

/// <summary>
/// Represents an index-to-tag mapping row in the <c>IndexMapping.csv</c> file.
/// </summary>
public class IndexMapping
{
    /// <summary>
    /// Gets or sets the measurement whose <c>PointID</c> is the mapping's <c>ID</c>. The PointID is read
    /// when the mapping file is written, after pending measurement inserts have been given theirs.
    /// </summary>
    public Measurement Measurement { get; set; } = null!;

    /// <summary>
    /// Gets or sets the source type name (e.g., <c>"BinaryInput"</c>, <c>"AnalogInput"</c>).
    /// </summary>
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the data index within the measurement type group.
    /// </summary>
    public int Index { get; set; }
}
