namespace Intel.IntelConnect.IPC.Events.Service
{
    /// <summary>
    /// Dispatches events to every client connected to the channel.
    /// </summary>
    public interface IChannelEventDispatcher : IEventDispatcher
    {
    }
}
