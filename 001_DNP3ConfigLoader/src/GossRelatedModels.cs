using Gemstone.Data.Model;
using System.ComponentModel.DataAnnotations;

namespace DNP3ConfigLoader;

/// <summary>
/// Represents a device row from the GEMSTONE <c>Device</c> table.
/// </summary>
public class Device
{
    /// <summary>
    /// Gets or sets the unique device identifier.
    /// </summary>
    [PrimaryKey(true)]
    public int ID { get; set; }

    /// <summary>
    /// Gets or sets the node ID.
    /// </summary>
    public Guid NodeID { get; set; }

    /// <summary>
    /// Gets or sets the vendor device ID.
    /// </summary>
    public int? VendorDeviceID { get; set; }

    /// <summary>
    /// Gets or sets the historian ID.
    /// </summary>
    public int? HistorianID { get; set; }

    /// <summary>
    /// Gets or sets the device acronym in <c>{CompanyAcronym}-DNP3</c> format.
    /// </summary>
    [StringLength(200)]
    public string Acronym { get; set; } = null!;

    /// <summary>
    /// Gets or sets the device name.
    /// </summary>
    [StringLength(200)]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the protocol ID.
    /// </summary>
    public int ProtocolID { get; set; }

    /// <summary>
    /// Gets or sets the FWE flag.
    /// </summary>
    public bool FWE { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the device is enabled.
    /// </summary>
    public bool Enabled { get; set; }
}

/// <summary>
/// Represents a measurement row from the GEMSTONE <c>Measurement</c> table.
/// </summary>
public class Measurement
{
    /// <summary>
    /// Gets or sets a value indicating whether alarming is disabled.
    /// </summary>
    public bool SupressOverAlarming { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether alarming is disabled.
    /// </summary>
    public bool SupressPerEventAlarming { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether alarming is disabled.
    /// </summary>
    public bool SupressPerHourAlarming { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether alarming is disabled.
    /// </summary>
    public bool SupressPerDayAlarming { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether alarming is disabled.
    /// </summary>
    public bool SupressTimeFilteringAlarming { get; set; }

    /// <summary>
    /// Gets or sets the device ID.
    /// </summary>
    public int DeviceID { get; set; }

    /// <summary>
    /// Gets or sets the historian ID.
    /// </summary>
    public string? HistorianID { get; set; }

    /// <summary>
    /// Gets or sets the point ID.
    /// </summary>
    public int? PointID { get; set; }

    /// <summary>
    /// Gets or sets the signal reference (e.g., <c>{Acronym}:{Index}</c>).
    /// </summary>
    [StringLength(200)]
    public string SignalReference { get; set; } = null!;

    /// <summary>
    /// Gets or sets the PhasorSourceIndex.
    /// </summary>
    public int? PhasorSourceIndex { get; set; }

    /// <summary>
    /// Gets or sets the surrogate ID.
    /// </summary>
    public Guid? SignalID { get; set; }

    /// <summary>
    /// Gets or sets the point tag.
    /// </summary>
    [StringLength(200)]
    public string PointTag { get; set; } = null!;

    /// <summary>
    /// Gets or sets the alternate tag.
    /// </summary>
    [StringLength(200)]
    public string? AlternateTag { get; set; }

    /// <summary>
    /// Gets or sets the signal type ID.
    /// </summary>
    public int SignalTypeID { get; set; }

    /// <summary>
    /// Gets or sets the phasor source number.
    /// </summary>
    public int PhasorSourceNumber { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether output is enabled.
    /// </summary>
    public bool EnableOutput { get; set; }

    /// <summary>
    /// Gets or sets the calculation damping time in seconds.
    /// </summary>
    public int CalculationDamping { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether alarming is disabled.
    /// </summary>
    public bool SupressAlarming { get; set; }
}
