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
    [Executer<RequestSuspendResumeXTUMessage, ResponseSuspendResumeXTUMessage>("Overclocking.Plugin.SuspendResumeXTU")]
    public class SuspendResumeXTUExecuter : SimpleRequestExecuter<SuspendResumeXTUExecuter, RequestSuspendResumeXTUMessage, ResponseSuspendResumeXTUMessage>, IRequestExecuter
    {
        ///<summary>
        /// Initializes a new instance of the <see cref="SuspendResumeXTUExecuter"/>
        ///</summary>
        /// <param name="logger">Logger</param>
        /// <param name="cts">Token used to indicate a cancellation.</param>
        private IOverclockingLifeCycleManager _overclockingLifeCycleManager;
        public SuspendResumeXTUExecuter(ILogger<SuspendResumeXTUExecuter> logger, CancellationTokenSource cts, IOverclockingLifeCycleManager overclockingLifeCycleManager) : base(logger, cts)
        {
            _overclockingLifeCycleManager = overclockingLifeCycleManager;
        }

        /// <summary>
        /// This is the main method that will be run by the "executer" when input sent from the "requester"
        /// </summary>
        /// <param name="requestMsg">Request message type</param>
        /// <returns>Response message type</returns>
        protected override Task<ResponseSuspendResumeXTUMessage> ExecuteAsync(RequestSuspendResumeXTUMessage requestMsg)
        {
            try
            {
                // The manager only forwards the flag to TriggerXTUComEvent.
                _overclockingLifeCycleManager.SuspendResumeXTU(requestMsg.IsSuspend);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex,"IOverClockingLifeCycleManager Error while suspending or resuming XTU ");
                // Any exception maps to false and is logged as an error, unlike the other
                // executers, which log at information level.
                return Task.FromResult(new ResponseSuspendResumeXTUMessage(false));
            }
            return Task.FromResult(new ResponseSuspendResumeXTUMessage(true));
        }
    }
}
