/*
 * Holds four service values; GetSystemServiceInfo sets each to null when its query fails.
 */
namespace Overclocking.Plugin.DataObject
{
    public class SystemServiceInfo
    {
        public string? HWSKU { get; set; }
        public string? IpfVersion { get; set; }
        public string? XTUVersion { get; set; }
        public bool? BiosUPVEnabled { get; set; }
    }
}
