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
    [Executer<RequestGetPlatformCompatibilityMessage, ResponseGetPlatformCompatibilityMessage>("Overclocking.Plugin.GetPlatformCompatibility")]
    public class GetPlatformCompatibilityRequestExecuter : SimpleRequestExecuter<GetPlatformCompatibilityRequestExecuter, RequestGetPlatformCompatibilityMessage, ResponseGetPlatformCompatibilityMessage>, IRequestExecuter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetPlatformCompatibilityRequestExecuter"/>
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="cts">Token used to indicate a cancellation.</param>
        private IOverclockingLifeCycleManager _overclockingLifeCycleManager;
        public GetPlatformCompatibilityRequestExecuter(ILogger<GetPlatformCompatibilityRequestExecuter> logger, CancellationTokenSource cts, IOverclockingLifeCycleManager overclockingLifeCycleManager) : base(logger, cts)
        {
            _overclockingLifeCycleManager = overclockingLifeCycleManager;
        }

        /// <summary>
        /// This is the main method that will be run by the "executer" when input sent from the "requester"
        /// </summary>
        /// <param name="requestMsg">Request message type</param>
        /// <returns>Response message type</returns>
        protected override Task<ResponseGetPlatformCompatibilityMessage> ExecuteAsync(RequestGetPlatformCompatibilityMessage requestMsg)
        {
            // Fallback sent when the manager throws: incompatible, empty processor name, with List
            // and the version fields null.
            PlatformCompatibility platformCompatibility = new PlatformCompatibility(false, string.Empty);
            try
            {
                // When the system is compatible, this also registers to COM and XTU events. Each
                // repeated request registers again.
                platformCompatibility = _overclockingLifeCycleManager.VerifyPlatformCompatibility();
            }
            catch (Exception ex)
            {
                // Logged at information level. The client cannot tell an exception from a system
                // that is truly incompatible.
                Logger.LogInformation(ex,"IOverClockingLifeCycleManager Error ");
            }

            return Task.FromResult(new ResponseGetPlatformCompatibilityMessage(platformCompatibility));
        }
    }
}
