using System;
using System.Reflection;

namespace Intel.IntelConnect.FenriTro
{
    public static class VersionUtils
    {
        /// <summary>
        /// Method reads the version string of the executing assembly.
        /// </summary>
        /// <returns>Informational version, else assembly version, or the placeholder.</returns>
        public static string GetAssemblyVersionInfo()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly()!;
            var version = executingAssembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

            // Falls back to the numeric assembly version when no informational version attribute
            // exists, and to the placeholder only if that is also absent.
            if (version is null)
            {
               version = executingAssembly?.GetName()?.Version?.ToString() ?? "Unavailable";
            }

            return version;
        }
    }
}
