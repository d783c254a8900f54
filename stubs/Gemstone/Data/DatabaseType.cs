// Stand-in for Gemstone.Data.DatabaseType, written from this repository's callers only.
namespace Gemstone.Data;

/// <summary>
/// Kind of database behind an <see cref="AdoDataConnection"/>.
/// </summary>
public enum DatabaseType
{
    /// <summary>
    /// Microsoft SQL Server.
    /// </summary>
    SqlServer,

    /// <summary>
    /// SQLite.
    /// </summary>
    SQLite,

    /// <summary>
    /// Any other provider.
    /// </summary>
    Other
}
