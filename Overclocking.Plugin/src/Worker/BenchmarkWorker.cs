/*
 * Turns a finished benchmark result into an outgoing event. StartListentingtoBenchMark stores a
 * dispatcher and the last-run time. SetBenchmarkEventAsync later either dispatches the score or
 * cancels the event, then unregisters from the benchmark COM events. StopListentingtoBenchMark
 * clears the dispatcher, and so does a failed dispatch, so later results are only logged as a
 * warning.
 */
using Intel.IntelConnect.IPC.Events.Service;
using Microsoft.Extensions.Logging;
using Overclocking.Contract.Messages;
using Overclocking.Plugin.Contract.DataObjects;
using Overclocking.Plugin.Contract.Messages.Constants;

namespace Overclocking.Plugin.Worker
{
    public class BenchmarkWorker
    {
        private readonly ILogger<BenchmarkWorker> _logger;

        /// <summary>
        /// Copied into every BenchmarkData sent by SetBenchmarkEventAsync; only
        /// StartListentingtoBenchMark changes it.
        /// </summary>
        private DateTime _lastrun;

        private OverclockingXtuSdkWrapper.IOverclockingComInterface _comInterface;

        private IEventDispatcher? _eventDispatcher = null;

        public BenchmarkWorker(ILogger<BenchmarkWorker> logger, OverclockingXtuSdkWrapper.IOverclockingComInterface comInterface)
        {
            _logger = logger;
            _comInterface = comInterface;
        }
        public void StartListentingtoBenchMark(IEventDispatcher eventDispatcher, DateTime lastRun)
        {
            _logger.LogInformation("BenchmarkWorker :Starting to listen to Benchmark run");
            _eventDispatcher = eventDispatcher;
            _lastrun= lastRun;
        }

        public void StopListentingtoBenchMark()
              => _eventDispatcher = null;

        public async Task SetBenchmarkEventAsync(decimal score, int benchmarkStatus)
        {
            // Reads the field once, so a concurrent StopListentingtoBenchMark cannot null it
            // between the check and the dispatch.
            var eventDispatcher = _eventDispatcher;
            if (eventDispatcher == null)
            {
                _logger.LogWarning("BenchmarkWorker : Event not registered by the user");
            }
            else
            {
                var benchMarkData = new BenchmarkData { score = score, LastRun = _lastrun };
                _logger.LogInformation($"BenchmarkWorker : Benchmark Status - {benchmarkStatus}");
                if (benchmarkStatus == (int)BenchMarkStatus.Passed)
                {
                    _logger.LogInformation($"BenchmarkWorker : Score : {score}, LastRun : {_lastrun}");
                    var success = await eventDispatcher.DispatchEventAsync(new BenchmarkEventMessage(benchMarkData));
                    // A false return clears the dispatcher, so the next result takes the warning
                    // branch instead of dispatching.
                    if (!success)
                        _eventDispatcher = null;
                }
                else
                {
                    var statusString = Enum.GetName(typeof(BenchMarkStatus), benchmarkStatus);
                    // Enum.GetName returns null for a value with no BenchMarkStatus member, and
                    // that value is then reported as "Unknown Status".
                    var status = !string.IsNullOrEmpty(statusString) ? statusString : "Unknown Status";
                    _logger.LogInformation("BenchmarkWorker : Benchmark Status : " +status);
                    await eventDispatcher.CancelEventAsync("Overclocking.Plugin.BenchmarkingEvent", status, benchmarkStatus);
                }
            }
            // Runs on every call that does not throw, including when no dispatcher is registered.
            _comInterface.UnRegisterFromXTUBenchmarkCOMEvents();
            _logger.LogInformation("BenchmarkWorker : Unregistered from XTU BM COM event");
        }
    }
}
