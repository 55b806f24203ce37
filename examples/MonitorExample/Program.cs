// A monitor derived from StatefulMonitorBase: it publishes each new state once, skips a state that has
// not changed, clears its state when the client disconnects and fetches it again when a client connects.
using Intel.IntelConnect.IPC.CommonTypes;
using Intel.IntelConnect.IPC.Events.Service;
using Intel.IntelConnect.IPC.Sdk.v1;
using Intel.IntelConnect.IpcLibraryBase.v1.Transport;
using Intel.IntelConnect.WinServiceUtils.Monitor;
using Microsoft.Extensions.Logging.Abstractions;

var connector = new Connector();
var monitor = new BatteryMonitor(new PrintingDispatcher(), connector);
monitor.StartMonitor();     // registers, fetches 80 and publishes it
await Task.Delay(100);
monitor.Report(80);         // the same state: skipped
monitor.Report(75);         // a new state: published
connector.Disconnect();     // the state is cleared
connector.Connect();        // 75 is fetched again and, as nothing is held, published
await Task.Delay(100);
monitor.StopMonitor();

class BatteryEvent(int percent) : EventMessageHeader("Example.BatteryEvent")
{
    public int Percent { get; } = percent;
}

class BatteryMonitor(IChannelEventDispatcher dispatcher, ISDKClientChannelConnector connector)
    : StatefulMonitorBase<int, BatteryEvent>(NullLogger.Instance, dispatcher, connector)
{
    private int _level = 80;

    public void Report(int level)
    {
        Console.WriteLine($"battery reports {level}%");
        _level = level;
        OnStateChanged(level);
    }

    protected override void RegisterEvent() => Console.WriteLine("monitor registered");

    protected override void UnregisterEvent() => Console.WriteLine("monitor unregistered");

    protected override Task FetchLatestStateAsync()
    {
        Console.WriteLine($"monitor fetches {_level}%");
        OnStateChanged(_level);
        return Task.CompletedTask;
    }

    protected override BatteryEvent CreateEventMessage(int state) => new(state);
}

class PrintingDispatcher : IChannelEventDispatcher
{
    public Task<bool> DispatchEventAsync(EventMessageHeader eventMessage)
    {
        Console.WriteLine($"  event {eventMessage.Topic}: {((BatteryEvent)eventMessage).Percent}%");
        return Task.FromResult(true);
    }

    public Task CancelEventAsync(string topic, string reason, int code) => Task.CompletedTask;
}

class Connector : ISDKClientChannelConnector
{
    public event ConnectEventHandler OnConnect;
    public event Action OnDisconnect;

    public void Connect()
    {
        Console.WriteLine("client connects");
        OnConnect?.Invoke(Environment.ProcessId);
    }

    public void Disconnect()
    {
        Console.WriteLine("client disconnects");
        OnDisconnect?.Invoke();
    }
}
