/*
 * Declares callbacks that COM clients invoke late-bound through IDispatch, for sleep and awake
 * notifications and for benchmark runs reporting a decimal score with an integer status.
 */
namespace OverclockingXtuSdkWrapper
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IOverclockingCOMEventHandler
    {
        void OnComXtuSleep();
        void OnComXtuAwake();
        void OnBenchmarkRunEvent(decimal score, int BenchmarkStatus);
    }
}
