using Gemstone.Data.Model;
using Gemstone.Expressions.Model;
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
    public int? ProtocolID { get; set; }

    /// <summary>
    /// Gets or sets the FWE flag.
    /// </summary>
    public bool FWE { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the device is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the device identifier shared with other systems; new records get a fresh one.
    /// </summary>
    [DefaultValueExpression("Guid.NewGuid()")]
    public Guid UniqueID { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the device is a concentrator.
    /// </summary>
    public bool IsConcentrator { get; set; }

    /// <summary>
    /// Gets or sets the access ID.
    /// </summary>
    [DefaultValueExpression("Settings.DefaultAccessID")]
    public int AccessID { get; set; }

    /// <summary>
    /// Gets or sets the connection string of the device's protocol adapter.
    /// </summary>
    public string? ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the frames per second.
    /// </summary>
    [DefaultValueExpression("Settings.DefaultFramesPerSecond")]
    public int FramesPerSecond { get; set; }

    /// <summary>
    /// Gets or sets the time adjustment, in ticks.
    /// </summary>
    public long TimeAdjustmentTicks { get; set; }

    /// <summary>
    /// Gets or sets the data loss interval, in seconds.
    /// </summary>
    public double DataLossInterval { get; set; }

    /// <summary>
    /// Gets or sets the number of parsing exceptions allowed within the window.
    /// </summary>
    public int AllowedParsingExceptions { get; set; }

    /// <summary>
    /// Gets or sets the parsing exception window, in seconds.
    /// </summary>
    public double ParsingExceptionWindow { get; set; }

    /// <summary>
    /// Gets or sets the delayed connection interval, in seconds.
    /// </summary>
    public double DelayedConnectionInterval { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a cached configuration may be used.
    /// </summary>
    public bool AllowUseOfCachedConfiguration { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the data parsing sequence starts automatically.
    /// </summary>
    public bool AutoStartDataParsingSequence { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether disabling real-time data is skipped.
    /// </summary>
    public bool SkipDisableRealTimeData { get; set; }

    /// <summary>
    /// Gets or sets the measurement reporting interval.
    /// </summary>
    [DefaultValueExpression("Settings.DefaultMeasurementReportingInterval")]
    public int MeasurementReportingInterval { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the device connects on demand.
    /// </summary>
    public bool ConnectOnDemand { get; set; }

    /// <summary>
    /// Gets or sets the load order.
    /// </summary>
    public int LoadOrder { get; set; }

    /// <summary>
    /// Gets or sets when the record was created.
    /// </summary>
    [DefaultValueExpression("DateTime.UtcNow")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets who created the record.
    /// </summary>
    [Required]
    [StringLength(50)]
    [DefaultValueExpression("UserInfo.CurrentUserID")]
    public string CreatedBy { get; set; } = null!;

    /// <summary>
    /// New records start with the created stamps (EvaluationOrder 1); updates restamp both.
    /// </summary>
    [DefaultValueExpression("this.CreatedOn", EvaluationOrder = 1)]
    [UpdateValueExpression("DateTime.UtcNow")]
    public DateTime UpdatedOn { get; set; }

    /// <summary>
    /// Gets or sets who last updated the record.
    /// </summary>
    [Required]
    [StringLength(50)]
    [DefaultValueExpression("this.CreatedBy", EvaluationOrder = 1)]
    [UpdateValueExpression("UserInfo.CurrentUserID")]
    public string UpdatedBy { get; set; } = null!;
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
    public int? DeviceID { get; set; }

    /// <summary>
    /// Gets or sets the historian ID.
    /// </summary>
    public int? HistorianID { get; set; }

    /// <summary>
    /// Gets or sets the point ID.
    /// </summary>
    [PrimaryKey(true)]
    public int PointID { get; set; }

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
    [DefaultValueExpression("Guid.NewGuid()")]
    public Guid SignalID { get; set; }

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

    /// <summary>
    /// Gets or sets the multiplier (scale).
    /// </summary>
    public double Multiplier { get; set; }

    /// <summary>
    /// Gets or sets the adder (offset).
    /// </summary>
    public double Adder { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the measurement is internal.
    /// </summary>
    public bool Internal { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the measurement is subscribed.
    /// </summary>
    public bool Subscribed { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the measurement is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets when the record was created.
    /// </summary>
    [DefaultValueExpression("DateTime.UtcNow")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets who created the record.
    /// </summary>
    [Required]
    [StringLength(50)]
    [DefaultValueExpression("UserInfo.CurrentUserID")]
    public string CreatedBy { get; set; } = null!;

    /// <summary>
    /// New records start with the created stamps (EvaluationOrder 1); updates restamp both.
    /// </summary>
    [DefaultValueExpression("this.CreatedOn", EvaluationOrder = 1)]
    [UpdateValueExpression("DateTime.UtcNow")]
    public DateTime UpdatedOn { get; set; }

    /// <summary>
    /// Gets or sets who last updated the record.
    /// </summary>
    [Required]
    [StringLength(50)]
    [DefaultValueExpression("this.CreatedBy", EvaluationOrder = 1)]
    [UpdateValueExpression("UserInfo.CurrentUserID")]
    public string UpdatedBy { get; set; } = null!;
}
