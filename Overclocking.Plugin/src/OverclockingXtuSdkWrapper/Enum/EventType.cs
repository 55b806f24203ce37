namespace OverclockingXtuSdkWrapper.Enum
{
    /// <summary>
    /// XTU events a COM callback can be registered for.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Sole member, so benchmark results are the only event a COM callback can be registered
        /// for.
        /// </summary>
        BenchmarkResult_COM
    }
}
