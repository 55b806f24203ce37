/*
 * Plugin entry point that builds the dependency injection container, starts the overclocking
 * components and drives automatic overclocking at start and stop. The host must call Initialize
 * first: it creates the COM interface, registers every component as a singleton, builds the
 * provider and resolves the logger. Start and Stop return false until that provider exists. Start
 * starts the polling worker, initializer, speed optimizer, monitoring and data collector in that
 * order and then applies the Always On setting, while Stop turns overclocking off through the
 * lifecycle manager that Start resolved.
 */
using Intel.IntelConnect.PluginCommon.v1;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OverclockingXtuSdkWrapper;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Overclocking.Plugin.Components;
using Overclocking.Plugin.Utilities;
using Overclocking.Plugin.Worker;

namespace Overclocking.Plugin
{
    public class PluginSetup : IPluginSetup
    {
        /// <summary>
        /// Set only by Initialize; Start and Stop use a null value here to detect that Initialize
        /// has not run.
        /// </summary>
        private IServiceProvider _serviceProvider;
        private ILogger<PluginSetup> _logger;
        /// <summary>
        /// Assigned in Start, so Stop can turn overclocking off only after a Start that got this
        /// far.
        /// </summary>
        IOverclockingLifeCycleManager overclockingLifeCycleManager;

        public Task<bool> Start()
        {
            // Null-conditional because the logger exists only after Initialize.
            _logger?.LogInformation("Overclocking Plugin : Starting ... ");


            // Both must exist, which happens only after Initialize completed without throwing.
            if (_serviceProvider == null || _logger == null)
                return Task.FromResult(false);

            var polling = _serviceProvider.GetRequiredService<PollingWorker>();
            var initalizer = _serviceProvider.GetRequiredService<Initializer>();
            var speedOptimizer = _serviceProvider.GetRequiredService<SpeedOptimizer>();
            var monitoring = _serviceProvider.GetRequiredService<Monitoring>();
            var dataCollector = _serviceProvider.GetRequiredService<DataCollector>();
            // Resolved here and kept in the field so Stop reaches the same singleton.
            overclockingLifeCycleManager = _serviceProvider.GetRequiredService<IOverclockingLifeCycleManager>();

            //Start polling
            polling.Start();
            // Start the initalizer
            initalizer.Start();
            //Start the speedOptimizer
            speedOptimizer.Start();
            //Start monitoring
            monitoring.Start();
            // Start the data collector
            dataCollector.Start();
            //Start Always On Auto overclocking
            overclockingLifeCycleManager.ProcessAlwaysOnOverclocking();

            // True once the component Start calls return; ProcessAlwaysOnOverclocking catches its
            // own errors, so its outcome does not change this value.
            return Task.FromResult(true);
        }

        public Task<bool> Stop()
        {
            _logger?.LogInformation("Overclocking Plugin : Stoping ... ");
            if (_serviceProvider == null)
                return Task.FromResult(false);

            // A Stop without a prior Start only logs a warning and still returns true.
            if (overclockingLifeCycleManager != null)
                overclockingLifeCycleManager.TurnOffOverclockingOnShutdown();
            else
                _logger?.LogWarning("Overclocking Plugin : Overclocking Life cycle manager is null");
         
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only logs; overclocking is turned off in Stop, not here.
        /// </summary>
        public Task Shutdown()
        {
            _logger?.LogInformation("Overclocking Plugin : Shutdown");
            return Task.CompletedTask;
        }

        public Version GetVersion()
        {
            // Reports the version of the assembly containing this plugin code.
            var assembly = Assembly.GetExecutingAssembly();
            return assembly.GetName().Version;
        }

        public Task<IServiceProvider> Initialize(IServiceCollection serviceCollection)
        {
            try
            {
                // The COM interface is created first and registered as a fixed instance; a null or
                // failed creation throws and aborts the whole setup.
                var comInterface = InitializeComInterface() ?? throw new Exception("IOverclockingComInterface is null");
                serviceCollection.AddSingleton(provider => comInterface);
                serviceCollection.AddSingleton<RegistryUtil>();
                serviceCollection.AddSingleton<PollingWorker>();
                serviceCollection.AddSingleton<Monitoring>();
                serviceCollection.AddSingleton<SpeedOptimizer>();
                serviceCollection.AddSingleton<DataCollector>();
                serviceCollection.AddSingleton<IOverclockingCOMEventHandler, OverclockingCOMEventHandler>();
                serviceCollection.AddSingleton<Initializer>();
                serviceCollection.AddSingleton<BenchmarkWorker>();
                serviceCollection.AddSingleton<IOverclockingLifeCycleManager, OverclockingLifeCycleManager>();
                serviceCollection.AddSingleton<XtuServiceMonitorWorker>();
                serviceCollection.AddSingleton<EventSubscriber>();
                serviceCollection.AddSingleton<IQueryService,QueryService>();
                serviceCollection.AddSingleton<SpeedOptimizerStatePersistenceWorker>();
                serviceCollection.AddSingleton<PlatformEligibilityChecker>();
                // All registrations above are singletons, so each component and the lifecycle
                // manager share one instance of every worker.
                _serviceProvider = serviceCollection.BuildServiceProvider();
                // The logger is resolved last, so on a first call it is still null in the catch
                // below and the error reaches the host only through the rethrow.
                _logger = _serviceProvider.GetRequiredService<ILogger<PluginSetup>>();
            }
            catch (Exception ex)
            {
                _logger?.LogError($"Error: {ex}");
                throw;
            }

            return Task.FromResult(_serviceProvider);
        }

        public static IOverclockingComInterface InitializeComInterface()
        {
            try
            {
                // Tries the registered COM ProgID first and falls back to a .NET type of the same
                // name; if neither exists an exception is thrown.
                var comType = Type.GetTypeFromProgID("OverclockingXtuSdkWrapper.OverclockingComInterface") ?? Type.GetType("OverclockingXtuSdkWrapper.OverclockingComInterface");
                if (comType != null)
                    return Activator.CreateInstance(comType) as IOverclockingComInterface;
                else
                    throw new InvalidOperationException("COM object not found.");
            }
            catch (Exception ex)
            {
                // Every failure, including the not-found case above, is rethrown wrapped with the
                // original as inner exception.
                throw new Exception("error while attempting to query COM object - ", ex);
            }
        }
    }
}
