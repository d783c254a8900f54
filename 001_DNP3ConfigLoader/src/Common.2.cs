using System.Text.RegularExpressions;

namespace DNP3ConfigLoader;

/// <summary>
/// Provides shared utility methods used across multiple tool subsystems.
/// </summary>
public static partial class Common
{
    /// <summary>
    /// Removes all characters other than letters, digits and whitespace from a string.
    /// </summary>
    /// <param name="value">Input string.</param>
    /// <returns>Cleaned string.</returns>
    public static string GetCleanIdentifier(string? value)
    {
        // Null becomes empty; only outer whitespace is trimmed, so " North Grid, Ltd. " yields
        // "North Grid Ltd".
        string trimmed = value?.Trim() ?? string.Empty;
        return LetterDigitWhitespace().Replace(trimmed, string.Empty);
    }

    /// <summary>
    /// ASCII only: accented letters are removed too.
    /// </summary>
    [GeneratedRegex(@"[^A-Za-z0-9\s]")]
    private static partial Regex LetterDigitWhitespace();
}
