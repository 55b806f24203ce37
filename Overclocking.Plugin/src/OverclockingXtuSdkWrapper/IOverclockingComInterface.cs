using OverclockingXtuSdkWrapper.Enum;
using System.Runtime.InteropServices;

namespace OverclockingXtuSdkWrapper
{
    [ComVisible(true)]
    [Guid("8BBD7E0A-0597-4F46-8B7F-2FDB4AF92610")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IOverclockingComInterface
    {
        /// <summary>
        /// Initializes the Overclocking SDK.
        /// </summary>
        /// <returns>Returns bool result as 'true' to indicate if SDK intialization was successful and 'false' if failed.</returns>
        bool InitializeSDK();

        /// <summary>
        /// Initializes the Benchmark component of XTU SDK. This must be called before any Benchmark specific APIs
        /// </summary>
        /// <returns>Boolean result as 'true' to indicate if benchmark SDK intialization was successful and 'false' if failed.</returns>
        bool InitializeBenchmarkSDK();

        /// <summary>
        /// Initializes the XTU Event Broadcast component
        /// </summary>
        /// <returns>Boolean result as 'true' to indicate if initialization was successful and 'false' if failed.</returns>
        bool RegisterToXTUEventBroadcast();

        /// <summary>
        /// Register for XTU COM event callback
        /// </summary>
        /// <param name="eventHandler">Event handler passed as an input parameter in COM proxy marshalled format</param>
        /// <returns>Boolean result as 'true' to indicate if callback registration was successful and 'false' if failed.</returns>
        bool RegisterToXTUCOMEvents(IOverclockingCOMEventHandler eventHandler);

        /// <summary>
        /// Subscribes to XTU eventing framework.
        /// </summary>
        /// <returns>Boolean result as 'true' to indicate subscription to benchmark broadcast event was successful and 'false' if failed.</returns>
        bool RegisterToXTUBenchmarkEvents();

        /// <summary>
        /// Register for XTU Benchmark COM event callback
        /// </summary>
        /// <param name="eventHandler">Event handler passed as an input parameter in COM proxy marshalled format</param>
        /// <param name="eventType">Event for which callback registration is required</param>
        /// <returns>Boolean result as 'true' to indicate if callback registration was successful and 'false' if failed.</returns>
        bool RegisterToXTUBenchmarkCOMEvents(IOverclockingCOMEventHandler eventHandler, EventType eventType);

        /// <summary>
        /// Unregister from XTU Benchmark COM event callback
        /// </summary>
        /// <returns>Boolean result as 'true' to indicate if callback registration was successful and 'false' if failed.</returns>
        bool UnRegisterFromXTUBenchmarkCOMEvents();

        /// <summary>
        /// Function to enable Overclocking OS work arounds
        /// </summary>
        /// <returns>0 for process initiated successfully, -1 for process start failure, -2 for invalid process</returns>
        int EnableISO();

        /// <summary>
        /// Function to disable Overclocking OS work arounds
        /// </summary>
        /// <returns>0 for process initiated successfully, -1 for process start failure, -2 for invalid process</returns>
        int DisableISO();

        /// <summary>
        /// Checks if work around is in ON or OFF state
        /// </summary>
        /// <returns>-1 if ISO process has not been completed</returns>
        int GetISOStatus();

        /// <summary>
        /// Returns if ISO is supported
        /// </summary>
        bool IsISOSupported();

        /// <summary>
        /// Get ISO compatibility flags if any.
        /// </summary>
        /// <returns>IsoSystemCompatibilityFlags</returns>
        IsoSystemCompatibilityFlags GetSystemCompatibilityFlags();

        /// <summary>
        /// Starts monitoring XTU
        /// </summary>
        /// <returns>Boolean result</returns>
        bool StartMonitoring();

        /// <summary>
        /// Stops monitoring XTU
        /// </summary>
        /// <returns>Boolean result</returns>
        bool StopMonitoring();

        /// <summary>
        /// Checks if monitoring is running
        /// </summary>
        /// <returns>Boolean result</returns>
        bool MonitorIsRunning();

        /// <summary>
        /// Gets maximum achievable P-Core frequency
        /// </summary>
        /// <param name="MonitorUnavailable">Reports if monitoring is available</param>
        /// <returns>Maximum P-Core frequency</returns>
        decimal GetMaxPCoreFreq(out int MonitorUnavailable);

        /// <summary>
        /// Gets maximum achievable E-Core frequency
        /// </summary>
        /// <param name="MonitorUnavailable">Reports if monitoring is available</param>
        /// <returns>Maximum E-Core frequency</returns>
        decimal GetMaxECoreFreq(out int MonitorUnavailable);

        /// <summary>
        /// Gets CPU package temperature
        /// </summary>
        /// <param name="MonitorUnavailable">Reports if monitoring is available</param>
        /// <returns>CPU package temperature</returns>
        decimal GetPackageTemp(out int MonitorUnavailable);

        /// <summary>
        /// Gets CPU package TDP watts
        /// </summary>
        /// <param name="MonitorUnavailable">Reports if monitoring is available</param>
        /// <returns>CPU package TDP watts</returns>
        decimal GetPackageTDP(out int MonitorUnavailable);

        /// <summary>
        /// Gets CPU utilization
        /// </summary>
        /// <param name="MonitorUnavailable">Reports if monitoring is available</param>
        /// <returns>CPU utilization</returns>
        decimal GetCPUUtilization(out int MonitorUnavailable);

        /// <summary>
        /// Checks if ISO is on
        /// </summary>
        /// <returns>Boolean result</returns>
        bool IsIsoOn();

        /// <summary>
        /// Checks if ISO is off
        /// </summary>
        /// <returns>Boolean result</returns>
        bool IsIsoOff();

        /// <summary>
        /// Gets installed IPF version
        /// </summary>
        /// <param name="IsGetSuccess">Reports if IPF version is obtained successfully</param>
        /// <returns>Installed IPF version</returns>
        string GetInstalledIpfVersion(out int IsGetSuccess);

        /// <summary>
        /// Gets XTU version
        /// </summary>
        /// <param name="IsGetSuccess">Reports if version is obtained successfully</param>
        /// <returns>XTU version</returns>
        string GetXTUVersion(out int IsGetSuccess);

        /// <summary>
        /// Checks if overcklocking feature enabled in BIOS
        /// </summary>
        /// <param name="IsGetSuccess">Reports if status is obtained successfully</param>
        /// <returns>Boolean result</returns>
        bool GetBiosUPVEnabled(out int IsGetSuccess);

        /// <summary>
        /// Gets hardware SKU type
        /// </summary>
        /// <param name="IsGetSuccess">Reports if hardware SKU type obtained successfully</param>
        /// <returns>Hardware SKU type</returns>
        string GetHWSKU(out int IsGetSuccess);

        /// <summary>
        /// Checks platform compatibility
        /// </summary>
        bool PlatformCompatibilityCheck();

        /// <summary>
        /// Gets list of platform compatibility issues if any
        /// </summary>
        string[] GetListPlatformCompatibilityIssues();

        /// <summary>
        /// Runs a default overclocking benchmark for evaluation of overclocking result and performance on selected settings.
        /// </summary>        
        void RunBenchmark();

        /// <summary>
        /// Triggers resume/suspend XTU COM event
        /// </summary>
        void TriggerXTUComEvent(bool isSuspended);

        /// <summary>
        /// Checks if overclocking is supported
        /// </summary>
        /// <returns>Boolean result</returns>
        bool IsOverclockSupported();

        /// <summary>
        /// Checks if system is unlocked
        /// </summary>
        /// <returns>Boolean result</returns>
        bool IsSystemUnlocked();

        /// <summary>
        /// Checks if Intel Turbo Boost technology is enabled
        /// </summary>
        /// <returns>Boolean result</returns>
        bool IsTurboBoostTechnologyEnabled();

        /// <summary>
        /// Gets allowed number of overclocking turbo bins
        /// </summary>
        /// <returns>Allowed number of overclocking turbo bins</returns>
        int NumAllowedOCTurboBins();
    }
}
