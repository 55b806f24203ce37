/*
 * Runs the overclocking plug-in end to end. Each test starts a PluginHost process over a fresh
 * registry file, usually with an XtuService process running. It sends requests as lines on the
 * host's input and reads responses, events, cancellations and log lines back from the host's
 * output and error streams. A stopped service is produced by killing the XtuService process in the
 * middle of a test. Drain and register/unregister pairs keep event reads from matching lines
 * printed earlier, and tests that reuse one registry file read back what the plug-in wrote there.
 */
using Xunit;

namespace IntelConnect.Tests
{
    /// <summary>
    /// The Overclocking plug-in's jobs, run through examples/PluginHost as the Intel Connect service runs them.
    /// </summary>
    public class PluginJobTests
    {
        /// <summary>
        /// The polling topic shared by the register, unregister, NextEvent and NextCancel calls
        /// below, so all of them match the same "event"/"cancel" prefix.
        /// </summary>
        private const string DataEvent = "Overclocking.Plugin.OverclockingDataEvent";

        /// <summary>
        /// With ISOAlwaysOn set to 1, the host turns ISO on before any request arrives, so the
        /// explicit turn-on answers 1 (already on) rather than 0.
        /// </summary>
        [Fact]
        public void StartTurnsIsoOnWhenAlwaysOnAndStopTurnsItOff()
        {
            var registry = TestRegistry.Create(parameters: ("ISOAlwaysOn", 1));
            // Using declarations dispose in reverse order, so the host is killed before the
            // XtuService process it depends on.
            using var xtuService = new XtuService();
            using var host = new PluginHost(registry);

            var turnOn = host.Send("Overclocking.Plugin.TurnOnAutoOverclocking")["AutoOverclockingResult"];
            Assert.Equal(1, (int?)turnOn["ISOResult"]); // already on
            // Stop closes the host's input and waits for it to exit, so the plug-in's shutdown
            // writes are in the registry file before the assertions read it; the later Dispose
            // then sees the process has exited and kills nothing.
            host.Stop();

            Assert.Equal(1, TestRegistry.Parameter(registry, "OCStautsAtLastStartup"));
            Assert.Equal(1, TestRegistry.Parameter(registry, "OCStautsAtLastShutdown"));
        }

        [Fact]
        public void EchoAnswersWithTheMessage()
        {
            using var xtuService = new XtuService();
            using var host = new PluginHost(TestRegistry.Create());

            // The reply is the request's message followed by " from XTUEchoRequestExecuter".
            var response = host.Send("Overclocking.Plugin.Echo", """{"message":"hello"}""");

            Assert.Equal("hello from XTUEchoRequestExecuter", (string)response["Message"]);
        }

        [Fact]
        public void PlatformCompatibilityFollowsTheProcessor()
        {
            // This is a plain variable rather than a using declaration because the process is
            // killed part way through, to make the same host report a stopped service.
            var xtuService = new XtuService();
            using (var host = new PluginHost(TestRegistry.Create()))
            {
                var compatibility = host.Send("Overclocking.Plugin.GetPlatformCompatibility")["PlatformCompatibility"];
                Assert.True((bool)compatibility["IsSystemCompatible"]);
                Assert.Equal(TestRegistry.EligibleProcessor, (string)compatibility["ProcessorName"]);

                xtuService.Dispose();
                // The host stays up, so this second request sees the service gone and answers with
                // ocl_service_is_stopped as the only flag.
                var stopped = host.Send("Overclocking.Plugin.GetPlatformCompatibility")["PlatformCompatibility"];
                Assert.False((bool)stopped["IsSystemCompatible"]);
                Assert.Equal(["ocl_service_is_stopped"], stopped["List"].AsArray().Select(flag => (string)flag));
            }
            // A new XtuService process replaces the killed one, so the second host's only failing
            // check is its processor, which is read from its own registry file.
            using var xtuServiceAgain = new XtuService();
            using (var host = new PluginHost(TestRegistry.Create("Intel(R) Core(TM) Ultra 7 265")))
            {
                var compatibility = host.Send("Overclocking.Plugin.GetPlatformCompatibility")["PlatformCompatibility"];
                Assert.False((bool)compatibility["IsSystemCompatible"]);
                Assert.Equal(["ocl_non_supported_sku"], compatibility["List"].AsArray().Select(flag => (string)flag));
                // The version fields and IsUPVEnabled are still filled in when the processor is
                // refused.
                Assert.NotNull((string)compatibility["XTUVersion"]);
                Assert.NotNull((string)compatibility["IPFVersion"]);
                Assert.True((bool)compatibility["IsUPVEnabled"]);
            }
        }

        [Fact]
        public void AutoOverclockingTurnsOnAndOffWhileXtuServiceRuns()
        {
            var xtuService = new XtuService();
            using var host = new PluginHost(TestRegistry.Create());

            // On a fresh start ISO is off, so turning it on answers 0 with success; a second
            // turn-on answers 1 and reports no success because nothing changed.
            var turnOn = host.Send("Overclocking.Plugin.TurnOnAutoOverclocking")["AutoOverclockingResult"];
            Assert.Equal(0, (int?)turnOn["ISOResult"]);
            Assert.True((bool)turnOn["IsCurrentOCOperationSuccess"]);
            var again = host.Send("Overclocking.Plugin.TurnOnAutoOverclocking")["AutoOverclockingResult"];
            Assert.Equal(1, (int?)again["ISOResult"]);
            Assert.False((bool)again["IsCurrentOCOperationSuccess"]);
            var turnOff = host.Send("Overclocking.Plugin.TurnOffAutoOverclocking")["AutoOverclockingResult"];
            Assert.Equal(0, (int?)turnOff["ISOResult"]);
            Assert.True((bool)turnOff["IsCurrentOCOperationSuccess"]);

            xtuService.Dispose();
            // Once the service process is gone, initialization fails before any ISO call, and the
            // first compatibility flag names the stopped service.
            var stopped = host.Send("Overclocking.Plugin.TurnOnAutoOverclocking")["AutoOverclockingResult"];
            Assert.False((bool)stopped["IsInitSuccess"]);
            Assert.Equal("ocl_service_is_stopped", (string)stopped["SystemCompatibilityFlagsList"][0]);
        }

        [Fact]
        public void SettingsAreKeptAcrossRuns()
        {
            // One registry file is shared by both hosts, so a value set in the first host's run
            // must be read back by the second from the file. No XtuService process is started for
            // these setting requests.
            var registry = TestRegistry.Create();
            using (var host = new PluginHost(registry))
            {
                Assert.True((bool)host.Send("Overclocking.Plugin.AddUpdateSetting", """{"SettingName":"ISOAlwaysOn","SettingValue":0}""")["IsSuccess"]);
                Assert.Equal(0, (int)host.Send("Overclocking.Plugin.GetSettingValue", """{"SettingName":"ISOAlwaysOn","DefaultValue":-1}""")["SettingValue"]);
                // A name never stored returns the request's DefaultValue, here -1.
                Assert.Equal(-1, (int)host.Send("Overclocking.Plugin.GetSettingValue", """{"SettingName":"NeverSet","DefaultValue":-1}""")["SettingValue"]);
            }
            // The first host was disposed (killed if still running) at the end of its block, so
            // this host sees only what reached the file.
            using (var host = new PluginHost(registry))
            {
                Assert.Equal(0, (int)host.Send("Overclocking.Plugin.GetSettingValue", """{"SettingName":"ISOAlwaysOn","DefaultValue":-1}""")["SettingValue"]);
            }
        }

        [Fact]
        public void SuspendHoldsPollingAndResumeRestoresIso()
        {
            // A 200 ms polling interval lets the 500 ms sleep and the 1 s wait below cover several
            // missed polls.
            var registry = TestRegistry.Create(parameters: ("KillerISOPollingInterval", 200));
            using var xtuService = new XtuService();
            using var host = new PluginHost(registry);
            host.Send("Overclocking.Plugin.GetPlatformCompatibility");
            host.Send("Overclocking.Plugin.TurnOnAutoOverclocking");
            host.RegisterEvent(DataEvent);
            Assert.NotNull(host.NextEvent(DataEvent));

            host.Send("Overclocking.Plugin.SuspendResumeXTU", """{"IsSuspend":true}""");
            // The sleep-time ISO state (1, on) is in the file by the time the suspend request has
            // been answered.
            Assert.Equal(1, TestRegistry.Parameter(registry, "OCStautsAtLastSleep"));
            Thread.Sleep(500);
            // Drain drops events printed before the suspend took hold, so the one-second wait can
            // time out only if polling really stopped.
            host.Drain();
            // NextEvent throws TimeoutException when no matching line arrives within the given
            // time.
            Assert.Throws<TimeoutException>(() => host.NextEvent(DataEvent, 1000));
            host.RegisterEvent(DataEvent, register: false);
            Assert.EndsWith("Polling Terminated", host.NextCancel(DataEvent));

            // ISO is turned off while suspended, so on resume the saved state (on) differs from
            // the current one and the plug-in must turn ISO back on. The log line and the
            // following "already on" answer (1) show that it did.
            host.Send("Overclocking.Plugin.TurnOffAutoOverclocking");
            host.Send("Overclocking.Plugin.SuspendResumeXTU", """{"IsSuspend":false}""");
            host.NextLog(line => line.Contains("Turn on ISO successful"));
            Assert.Equal(1, (int?)host.Send("Overclocking.Plugin.TurnOnAutoOverclocking")["AutoOverclockingResult"]["ISOResult"]);
        }

        [Fact]
        public void OverclockingDataIsPolledWhileIsoIsOn()
        {
            using var xtuService = new XtuService();
            // With a 500 ms polling interval, the gap between two events is measured against 400
            // ms, a lower bound just under one interval, and 5 s.
            using var host = new PluginHost(TestRegistry.Create(parameters: ("KillerISOPollingInterval", 500)));
            host.Send("Overclocking.Plugin.TurnOnAutoOverclocking");

            host.RegisterEvent(DataEvent);
            var first = host.NextEvent(DataEvent);
            // The clock starts once the first event has been taken, so the measured span is the
            // gap between two polls.
            var started = DateTime.UtcNow;
            var second = host.NextEvent(DataEvent);
            Assert.InRange(DateTime.UtcNow - started, TimeSpan.FromMilliseconds(400), TimeSpan.FromSeconds(5));
            Assert.All([first, second], data => Assert.True((bool)data["AutoOverclockingPageData"]["IsIsoOn"]));
            Assert.Equal(0, (int?)second["AutoOverclockingPageData"]["PollingStatus"]);
            host.RegisterEvent(DataEvent, register: false);
            Assert.EndsWith("Polling Terminated", host.NextCancel(DataEvent));

            host.Send("Overclocking.Plugin.TurnOffAutoOverclocking");
            // Turn-off's response and any events printed before re-registration are dropped, so
            // the next event read comes from the new registration.
            host.Drain();
            host.RegisterEvent(DataEvent);
            var isoOff = host.NextEvent(DataEvent);
            // With ISO off, the single event sent carries status 3 and polling then cancels
            // itself, with a reason ending in "ISO Is Off", without an unregister.
            Assert.Equal(3, (int?)isoOff["AutoOverclockingPageData"]["PollingStatus"]); // ISOOff
            Assert.EndsWith("ISO Is Off", host.NextCancel(DataEvent));
        }

        [Fact]
        public void BenchmarkSendsItsScore()
        {
            using var xtuService = new XtuService();
            using var host = new PluginHost(TestRegistry.Create());

            host.RegisterEvent("Overclocking.Plugin.BenchmarkingEvent");

            // Registering the topic alone starts a benchmark; its event carries a positive score.
            Assert.True((decimal)host.NextEvent("Overclocking.Plugin.BenchmarkingEvent")["BenchmarkData"]["score"] > 0);
        }

        [Fact]
        public void XtuServiceMonitoringTellsWhenTheServiceStops()
        {
            var xtuService = new XtuService();
            using var host = new PluginHost(TestRegistry.Create());
            // several topics in one request: each is started, and each stopped
            var topics = """{"Topics":["Overclocking.Plugin.XtuServiceMonitoringEvent","Overclocking.Plugin.BenchmarkingEvent"],"Register":true}""";
            // The helper RegisterEvent takes one topic, so the two-topic request is sent directly.
            host.Send("Overclocking.Plugin.RegisterEvent", topics);
            // NextLog reads the host's error stream, where the plug-in's log lines go.
            host.NextLog(line => line.Contains("XtuServiceStatus On = True"));
            Assert.NotNull(host.NextEvent("Overclocking.Plugin.BenchmarkingEvent"));

            xtuService.Dispose();

            Assert.False((bool)host.NextEvent("Overclocking.Plugin.XtuServiceMonitoringEvent")["IsXtuServiceRunning"]);
            // Neither topic name contains "true", so Replace flips only the Register flag.
            host.Send("Overclocking.Plugin.RegisterEvent", topics.Replace("true", "false"));
            Assert.EndsWith("Xtu Service monitor Terminated", host.NextCancel("Overclocking.Plugin.XtuServiceMonitoringEvent"));
        }
    }
}
