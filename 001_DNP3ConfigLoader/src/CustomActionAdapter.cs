/*
 * Describes one custom action adapter row, which is read and written through a Gemstone
 * TableOperations model. A new instance defaults to the DynamicCalculator action assembly and
 * type. Its audit fields are filled by default and update expressions, so only the
 * adapter-specific values need setting.
 */
using Gemstone.Data.Model;
using Gemstone.Expressions.Model;
using System.ComponentModel.DataAnnotations;

namespace DNP3ConfigLoader;

public class CustomActionAdapter
{
    /// <summary>
    /// PrimaryKey(true) marks ID as database-generated.
    /// </summary>
    [PrimaryKey(true)]
    public int ID { get; set; }

    [Required]
    [StringLength(200)]
    public string AdapterName { get; set; } = string.Empty;

    public Guid NodeID { get; set; }

    public string AssemblyName { get; set; } = "DynamicCalculator.dll";

    public string TypeName { get; set; } = "DynamicCalculator.DynamicAction";

    public string? ConnectionString { get; set; }

    public int LoadOrder { get; set; }

    public bool Enabled { get; set; }

    [DefaultValueExpression("DateTime.UtcNow")]
    public DateTime CreatedOn { get; set; }

    [Required]
    [StringLength(50)]
    [DefaultValueExpression("UserInfo.CurrentUserID")]
    public string CreatedBy { get; set; } = null!;

    /// <summary>
    /// EvaluationOrder 1 runs after CreatedOn is stamped, so a new row's update stamp copies it;
    /// later updates restamp both.
    /// </summary>
    [DefaultValueExpression("this.CreatedOn", EvaluationOrder = 1)]
    [UpdateValueExpression("DateTime.UtcNow")]
    public DateTime UpdatedOn { get; set; }

    [Required]
    [StringLength(50)]
    [DefaultValueExpression("this.CreatedBy", EvaluationOrder = 1)]
    [UpdateValueExpression("UserInfo.CurrentUserID")]
    public string UpdatedBy { get; set; } = null!;
}
