// Stand-in for Gemstone.Units.Time, written from this repository's callers only.
using System.Globalization;

namespace Gemstone.Units;

/// <summary>
/// Time helpers.
/// </summary>
public static class Time
{
    /// <summary>
    /// Writes a number of seconds as elapsed time, such as "1 hour 2 minutes 3.46 seconds".
    /// </summary>
    /// <param name="seconds">Elapsed seconds.</param>
    /// <param name="precision">Digits after the decimal point of the seconds.</param>
    /// <returns>Elapsed time text.</returns>
    public static string ToElapsedTimeString(double seconds, int precision)
    {
        List<string> parts = [];
        double remaining = Math.Round(seconds, precision);

        foreach ((string unit, double size) in new[] { ("day", 86400.0D), ("hour", 3600.0D), ("minute", 60.0D) })
        {
            double count = Math.Floor(remaining / size);
            remaining -= count * size;

            if (count > 0.0D)
                parts.Add($"{count:0} {unit}{(count == 1.0D ? "" : "s")}");
        }

        remaining = Math.Round(remaining, precision);
        parts.Add($"{remaining.ToString("F" + precision, CultureInfo.InvariantCulture)} second{(remaining == 1.0D ? "" : "s")}");

        return string.Join(" ", parts);
    }
}
