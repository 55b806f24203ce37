using OverclockingXtuSdkWrapper.Enum;

namespace Overclocking.Plugin.DataObject
{
    /// <summary>
    /// Result of the Overclocking Server plugin Initialization performed as part of the server startup workflow.
    /// </summary>
    public class InitializerResult
    {
        /// <summary>
        /// Flag indicating the result of plugin startup.
        /// </summary>
        public bool IsSuccess;

        // these are associated with an error code, may be null or empty on success, but are filled in on some failures
        public List<IsoSystemCompatibilityFlags> SystemCompatibilityFlags;
    }
}
