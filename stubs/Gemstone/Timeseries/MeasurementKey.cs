// Stand-in for Gemstone.Timeseries.MeasurementKey, written from this repository's callers only.
using System.Collections.Concurrent;

namespace Gemstone.Timeseries;

/// <summary>
/// Identifies one signal. There is one instance per signal ID, so keys can be compared by reference.
/// </summary>
public sealed class MeasurementKey
{
    // Canonical instances, one per signal ID, shared by every adapter and data set
    private static readonly ConcurrentDictionary<Guid, MeasurementKey> s_keys = new();

    private readonly string m_text;

    private MeasurementKey(Guid signalID, string text, MeasurementMetadata metadata)
    {
        SignalID = signalID;
        m_text = text;
        Metadata = metadata;
    }

    /// <summary>
    /// Gets the key that stands for a signal that could not be resolved.
    /// </summary>
    public static MeasurementKey Undefined { get; } = new(Guid.Empty, "Undefined", new MeasurementMetadata());

    /// <summary>
    /// Gets the signal ID.
    /// </summary>
    public Guid SignalID { get; }

    /// <summary>
    /// Gets the metadata of the signal as it was when the key was first created.
    /// </summary>
    public MeasurementMetadata Metadata { get; }

    /// <summary>
    /// Gets the key as text, e.g. <c>PPA:12</c>.
    /// </summary>
    /// <returns>The key text.</returns>
    public override string ToString() => m_text;

    /// <summary>
    /// Gets the one instance for <paramref name="signalID"/>, creating it on first use.
    /// </summary>
    /// <param name="signalID">Signal ID.</param>
    /// <param name="text">Key text, e.g. <c>PPA:12</c>, used when the key is created.</param>
    /// <param name="metadata">Metadata, used when the key is created.</param>
    /// <returns>The canonical key.</returns>
    internal static MeasurementKey LookUpOrCreate(Guid signalID, string text, MeasurementMetadata metadata) =>
        signalID == Guid.Empty ? Undefined : s_keys.GetOrAdd(signalID, id => new MeasurementKey(id, text, metadata));
}
