/*
 * Tells whether auto overclocking can run on the system. The constructor sets only the first two
 * fields; the rest keep their defaults until set.
 */
using OverclockingXtuSdkWrapper.Enum;

namespace Overclocking.Plugin.Contract.DataObjects
{
    /// <summary>
    /// Whether the system can run auto overclocking, and why not.
    /// </summary>
    public class PlatformCompatibility
    {
        public bool IsSystemCompatible;
        public string ProcessorName;
        public List<IsoSystemCompatibilityFlags> List;
        public string IPFVersion;
        public string XTUVersion;
        /// <summary>
        /// Nullable, so it stays null unless set.
        /// </summary>
        public bool? IsUPVEnabled;

        public PlatformCompatibility(bool isSystemCompatible, string processorName)
        {
            IsSystemCompatible = isSystemCompatible;
            ProcessorName = processorName;
        }
    }
}
