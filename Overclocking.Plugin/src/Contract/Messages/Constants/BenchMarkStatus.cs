namespace Overclocking.Plugin.Contract.Messages.Constants
{
    /// <summary>
    /// Outcome of an XTU benchmark run.
    /// </summary>
    public enum BenchMarkStatus
    {
        /// <summary>
        /// Passed is 0, which is also the default of an uninitialized BenchMarkStatus.
        /// </summary>
        Passed
    }
}
