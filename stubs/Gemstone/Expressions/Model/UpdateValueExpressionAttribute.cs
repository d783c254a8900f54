// Stand-in for Gemstone.Expressions.Model.UpdateValueExpressionAttribute, written from this repository's callers only.
namespace Gemstone.Expressions.Model;

/// <summary>
/// Gives a model property the value of an expression each time its record is updated.
/// </summary>
/// <param name="expression">Expression whose value the property takes.</param>
[AttributeUsage(AttributeTargets.Property)]
public sealed class UpdateValueExpressionAttribute(string expression) : Attribute
{
    /// <summary>
    /// Gets the expression.
    /// </summary>
    public string Expression { get; } = expression;
}
