/*
 * Answers event registration requests by mapping topic names to calls on the overclocking life
 * cycle manager. StartEventsAsync walks every topic the client sent and starts polling, benchmark
 * data or XTU service monitoring with the given dispatcher. StopEventsAsync walks the topics and
 * calls the matching stop or unsubscribe. Unknown topics are logged and skipped without stopping
 * the loop. Neither method awaits anything: both return a completed task once the manager calls
 * return, and exceptions from those calls are not caught here.
 */
using Intel.IntelConnect.IPC.Attributes;
using Intel.IntelConnect.IPC.Events.Service;
using Intel.IntelConnect.IPC.Executer;
using Intel.IntelConnect.IPC.v1.Executer;
using Microsoft.Extensions.Logging;

namespace Overclocking.Plugin.Executers
{
    /// <summary>
    /// Sample show how to use <see cref="RegisterEventExecuter{TEventExecuter}"/> base class
    /// </summary>
    [Executer("Overclocking.Plugin.RegisterEvent")]
    public class EventRequestExecuter : RegisterEventExecuter<EventRequestExecuter>, IRequestExecuter
    {
        /// <summary>
        /// Separate from the base class Logger; used only for the unknown-topic messages.
        /// </summary>
        private ILogger<EventRequestExecuter> _logger;

        /// <summary>
        /// Overclocking life cycle manager
        /// </summary>
        private readonly IOverclockingLifeCycleManager _overclockingLifeCycleManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventRequestExecuter"/>
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="cts">Token used to indicate a cancellation.</param>
        /// <param name="overclockingLifeCycleManager">Overclocking life cycle manager</param>
        public EventRequestExecuter(ILogger<EventRequestExecuter> logger, CancellationTokenSource cts, IOverclockingLifeCycleManager overclockingLifeCycleManager) : base(logger, cts)
        {
            _logger = logger;
            _overclockingLifeCycleManager = overclockingLifeCycleManager;
        }

        /// <summary>
        /// Starts the events submission, overriden the <see cref="RegisterEventExecuter{IEventExecuterWithLogger}.StartEventsAsync(IEnumerable{string}, IEventDispatcher)"/> method
        /// </summary>
        /// <param name="topics">Event topics send by the client.</param>
        /// <param name="eventDispatcher">Event dispatcher.</param>
        /// <returns>Task.</returns>
        
        protected override Task StartEventsAsync(IEnumerable<string> topics, IEventDispatcher eventDispatcher)
        {
            Logger.LogInformation("StartEvents ....");
            // Topics are matched by exact, case-sensitive string comparison; an empty list does
            // nothing, and a repeated topic triggers its call again.
            foreach (var topic in topics)
            switch (topic)
            {
                case "Overclocking.Plugin.OverclockingDataEvent":
                    {
                        // Paired with StopPolling in StopEventsAsync; the dispatcher is only
                        // supplied here at start.
                        _overclockingLifeCycleManager.StartPolling(eventDispatcher);
                        break;
                    }
                case "Overclocking.Plugin.BenchmarkingEvent":
                    {
                        // Paired with UnsubscribeFromBenchmarkEvent in StopEventsAsync.
                        _overclockingLifeCycleManager.GetBenchmarkData(eventDispatcher);
                        break;
                    }
                case "Overclocking.Plugin.XtuServiceMonitoringEvent":
                    {
                        // Paired with StopXtuSvcMonitoring in StopEventsAsync.
                        _overclockingLifeCycleManager.StartXtuSvcMonitoring(eventDispatcher);
                        break;
                    }
                default:
                    {
                        // The topic name itself is not logged, so an unknown topic shows only this
                        // generic message.
                        _logger.LogInformation("Undefined Topic Name");
                        break;
                    }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the events, overriden the <see cref="RegisterEventExecuter{IEventExecuterWithLogger}.StopEventsAsync(IEnumerable{string})"/> method.
        /// </summary>
        /// <param name="topics">Event topics.</param>
        /// <returns>Task.</returns>
        
        protected override Task StopEventsAsync(IEnumerable<string> topics)
        {
            // No dispatcher is supplied when stopping, so each stop call is chosen by topic name
            // alone, using the same strings as StartEventsAsync.
            foreach (var topic in topics)
            switch (topic)
            {
                case "Overclocking.Plugin.OverclockingDataEvent":
                    {
                        _overclockingLifeCycleManager.StopPolling();
                        break;
                    }
                case "Overclocking.Plugin.BenchmarkingEvent":
                    {
                        _overclockingLifeCycleManager.UnsubscribeFromBenchmarkEvent();
                        break;
                    }
                case "Overclocking.Plugin.XtuServiceMonitoringEvent":
                    {
                        _overclockingLifeCycleManager.StopXtuSvcMonitoring();
                        break;
                    }
                default:
                    {
                        // Unmatched topics are skipped here as in StartEventsAsync; the remaining
                        // topics are still stopped.
                        _logger.LogInformation("Undefined Topic Name");
                        break;
                    }
            }
            return Task.CompletedTask;
        }
    }
}
