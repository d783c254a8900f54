namespace DNP3ConfigLoader;

/// <summary>
/// DNP3 point class used for polling.
/// </summary>
public enum PointClass
{
    /// <summary>
    /// Class 0 (static data).
    /// </summary>
    Class0 = 0,
    
    /// <summary>
    /// Class 1 (event data).
    /// </summary>
    Class1 = 1,
    
    /// <summary>
    /// Class 2 (event data).
    /// </summary>
    Class2 = 2,
    
    /// <summary>
    /// Class 3 (event data).
    /// </summary>
    Class3 = 3
}
