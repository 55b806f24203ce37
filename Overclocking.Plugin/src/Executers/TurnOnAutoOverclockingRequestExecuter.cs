using Intel.IntelConnect.IPC.Executer;
using Intel.IntelConnect.IPC.v1.Executer;
using Microsoft.Extensions.Logging;
using Overclocking.Contract.Messages;
using Overclocking.Plugin.Contract.DataObjects;
using Intel.IntelConnect.IPC.Attributes;

namespace Overclocking.Plugin.Executers
{
    /// <summary>
    /// Sample show how to use <see cref="SimpleRequestExecuter{TExecutor, TRequestMsg, TResponseMsg}" />base class
    /// </summary>
    [Executer<RequestTurnOnOverclockingMessage, ResponseTurnOnOverclockingMessage>("Overclocking.Plugin.TurnOnAutoOverclocking")]
    public class TurnOnAutoOverclockingRequestExecuter : SimpleRequestExecuter<TurnOnAutoOverclockingRequestExecuter,
        RequestTurnOnOverclockingMessage,
        ResponseTurnOnOverclockingMessage>, IRequestExecuter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TurnOnAutoOverclockingRequestExecuter"/>
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="cts">Token used to indicate a cancellation.</param>
        /// 
        private readonly IOverclockingLifeCycleManager _overclockingLifeCycleManager;
        /// <summary>
        /// Only the manager is kept here; the logger and cancellation source are handed to the base
        /// class.
        /// </summary>
        public TurnOnAutoOverclockingRequestExecuter(ILogger<TurnOnAutoOverclockingRequestExecuter> logger, CancellationTokenSource cts, IOverclockingLifeCycleManager overclockingLifeCycleManager) : base(logger, cts)
            => _overclockingLifeCycleManager = overclockingLifeCycleManager;

        /// <summary>
        /// This is the main method that will be run by the "executer" when input sent from the "requester"
        /// </summary>
        /// <param name="requestMsg">Request message type</param>
        /// <returns>Response message type</returns>
        protected override Task<ResponseTurnOnOverclockingMessage> ExecuteAsync(RequestTurnOnOverclockingMessage requestMsg)
        {
            // A default-constructed result is what the requester receives if the manager throws,
            // so the response carries a result object even on that path.
            AutoOverclockingResult autoOverclockingResult = new AutoOverclockingResult();
            try
            {
                autoOverclockingResult = _overclockingLifeCycleManager.TurnOnAutomaticOverclocking();
            }
            catch (Exception ex)
            {
                // The exception is swallowed and logged at information level. The only sign of
                // failure left to the requester is the default-constructed result.
                Logger.LogInformation(ex,"IOverClockingLifeCycleManager Error while turning on Automatic Overclocking ");
            }
            return Task.FromResult(new ResponseTurnOnOverclockingMessage(autoOverclockingResult));
        }
    }
}
