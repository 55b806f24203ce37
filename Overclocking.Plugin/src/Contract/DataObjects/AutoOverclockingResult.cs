using OverclockingXtuSdkWrapper.Enum;

namespace Overclocking.Plugin.Contract.DataObjects
{
    /// <summary>
    /// Result of turning auto overclocking (ISO) on or off.
    /// </summary>
    public class AutoOverclockingResult
    {
        public bool IsInitSuccess;
        public bool IsCurrentOCOperationSuccess;
        /// <summary>
        /// Null when no ISO call set a code, as on a default-constructed result.
        /// </summary>
        public int? ISOResult;
        public List<IsoSystemCompatibilityFlags> SystemCompatibilityFlagsList;
    }
}
