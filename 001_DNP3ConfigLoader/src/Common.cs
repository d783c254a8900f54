using System.Text.RegularExpressions;

namespace DNP3ConfigLoader;

/// <summary>
/// Contains common, shared utility functions.
/// </summary>
public static partial class Common
{
    /// <summary>
    /// Regular expression used to remove characters other than upper-case letters, digits and
    /// the symbols - ! _ . @ # $ from strings intended for filesystem safe names.
    /// </summary>
    public static readonly Regex CleanIdentifierRegex = GenCleanIdentifierRegex();

    /// <summary>
    /// Clean up a string value to be safe for identifier use in programming environments or safe
    /// for filesystem use on older file systems.
    /// </summary>
    /// <param name="value">Value to clean up for use as a filesystem safe or identifier name.</param>
    /// <returns>Filesystem safe or identifier name from <paramref name="value"/>.</returns>
    public static string GetCleanIdentifier(string value)
    {
        // Spaces turn into underscores before upper-casing, so they survive the regex, which would
        // otherwise remove them.
        string result = value.Replace(" ", "_").ToUpperInvariant();

        // Any run of characters outside A-Z, 0-9 and - ! _ . @ # $ is removed completely; for
        // example "ab c?" becomes "AB_C".
        return CleanIdentifierRegex.Replace(result, "");
    }

    /// <summary>
    /// Parses a single CSV line, handling quoted fields and embedded commas.
    /// </summary>
    /// <param name="line">The CSV line to parse.</param>
    /// <returns>An array of field values with whitespace trimmed from each unquoted field.</returns>
    /// <remarks>
    /// Fields are separated by commas. If a field begins with a double-quote, it is parsed as a
    /// quoted field and may contain commas or escaped quotes (`""` within a quoted field).
    /// Unquoted fields have leading and trailing whitespace removed. For quoted fields, whitespace is preserved.
    /// </remarks>
    public static string[] ParseCSVLine(string line)
    {
        List<string> fields = [];
        bool inQuotes = false;
        bool wasQuoted = false;
        System.Text.StringBuilder currentField = new();

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];

            // Quote state persists across commas, so a comma inside quotes is kept as field text.
            switch (inQuotes)
            {
                case true when c == '"':
                {
                    // Single quote concludes, but double-quote is escaped double-quote
                    if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        currentField.Append('"');
                        i++; // skip escaped double quote
                    }
                    else
                    {
                        inQuotes = false; // quoted string terminates
                    }

                    break;
                }
                // Upon encountering double quote, everything that follows should be considered quoted
                // and retain any leading and trailing whitespaces
                case false when c == '"':
                    // A quote in the middle of an unquoted field also starts quoting, and the
                    // whole field then skips trimming, including text that came before the quote.
                    inQuotes = true;
                    wasQuoted = true;
                    break;
                // Upon encountering a comma, when not inside quotes, conclude an individual field and
                // add it to fields list. For and non-quoted get rid of leading and trailing `whitespace`.
                case false when c == ',':
                    fields.Add(wasQuoted ? currentField.ToString() : currentField.ToString().Trim());
                    currentField.Clear();
                    wasQuoted = false; // Reset flag for next field
                    break;
                default:
                    currentField.Append(c);
                    break;
            }
        }

        // Add the last field
        fields.Add(wasQuoted ? currentField.ToString() : currentField.ToString().Trim());

        return [.. fields];
    }

    [GeneratedRegex("[^A-Z0-9\\-!_\\.@#\\$]+")]
    private static partial Regex GenCleanIdentifierRegex();

    /// <summary>
    /// Removes all characters other than letters, digits and whitespace from a string.
    /// </summary>
    /// <param name="value">Input string.</param>
    /// <returns>Cleaned string.</returns>
    public static string GetCleanAlphanumeric(string? value)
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
