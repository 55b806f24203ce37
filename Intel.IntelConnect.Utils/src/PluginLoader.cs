/*
 * Loads a plugin assembly into its own collectible AssemblyLoadContext, together with the
 * assemblies it references from its own folder. It can then list the plugin's types that implement
 * a given interface. After the plugin is loaded, a Resolving handler serves any later missing
 * assembly by its simple name from the same folder. Next, each referenced assembly that the host
 * process has not already loaded, and that has a matching .dll there, is loaded eagerly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Intel.IntelConnect.Utils
{
    public class PluginLoader
    {
        public static Assembly LoadPlugin(string pluginFile)
        {
            // Passing true makes the context collectible, so it can be unloaded. The GUID gives
            // every plugin load a distinct context name.
            AssemblyLoadContext loadContext = new AssemblyLoadContext("PluginLoadContext" + Guid.NewGuid().ToString(), true);
            Assembly assembly = loadContext.LoadFromAssemblyPath(pluginFile);

            // load dependent assemblies
            var pluginDirectoryRoot = Path.GetDirectoryName(pluginFile);
            // This return happens after the plugin has already been loaded into the context, and
            // before any resolver or dependency is set up.
            if (pluginDirectoryRoot == null) return null;

            // what the dependent assemblies need in turn comes from the same folder
            loadContext.Resolving += (context, name) => File.Exists(Path.Combine(pluginDirectoryRoot, name.Name + ".dll"))
                ? context.LoadFromAssemblyPath(Path.Combine(pluginDirectoryRoot, name.Name + ".dll")) : null;

            // Only direct references of the plugin are walked here. Anything deeper comes through
            // the Resolving handler above.
            foreach (var pluginDependents in GetReferencedAssemblies(pluginDirectoryRoot, assembly))
            {
                Console.WriteLine(pluginDependents);
                loadContext.LoadFromAssemblyPath(pluginDependents);
            }

            return assembly;
        }

        public static IEnumerable<Type> GetTypes(Type interfaceType, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                // Interfaces are matched by full name rather than by Type identity, because the
                // same interface loaded in another load context is a different Type object.
                if (type == null || interfaceType.FullName == null
                    || !type.GetInterfaces().Any(intf => intf.FullName == interfaceType.FullName)) continue;
                {
                    yield return type;
                }
            }
        }

        private static IEnumerable<string> GetReferencedAssemblies(string assemblyPath, Assembly assembly)
        {
            // Get currently loaded assemblies
            var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(asm => !asm.IsDynamic && File.Exists(asm.Location));

            // Convert to ConcurrentDictionary for thread-safe access and conditional additions
            var currentAssemblyMap = new ConcurrentDictionary<string, Assembly>(
                currentAssemblies.DistinctBy(asm => asm.FullName).ToDictionary(asm => asm.FullName ?? string.Empty));

            // Get the referenced assemblies of the specified assembly
            var referencedAssemblies = assembly.GetReferencedAssemblies();
            foreach (var referencedAssembly in referencedAssemblies)
            {
                // A reference is skipped when the host already has an assembly with the exact full
                // name, including version, culture and key. It is then left to the normal fallback
                // resolution.
                if (currentAssemblyMap.ContainsKey(referencedAssembly.FullName))
                {
                    continue;
                }

                // Only the top level of the plugin folder is searched, and only by simple name, so
                // the version of the file found there is not checked.
                var dependentAssemblyFileName = Directory.GetFiles(assemblyPath, referencedAssembly.Name + ".dll").FirstOrDefault();
                if(dependentAssemblyFileName != null)
                {
                    yield return dependentAssemblyFileName;
                }
            }
        }
    }
}
