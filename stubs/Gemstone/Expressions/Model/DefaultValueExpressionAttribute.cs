// Stand-in for Gemstone.Expressions.Model.DefaultValueExpressionAttribute, written from this repository's callers only.
namespace Gemstone.Expressions.Model;

/// <summary>
/// Gives a model property the value of an expression when a new record is created.
/// </summary>
/// <param name="expression">Expression whose value the property takes.</param>
[AttributeUsage(AttributeTargets.Property)]
public sealed class DefaultValueExpressionAttribute(string expression) : Attribute
{
    /// <summary>
    /// Gets the expression.
    /// </summary>
    public string Expression { get; } = expression;

    /// <summary>
    /// Gets or sets the order of evaluation; higher values run later, so they can read
    /// properties set by lower ones.
    /// </summary>
    public int EvaluationOrder { get; set; }
}
