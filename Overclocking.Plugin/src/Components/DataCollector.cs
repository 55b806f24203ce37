/*
 * Collects data for the auto-overclocking page and details about the installed services.
 * GetPageData copies the readings from Monitoring into a contract page object, adds the ISO state
 * from SpeedOptimizer, and turns any exception into an added monitoring failure code instead of
 * throwing. GetSystemServiceInfo asks the COM interface for four values and keeps each only when
 * its error code is zero. Start only logs, and neither getter reads anything it sets.
 */
using Microsoft.Extensions.Logging;
using Overclocking.Plugin.DataObject;
using OverclockingXtuSdkWrapper;

namespace Overclocking.Plugin.Components
{
    public class DataCollector
    {
        private readonly ILogger<DataCollector> _logger;
        private SpeedOptimizer _speedOptimizer;
        private Monitoring _monitoring;
        private readonly OverclockingXtuSdkWrapper.IOverclockingComInterface _comInterface;

        public DataCollector(ILogger<DataCollector> logger, SpeedOptimizer speedOptimizer, Monitoring monitoring, OverclockingXtuSdkWrapper.IOverclockingComInterface comInterface)
        {
            _logger = logger;
            _speedOptimizer = speedOptimizer;
            _monitoring = monitoring;
            _comInterface = comInterface;
        }

        public void Start()
        {
            _logger.LogInformation("DataCollector started");
        }

        /// <summary>
        /// Always returns an object; callers detect failure through MonitoringLibErrorCodelist
        /// rather than an exception.
        /// </summary>
        public Contract.DataObjects.AutoOverclockingPageData GetPageData()
        {
            // Created first so the catch block still has an object to return if the monitoring
            // call throws before the reassignment below.
            Contract.DataObjects.AutoOverclockingPageData data = new Contract.DataObjects.AutoOverclockingPageData();
            try
            {
                OverclockingMonitorValues monitoringData = _monitoring.GetPageMonitorValues();

                data = new Contract.DataObjects.AutoOverclockingPageData()
                {
                    ECoreFreq = monitoringData.ECoreFreq,
                    ECoreMonitorAvailabilityReturnCode = monitoringData.ECoreMonitorAvailabilityReturnCode,
                    PCoreFreq = monitoringData.PCoreFreq,
                    PCoreMonitorAvailabilityReturnCode = monitoringData.PCoreMonitorAvailabilityReturnCode,
                    CpuUtilization = monitoringData.CpuUtilization,
                    CpuUtilMonitorAvailabilityReturnCode = monitoringData.CpuUtilMonitorAvailabilityReturnCode,
                    PackageTDP = monitoringData.PackageTDP,
                    PackageTDPMonitorAvailabilityReturnCode = monitoringData.PackageTDPMonitorAvailabilityReturnCode,
                    PackageTemp = monitoringData.PackageTemp,
                    PackageTempMonitorAvailabilityReturnCode = monitoringData.PackageTempMonitorAvailabilityReturnCode,
                    MonitoringLibErrorCodelist = monitoringData.ErrorCodes,
                };

                 // Runs after the copy, so if it throws, the monitoring values already copied are
                 // still returned with the failure code added.
                 data.IsIsoOn = _speedOptimizer.IsIsoOn();
            }
            catch(Exception e)
            {
                _logger.LogInformation(e,"DataCollector : Error while fetching page data");
                // The failure code goes into whichever list data holds at that moment, next to any
                // codes the monitoring layer already reported.
                data.MonitoringLibErrorCodelist.Add((int)OverclockingXtuSdkWrapper.Enum.LibErrorCodes.MONITORING_LIB_CALLS_FAILED);
            }

            return data;

        }

        /// <summary>
        /// None of the four COM calls is inside a try, so an exception from any of them reaches the
        /// caller and no partial object is returned.
        /// </summary>
        public SystemServiceInfo GetSystemServiceInfo()
        {
            SystemServiceInfo systemServiceInfo = new SystemServiceInfo();
            string ipfResult = _comInterface.GetInstalledIpfVersion(out var ipfErrorCode);
            systemServiceInfo.IpfVersion = ipfErrorCode == 0 ? ipfResult : null;

            string xtuResult = _comInterface.GetXTUVersion(out var xtuErrorCode);
            systemServiceInfo.XTUVersion = xtuErrorCode == 0 ? xtuResult : null;

            bool biosResult = _comInterface.GetBiosUPVEnabled(out var biosErrorCode);
            systemServiceInfo.BiosUPVEnabled = biosErrorCode == 0 ? biosResult : null;

            string hwSKU = _comInterface.GetHWSKU(out var hwErrorCode);
            systemServiceInfo.HWSKU = hwErrorCode == 0 ? hwSKU : null;

            return systemServiceInfo;
        }
    }
}
