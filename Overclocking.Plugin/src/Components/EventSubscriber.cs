/*
 * Registers this plugin with the XTU SDK wrapper for broadcast events, benchmark events and two
 * kinds of COM events. The two broadcast methods return the interface's own success flag. The two
 * COM methods pass in the injected event handler and return true whenever the call finishes
 * without throwing. Every method logs exceptions and turns them into false, so callers only ever
 * see a bool. No state changes between calls, and no order among the four is enforced here.
 */
using Microsoft.Extensions.Logging;
using Overclocking.Plugin.Utilities;
using OverclockingXtuSdkWrapper.Enum;
using ComThread = Microsoft.VisualStudio.Threading;

namespace Overclocking.Plugin.Components
{
    public class EventSubscriber
    {
        private readonly OverclockingXtuSdkWrapper.IOverclockingComInterface _ocComInterface;
        private readonly ILogger<EventSubscriber> _logger;
        /// <summary>
        /// Handler passed to both COM registrations; it can be null, which each COM method checks
        /// before calling the interface.
        /// </summary>
        private readonly OverclockingXtuSdkWrapper.IOverclockingCOMEventHandler _iOverclockingCOMEventHandler;

        public EventSubscriber(ILogger<EventSubscriber> logger, 
            OverclockingXtuSdkWrapper.IOverclockingComInterface ocComInterface,
            OverclockingXtuSdkWrapper.IOverclockingCOMEventHandler iOverclockingCOMEventHandler) 
        {
            _ocComInterface = ocComInterface;
            _logger = logger;
            _iOverclockingCOMEventHandler = iOverclockingCOMEventHandler;
        }

        /// <summary>
        /// Sets to XTU Event subscriber 
        /// </summary>
        /// <returns></returns>
        public bool RegisterToXTUEvents()
        {
            //The call to RegisterToXTUEventBroadcast() returns whether or not it was able to successfully register for the desired events.
            _logger.LogInformation("EventSubscriber : Attempting to register to XTU events");
            // Any exception from the wrapper is caught below and reported as false, the same
            // result as a refused registration.
            try
            {
                // The result mirrors the wrapper's return value directly: false becomes a logged
                // failure and true a logged success.
                if (!_ocComInterface.RegisterToXTUEventBroadcast())
                {
                    _logger.LogInformation("EventSubscriber : Failed to register to XTU events");
                    return false;
                }
                else 
                {
                    _logger.LogInformation("EventSubscriber : XTU event registration success");
                    return true;
                }
                    
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"EventSubscriber : Exception occured while registering to XTU Events - {ex}");
                return false;
            }
        }

        /// <summary>
        /// Set Benchmarking Event Registration
        /// </summary>
        /// <returns></returns>
        public bool RegisterToXTUBenchmarkEvents()
        {
            _logger.LogInformation("EventSubscriber : Attempting to register to XTU BM events");
            // Same pattern as RegisterToXTUEvents: the wrapper's flag is returned as is, and
            // exceptions become false.
            try
            {
                // The call to RegisterToXTUBenchmarkEvents() returns whether or not it was able to successfully register for the desired events.
                if (!_ocComInterface.RegisterToXTUBenchmarkEvents())
                {
                    _logger.LogInformation("EventSubscriber : Failed to register to XTU BM events");
                    return false;
                }
                else
                {
                    _logger.LogInformation("EventSubscriber : Benchmark SDK event registration success");
                    return true;
                }
                    
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"EventSubscriber : Exception occured while registering to XTU BM Events - {ex}");
                return false;
            }
        }

        /// <summary>
        /// Register to Overclock COM events
        /// </summary>
        public bool RegisterToOverclockingCOMEvents()
        {
            {
                try
                {
                    // Checked first so a missing handler fails with a clear log entry instead of
                    // handing null to the COM interface.
                    if (_iOverclockingCOMEventHandler == null)
                    {
                        _logger.LogError("EventSubscriber : IOverclockingCOMEventHandler is null - could not subscribe to COM events");
                        return false;
                    }

                    // This call returns nothing, so success means only that it did not throw.
                    _ocComInterface.RegisterToXTUCOMEvents(_iOverclockingCOMEventHandler);
                    _logger.LogInformation("EventSubscriber : Registered successfully to COM Events");
                    return true;

                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "EventSubscriber : Exception when registering for COM events");
                    return false;
                }
            }
        }

        /// <summary>
        /// Register to Benchmarking COM events
        /// </summary>
        public bool RegisterToBenchmarkingCOMEvents()
        {

            try
            {
                // Same null guard as the general COM registration, since both share the one
                // handler.
                if (_iOverclockingCOMEventHandler == null)
                {
                    _logger.LogError("EventSubscriber : IOverclockingCOMEventHandler is null - could not subscribe to Benchmarking COM events");
                    return false;
                }

                // Only the BenchmarkResult_COM event type is requested; other benchmark event
                // types are not registered by this method.
                _ocComInterface.RegisterToXTUBenchmarkCOMEvents(_iOverclockingCOMEventHandler, EventType.BenchmarkResult_COM);
                _logger.LogInformation($"EventSubscriber : Registered successfully to Benchmarking COM Event : {EventType.BenchmarkResult_COM}");
                return true;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"EventSubscriber : Exception when registering for Benchmarking COM events - {ex}");
                return false;
            }
        }
        

    }
}
