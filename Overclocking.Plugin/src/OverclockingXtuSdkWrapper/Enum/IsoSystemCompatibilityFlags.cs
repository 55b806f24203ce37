namespace OverclockingXtuSdkWrapper.Enum
{
    /// <summary>
    /// Reasons why the system can't run Intel Speed Optimizer (ISO).
    /// </summary>
    [System.Flags]
    public enum IsoSystemCompatibilityFlags
    {
        /// <summary>
        /// Values are powers of two so several reasons can be combined; zero means no reason.
        /// </summary>
        NoFlags = 0,
        ocl_check_performed = 1,
        IsOverclockingSupported = 2,
        ocl_service_is_stopped = 4,
        ocl_non_supported_sku = 8
    }
}
