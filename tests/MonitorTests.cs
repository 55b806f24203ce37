/*
 * Tests StatefulMonitorBase through fakes. Client is both the event dispatcher and the channel
 * connector and records every state it receives. StateMonitor reports states, fetches its State
 * field and records registration. The tests drive start, reports, disconnects, connects and stop,
 * then compare the received states in order.
 */
using Intel.IntelConnect.IPC.CommonTypes;
using Intel.IntelConnect.IPC.Events.Service;
using Intel.IntelConnect.IPC.Sdk.v1;
using Intel.IntelConnect.IpcLibraryBase.v1.Transport;
using Intel.IntelConnect.WinServiceUtils.Monitor;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace IntelConnect.Tests
{
    public class MonitorTests
    {
        private class StateEvent(int state) : EventMessageHeader("Tests.StateEvent")
        {
            public int State { get; } = state;
        }

        private class Client : IChannelEventDispatcher, ISDKClientChannelConnector
        {
            public List<int> Received { get; } = new();

            public event ConnectEventHandler OnConnect;
            public event Action OnDisconnect;

            public void Connect() => OnConnect?.Invoke(this);

            public void Disconnect() => OnDisconnect?.Invoke();

            public Task<bool> DispatchEventAsync(EventMessageHeader eventMessage)
            {
                Received.Add(((StateEvent)eventMessage).State);
                return Task.FromResult(true);
            }

            public Task CancelEventAsync(string topic, string reason, int code) => Task.CompletedTask;
        }

        /// <summary>
        /// The same client is passed as dispatcher and as connector, so its Connect and Disconnect
        /// reach the monitor whose events it records.
        /// </summary>
        private class StateMonitor(Client client) : StatefulMonitorBase<int, StateEvent>(NullLogger.Instance, client, client)
        {
            public int State = 1;
            public bool IsRegistered;
            public bool FetchFails;

            /// <summary>
            /// Report leaves State unchanged, so a later fetch yields the field's value, not the
            /// last reported one.
            /// </summary>
            public void Report(int state) => OnStateChanged(state);

            protected override void RegisterEvent() => IsRegistered = true;

            protected override void UnregisterEvent() => IsRegistered = false;

            protected override Task FetchLatestStateAsync()
            {
                if (FetchFails)
                    throw new InvalidOperationException("fetch failed");
                OnStateChanged(State);
                return Task.CompletedTask;
            }

            protected override StateEvent CreateEventMessage(int state) => new(state);
        }

        [Fact]
        public void MonitorPublishesEachNewStateOnceAndFetchesAgainOnConnect()
        {
            var client = new Client();
            var monitor = new StateMonitor(client);

            monitor.StartMonitor();
            monitor.Report(1);
            monitor.Report(2);
            client.Disconnect();
            client.Connect();

            Assert.True(monitor.IsRegistered);
            // Expected trace: start fetches 1 and publishes it, Report(1) repeats it and is
            // skipped, and Report(2) is new. Disconnect clears the state, so the reconnect's fetch
            // of State, still 1, counts as new again.
            Assert.Equal([1, 2, 1], client.Received);
        }

        [Fact]
        public void NothingIsPublishedWithoutAState()
        {
            var client = new Client();
            var monitor = new StateMonitor(client) { FetchFails = true };

            monitor.StartMonitor();
            monitor.PublishCurrentState();
            monitor.FetchFails = false;
            client.Connect();
            monitor.StopMonitor();
            monitor.PublishCurrentState();

            Assert.False(monitor.IsRegistered);
            // Expected trace: the failing fetch leaves no state, so neither start nor the first
            // PublishCurrentState sends anything. The connect's fetch sends 1, and after
            // StopMonitor unregisters, the last PublishCurrentState sends nothing.
            Assert.Equal([1], client.Received);
        }
    }
}
