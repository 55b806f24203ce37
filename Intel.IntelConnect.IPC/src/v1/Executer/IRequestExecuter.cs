using Intel.IntelConnect.IPC.Events.Service;
using System.Threading.Tasks;

namespace Intel.IntelConnect.IPC.v1.Executer
{
    /// <summary>
    /// Executers take and return JSON strings; each implementation chooses its own message types.
    /// </summary>
    public interface IRequestExecuter
    {
        /// <summary>
        /// Runs a client's request.
        /// </summary>
        /// <param name="request">Request message as JSON.</param>
        /// <param name="eventDispatcher">Dispatcher of the client's events.</param>
        /// <returns>Response message as JSON.</returns>
        Task<string> ExecuteRequestAsync(string request, IEventDispatcher eventDispatcher);
    }
}
