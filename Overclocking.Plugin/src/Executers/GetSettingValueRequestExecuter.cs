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
    [Executer<RequestGetSettingValueMessage, ResponseGetSettingValueMessage>("Overclocking.Plugin.GetSettingValue")]
    public class GetSettingValueRequestExecuter : SimpleRequestExecuter<GetSettingValueRequestExecuter,
        RequestGetSettingValueMessage,
        ResponseGetSettingValueMessage>, IRequestExecuter
    {
        /// <summary>
        /// Set once in the constructor and used on every request.
        /// </summary>
        private IOverclockingLifeCycleManager _overclockingLifeCycleManager;
        /// <summary>
        /// Initializes a new instance of the <see cref="GetSettingValueRequestExecuter"/>
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="cts">Token used to indicate a cancellation.</param>
        public GetSettingValueRequestExecuter(ILogger<GetSettingValueRequestExecuter> logger, CancellationTokenSource cts, IOverclockingLifeCycleManager overclockingLifeCycleManager) : base(logger, cts)
        {
            _overclockingLifeCycleManager = overclockingLifeCycleManager;
        }

        /// <summary>
        /// This is the main method that will be run by the "executer" when input sent from the "requester"
        /// </summary>
        /// <param name="requestMsg">Request message type</param>
        /// <returns>Response message type</returns>
        protected override Task<ResponseGetSettingValueMessage> ExecuteAsync(RequestGetSettingValueMessage requestMsg)
        {
            // Preloaded with the caller's default so that a throwing lookup still answers with
            // that default rather than 0.
            int readValue = requestMsg.DefaultValue;

            try
            {
                 readValue = _overclockingLifeCycleManager.GetSettingValue(requestMsg.SettingName, requestMsg.DefaultValue);
            }
            catch (Exception ex)
            {
                // The exception is logged at information level and not rethrown. The requester
                // then receives the default and cannot tell it apart from a stored value equal to
                // the default.
                Logger.LogInformation(ex,"IOverClockingLifeCycleManager Error ");
            }

            return Task.FromResult(new ResponseGetSettingValueMessage(readValue));
        }
    }
}
