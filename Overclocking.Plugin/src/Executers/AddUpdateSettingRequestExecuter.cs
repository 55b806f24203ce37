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
    [Executer<RequestAddUpdateSettingMessage, ResponseAddUpdateSettingMessage>("Overclocking.Plugin.AddUpdateSetting")]
    public class AddUpdateSettingRequestExecuter : SimpleRequestExecuter<AddUpdateSettingRequestExecuter, RequestAddUpdateSettingMessage, ResponseAddUpdateSettingMessage>, IRequestExecuter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddUpdateSettingRequestExecuter"/>
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="cts">Token used to indicate a cancellation.</param>
        private IOverclockingLifeCycleManager _overclockingLifeCycleManager;
        /// <summary>
        /// The manager is injected and holds all the registry logic. This executer only forwards
        /// values to it.
        /// </summary>
        public AddUpdateSettingRequestExecuter(ILogger<AddUpdateSettingRequestExecuter> logger, CancellationTokenSource cts, IOverclockingLifeCycleManager overclockingLifeCycleManager) : base(logger, cts)
        {
            _overclockingLifeCycleManager = overclockingLifeCycleManager;
        }

        /// <summary>
        /// This is the main method that will be run by the "executer" when input sent from the "requester"
        /// </summary>
        /// <param name="requestMsg">Request message type</param>
        /// <returns>Response message type</returns>
        protected override Task<ResponseAddUpdateSettingMessage> ExecuteAsync(RequestAddUpdateSettingMessage requestMsg)
        {
            // Stays false if the manager throws, so the caller gets a failure response rather than
            // an error.
            bool isSetValueSuccessful = false;
            try
            {
                // Name and value reach the registry write unvalidated. A null or empty name is
                // passed on unchanged.
                isSetValueSuccessful = _overclockingLifeCycleManager.AddUpdateSetting(requestMsg.SettingName, requestMsg.SettingValue);
            }
            catch (Exception ex)
            {
                // Logged at information level and swallowed. The response flag is the only failure
                // signal.
                Logger.LogInformation(ex,"IOverClockingLifeCycleManager Error ");
            }

            return Task.FromResult(new ResponseAddUpdateSettingMessage(isSetValueSuccessful));
        }
    }
}
