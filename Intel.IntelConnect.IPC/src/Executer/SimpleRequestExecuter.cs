/*
 * Turns one JSON request into one JSON response: ExecuteRequestAsync reads the text into
 * TRequestMsg with the shared MessageSerializer options, awaits the subclass's ExecuteAsync on it
 * and writes what that returns back to JSON.
 */
using Intel.IntelConnect.IPC.CommonTypes;
using Intel.IntelConnect.IPC.Events.Service;
using Intel.IntelConnect.IPC.v1.Executer;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Intel.IntelConnect.IPC.Executer
{
    /// <summary>
    /// Executer that answers one request message with one response message.
    /// </summary>
    public abstract class SimpleRequestExecuter<TExecuter, TRequestMsg, TResponseMsg> : IRequestExecuter
    {
        /// <param name="logger">Logger</param>
        /// <param name="cts">Cancellation source of the host.</param>
        protected SimpleRequestExecuter(ILogger<TExecuter> logger, CancellationTokenSource cts)
        {
            Logger = logger;
        }

        protected ILogger<TExecuter> Logger { get; }

        protected abstract Task<TResponseMsg> ExecuteAsync(TRequestMsg requestMsg);

        public async Task<string> ExecuteRequestAsync(string request, IEventDispatcher eventDispatcher)
        {
            // Field names match regardless of case and enums may be given by name. Malformed JSON
            // makes Deserialize throw before ExecuteAsync runs, and the JSON literal null gives a
            // null request.
            var requestMsg = JsonSerializer.Deserialize<TRequestMsg>(request, MessageSerializer.Options);
            var responseMsg = await ExecuteAsync(requestMsg);
            return JsonSerializer.Serialize(responseMsg, MessageSerializer.Options);
        }
    }
}
