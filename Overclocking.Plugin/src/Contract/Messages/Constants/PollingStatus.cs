namespace Overclocking.Plugin.Contract.Messages.Constants
{
    /// <summary>
    /// State of the polling that sends the auto overclocking page data.
    /// </summary>
    public enum PollingStatus
    {
        /// <summary>
        /// Values are implicitly 0 to 3. Inserting or reordering members shifts the integers.
        /// </summary>
        Successfull,
        InitFailed,
        XTUServiceStopped,
        ISOOff
    }
}
