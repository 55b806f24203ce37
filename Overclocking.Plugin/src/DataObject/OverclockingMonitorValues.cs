namespace Overclocking.Plugin.DataObject
{
    /// <summary>
    /// Data object per monitoring item
    /// </summary>
    public class OverclockingMonitorValues
    {
        /// <summary>
        /// Core Frequency
        /// </summary>
        public decimal? PCoreFreq;

        /// <summary>
        /// Core Frequency Monitor Availability Return Code
        /// </summary>
        public int PCoreMonitorAvailabilityReturnCode;

        /// <summary>
        /// E Core Frequency
        /// </summary>
        public decimal? ECoreFreq;

        /// <summary>
        /// E-Core Frequency Monitor Availability Return Code
        /// </summary>
        public int ECoreMonitorAvailabilityReturnCode;

        /// <summary>
        /// Pacakage Temperature
        /// </summary>
        public decimal? PackageTemp;

        /// <summary>
        /// Pacakage Temperature Monitor Availability Return Code
        /// </summary>
        public int PackageTempMonitorAvailabilityReturnCode;

        /// <summary>
        /// Package TDP
        /// </summary>
        public decimal? PackageTDP;

        /// <summary>
        /// Package TDP Monitor Availability Return Code
        /// </summary>
        public int PackageTDPMonitorAvailabilityReturnCode;

        /// <summary>
        /// CPU Utilization
        /// </summary>
        public decimal? CpuUtilization;

        /// <summary>
        /// CPU Utilization Monitor Availability Return Code
        /// </summary>
        public int CpuUtilMonitorAvailabilityReturnCode;

        /// <summary>
        /// Collecting all error codes for monitoring values from XTU SDK
        /// </summary>
        private List<int> errorCodes = new List<int>();
        /// <summary>
        /// After construction ErrorCodes is the same list instance as the private errorCodes field,
        /// so items added through either show in both until ErrorCodes is reassigned. It starts
        /// empty rather than null.
        /// </summary>
        public List<int> ErrorCodes;

        /// <summary>
        /// Data object per monitoring item
        /// </summary>
        public OverclockingMonitorValues()
        {
            // Each nullable reading above pairs with its own int return code, so a null value can
            // be read together with the code that accompanied it.
            ErrorCodes = errorCodes;
        }

    }
}
