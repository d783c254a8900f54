// Stand-in for the Gemstone.StringExtensions namespace, written from this repository's callers only.
using System.Text;

namespace Gemstone.StringExtensions;

/// <summary>
/// String helpers used by the loader and the adapters.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Parses "key=value; key={braced; value}" text into a case-insensitive dictionary. Values
    /// wrapped in the start and end value delimiters may contain either delimiter; the outer
    /// delimiters are removed. Keys and values are trimmed.
    /// </summary>
    /// <param name="value">Text to parse.</param>
    /// <param name="parameterDelimiter">Separator between pairs.</param>
    /// <param name="keyValueDelimiter">Separator between a key and its value.</param>
    /// <param name="startValueDelimiter">Opens a quoted value.</param>
    /// <param name="endValueDelimiter">Closes a quoted value.</param>
    /// <param name="ignoreDuplicateKeys">When true a repeated key keeps its last value, otherwise it throws.</param>
    /// <returns>The parsed pairs.</returns>
    public static Dictionary<string, string> ParseKeyValuePairs(this string value, char parameterDelimiter = ';', char keyValueDelimiter = '=', char startValueDelimiter = '{', char endValueDelimiter = '}', bool ignoreDuplicateKeys = true)
    {
        Dictionary<string, string> pairs = new(StringComparer.OrdinalIgnoreCase);
        List<string> parts = [];
        StringBuilder current = new();
        int depth = 0;

        // Delimiters inside braces belong to the value, so only top-level ones split pairs
        foreach (char c in value ?? "")
        {
            if (c == startValueDelimiter)
                depth++;
            else if (c == endValueDelimiter && depth > 0)
                depth--;

            if (c == parameterDelimiter && depth == 0)
            {
                parts.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        parts.Add(current.ToString());

        foreach (string part in parts)
        {
            int split = part.IndexOf(keyValueDelimiter);

            if (split < 0)
                continue;

            string key = part[..split].Trim();
            string pairValue = part[(split + 1)..].Trim();

            if (key.Length == 0)
                continue;

            // Only one outer pair of value delimiters is removed
            if (pairValue.Length >= 2 && pairValue[0] == startValueDelimiter && pairValue[^1] == endValueDelimiter)
                pairValue = pairValue[1..^1].Trim();

            if (!ignoreDuplicateKeys && pairs.ContainsKey(key))
                throw new ArgumentException($"Duplicate key \"{key}\" in \"{value}\"");

            pairs[key] = pairValue;
        }

        return pairs;
    }

    /// <summary>
    /// Joins pairs into "key=value; key={value}" text; a value holding a delimiter is wrapped in
    /// the value delimiters so that <see cref="ParseKeyValuePairs"/> reads it back.
    /// </summary>
    /// <param name="pairs">Pairs to join.</param>
    /// <param name="parameterDelimiter">Separator between pairs.</param>
    /// <param name="keyValueDelimiter">Separator between a key and its value.</param>
    /// <param name="startValueDelimiter">Opens a quoted value.</param>
    /// <param name="endValueDelimiter">Closes a quoted value.</param>
    /// <returns>The joined text.</returns>
    public static string JoinKeyValuePairs(this IDictionary<string, string> pairs, char parameterDelimiter = ';', char keyValueDelimiter = '=', char startValueDelimiter = '{', char endValueDelimiter = '}')
    {
        char[] special = [parameterDelimiter, keyValueDelimiter, startValueDelimiter, endValueDelimiter];

        return string.Join($"{parameterDelimiter} ", pairs.Select(pair =>
        {
            string pairValue = pair.Value ?? "";

            if (pairValue.IndexOfAny(special) >= 0)
                pairValue = $"{startValueDelimiter}{pairValue}{endValueDelimiter}";

            return $"{pair.Key}{keyValueDelimiter}{pairValue}";
        }));
    }

    /// <summary>
    /// Parses a boolean written as true/false, yes/no, on/off, t/f, y/n or a number (non-zero is true).
    /// </summary>
    /// <param name="value">Text to parse.</param>
    /// <returns>The boolean value; blank or unknown text gives false.</returns>
    public static bool ParseBoolean(this string? value)
    {
        string text = (value ?? "").Trim();

        if (text.Length == 0)
            return false;

        if (bool.TryParse(text, out bool result))
            return result;

        if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
            return number != 0.0D;

        return text.ToUpperInvariant() is "YES" or "Y" or "ON" or "T";
    }

    /// <summary>
    /// Centers text within <paramref name="maxLength"/> characters, padding with spaces on both
    /// sides; longer text is cut to that length.
    /// </summary>
    /// <param name="value">Text to center.</param>
    /// <param name="maxLength">Width of the result.</param>
    /// <returns>Centered text.</returns>
    public static string CenterText(this string value, int maxLength)
    {
        string text = (value ?? "").Trim();

        if (text.Length >= maxLength)
            return text[..Math.Max(maxLength, 0)];

        int left = (maxLength - text.Length) / 2;
        return text.PadLeft(left + text.Length).PadRight(maxLength);
    }

    /// <summary>
    /// Keeps at most <paramref name="length"/> characters from the left of the text.
    /// </summary>
    /// <param name="value">Text to cut.</param>
    /// <param name="length">Largest length of the result.</param>
    /// <returns>The text, cut on the right where it was longer.</returns>
    public static string TruncateRight(this string value, int length)
    {
        string text = value ?? "";
        return text.Length > length ? text[..length] : text;
    }
}
