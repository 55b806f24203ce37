namespace OverclockingXtuSdkWrapper.Enum
{
    /// <summary>
    /// Errors of the XTU SDK's libraries.
    /// </summary>
    public enum LibErrorCodes
    {
        /// <summary>
        /// Starts at 1, so the default value 0 names no error.
        /// </summary>
        MONITORING_LIB_CALLS_FAILED = 1
    }
}
