/*
 * Wraps the SDK's hardware monitor: it starts and stops the monitor on demand and turns raw sensor
 * readings into an OverclockingMonitorValues for display. StartMonitoring and StopMonitoring each
 * read the current state first, act only if needed, and then answer with a second state read
 * rather than trusting the start or stop call. GetPageMonitorValues relies on StartMonitoring, so
 * reading values also switches the monitor on. It reports failures through ErrorCodes instead of
 * throwing.
 */
using Microsoft.Extensions.Logging;
using Overclocking.Plugin.DataObject;
using OverclockingXtuSdkWrapper;

namespace Overclocking.Plugin.Components
{
    public class Monitoring
    {
        private readonly IOverclockingComInterface _ocComInterface;
        private readonly ILogger<Monitoring> _logger;

        public Monitoring(ILogger<Monitoring> logger, IOverclockingComInterface ocComInterface)
        {
            _ocComInterface = ocComInterface;
            _logger = logger;
        }

        /// <summary>
        /// Start Monitoring
        /// </summary>
        public void Start()
        {
            _logger.LogInformation("Monitoring started");
        }

        /// <summary>
        /// Stop monitoring
        /// </summary>
        public bool StopMonitoring()
        {
            // This first state query sits outside the try, so an exception from it reaches the
            // caller instead of becoming false.
            bool isMonitoring = _ocComInterface.MonitorIsRunning();
            try
            {
                if (isMonitoring)
                {
                    isMonitoring = _ocComInterface.StopMonitoring();
                    _logger.LogInformation("Monitoring : Attempting to stop monitoring");
                }
                //As a temporary fix giving a different call again as monitor always returns false at the first call
                return !_ocComInterface.MonitorIsRunning();
            }
            catch (Exception e)
            {
                _logger.LogError($"Monitoring : Exception occured while stopping monitoring -  {e} ");
                return false;
            }
        }

        /// <summary>
        /// Start monitoring
        /// </summary>
        public bool StartMonitoring()
        {
            // Start is issued only when the monitor reads as stopped, and the return value of
            // StartMonitoring is ignored; the answer is the state read taken afterwards.
            bool isMonitoring = _ocComInterface.MonitorIsRunning();
            try
            {
                if (!isMonitoring)
                {
                    _ocComInterface.StartMonitoring();
                    _logger.LogInformation("Monitoring : Attempting to start monitoring");
                }
                //As a temporary fix giving a different call again as monitor always returns false at the first call
                return _ocComInterface.MonitorIsRunning();
            }
            catch (Exception e)
            {
                _logger.LogError($"Monitoring : Exception occured while starting monitoring -  {e} ");
                return false;
            }
        }


        /// <summary>
        /// Query platform monitoring capabilities
        /// </summary>
        public bool IsMonitorRunning()
        {
            // This is a plain query with no exception handling; Initializer uses it to decide
            // whether a successful SDK start still counts as success.
            return _ocComInterface.MonitorIsRunning();
        }


        /// <summary>
        /// Retrieve monitoring values to be displayed on the page
        /// </summary>
        public OverclockingMonitorValues GetPageMonitorValues()
        {
            OverclockingMonitorValues values = new OverclockingMonitorValues();
            try
            {
                // if monitoring is not running turn monitoring on.
                if (StartMonitoring())
                {
                    // Each getter returns -1 when it has no reading, and that -1 becomes null
                    // below. The out value is a per-sensor availability code, copied unchanged
                    // even when the reading is missing. For example, a package temperature of -1
                    // with code c yields PackageTemp null and
                    // PackageTempMonitorAvailabilityReturnCode c.
                    var eCoreFreq = _ocComInterface.GetMaxECoreFreq(out var eCoreAC);
                    var pCoreFreq = _ocComInterface.GetMaxPCoreFreq(out var pCoreAC);
                    var cpuUtil = _ocComInterface.GetCPUUtilization(out var cpuUtilAC);
                    var packageTemp = _ocComInterface.GetPackageTemp(out var packageTempAC);
                    var packageTDP = _ocComInterface.GetPackageTDP(out var packageTDPAC);

                    values.PCoreFreq = (pCoreFreq != -1) ? pCoreFreq : null;
                    values.PCoreMonitorAvailabilityReturnCode = pCoreAC;
                    values.ECoreFreq = (eCoreFreq != -1) ? eCoreFreq : null;
                    values.ECoreMonitorAvailabilityReturnCode = eCoreAC;
                    values.CpuUtilization = (cpuUtil != -1) ? cpuUtil : null;
                    values.CpuUtilMonitorAvailabilityReturnCode = cpuUtilAC;
                    values.PackageTemp = (packageTemp != -1) ? packageTemp : null;
                    values.PackageTempMonitorAvailabilityReturnCode = packageTempAC;
                    values.PackageTDP = (packageTDP != -1) ? packageTDP : null;
                    values.PackageTDPMonitorAvailabilityReturnCode = packageTDPAC;

                    return values;
                }
                else //unable to start monitor
                {
                    // ErrorCodes 0 marks that monitoring could not be started; every reading stays
                    // at its default.
                    values.ErrorCodes = [0];
                    return values;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception occured while getting monitor values - {e}");
                // ErrorCodes 1 marks an exception, including one raised by the state query that
                // StartMonitoring makes outside its own try, so a caller can tell this case apart
                // from code 0.
                values.ErrorCodes = [1];
                return values;
            }
        }
    }
}
