/*
 * Declares the lifecycle contract for overclocking. It covers turning automatic overclocking on
 * and off, checking platform compatibility, and suspend, resume and shutdown handling. The
 * polling, benchmark and service-monitoring operations take an IEventDispatcher to publish
 * through. Integer settings are read by name with a fallback default and written back with a
 * success flag.
 */
using Intel.IntelConnect.IPC.Events.Service;
using Overclocking.Plugin.Contract.DataObjects;

namespace Overclocking.Plugin
{
    public interface IOverclockingLifeCycleManager
    {
        /// <summary>
        /// Entry point for Auto-Overclocking flow
        /// </summary>
        AutoOverclockingResult TurnOnAutomaticOverclocking();
        AutoOverclockingResult TurnOffAutomaticOverclocking();
        PlatformCompatibility VerifyPlatformCompatibility();
        bool StopPolling();
        void StartPolling(IEventDispatcher eventDispatcher);
        void GetBenchmarkData(IEventDispatcher eventDispatcher);
        void UnsubscribeFromBenchmarkEvent();
        void StartXtuSvcMonitoring(IEventDispatcher eventDispatcher);
        void StopXtuSvcMonitoring();
        void SuspendResumeXTU(bool isSuspend);
        int GetSettingValue(string settingName, int defaultValue);
        bool AddUpdateSetting(string settingName, int settingValue);
        void ProcessAlwaysOnOverclocking();
        void TurnOffOverclockingOnShutdown();     // For WMI Shutdown event
    }
}
