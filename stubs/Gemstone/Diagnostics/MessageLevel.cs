// Stand-in for Gemstone.Diagnostics.MessageLevel, written from this repository's callers only.
namespace Gemstone.Diagnostics;

/// <summary>
/// Level of a status message or of a reported exception.
/// </summary>
public enum MessageLevel
{
    /// <summary>
    /// Something is wrong or unusual, but the adapter goes on.
    /// </summary>
    Warning
}
