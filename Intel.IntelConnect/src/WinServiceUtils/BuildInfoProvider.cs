using System.Linq;

namespace Intel.IntelConnect.WinServiceUtils
{
    using System.Reflection;

    public class BuildInfoProvider
    {
        /// <summary>
        /// Retrieves the configuration from assembly for the build, if it is 'Debug', or 'Release'.
        /// </summary>
        /// <returns>The build configuration</returns>
        public static string? GetBuildConfiguration()
        {
            // GetCallingAssembly reports the caller's configuration, not this library's; null when
            // the attribute is absent.
            return Assembly.GetCallingAssembly()
                .GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration;
        }
    }
}
