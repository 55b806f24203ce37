using Intel.IntelConnect.FenriTro;
using Intel.IntelConnect.IpcLibraryBase.v1.Transport;
using Intel.IntelConnect.IPC.Events.Service;
using Intel.IntelConnect.IPC.Sdk.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Intel.IntelConnect.WinServiceUtils.Monitor
{
    using Intel.IntelConnect.IPC.CommonTypes;

    public interface IMonitor
    {
        void StartMonitor();
        void StopMonitor();
    }
    public interface IStatefulMonitor : IMonitor
    {
        void PublishCurrentState();
    }

    /// <summary>
    /// Caches the most recent state and publishes it only when it changes. The state is fetched
    /// again when a client connects and dropped when a client disconnects.
    /// </summary>
    public abstract class StatefulMonitorBase<TState, TEventHeader>
        : IStatefulMonitor
        where TEventHeader : EventMessageHeader
    {
        private readonly ILogger _logger;
        private readonly IChannelEventDispatcher _eventDispatcher;

        /// <summary>
        /// A cached state is marked by _hasState, not by a null check, so a default TState can
        /// still be a real state.
        /// </summary>
        private bool _hasState;
        protected bool HasState => _hasState;

        /// <summary>
        /// Most recent state. Derived classes can read this.
        /// </summary>
        protected TState CurrentState { get; private set; }

        protected StatefulMonitorBase(
            ILogger logger,
            IChannelEventDispatcher eventDispatcher,
            ISDKClientChannelConnector connector)
        {
            _logger = logger;
            _eventDispatcher = eventDispatcher;

            // Common OnConnect/Disconnect flows
            connector.OnConnect += (_) =>
            {
                _logger.LogInformation("OnConnect - updating latest state");
                // Fire and forget, because the handler is synchronous; the Safe wrapper logs
                // failures so none go unobserved.
                _ = FetchLatestStateSafeAsync();
            };

            connector.OnDisconnect += () =>
            {
                _logger.LogInformation("OnDisconnect - clearing current state");
                // Clearing the state means the next state that arrives is published, even if it
                // equals the one seen before the disconnect.
                ClearState();
            };
        }

        /// <summary>
        /// Start monitoring:
        /// - Derived class registers listener (RegisterEvent)
        /// - Then we call FetchLatestStateAsync once
        /// </summary>
        public void StartMonitor()
        {
            _logger.LogInformation("StartMonitor");
            // Returns at once; registration and the first fetch run in the background and only log
            // their failures.
            _ = RegisterAndLoadAsync();
        }

        /// <summary>
        /// Stop monitoring and clear cached state.
        /// </summary>
        public void StopMonitor()
        {
            _logger.LogInformation("StopMonitor");
            UnregisterEvent();
            ClearState();
        }

        /// <summary>
        /// Publish the current state using CreateEventMessage.
        /// Derived class can call this if needed.
        /// </summary>
        public virtual void PublishCurrentState()
        {
            // Nothing is sent before the first state arrives, or after a disconnect or a stop.
            if (!_hasState)
            {
                _logger.LogDebug("PublishCurrentState - no current state to publish");
                return;
            }

            _logger.LogInformation("Publishing current state");

            try
            {
                // The dispatch is not awaited; a faulted task is logged by the continuation, and a
                // false result is not checked.
                _ = _eventDispatcher.DispatchEventAsync(
                    CreateEventMessage(CurrentState)).ContinueWith(task => _logger.LogError(task.Exception, "DispatchEventAsync failed"), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DispatchEventAsync failed");
            }
        }

        // -------------------- Protected helpers for derived classes --------------------

        /// <summary>
        /// Called by derived class when a new state arrives from OnEvent.
        /// This caches, checks change, and publishes if needed.
        /// </summary>
        protected void OnStateChanged(TState newState)
        {
            _logger.LogDebug("Received new state");

            // The first state is always published; later states are published only when HasChanged
            // reports a change.
            if (_hasState && !HasChanged(CurrentState, newState))
            {
                _logger.LogDebug("No change - skipping publish");
                return;
            }

            CurrentState = newState;
            _hasState = true;

            PublishCurrentState();
        }

        /// <summary>
        /// Default change detection. Derived class can override if needed.
        /// </summary>
        protected virtual bool HasChanged(TState current, TState incoming)
        {
            // A null cached state makes this throw. Reference types without their own Equals
            // compare by identity, so every new instance counts as changed.
            return !current!.Equals(incoming);
        }

        /// <summary>
        /// Derived class must define how to convert state -> event message.
        /// </summary>
        protected virtual TEventHeader CreateEventMessage(TState state)
        {
            // This is virtual rather than abstract, so monitors that never publish need not
            // override it. Without an override, publishing throws inside PublishCurrentState,
            // where the exception is caught and logged.
            throw new NotImplementedException("CreateEventMessage must be overridden when used.");
        }

        private void ClearState()
        {
            CurrentState = default!;
            _hasState = false;
        }

        private async Task RegisterAndLoadAsync()
        {
            try
            {
                _logger.LogDebug("Registering for events");
                // Registration comes before the fetch, so a change that occurs while the fetch
                // runs is still delivered as an event.
                RegisterEvent();

                // The Safe wrapper catches fetch errors, so the success message below is logged
                // even after a failed fetch.
                await FetchLatestStateSafeAsync();

                _logger.LogInformation("Events registered and initial state loaded");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "RegisterAndLoadAsync failed");
            }
        }

        private async Task FetchLatestStateSafeAsync()
        {
            try
            {
                await FetchLatestStateAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "FetchLatestStateAsync failed");
            }
        }

        // -------------- Abstract hooks for concrete implementation --------------------

        /// <summary>
        /// Register event listener. Called from StartMonitor/RegisterAndLoadAsync.
        /// </summary>
        protected abstract void RegisterEvent();

        /// <summary>
        /// Unregister event listener. Called from StopMonitor.
        /// </summary>
        protected abstract void UnregisterEvent();

        /// <summary>
        /// Fetch latest state and then call OnStateChanged(state)
        /// if there was a state.
        /// </summary>
        protected abstract Task FetchLatestStateAsync();
    }
}
