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
    /// The same value as <see cref="SqlServer"/>; callers spell it both ways.
    /// </summary>
    SQLServer = SqlServer,

    /// <summary>
    /// SQLite.
    /// </summary>
    SQLite,

    /// <summary>
    /// Any other provider.
    /// </summary>
    Other
}
