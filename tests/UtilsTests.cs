/*
 * Exercises the shared utility helpers one by one: plug-in loading into a separate load context,
 * registry reads, a fixed-size buffer pool, PII redaction, a concurrent set, a one-shot
 * registration guard, version and build lookups, process path and service state. Each test builds
 * its own objects. The registry and redaction tests first set shared state, a test registry key or
 * the static redactor, before calling the code under test.
 */
using Intel.IntelConnect.FenriTro;
using Intel.IntelConnect.PluginCommon.v1;
using Intel.IntelConnect.Utils;
using Intel.IntelConnect.Utils.BufferAllocation;
using Intel.IntelConnect.Utils.Logging;
using Intel.IntelConnect.Utils.Logging.Types;
using Intel.IntelConnect.Utils.Services;
using Intel.IntelConnect.WinServiceUtils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json.Nodes;
using Xunit;

namespace IntelConnect.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Prefixes each input with the overload that handled it, so a test can see which overload
        /// ran.
        /// </summary>
        private class Redactor : IPiiRedactor
        {
            public string RedactPii(object input) => $"object {input}";

            public string RedactPii(string input) => $"string {input}";
        }

        [Fact]
        public void PluginLoaderLoadsThePluginAndItsDependenciesIntoAContextOfItsOwn()
        {
            // As a host does, load first what the plug-in shares with it.
            _ = new[] { typeof(IPluginSetup), typeof(IServiceCollection), typeof(ServiceProvider), typeof(ILogger) };
            var folder = Path.GetDirectoryName(Repo.PluginFile);
            // Snapshot taken before loading the plug-in, so the filter below drops references the
            // process already holds and keeps only those loaded from the plug-in's folder.
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.FullName).ToHashSet();

            var plugin = PluginLoader.LoadPlugin(Repo.PluginFile);

            var context = AssemblyLoadContext.GetLoadContext(plugin);
            // The plug-in must live in its own context, not the default one.
            Assert.NotSame(AssemblyLoadContext.Default, context);
            var dependencies = plugin.GetReferencedAssemblies()
                .Where(reference => !loaded.Contains(reference.FullName) && File.Exists(Path.Combine(folder, reference.Name + ".dll")))
                .Select(reference => reference.Name);
            Assert.Contains("Microsoft.VisualStudio.Threading", dependencies);
            // The context must hold exactly the plug-in plus its folder-local references; sorting
            // both sides makes the check independent of load order.
            Assert.Equal(dependencies.Append("Overclocking.Plugin").Order(), context.Assemblies.Select(assembly => assembly.GetName().Name).Order());
            // Exactly one type in the plug-in implements the setup interface.
            Assert.Equal(["Overclocking.Plugin.PluginSetup"], PluginLoader.GetTypes(typeof(IPluginSetup), plugin).Select(type => type.FullName));
        }

        [Fact]
        public void RegistryUtilsReadsTheStringValuesOfAKey()
        {
            TestRegistry.Write(new JsonObject { [@"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Test"] = new JsonObject { ["First"] = "one", ["Second"] = "two" } });

            Assert.Equal(["one", "two"], RegistryUtils.GetKeySubStringValues(@"SOFTWARE\Intel\Test"));
            // A missing key yields an empty result rather than an exception.
            Assert.Empty(RegistryUtils.GetKeySubStringValues(@"SOFTWARE\Intel\Missing"));
        }

        [Fact]
        public void BufferPoolHandsOutItsItemsAndTakesThemBack()
        {
            // Capacity is two; the factory hands each item the callback it uses to return itself
            // to the pool.
            var pool = new BufferPool<BytesBufferItem>(2, returnItem => new BytesBufferItem(16, returnItem));
            var first = pool.Allocate();
            var second = pool.Allocate();
            // With both items out, the exhausted pool returns null instead of growing.
            Assert.Null(pool.Allocate());

            first.Length = 8;
            first.Offset = 4;
            // Disposing returns the item through that callback, so the next allocation reissues
            // this same object.
            first.Dispose();

            var again = pool.Allocate();
            Assert.Same(first, again);
            Assert.NotSame(second, again);
            // Length 8 and offset 4 set above come back as 0 and 0, so a reissued item starts
            // clean.
            Assert.Equal((0, 0), (again.Length, again.Offset));
        }

        [Fact]
        public void RedactPiiNeedsARedactor()
        {
            // With no redactor set, redaction throws instead of passing text through.
            PiiExtensions.SetRedactor(null);
            Assert.Throws<InvalidOperationException>(() => "name".RedactPii());

            PiiExtensions.SetRedactor(new Redactor());
            // The cast selects the object overload, giving "object 42"; a plain string picks the
            // string overload.
            Assert.Equal("object 42", ((object)42).RedactPii());
            Assert.Equal("string name", "name".RedactPii());
        }

        [Fact]
        public void ConcurrentSetHoldsEachItemOnce()
        {
            var set = new ConcurrentSet<string>();

            Assert.True(set.Add("a"));
            // Add reports false for an item already held, and Remove below reports false once it
            // is gone.
            Assert.False(set.Add("a"));
            Assert.True(set.Contains("a"));
            Assert.Equal(["a"], set.Items);
            Assert.True(set.Remove("a"));
            Assert.False(set.Remove("a"));
            Assert.Equal(0, set.Count);
        }

        [Fact]
        public void RegisterProtectLetsOneRegistrationThrough()
        {
            var protect = new RegisterProtect();

            Assert.True(protect.TryRegister());
            // Only one registration succeeds until it is undone, and undoing succeeds only once.
            Assert.False(protect.TryRegister());
            Assert.True(protect.TryUnregister());
            Assert.False(protect.TryUnregister());
        }

        [Fact]
        public void VersionAndBuildInfoComeFromTheAssemblies()
        {
            // The expected value is read straight from the informational version attribute of the
            // assembly holding VersionUtils.
            var fenriTro = typeof(VersionUtils).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

            Assert.Equal(fenriTro, VersionUtils.GetAssemblyVersionInfo());
            Assert.Equal(Repo.Configuration, BuildInfoProvider.GetBuildConfiguration());
        }

        [Fact]
        public void CurrentExePathIsThisProcessFile()
        {
            // Both namespaces define ProcessUtils, so each call is fully qualified.
            Assert.Equal(Environment.ProcessPath, Intel.IntelConnect.FenriTro.ProcessUtils.CurrentExePath());
            Assert.Equal(Environment.ProcessPath, Intel.IntelConnect.Utils.ProcessUtils.CurrentExePath());
        }

        [Fact]
        public void ServicesAreNotRunningWhereTheServiceManagerCannotBeAsked()
        {
            // Where the service manager cannot be queried, the check reports false rather than
            // throwing.
            Assert.False(ServiceStateProvider.AreServicesRunning(["XtuService"]));
        }
    }
}
