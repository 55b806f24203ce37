// Stand-in for the XTU SDK COM server (OverclockingXtuSdkWrapper.OverclockingComInterface), which drives
// Intel hardware through the XTU service on Windows. A plain model of the device, in memory for the life
// of the object: a platform that supports overclocking and ISO, is unlocked and has Turbo Boost on.
// Initializing the SDK starts its monitor. Readings come from this machine where Linux shows them
// (CPU utilisation from /proc/stat, core frequency from cpufreq, package temperature from the
// x86_pkg_temp thermal zone); any other reading is -1 with a non-zero MonitorUnavailable.
using Overclocking.Plugin.Contract.Messages.Constants;
using OverclockingXtuSdkWrapper.Enum;
using System.Diagnostics;

namespace OverclockingXtuSdkWrapper
{
    public class OverclockingComInterface : IOverclockingComInterface
    {
        private bool _isIsoOn;
        private bool _isMonitoring;
        private IOverclockingCOMEventHandler _xtuEventHandler;
        private IOverclockingCOMEventHandler _benchmarkEventHandler;
        private long[] _lastCpuTimes;

        public bool InitializeSDK() => StartMonitoring();

        public bool InitializeBenchmarkSDK() => true;

        public bool RegisterToXTUEventBroadcast() => true;

        public bool RegisterToXTUCOMEvents(IOverclockingCOMEventHandler eventHandler)
        {
            _xtuEventHandler = eventHandler;
            return true;
        }

        public bool RegisterToXTUBenchmarkEvents() => true;

        public bool RegisterToXTUBenchmarkCOMEvents(IOverclockingCOMEventHandler eventHandler, EventType eventType)
        {
            _benchmarkEventHandler = eventHandler;
            return true;
        }

        public bool UnRegisterFromXTUBenchmarkCOMEvents()
        {
            _benchmarkEventHandler = null;
            return true;
        }

        public int EnableISO()
        {
            _isIsoOn = true;
            return 0;
        }

        public int DisableISO()
        {
            if (!_isIsoOn)
                return 6;
            _isIsoOn = false;
            return 0;
        }

        public int GetISOStatus() => _isIsoOn ? 1 : 5;

        public bool IsISOSupported() => true;

        public IsoSystemCompatibilityFlags GetSystemCompatibilityFlags() => IsoSystemCompatibilityFlags.ocl_check_performed;

        public bool StartMonitoring()
        {
            _isMonitoring = true;
            return true;
        }

        public bool StopMonitoring()
        {
            _isMonitoring = false;
            return true;
        }

        public bool MonitorIsRunning() => _isMonitoring;

        public decimal GetMaxPCoreFreq(out int MonitorUnavailable) => Reading(MaxCoreFrequency(), out MonitorUnavailable);

        public decimal GetMaxECoreFreq(out int MonitorUnavailable) => Reading(null, out MonitorUnavailable);

        public decimal GetPackageTemp(out int MonitorUnavailable) => Reading(PackageTemperature(), out MonitorUnavailable);

        public decimal GetPackageTDP(out int MonitorUnavailable) => Reading(null, out MonitorUnavailable);

        public decimal GetCPUUtilization(out int MonitorUnavailable) => Reading(CpuUtilization(), out MonitorUnavailable);

        public bool IsIsoOn() => _isIsoOn;

        public bool IsIsoOff() => !_isIsoOn;

        public string GetInstalledIpfVersion(out int IsGetSuccess)
        {
            IsGetSuccess = 0;
            return "1.0.0";
        }

        public string GetXTUVersion(out int IsGetSuccess)
        {
            IsGetSuccess = 0;
            return "7.14.0";
        }

        public bool GetBiosUPVEnabled(out int IsGetSuccess)
        {
            IsGetSuccess = 0;
            return true;
        }

        public string GetHWSKU(out int IsGetSuccess)
        {
            IsGetSuccess = 0;
            return "K";
        }

        public bool PlatformCompatibilityCheck() => true;

        public string[] GetListPlatformCompatibilityIssues() => [];

        public void RunBenchmark()
        {
            _ = Task.Run(() =>
            {
                const int loops = 20_000_000;
                var watch = Stopwatch.StartNew();
                double sum = 0;
                for (int i = 1; i <= loops; i++)
                    sum += Math.Sqrt(i);
                watch.Stop();
                GC.KeepAlive(sum);
                // Loops per millisecond on this machine.
                var score = Math.Round(loops / (decimal)Math.Max(watch.Elapsed.TotalMilliseconds, 1));
                _benchmarkEventHandler?.OnBenchmarkRunEvent(score, (int)BenchMarkStatus.Passed);
            });
        }

        public void TriggerXTUComEvent(bool isSuspended)
        {
            if (isSuspended)
                _xtuEventHandler?.OnComXtuSleep();
            else
                _xtuEventHandler?.OnComXtuAwake();
        }

        public bool IsOverclockSupported() => true;

        public bool IsSystemUnlocked() => true;

        public bool IsTurboBoostTechnologyEnabled() => true;

        public int NumAllowedOCTurboBins() => 2;

        private static decimal Reading(decimal? value, out int monitorUnavailable)
        {
            monitorUnavailable = value is null ? 1 : 0;
            return value ?? -1;
        }

        // Highest current core frequency in GHz (cpufreq gives kHz).
        private static decimal? MaxCoreFrequency()
        {
            if (!Directory.Exists("/sys/devices/system/cpu"))
                return null;
            var frequencies = Directory.GetDirectories("/sys/devices/system/cpu", "cpu*")
                .Select(cpu => Path.Combine(cpu, "cpufreq", "scaling_cur_freq"))
                .Where(File.Exists)
                .Select(file => decimal.Parse(File.ReadAllText(file)))
                .ToList();
            return frequencies.Count > 0 ? frequencies.Max() / 1_000_000 : null;
        }

        // Package temperature in degrees Celsius (the thermal zone gives millidegrees).
        private static decimal? PackageTemperature()
        {
            var zone = Directory.Exists("/sys/class/thermal")
                ? Directory.GetDirectories("/sys/class/thermal", "thermal_zone*")
                    .FirstOrDefault(zone => File.ReadAllText(Path.Combine(zone, "type")).Trim() == "x86_pkg_temp")
                : null;
            return zone is null ? null : decimal.Parse(File.ReadAllText(Path.Combine(zone, "temp"))) / 1000;
        }

        // Busy share of all CPUs in percent since the previous reading (since boot at the first).
        private decimal? CpuUtilization()
        {
            if (!File.Exists("/proc/stat"))
                return null;
            var times = File.ReadLines("/proc/stat").First()
                .Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray();
            var last = _lastCpuTimes ?? new long[times.Length];
            _lastCpuTimes = times;
            long total = times.Sum() - last.Sum();
            long idle = times[3] + times[4] - last[3] - last[4];
            return total > 0 ? Math.Round(100m * (total - idle) / total, 1) : 0;
        }
    }
}
