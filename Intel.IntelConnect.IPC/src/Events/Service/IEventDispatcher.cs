using Intel.IntelConnect.IPC.CommonTypes;
using System.Threading.Tasks;

namespace Intel.IntelConnect.IPC.Events.Service
{
    /// <summary>
    /// Executers receive one of these with each request, so events can be sent to the client that
    /// made it.
    /// </summary>
    public interface IEventDispatcher
    {
        /// <summary>
        /// Sends an event to the client.
        /// </summary>
        /// <returns>False when no client listens any more.</returns>
        Task<bool> DispatchEventAsync(EventMessageHeader eventMessage);

        /// <summary>
        /// Tells the client that the events of a topic end.
        /// </summary>
        Task CancelEventAsync(string topic, string reason, int code);
    }
}
