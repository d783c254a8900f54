using Gemstone.Timeseries;

namespace SeldeRex;

/// <summary>Adapter-level extension point for the SeldeRex framework.</summary>
public interface ISCADACalc : IDisposable
{
    /// <summary>One string per EMS calc this adapter natively replaces; one entry per adapter instance.</summary>
    IReadOnlyList<string> EMSNames { get; }

    /// <summary>Minimum number of input measurements required.</summary>
    int MinimumArgumentCount { get; }

    /// <summary>Maximum number of input measurements allowed.</summary>
    int MaximumArgumentCount { get; }

    /// <summary>
    /// <c>true</c> when populated input arguments are treated as an unordered multiset
    /// (re-ordering treated as a no-op); <c>false</c> when order is semantically significant.
    /// Scoped to inputs only: outputs always occupy their declared positions.
    /// </summary>
    bool CommutativeVariableInputs { get; }

    /// <summary>
    /// Maps a populated input-slot count to a layout (in canonical ARG_X ordering).
    /// </summary>
    IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount);

    /// <summary>Positions of output slots within the measurement id order, used by cyclic-dependency detection.</summary>
    IReadOnlyList<int> OutputArgumentIndexes { get; }

    /// <summary>Custom parameters exposed by this adapter.</summary>
    IReadOnlyList<AdditionalParameter> AdditionalParameters { get; }

    /// <summary>Companion adapter types associated with this calc.</summary>
    IReadOnlyList<Type> CompanionAdapters { get; }

    /// <summary>Whether this adapter operates as a singleton.</summary>
    bool IsSingleton { get; }

    /// <summary>Connection-string template for singleton adapters; <c>null</c> otherwise.</summary>
    string? SingletonConnectionStringTemplate { get; }

    /// <summary>Latest measurement values available to this adapter.</summary>
    ImmediateMeasurements LatestMeasurements { get; }
}
