/*
 * Coordinates the overclocking plugin's lifecycle: SDK initialization, platform eligibility, event
 * registration, automatic overclocking at startup and shutdown, polling, monitoring, benchmarks
 * and registry settings. Most entry points go through InitializeAndCheckIsoEligibility, which
 * initializes the SDK through Initializer and evaluates PlatformEligibilityChecker once, keeping
 * the verdict in a static PlatformCompatibility and an instance flag until an initialization
 * fails. Turning speed optimizer on or off is delegated to SpeedOptimizerStatePersistenceWorker,
 * and startup and shutdown outcomes are written to the registry as numeric status codes.
 * VerifyPlatformCompatibility, ProcessAlwaysOnOverclocking and TurnOffOverclockingOnShutdown catch
 * and log every exception; the other public methods let exceptions from their collaborators
 * propagate.
 */
using Intel.IntelConnect.IPC.Events.Service;
using Microsoft.Extensions.Logging;
using Overclocking.Plugin.Components;
using Overclocking.Plugin.Contract.DataObjects;
using Overclocking.Plugin.DataObject;
using Overclocking.Plugin.Utilities;
using Overclocking.Plugin.Worker;
using OverclockingXtuSdkWrapper;
using OverclockingXtuSdkWrapper.Enum;
using System;
using System.Collections.Generic;

namespace Overclocking.Plugin
{
    /// <summary>
    /// Manages the lifecycle of overclocking suite
    /// </summary>
    internal class OverclockingLifeCycleManager : IOverclockingLifeCycleManager
    {
        /// <summary>
        /// Initializer.
        /// </summary>
        private readonly Initializer _initializer;

        /// <summary>
        /// SpeedOptimizer.
        /// </summary>
        private readonly SpeedOptimizer _speedOptimizer;

        /// <summary>
        /// OverclockingComInterface.
        /// </summary>
        private readonly IOverclockingComInterface _comInterface;

        /// <summary>
        /// Monitoring.
        /// </summary>
        private readonly Monitoring _monitoring;

        /// <summary>
        /// The polling task which polls the XTU SDK.
        /// </summary>
        private readonly PollingWorker _pollingWorker;

        /// <summary>
        /// BenchmarkWorker.
        /// </summary>
        private readonly BenchmarkWorker _benchmarkWorker;

        /// <summary>
        /// RegistryUtil.
        /// </summary>
        private readonly RegistryUtil _regUtil;

        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ILogger<OverclockingLifeCycleManager> _logger;

        /// <summary>
        /// DataCollector.
        /// </summary>
        private readonly DataCollector _dataCollector;

        /// <summary>
        /// XtuServiceMonitorWorker.
        /// </summary>
        private readonly XtuServiceMonitorWorker _xtuSvcMonitor;

        /// <summary>
        /// EventSubscriber.
        /// </summary>
        private readonly EventSubscriber _eventSubscriber;

        /// <summary>
        /// SpeedOptimizerStatePersistenceWorker.
        /// </summary>
        private readonly SpeedOptimizerStatePersistenceWorker _isoStatePersistenceWorker;

        /// <summary>
        /// PlatformEligibilityChecker.
        /// </summary>
        private readonly PlatformEligibilityChecker _platformEligibilityChecker;

        //true when system compatibility is checked
        private bool _isSystemCompatibilityChecked;

        /// <summary>
        /// PlatformCompatibility properties to identify
        /// capability of system running the plugin.
        /// </summary>
        private static PlatformCompatibility platformCompatibility;

        /// <summary>
        /// Initializes OverclockingLifeCycleManager.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="initializer"></param>
        /// <param name="speedOptimizer"></param>
        /// <param name="monitoring"></param>
        /// <param name="comInterface"></param>
        /// <param name="pollingWorker"></param>
        /// <param name="benchmarkWorker"></param>
        /// <param name="regUtil"></param>
        /// <param name="dataCollector"></param>
        /// <param name="xtuSvcMonitor"></param>
        /// <param name="eventSubscriber"></param>
        /// <param name="isoStatePersistenceWorker"></param>
        /// <param name="platformEligibilityChecker"></param>
        public OverclockingLifeCycleManager(ILogger<OverclockingLifeCycleManager> logger, Initializer initializer,
            SpeedOptimizer speedOptimizer, Monitoring monitoring, IOverclockingComInterface comInterface, PollingWorker pollingWorker,
            BenchmarkWorker benchmarkWorker, RegistryUtil regUtil, DataCollector dataCollector,
            XtuServiceMonitorWorker xtuSvcMonitor, EventSubscriber eventSubscriber, SpeedOptimizerStatePersistenceWorker isoStatePersistenceWorker, PlatformEligibilityChecker platformEligibilityChecker)
        {
            _initializer = initializer;
            _speedOptimizer = speedOptimizer;
            _comInterface = comInterface;
            _monitoring = monitoring;
            _pollingWorker = pollingWorker;
            _benchmarkWorker = benchmarkWorker;
            _regUtil = regUtil;
            _logger = logger;
            _dataCollector = dataCollector;
            _xtuSvcMonitor = xtuSvcMonitor;
            _eventSubscriber = eventSubscriber;
            _isoStatePersistenceWorker = isoStatePersistenceWorker;
            _platformEligibilityChecker = platformEligibilityChecker;
            // Starts unchecked so that the first successful initialization runs the full
            // eligibility evaluation in InitializeAndCheckIsoEligibility.
            _isSystemCompatibilityChecked = false;
        }

        /// <summary>
        /// Initializes the plugin
        /// </summary>
        /// <returns></returns>
        private InitializerResult Initialize()
        {
            // Wraps Initializer.Initialize so an exception is logged and replaced by a
            // default-constructed InitializerResult instead of propagating into the eligibility
            // check.
            try
            {
                return _initializer.Initialize();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "OCLCM - exception while Initializing and registering to XTU events");
                return new InitializerResult();
            }
        }

        /// <summary>
        /// Initializes Overclocking SDK and assess the eligibility of the platform.
        /// </summary>
        /// <returns></returns>
        private PlatformCompatibility InitializeAndCheckIsoEligibility()
        {
            try
            {
                // A fresh list on every call; it replaces the cached list only when the
                // eligibility evaluation below actually runs.
                List<IsoSystemCompatibilityFlags>
                    systemCompatibilityFlags = new List<IsoSystemCompatibilityFlags>();
                InitializerResult result = Initialize();

                // The PlatformCompatibility field is static, so it is created once with the
                // processor name read at that moment, and the same object is then shared by every
                // instance and updated in place on later calls.
                platformCompatibility ??= new PlatformCompatibility(false, _platformEligibilityChecker.ProcessorName);

                // A failed initialization overwrites the cached verdict with the initializer's own
                // flags, marks the system incompatible and clears the checked flag, so the next
                // successful initialization evaluates eligibility again from scratch.
                if (!result.IsSuccess)
                {
                    platformCompatibility.List = result.SystemCompatibilityFlags;
                    platformCompatibility.IsSystemCompatible = false;
                    _isSystemCompatibilityChecked = false;
                    return
                        platformCompatibility;
                }

                // After one successful evaluation, later successful initializations skip this
                // block and return the cached verdict without rereading the eligibility checker's
                // support properties.
                if (!_isSystemCompatibilityChecked)
                {
                    platformCompatibility.IsSystemCompatible = true;
                    // Incompatible when OC support, unlock or turbo boost is false, or when speed
                    // optimizer is unsupported. Example: supported, unlocked, turbo off and speed
                    // optimizer supported gives !(true && true && false) = true, so the system is
                    // marked incompatible with the single IsOverclockingSupported flag.
                    if (
                        !(_platformEligibilityChecker.IsPlatformOCSupported && _platformEligibilityChecker.SystemUnlocked
                        && _platformEligibilityChecker.IsTurboBoostTechnologyEnabled)
                        || !_platformEligibilityChecker.IsIsoSupported)
                    {
                        platformCompatibility.IsSystemCompatible = false;
                        systemCompatibilityFlags.Add(IsoSystemCompatibilityFlags.IsOverclockingSupported);
                    }
                    // Set even when the verdict is incompatible, so an ineligible platform is not
                    // re-evaluated until an initialization fails.
                    _isSystemCompatibilityChecked = true;
                    platformCompatibility.List = systemCompatibilityFlags;
                }

                // Logs whatever issue flags the cached object holds on a successful
                // initialization; a null or empty list logs nothing.
                if (platformCompatibility.List != null && platformCompatibility.List.Count > 0)
                    _logger.LogInformation("OCLCM - Compatibility issue List [Initialize succeeded] - " + String.Join(", ", platformCompatibility.List));

                // These eligibility values are logged on every successful call, including calls
                // that reuse the cached verdict.
                _logger.LogInformation($"OCLCM : SystemUnlocked = {_platformEligibilityChecker.SystemUnlocked}, " +
                    $"TurboBoostTechenabled = {_platformEligibilityChecker.IsTurboBoostTechnologyEnabled}, " +
                    $"NumTurboBins = {_platformEligibilityChecker.NumOfBins}, " +
                    $"IsPlatformOCSupported = {_platformEligibilityChecker.IsPlatformOCSupported}");

                return platformCompatibility;
            }
            catch (Exception ex)
            {
                // Any exception yields a new incompatible result with an empty processor name
                // rather than the cached object.
                _logger.LogError(ex, "OCLCM - exception while Initializing and checking ISO eligibility");
                return new PlatformCompatibility(false, string.Empty);
            }
        }

        /// <summary>
        /// Verifies if Overclocking is supported by base and PSMI+ if enabled.
        /// </summary>
        /// <returns></returns>
        public PlatformCompatibility VerifyPlatformCompatibility()
        {
            try
            {
                // Runs initialization and the cached-or-fresh eligibility check on every call.
                PlatformCompatibility overclockingSupportIssueList = InitializeAndCheckIsoEligibility();
                if (overclockingSupportIssueList.IsSystemCompatible)
                {
                    // Event registration happens only for a compatible system, and it is requested
                    // again on each call that finds the system compatible.
                    _eventSubscriber.RegisterToOverclockingCOMEvents();
                    _eventSubscriber.RegisterToXTUEvents();
                }
                else
                {
                    //required for UI
                    List<IsoSystemCompatibilityFlags> IssueCodes = overclockingSupportIssueList.List;
                    // A list whose only entry is NoFlags is emptied, so the caller sees no issue
                    // codes in that case.
                    if (IssueCodes != null && IssueCodes.Count == 1 && IssueCodes[0] == IsoSystemCompatibilityFlags.NoFlags)
                        IssueCodes.Clear();

                    //collect data for UI
                    SystemServiceInfo systemServiceInfo = _dataCollector.GetSystemServiceInfo();
                    // Version and BIOS UPV details are filled in only on the incompatible path; a
                    // compatible result carries none of them.
                    overclockingSupportIssueList.IPFVersion = systemServiceInfo.IpfVersion;
                    overclockingSupportIssueList.XTUVersion = systemServiceInfo.XTUVersion;
                    overclockingSupportIssueList.IsUPVEnabled = systemServiceInfo.BiosUPVEnabled;
                }

                return overclockingSupportIssueList;
            }
            catch (Exception ex)
            {
                // Exceptions from event registration or data collection also end here and give an
                // incompatible result with an empty processor name.
                _logger.LogError(ex, "OCLCM - exception in VerifyPlatformCompatibility");
                return new PlatformCompatibility(false, string.Empty);
            }
        }

        /// <summary>
        /// Turns On Automatic Overclocking
        /// </summary>
        /// <returns></returns>
        public AutoOverclockingResult TurnOnAutomaticOverclocking()
        {
            // Delegates entirely to the persistence worker; no eligibility check is made here, so
            // ProcessAlwaysOnOverclocking checks eligibility before calling it.
            return _isoStatePersistenceWorker.TurnONSpeedOptimizer();
        }

        /// <summary>
        /// Turns Off Automatic Overclocking
        /// </summary>
        /// <returns></returns>
        public AutoOverclockingResult TurnOffAutomaticOverclocking()
        {
            // Delegates to the persistence worker with no eligibility check;
            // TurnOffOverclockingOnShutdown checks eligibility first.
            return _isoStatePersistenceWorker.TurnOffSpeedOptimizer();
        }

        /// <summary>
        /// Starts polling XTU SDK.
        /// </summary>
        public void StartPolling(IEventDispatcher eventDispatcher)
        {
            // Hands the dispatcher to the polling worker; StopPolling is the counterpart that
            // stops it.
            _pollingWorker.StartPolling(eventDispatcher);
        }

        /// <summary>
        /// Stops polling XTU SDK.
        /// </summary>
        /// <returns></returns>
        public bool StopPolling()
        {
            // Stays false unless initialization succeeds and both the polling worker and XTU
            // monitoring report that they stopped.
            bool result = false;
            // Calls Initializer directly rather than the private wrapper, so an initialization
            // exception reaches the caller; if initialization reports failure nothing is stopped
            // and false is returned.
            InitializerResult initializationResult = _initializer.Initialize();
            if (initializationResult.IsSuccess)
            {
                if (_pollingWorker.StopPolling())
                {
                    _logger.LogInformation("OCLCM : Polling Worker cancellation request successful");
                    // Monitoring is asked to stop only after polling has stopped; when the polling
                    // worker refuses, monitoring is left running.
                    if (_monitoring.StopMonitoring())
                    {
                        _logger.LogInformation("OCLCM : Polling Worker and XTU monitoring both stopped");
                        result = true;
                    }
                    else
                    {
                        _logger.LogWarning("OCLCM : XTU monitoring did not stop, polling worker stopped");
                    }
                }
                else
                {
                    _logger.LogWarning("OCLCM : polling worker did not stop");
                }
            }
            return result;
        }

        /// <summary>
        /// Starts monitoring XTU Service.
        /// </summary>
        public void StartXtuSvcMonitoring(IEventDispatcher eventDispatcher)
        {
            // Starts the XTU service monitor with the given dispatcher, independently of SDK
            // polling.
            _xtuSvcMonitor.StartMonitoring(eventDispatcher);
        }

        /// <summary>
        /// Stops Monitoring XTU service.
        /// </summary>
        public void StopXtuSvcMonitoring()
        {
            // Stops only the XTU service monitor; polling is stopped separately through
            // StopPolling.
            _xtuSvcMonitor.StopMonitoring();
        }

        /// <summary>
        /// Gets the value of the setting stored in Registry.
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public int GetSettingValue(string settingName, int defaultValue)
        {
            // Same key as AddUpdateSetting, so values written there are read back here;
            // defaultValue is passed to RegistryUtil as the fallback.
            string registryPath = "SYSTEM\\CurrentControlSet\\Services\\Intel Network Helper Service\\Parameters";

            return _regUtil.GetRegistryValueInt(registryPath, settingName, defaultValue);
        }

        /// <summary>
        /// Saves the updated setting into Registry.
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        /// <returns></returns>
        public bool AddUpdateSetting(string settingName, int settingValue)
        {
            string registryPath = "SYSTEM\\CurrentControlSet\\Services\\Intel Network Helper Service\\Parameters";
            // Writes to the same key GetSettingValue reads; the returned flag comes straight from
            // RegistryUtil.
            return _regUtil.SetRegistryValue(registryPath, settingName, settingValue);
        }

        /// <summary>
        /// Turns On Overclocking During system startup if always On is set in the Registry.
        /// </summary>
        public void ProcessAlwaysOnOverclocking()
        {
            try
            {
                _logger.LogInformation("OCLCM : Turning On Overclocking based on Always ON setting");
                // -1 as the default lets a missing value be told apart from an explicit 0.
                int alwaysOnSetting = GetSettingValue("ISOAlwaysOn", -1);
                // Only exactly 1 counts as on; -1, 0 and any other stored number all log false.
                bool alwaysOnValue = alwaysOnSetting == 1;
                _logger.LogInformation("OCLCM : AlwaysONSetting: " + $"{alwaysOnValue}");

                // Values other than -1, 0 and 1 fall into default and are ignored without any
                // further logging or registry write.
                switch (alwaysOnSetting)
                {
                    case -1:
                        _logger.LogInformation("OCLCM : Always ON was never set. No further processing needed");
                        break;
                    case 0:
                        _logger.LogInformation("OCLCM : Always ON is set to false. No further processing needed");
                        break;
                    case 1:
                        {
                            _logger.LogInformation("OCLCM : Turning On Overclocking based on Always ON setting");

                            // Eligibility must pass before IsIsoOn is queried or the optimizer is
                            // turned on.
                            PlatformCompatibility compatibility = InitializeAndCheckIsoEligibility();

                            if (compatibility.IsSystemCompatible)
                            {
                                bool isISOOn = _speedOptimizer.IsIsoOn();
                                _logger.LogInformation("OCLCM : " + $"ISO Status ON: {isISOOn}");

                                // OCStautsAtLastStartup records the outcome: 1 when turned on now,
                                // 0 when turning on failed or the system is ineligible, 2 when it
                                // was already on.
                                if (!isISOOn)
                                {
                                    AutoOverclockingResult ocStatus = TurnOnAutomaticOverclocking();
                                    // Both the initialization and the turn-on operation must
                                    // report success for 1 to be recorded; either failure records
                                    // 0.
                                    if (ocStatus.IsInitSuccess && ocStatus.IsCurrentOCOperationSuccess) //OC turned ON
                                    {
                                        AddUpdateSetting("OCStautsAtLastStartup", 1);
                                        _logger.LogInformation("OCLCM : Auto overclocking started successfully");
                                        return;
                                    }
                                    else
                                    {
                                        AddUpdateSetting("OCStautsAtLastStartup", 0);
                                        _logger.LogWarning("OCLCM : Auto overclocking did not start successfully");
                                    }
                                }
                                else
                                {
                                    AddUpdateSetting("OCStautsAtLastStartup", 2);
                                    _logger.LogInformation("OCLCM : Killer ISO is already ON");
                                }

                            }
                            else
                            {
                                _logger.LogWarning("OCLCM : Overclocking did not turn on as system is not eligible for overclocking");
                                AddUpdateSetting("OCStautsAtLastStartup", 0);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception in this path, including from registry writes, is logged and not
                // rethrown, so plugin start continues.
                _logger.LogError(ex, "OCLCM : Error while trying to turn on Overclocking during start up");
            }
        }

        /// <summary>
        /// Turns off Overclocking during shutdown event.
        /// </summary>
        public void TurnOffOverclockingOnShutdown()
        {
            try
            {
                _logger.LogInformation("OCLCM : Attempting to turn Off Overclocking");

                // Same eligibility gate as startup; an ineligible system is recorded as 0 without
                // querying speed optimizer state.
                PlatformCompatibility compatibility = InitializeAndCheckIsoEligibility();

                if (compatibility.IsSystemCompatible)
                {
                    bool isISOOn = _speedOptimizer.IsIsoOn();
                    _logger.LogInformation("OCLCM : " + $"ISO Status ON: {isISOOn}");

                    // OCStautsAtLastShutdown uses the startup codes: 1 when turned off now, 0 when
                    // turning off failed or the system is ineligible, 2 when it was already off.
                    if (isISOOn)
                    {
                        AutoOverclockingResult ocStatus = TurnOffAutomaticOverclocking();
                        // Both initialization and the turn-off operation must report success for 1
                        // to be recorded.
                        if (ocStatus.IsInitSuccess && ocStatus.IsCurrentOCOperationSuccess)
                        {
                            AddUpdateSetting("OCStautsAtLastShutdown", 1);
                            _logger.LogInformation("OCLCM : Auto overclocking stopped successfully");
                            return;
                        }
                        else
                        {
                            AddUpdateSetting("OCStautsAtLastShutdown", 0);
                            _logger.LogWarning("OCLCM : Auto overclocking did not start successfully");
                        }
                    }
                    else
                    {
                        AddUpdateSetting("OCStautsAtLastShutdown", 2);
                        _logger.LogInformation("OCLCM : Killer ISO is already OFF");
                    }

                }
                else
                {
                    _logger.LogWarning("OCLCM : Overclocking did not turn off as system is not eligible for overclocking");
                    AddUpdateSetting("OCStautsAtLastShutdown", 0);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so PluginSetup.Stop still returns true
                // after calling this.
                _logger.LogError(ex, "OCLCM : Error while trying to turn on Overclocking during shut down");
            }
        }

        /// <summary>
        /// Starts the benchmark operation.
        /// </summary>
        /// <param name="eventDispatcher"></param>
        public void GetBenchmarkData(IEventDispatcher eventDispatcher)
        {
            // Both SDKs are initialized on every call, even when the first fails, and the
            // benchmark runs only if both succeed.
            InitializerResult initializerResult = _initializer.Initialize();
            var result = _initializer.InitializeBenchmarkSDK();
            if (result && initializerResult.IsSuccess)
            {
                // Only the XTU benchmark registration result gates the run; the COM benchmark
                // registration result is not checked.
                var isSubscribed = _eventSubscriber.RegisterToXTUBenchmarkEvents();
                _eventSubscriber.RegisterToBenchmarkingCOMEvents();
                if (isSubscribed)
                {
                    // Listening starts, with the current time as reference, before RunBenchmark
                    // triggers the run, so the listener is already in place when results arrive.
                    _benchmarkWorker.StartListentingtoBenchMark(eventDispatcher, DateTime.Now);
                    _comInterface.RunBenchmark();
                    _logger.LogInformation("OCLCM : Running Benchmark...");
                }
                else
                    _logger.LogWarning("OCLCM : Unable to register to Benchmarking events");
            }
            else
            {
                // When both initializations fail only the benchmark SDK reason is logged, because
                // it is tested first.
                string reason = !result ? "Unable to initialize Benchmark SDK" :
                    !initializerResult.IsSuccess ? "Unable to initialize Overclocking SDK" : string.Empty;
                _logger.LogWarning("OCLCM : " + reason);
            }
        }

        /// <summary>
        /// Unsubscribes from the XTU benchmark event.
        /// </summary>
        public void UnsubscribeFromBenchmarkEvent()
        {
            // Stops the listening that GetBenchmarkData started; the benchmark registrations made
            // there are not undone here.
            _benchmarkWorker.StopListentingtoBenchMark();
        }

        /// <summary>
        /// Simulates XTU state.
        /// </summary>
        /// <param name="isSuspend"></param>

        public void SuspendResumeXTU(bool isSuspend)
        {
            // Passes isSuspend straight to the COM interface's TriggerXTUComEvent; nothing else in
            // this class changes.
            _comInterface.TriggerXTUComEvent(isSuspend);
        }
    }
}
