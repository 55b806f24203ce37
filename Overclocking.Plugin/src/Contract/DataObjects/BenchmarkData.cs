namespace Overclocking.Plugin.Contract.DataObjects
{
    /// <summary>
    /// Score of a benchmark run and when it started.
    /// </summary>
    public class BenchmarkData
    {
        /// <summary>
        /// Plain public fields with no defaults. A new instance holds zero and DateTime.MinValue.
        /// </summary>
        public decimal score;
        public DateTime LastRun;
    }
}
