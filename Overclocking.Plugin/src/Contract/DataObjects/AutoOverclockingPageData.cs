/*
 * Holds one snapshot of the auto overclocking page as public fields, which JSON serialization
 * reads because MessageSerializer sets IncludeFields.
 */
using OverclockingXtuSdkWrapper.Enum;

namespace Overclocking.Plugin.Contract.DataObjects
{
    /// <summary>
    /// Values shown on the auto overclocking page, sent with each polling event.
    /// </summary>
    public class AutoOverclockingPageData
    {
        /// <summary>
        /// Each reading is nullable and sits beside its own monitor return code, so a missing value
        /// can travel as null.
        /// </summary>
        public decimal? PCoreFreq;
        public int PCoreMonitorAvailabilityReturnCode;
        public decimal? ECoreFreq;
        public int ECoreMonitorAvailabilityReturnCode;
        public decimal? PackageTemp;
        public int PackageTempMonitorAvailabilityReturnCode;
        public decimal? PackageTDP;
        public int PackageTDPMonitorAvailabilityReturnCode;
        public decimal? CpuUtilization;
        public int CpuUtilMonitorAvailabilityReturnCode;
        public List<int> MonitoringLibErrorCodelist = new List<int>();
        public bool IsIsoOn;
        public bool IsInitSuccess;
        public bool IsStopMonitoringSuccess;
        public int? PollingStatus;
        /// <summary>
        /// Starts as null, unlike MonitoringLibErrorCodelist, which starts as an empty list.
        /// </summary>
        public List<IsoSystemCompatibilityFlags> SystemCompatibilityFlagsList;
    }
}
