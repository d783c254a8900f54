// Stand-in for Gemstone.IO.Collections.FileBackedDictionary, written from this repository's callers only.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gemstone.IO.Collections;

/// <summary>
/// Dictionary kept in a file: the file is read when the dictionary is created and rewritten on
/// every change, so the values survive a restart and are seen by a new instance on the same file.
/// </summary>
/// <typeparam name="TKey">Key type.</typeparam>
/// <typeparam name="TValue">Value type.</typeparam>
public sealed class FileBackedDictionary<TKey, TValue> : IDisposable where TKey : notnull
{
    // NaN and infinities are valid values to keep, so they are written by name
    private static readonly JsonSerializerOptions s_options = new() { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

    private readonly string m_fileName;
    private readonly Dictionary<TKey, TValue> m_values;
    private readonly Lock m_valuesLock = new();

    /// <summary>
    /// Opens the dictionary kept in <paramref name="fileName"/>; a missing file gives an empty one.
    /// </summary>
    /// <param name="fileName">Path of the file.</param>
    public FileBackedDictionary(string fileName)
    {
        m_fileName = fileName;

        m_values = File.Exists(fileName) && new FileInfo(fileName).Length > 0
            ? JsonSerializer.Deserialize<Dictionary<TKey, TValue>>(File.ReadAllText(fileName), s_options) ?? []
            : [];
    }

    /// <summary>
    /// Sets the value of <paramref name="key"/> and writes the dictionary to its file.
    /// </summary>
    /// <param name="key">Key to set.</param>
    public TValue this[TKey key]
    {
        set
        {
            using (m_valuesLock.EnterScope())
            {
                m_values[key] = value;

                // The file is replaced as a whole, so a reader never sees a half-written file
                string tempFileName = m_fileName + ".tmp";
                File.WriteAllText(tempFileName, JsonSerializer.Serialize(m_values, s_options));
                File.Move(tempFileName, m_fileName, true);
            }
        }
    }

    /// <summary>
    /// Gets the value of <paramref name="key"/> when there is one.
    /// </summary>
    /// <param name="key">Key to find.</param>
    /// <param name="value">The value, or the default when the key is absent.</param>
    /// <returns><c>true</c> when the key is present.</returns>
    public bool TryGetValue(TKey key, out TValue value)
    {
        using (m_valuesLock.EnterScope())
            return m_values.TryGetValue(key, out value!);
    }

    /// <summary>
    /// Tells whether <paramref name="key"/> has a value.
    /// </summary>
    /// <param name="key">Key to find.</param>
    /// <returns><c>true</c> when the key is present.</returns>
    public bool ContainsKey(TKey key)
    {
        using (m_valuesLock.EnterScope())
            return m_values.ContainsKey(key);
    }

    /// <summary>
    /// Closes the dictionary; every value is already in the file.
    /// </summary>
    public void Dispose()
    {
    }
}
