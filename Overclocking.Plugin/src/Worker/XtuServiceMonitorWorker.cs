/*
 * Watches whether the process named XtuService is running by sampling
 * IQueryService.IsProcessRunning every 2000 ms on a background task. It dispatches
 * XtuServiceMonitoringEventMessage(false) when it sees a change from running to stopped.
 * StartMonitoring(IEventDispatcher) stores the dispatcher and starts the loop; StopMonitoring
 * cancels it, after which the loop sends a cancel event. IsXTUSvcRunning exposes the latest
 * sample.
 */
using Intel.IntelConnect.IPC.Events.Service;
using Microsoft.Extensions.Logging;
using Overclocking.Contract.Messages;
using Overclocking.Plugin.Components;
using System;
using System.Threading.Tasks;

namespace Overclocking.Plugin.Worker
{
    public class XtuServiceMonitorWorker
    {
        private readonly ILogger<XtuServiceMonitorWorker> _logger;

        private string serviceName;
        private int checkInterval;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private Task? _monitoringTask;
        private IQueryService _queryService;
        /// <summary>
        /// Starts false, so a service that is already stopped when monitoring begins produces no
        /// event; it must first be seen running.
        /// </summary>
        private bool _isPreviousServiceStatusOn;
        private bool _isCurrentServiceStatusOn;

        private IEventDispatcher? _eventDispatcher=null;

        public XtuServiceMonitorWorker(ILogger<XtuServiceMonitorWorker> logger,IQueryService queryService)
        {
            _logger = logger;
            serviceName = "XtuService";
            checkInterval = 2000;
            _monitoringTask = null;
            _queryService = queryService;
        }

        /// <summary>
        /// Value of the last sample; false until the loop's first check.
        /// </summary>
        public bool IsXTUSvcRunning
        {
            get { return _isCurrentServiceStatusOn; }            
        }

        /// <summary>
        /// Returns false only if starting the task throws synchronously; errors inside the loop are
        /// caught there and never reach this catch.
        /// </summary>
        public bool StartMonitoring(IEventDispatcher eventDispatcher)
        {
            _eventDispatcher = eventDispatcher;
            try
            {
                StartMonitoring();
                return true;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "XtuServiceMonitorWorker : Xtu Service Monitor could not be started successfully");
                return false;
            }
        }

        public void StartMonitoring()
        {
            // Copied to a local that the loop captures, so later changes to the field, including
            // StopMonitoring setting it to null, do not affect a running loop.
            var eventDispatcher = _eventDispatcher;
            if (eventDispatcher == null)
            {
                _logger.LogWarning("XtuServiceMonitorWorker : Event not registered by the user");
            }
            else
            {
                // A fresh source for each start; StopMonitoring cancels whichever source is
                // current.
                _cancellationTokenSource = new CancellationTokenSource();
                _monitoringTask = Task.Run(async () =>
                {
                    try
                    {
                        _logger.LogInformation("XtuServiceMonitorWorker : Starting Service Monitor Worker loop");

                        bool isFirstTime = true;

                        while (!_cancellationTokenSource.IsCancellationRequested)
                        {
                            _isCurrentServiceStatusOn = _queryService.IsProcessRunning(serviceName);

                            if(isFirstTime)
                            {
                                _logger.LogInformation($"XtuServiceMonitorWorker : XtuServiceStatus On = {_isCurrentServiceStatusOn}");
                                isFirstTime = false;
                            }

                            // Edge detection: for samples on, on, off, one event is dispatched at
                            // the third; further off samples send nothing until the service has
                            // been seen on again.
                            bool isFirstStopAfterStart = !_isCurrentServiceStatusOn && _isPreviousServiceStatusOn;

                            if (_isCurrentServiceStatusOn && !_isPreviousServiceStatusOn)
                                _logger.LogInformation($"XtuServiceMonitorWorker : XTU Svc started - Service Status = {_isCurrentServiceStatusOn}");

                            if (isFirstStopAfterStart)
                            {
                                _logger.LogWarning($"XtuServiceMonitorWorker : XTU Svc stopped - Service Status = {_isCurrentServiceStatusOn}");
                                var success = await eventDispatcher.DispatchEventAsync(new XtuServiceMonitoringEventMessage(false));

                                // A failed dispatch means no client received the event, so the
                                // loop breaks and goes on to the final cancel event.
                                if (!success)
                                {
                                    _logger.LogWarning("XtuServiceMonitorWorker : DispatchEvent stop - no Clients");
                                    break;
                                }
                            }

                            _isPreviousServiceStatusOn = _isCurrentServiceStatusOn;

                            // A cancel during this delay throws TaskCanceledException, which is
                            // handled below.
                            await Task.Delay(checkInterval, _cancellationTokenSource.Token);
                        }

                        _logger.LogInformation("PollingWorker : Quit monitoring loop");
                    }
                    catch (TaskCanceledException)
                    {
                        _logger.LogInformation("XtuServiceMonitorWorker : XTU Service Monitoring task was canceled");
                    }
                    catch (InvalidOperationException ex)
                    {
                        _logger.LogError(ex, $"XtuServiceMonitorWorker Error: Service '{serviceName}' not found.");  
                    }
                    catch (Exception ex)                   
                    {
                        _logger.LogError(ex, "XtuServiceMonitorWorker :Exception while monitoring");   
                    }

                    _logger.LogInformation("XtuServiceMonitorWorker : XTU Service monitoring stopped.");
                    // Sent however the loop ends, including after caught exceptions, using the
                    // captured dispatcher.
                    await eventDispatcher.CancelEventAsync("Overclocking.Plugin.XtuServiceMonitoringEvent", "Xtu Service monitor Terminated",0);
                });
            }
        }

        /// <summary>
        /// Clears the dispatcher first, then cancels; returns true unless Cancel throws.
        /// </summary>
        public bool StopMonitoring()
        {
            _eventDispatcher = null;
            try
            {
                _logger.LogInformation("XtuServiceMonitoringWorker : Stopping Monitoring XTU service status");
                _cancellationTokenSource.Cancel();
                return true;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "XtuServiceMonitorWorker : XTU Service monitoring stopped.");
                return false;
            }
        }
    }
}
