using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Intel.IntelConnect.PluginCommon.v1
{
    /// <summary>
    /// Entry point of a plug-in, called by the Intel Connect service that loads it.
    /// </summary>
    public interface IPluginSetup
    {
        Task<IServiceProvider> Initialize(IServiceCollection serviceCollection);

        /// <summary>
        /// Start and Stop report through their bool results whether the step succeeded.
        /// </summary>
        Task<bool> Start();

        Task<bool> Stop();

        Task Shutdown();

        Version GetVersion();
    }
}
