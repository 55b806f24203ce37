using Intel.IntelConnect.IPC.Executer;
using Intel.IntelConnect.IPC.v1.Executer;
using Microsoft.Extensions.Logging;
using Overclocking.Contract.Messages;
using Intel.IntelConnect.IPC.Attributes;

namespace Overclocking.Plugin.Executers
{
    /// <summary>
    /// Sample show how to use <see cref="SimpleRequestExecuter{TExecutor, TRequestMsg, TResponseMsg}" />base class
    /// </summary>
    [Executer<RequestEchoMessage, ResponseEchoMessage>("Overclocking.Plugin.Echo")]
    public class EchoRequestExecuter : SimpleRequestExecuter<EchoRequestExecuter,
        RequestEchoMessage,
        ResponseEchoMessage>, IRequestExecuter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EchoRequestExecuter"/>
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="cts">Token used to indicate a cancellation.</param>
        public EchoRequestExecuter(ILogger<EchoRequestExecuter> logger, CancellationTokenSource cts) : base(logger, cts)
        {
            logger.LogInformation("XTUEchoRequestExecuter created");
        }

        /// <summary>
        /// This is the main method that will be run by the "executer" when input sent from the "requester"
        /// </summary>
        /// <param name="requestMsg">Request message type</param>
        /// <returns>Response message type</returns>
        protected override Task<ResponseEchoMessage> ExecuteAsync(RequestEchoMessage requestMsg)
        {
            // The request text is echoed with a fixed suffix, e.g. "ping" becomes "ping from
            // XTUEchoRequestExecuter". A null message is treated as empty by string concatenation,
            // leaving only the suffix.
            var responseMsg = requestMsg.message + " from XTUEchoRequestExecuter";

            // The structured template keeps responseMsg as a named log property rather than baking
            // it into the message text.
            Logger.LogInformation("Server plugin sent reply: {responseMsg}", responseMsg);
            return Task.FromResult(new ResponseEchoMessage(responseMsg));
        }
    }
}
