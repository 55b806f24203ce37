/*
 * Runs a background loop that repeatedly initializes, samples overclocking page data and
 * dispatches it as OverclockingEventMessage. The loop ends when no client receives the data, when
 * StopPolling cancels it, or when a stop condition ends it with a cancel event. Each pass calls
 * Initializer.Initialize and Monitoring.IsMonitorRunning, builds the data through
 * GetAutoOCPageData, then waits the registry-configured interval. PlacePollingOnHold gates the
 * loop through a static reset event, so a hold set on any instance pauses the loops of all
 * instances after their current delay. StopMonitoringFromPollingWorker runs when the page data
 * reports ISO off, before the last dispatch.
 */
using Intel.IntelConnect.IPC.Events.Service;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Threading;
using Overclocking.Contract.Messages;
using Overclocking.Plugin.Components;
using Overclocking.Plugin.Contract.DataObjects;
using Overclocking.Plugin.DataObject;
using Overclocking.Plugin.Utilities;
using Constants = Overclocking.Plugin.Contract.Messages.Constants;

namespace Overclocking.Plugin.Worker
{
    public class PollingWorker
    {
        /// <summary>
        /// Static, like _pollingSuspendEvent, so the hold state is shared by all PollingWorker
        /// instances.
        /// </summary>
        private static bool _isSuspendPolling = false;

        /// <summary>
        /// Starts set, so a new loop runs without waiting; the loop awaits it after each delay, so
        /// Reset pauses polling and Set resumes it.
        /// </summary>
        private static readonly AsyncManualResetEvent _pollingSuspendEvent =
                            new AsyncManualResetEvent(initialState: true);
        private readonly ILogger<PollingWorker> _logger;

        private readonly DataCollector _dataCollector;

        private readonly Monitoring _monitoring;

        private readonly RegistryUtil _regUtil;

        private readonly Initializer _initializer;

        /// <summary>
        /// Replaced by each StartPolling call; the loop reads this field at every check rather than
        /// a captured copy, so it follows whichever source the latest StartPolling created.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public PollingWorker(ILogger<PollingWorker> logger, DataCollector dataCollector, Monitoring monitoring, RegistryUtil regUtil, Initializer initializer)
        {
            _logger = logger;
            _dataCollector = dataCollector;
            _monitoring = monitoring;
            _regUtil = regUtil;
            _initializer = initializer;
        }

        public bool PlacePollingOnHold
        {
            get => _isSuspendPolling;
            set
            {
                _isSuspendPolling = value;
                if (_isSuspendPolling)
                {
                    _pollingSuspendEvent.Reset(); // Signal polling to pause
                    _logger.LogInformation("PollingWorker : Signaling Polling to wait");
                }
                else
                {
                    _pollingSuspendEvent.Set(); // Signal polling to continue
                    _logger.LogInformation("PollingWorker : Signaling Polling to continue");
                }
            }
        }

        public void Start()
        {
            _logger.LogInformation("PollingWorker started");
        }

        public void StartPolling(IEventDispatcher eventDispatcher)
        {
            int? pollingStatus;
            var initializerResult = new InitializerResult();
            bool isMonitorRunning = false;
            _logger.LogInformation("StartPolling");
            int pollingDurationMs = 10000;
            int retryCount = 0;
            _cancellationTokenSource = new CancellationTokenSource();
            // Fire-and-forget: StartPolling returns at once and the loop's task is discarded, so
            // callers learn of its end only through the cancel events it sends.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Overrides the 10000 ms default with the KillerISOPollingInterval registry
                    // value; the default is passed as the fallback.
                    pollingDurationMs = _regUtil.GetRegistryValueInt("SYSTEM\\CurrentControlSet\\Services\\Intel Network Helper Service\\Parameters", "KillerISOPollingInterval", pollingDurationMs);
                    _logger.LogInformation($"Polling Duration - {pollingDurationMs}");

                    do
                    {
                        initializerResult = _initializer.Initialize();
                        isMonitorRunning = _monitoring.IsMonitorRunning();
                        _logger.LogInformation("Polling Worker : DispatchEvent");
                        // A failed initialization ends the loop with an InitFailed cancel; the
                        // return leaves the lambda, so the "Polling Terminated" cancel at the end
                        // is not also sent.
                        if (!initializerResult.IsSuccess)
                        {
                            pollingStatus = (int)Constants.PollingStatus.InitFailed;
                            await eventDispatcher.CancelEventAsync("Overclocking.Plugin.OverclockingDataEvent", "Init failed", pollingStatus.Value);
                            _logger.LogInformation($"Polling Worker : Event cancelled with Polling status {pollingStatus}");
                            return;
                        }
                        // Counts consecutive passes in which the monitor is not running. Passes 1
                        // to 3 still dispatch data; on the 4th, retryCount becomes 4, the
                        // XTUServiceStopped cancel is sent and the loop returns. Any pass with the
                        // monitor running resets the count to 0.
                        if (initializerResult.IsSuccess && !isMonitorRunning)
                        { 
                            retryCount++;
                            if (retryCount > 3)
                            {
                                await eventDispatcher.CancelEventAsync("Overclocking.Plugin.OverclockingDataEvent", "Polling Is switched Off as XTU service is Stopped", (int)Constants.PollingStatus.XTUServiceStopped);
                                return;
                            }
                        }
                        else
                            retryCount = 0;
                        var autoOverclockingPageData = GetAutoOCPageData(initializerResult);
                        autoOverclockingPageData.PollingStatus = (int)Constants.PollingStatus.Successfull;
                        // When ISO is off, the worker stops monitoring, sends this last sample
                        // with status ISOOff, cancels the event with that status and returns
                        // without the final "Polling Terminated" cancel.
                        if (!autoOverclockingPageData.IsIsoOn)
                        {
                            autoOverclockingPageData.PollingStatus = (int)Constants.PollingStatus.ISOOff;
                            if (initializerResult.IsSuccess)
                                autoOverclockingPageData.IsStopMonitoringSuccess = StopMonitoringFromPollingWorker();
                            await eventDispatcher.DispatchEventAsync(new OverclockingEventMessage(autoOverclockingPageData));
                            _logger.LogInformation($"Polling Worker : PcoreFreq - {autoOverclockingPageData.PCoreFreq}, ECoreFreq - {autoOverclockingPageData.ECoreFreq}, PackageTDP - {autoOverclockingPageData.PackageTDP}, PackageTemp - {autoOverclockingPageData.PackageTemp}, cpuUtilization - {autoOverclockingPageData.CpuUtilization}");
                            await eventDispatcher.CancelEventAsync("Overclocking.Plugin.OverclockingDataEvent", "ISO Is Off", autoOverclockingPageData.PollingStatus.Value);
                            _logger.LogInformation($"Polling Worker : Event cancelled with Polling status {autoOverclockingPageData.PollingStatus}");
                            return;
                        }
                        var success = await eventDispatcher.DispatchEventAsync(new OverclockingEventMessage(autoOverclockingPageData));
                        _logger.LogInformation($"PcoreFreq - {autoOverclockingPageData.PCoreFreq}, ECoreFreq - {autoOverclockingPageData.ECoreFreq}, PackageTDP - {autoOverclockingPageData.PackageTDP}, PackageTemp - {autoOverclockingPageData.PackageTemp}, cpuUtilization - {autoOverclockingPageData.CpuUtilization}");
                        // No client received the data: break leaves the loop, so the final
                        // "Polling Terminated" cancel still runs.
                        if (!success)
                        {
                            _logger.LogWarning("Polling Worker : DispatchEvent stop - no Clients");
                            break;
                        }

                        if (_cancellationTokenSource.IsCancellationRequested)
                        {
                            _logger.LogInformation("PollingWorker : Polling cancellation requested");
                            break;
                        }
                        // Cancellation during the delay throws TaskCanceledException, which is
                        // handled below and also ends in the final cancel event.
                        await Task.Delay(pollingDurationMs, _cancellationTokenSource.Token);
                        if (!_pollingSuspendEvent.IsSet)
                            _logger.LogInformation("PollingWorker : Suspend event activated");
                        else
                            _logger.LogInformation("PollingWorker : Suspend event not activated");
                        // Passes straight through unless PlacePollingOnHold is true; the token
                        // lets StopPolling end a loop that is on hold.
                        await _pollingSuspendEvent.WaitAsync(_cancellationTokenSource.Token);
                    } while (!_cancellationTokenSource.IsCancellationRequested);
                    _logger.LogInformation("PollingWorker : Quit polling loop");
                }
                catch (TaskCanceledException)
                {
                    _logger.LogInformation("Polling task was canceld");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Exception while polling - {ex}");
                }
                // Reached after a break, a normal loop exit or a caught exception, but not after
                // the returns above.
                await eventDispatcher.CancelEventAsync("Overclocking.Plugin.OverclockingDataEvent", "Polling Terminated", 1);
            });
        }

        /// <summary>
        /// Always returns true; it only requests cancellation, and the loop stops at its next
        /// check, delay or wait.
        /// </summary>
        public bool StopPolling()
        {
            _cancellationTokenSource.Cancel();
            _logger.LogInformation("PollingWorker : Stop Polling - Cancel token");
            return true;
        }

        /// <summary>
        /// Fetches data from DataCollector only when initialization succeeded; otherwise it returns
        /// an empty object carrying the compatibility flags. In StartPolling it is only reached
        /// after a successful Initialize.
        /// </summary>
        public AutoOverclockingPageData GetAutoOCPageData(InitializerResult initializerResult)
        {
            var autoOverclockingPageData = new AutoOverclockingPageData();
            try
            {
                if (initializerResult.IsSuccess)
                {
                    autoOverclockingPageData = _dataCollector.GetPageData();
                    autoOverclockingPageData.IsInitSuccess = true;
                }
                else
                {
                    autoOverclockingPageData.IsInitSuccess = false;
                    autoOverclockingPageData.SystemCompatibilityFlagsList = initializerResult.SystemCompatibilityFlags;
                }
            }
            catch (Exception ex)
            {
                // If GetPageData throws, the fresh object created above is returned, marked with
                // the init outcome, the compatibility flags and the PollingWorker error code.
                _logger.LogError(ex, "Error while fetching ISO data");
                autoOverclockingPageData.IsInitSuccess = initializerResult.IsSuccess;
                autoOverclockingPageData.SystemCompatibilityFlagsList = initializerResult.SystemCompatibilityFlags;
                autoOverclockingPageData.MonitoringLibErrorCodelist.Add((int)Constants.MonitoringLibErrorType.PollingWorker);
            }
            return autoOverclockingPageData;
        }

        public bool StopMonitoringFromPollingWorker()
        {
            // Returns the result of Monitoring.StopMonitoring and adds only a log line; the value
            // becomes IsStopMonitoringSuccess in the ISO-off sample.
            if (_monitoring.StopMonitoring())
            {
                _logger.LogInformation("Polling Worker : XTU monitoring stopped");
                return true;
            }
            else
            {
                _logger.LogWarning("XTU monitoring did not stop");
                return false;
            }
        }
    }
}
