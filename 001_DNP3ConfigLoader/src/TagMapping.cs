namespace DNP3ConfigLoader;

/// <summary>
/// Represents a single DNP3-to-tag mapping row from a DNP3_Mapping CSV file.
/// </summary>
public class TagMapRow
{
    /// <summary>
    /// Gets or sets the DNP3 data index.
    /// </summary>
    public int DNPIndex { get; set; }

    /// <summary>
    /// Gets or sets the measurement tag name.
    /// </summary>
    public string TagName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the map type (e.g., <c>"OpenBreaker"</c>).
    /// </summary>
    public string MapType { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the alternate tag name.
    /// </summary>
    public string AlternateTag { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the scale factor.
    /// </summary>
    public double Scale { get; set; } = 1.0D;

    /// <summary>
    /// Gets or sets the offset value.
    /// </summary>
    public double Offset { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the value should be negated.
    /// </summary>
    public bool Negate { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the status flag should be concatenated.
    /// </summary>
    public bool Concatenate { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to invert the S-Bit.
    /// </summary>
    public bool InvertSBit { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to invert the X-Bit.
    /// </summary>
    public bool InvertXBit { get; set; }
}

/// <summary>
/// Represents a CIM device grouping for tag map CSV output.
/// </summary>
public class CIMDevice
{
    /// <summary>
    /// Gets or sets the device name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the substation name.
    /// </summary>
    public string Substation { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the connection filename.
    /// </summary>
    public string Connection { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the tag map CSV filename.
    /// </summary>
    public string TagMapFileName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the row data for CSV output.
    /// </summary>
    public List<Dictionary<string, string>> Rows { get; set; } = [];
}
