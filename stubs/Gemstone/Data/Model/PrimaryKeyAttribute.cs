// Stand-in for Gemstone.Data.Model.PrimaryKeyAttribute, written from this repository's callers only.
namespace Gemstone.Data.Model;

/// <summary>
/// Marks a model property as the primary key of its table.
/// </summary>
/// <param name="isIdentity">True when the database generates the key, so inserts leave it out.</param>
[AttributeUsage(AttributeTargets.Property)]
public sealed class PrimaryKeyAttribute(bool isIdentity) : Attribute
{
    /// <summary>
    /// Gets whether the database generates the key.
    /// </summary>
    public bool IsIdentity { get; } = isIdentity;
}
