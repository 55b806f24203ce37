/*
 * Reports a process as running when Process.GetProcessesByName finds at least one process with
 * that name, given without its extension.
 */
using System.Diagnostics;

namespace Overclocking.Plugin.Components
{
    public interface IQueryService
    {
        bool IsProcessRunning(string processName);
    }

    public class QueryService : IQueryService
    {
        public bool IsProcessRunning(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            return processes.Length > 0;
        }
    }
}
