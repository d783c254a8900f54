// Stand-in for Gemstone.IO.FilePath, written from this repository's callers only.
namespace Gemstone.IO;

/// <summary>
/// File path helpers.
/// </summary>
public static class FilePath
{
    /// <summary>
    /// Gets the absolute path of <paramref name="filePath"/>, relative to the application's base
    /// folder; an empty path gives that folder itself, without a trailing separator.
    /// </summary>
    /// <param name="filePath">Relative or absolute path.</param>
    /// <returns>Absolute path.</returns>
    public static string GetAbsolutePath(string filePath)
    {
        string baseFolder = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return string.IsNullOrEmpty(filePath) ? baseFolder : Path.GetFullPath(filePath, baseFolder);
    }
}
