using Intel.IntelConnect.IPC.CommonTypes;
using Intel.IntelConnect.IPC.Events.Service;
using Intel.IntelConnect.IPC.v1.Executer;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Intel.IntelConnect.IPC.Executer
{
    /// <summary>
    /// Request of a client to start (Register) or stop the events of some topics.
    /// </summary>
    public class RegisterEventMessage
    {
        public List<string> Topics = [];

        /// <summary>
        /// False stops the listed topics; the same Topics list is used either way.
        /// </summary>
        public bool Register;
    }

    /// <summary>
    /// Executer that starts and stops the events of the topics a client names;
    /// its response repeats the request.
    /// </summary>
    public abstract class RegisterEventExecuter<TEventExecuter> : IRequestExecuter
    {
        /// <param name="logger">Logger</param>
        /// <param name="cts">Cancellation source of the host.</param>
        protected RegisterEventExecuter(ILogger<TEventExecuter> logger, CancellationTokenSource cts)
        {
            Logger = logger;
        }

        protected ILogger<TEventExecuter> Logger { get; }

        /// <summary>
        /// The dispatcher given here belongs to the requesting client, so events for these topics
        /// go to that client.
        /// </summary>
        protected abstract Task StartEventsAsync(IEnumerable<string> topics, IEventDispatcher eventDispatcher);

        protected abstract Task StopEventsAsync(IEnumerable<string> topics);

        public async Task<string> ExecuteRequestAsync(string request, IEventDispatcher eventDispatcher)
        {
            // A request of JSON null deserializes to null, and the Register check then throws.
            var requestMsg = JsonSerializer.Deserialize<RegisterEventMessage>(request, MessageSerializer.Options);
            if (requestMsg.Register)
                await StartEventsAsync(requestMsg.Topics, eventDispatcher);
            else
                await StopEventsAsync(requestMsg.Topics);
            // The response re-serializes the parsed request, so JSON members the message type
            // lacks are not echoed back.
            return JsonSerializer.Serialize(requestMsg, MessageSerializer.Options);
        }
    }
}
