/*
 * Describes one custom filter adapter row, which is read and written through a Gemstone
 * TableOperations model. A new instance defaults to the DynamicCalculator filter assembly and
 * type. Audit stamps come from default and update expressions, and Enabled starts true.
 */
using Gemstone.Data.Model;
using Gemstone.Expressions.Model;
using System.ComponentModel.DataAnnotations;

namespace DNP3ConfigLoader;

public class CustomFilterAdapter
{
    [PrimaryKey(true)]
    public int ID { get; set; }

    [StringLength(200)]
    public string AdapterName { get; set; } = string.Empty;

    public Guid NodeID { get; set; }

    public string AssemblyName { get; set; } = "DynamicCalculator.dll";

    public string TypeName { get; set; } = "DynamicCalculator.DynamicFilter";

    public string? ConnectionString { get; set; }

    public int LoadOrder { get; set; }

    /// <summary>
    /// The action adapter model leaves Enabled false by default, unlike this one.
    /// </summary>
    public bool Enabled { get; set; } = true;

    [DefaultValueExpression("DateTime.UtcNow")]
    public DateTime CreatedOn { get; set; }

    [Required]
    [StringLength(50)]
    [DefaultValueExpression("UserInfo.CurrentUserID")]
    public string CreatedBy { get; set; } = null!;

    [DefaultValueExpression("this.CreatedOn", EvaluationOrder = 1)]
    [UpdateValueExpression("DateTime.UtcNow")]
    public DateTime UpdatedOn { get; set; }

    /// <summary>
    /// EvaluationOrder 1 lets the copy read CreatedBy after it is stamped; updates replace it with
    /// the current user.
    /// </summary>
    [Required]
    [StringLength(50)]
    [DefaultValueExpression("this.CreatedBy", EvaluationOrder = 1)]
    [UpdateValueExpression("UserInfo.CurrentUserID")]
    public string UpdatedBy { get; set; } = null!;
}
