using System.Windows;

namespace WifiCredentialPrompter
{
    public partial class App : Application
    {
        // Arguments: interface index, SSID, BSSID, security mask, choice mask.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Needs five arguments. A missing argument or a non-numeric one throws before the
            // window is shown.
            new MainWindow(int.Parse(e.Args[0]), e.Args[1], e.Args[2], ulong.Parse(e.Args[3]), ulong.Parse(e.Args[4])).Show();
        }
    }
}
