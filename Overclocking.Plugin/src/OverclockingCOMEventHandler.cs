/*
 * Reacts to XTU sleep, wake and benchmark-completed callbacks by setting the polling worker's hold
 * flag and handing work to the speed optimizer persistence worker or the benchmark worker. On wake
 * the hold flag is cleared and the speed optimizer state is persisted on the thread pool. On sleep
 * the flag is set and the state is saved inline before the callback returns. Benchmark results go
 * to the benchmark worker without being awaited, so every callback returns quickly to its COM
 * caller.
 */
using Microsoft.Extensions.Logging;
using Overclocking.Plugin.Worker;
using OverclockingXtuSdkWrapper;
using System;
using System.Threading.Tasks;
using Overclocking.Plugin.Utilities;

namespace Overclocking.Plugin
{
    /// <summary>
    ///  OverclockingCOMEventHandler.
    /// </summary>
    public class OverclockingCOMEventHandler : IOverclockingCOMEventHandler
    {
        private readonly PollingWorker _pollingWorker;

        private readonly ILogger<OverclockingCOMEventHandler> _logger;

        private readonly BenchmarkWorker _benchmarkWorker;

        private SpeedOptimizerStatePersistenceWorker _soPersistenceWorker;

        /// <summary>
        /// Initializes a new instance of the OverclockingCOMEventHandler class.
        /// </summary>
        /// <param name="pollingWorker"></param>
        /// <param name="logger"></param>
        /// <param name="benchmarkWorker"></param>
        /// <param name="soPersistenceWorker"></param>
        public OverclockingCOMEventHandler(PollingWorker pollingWorker,
            ILogger<OverclockingCOMEventHandler> logger, BenchmarkWorker benchmarkWorker, SpeedOptimizerStatePersistenceWorker soPersistenceWorker)
        {
            _pollingWorker = pollingWorker;
            _logger = logger;
            _benchmarkWorker = benchmarkWorker;
            _soPersistenceWorker = soPersistenceWorker;
        }

        /// <summary>
        /// Handles XTU Awake event.
        /// </summary>
        public void OnComXtuAwake()
        {
            _pollingWorker.PlacePollingOnHold = false;
            _logger.LogInformation("COMEventHandler : Property set to resume polling");
            // Started on the thread pool and not awaited, so the wake callback returns at once and
            // any exception from PersistSpeedOptimizerState is not observed here.
            Task.Run(_soPersistenceWorker.PersistSpeedOptimizerState); 
        }

        /// <summary>
        ///  Handles XTU Sleep event.
        /// </summary>
        public void OnComXtuSleep()
        {
            _pollingWorker.PlacePollingOnHold = true;
            _logger.LogInformation("COMEventHandler : Property set to suspend polling");
            try
            {
                // Saved inline rather than on the thread pool, so the state is written before the
                // sleep callback returns; a failure is logged and not rethrown to the COM caller.
                _soPersistenceWorker.SaveSpeedOptimizerState();
                _logger.LogInformation("COMEventHandler : Saved ISO State On Sleep");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "COMEventHandler : Error while Saving ISO State on Sleep");
            }
        }

        /// <summary>
        /// Handles benchmark run event. 
        /// </summary>
        /// <param name="score"></param>
        /// <param name="benchmarkstatus"></param>
        public void OnBenchmarkRunEvent(decimal score, int benchmarkstatus)
        {
            _logger.LogInformation(
                "COMEventHandler : Benchmark completed event handler");
            // The async lambda's task is discarded, so an exception from SetBenchmarkEventAsync
            // stays inside that task and never reaches the COM caller.
            Task.Run(async () =>
            {
                await _benchmarkWorker.SetBenchmarkEventAsync(score,benchmarkstatus);
            });
        }
    }
}
