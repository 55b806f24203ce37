namespace Overclocking.Plugin.Contract.Messages.Constants
{
    /// <summary>
    /// Component that failed to collect monitoring values.
    /// </summary>
    public enum MonitoringLibErrorType
    {
        /// <summary>
        /// The explicit 2 is the integer value. Changing it changes any int code taken from this
        /// member.
        /// </summary>
        PollingWorker = 2
    }
}
