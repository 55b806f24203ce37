/*
 * Checks that every named Windows service is installed and in the Running state. Names are
 * compared with the service name, not the display name, and case is ignored.
 */
using System;
using System.Linq;
using System.ServiceProcess;

namespace Intel.IntelConnect.Utils.Services
{
    public static class ServiceStateProvider
    {
        public static bool AreServicesRunning(string[] serviceNames)
        {

            ServiceController[] services;
            try
            {
                services = ServiceController.GetServices();
            }
            catch (System.Exception)
            {
                // Failing to enumerate services is reported as "not running" rather than thrown.
                return false;
            }

            var runningServices = services.Where(s => s.Status == ServiceControllerStatus.Running);

            // An empty array of names makes All return true.
            return serviceNames.All(name => runningServices.Any(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase))) ;        }

    }
}
