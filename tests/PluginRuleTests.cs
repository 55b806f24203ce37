/*
 * Tests the plug-in's components in process, built directly with null loggers and ComDouble, a
 * DispatchProxy that answers each SDK or life-cycle call by method name and records the order of
 * calls. SetProcessor writes a fresh registry file, points INTELCONNECT_REGISTRY_FILE at it and
 * clears PlatformEligibilityChecker's static SKU answer through reflection, so each test's
 * processor is judged anew. NewInitializer hands one ComDouble to Initializer, Monitoring and the
 * checker, so a single set of answers drives a whole turn-on, turn-off or initialize path. Theory
 * rows trace how SDK answers map to results.
 */
using Intel.IntelConnect.IPC.CommonTypes;
using Intel.IntelConnect.IPC.Events.Service;
using Microsoft.Extensions.Logging.Abstractions;
using Overclocking.Plugin;
using Overclocking.Plugin.Components;
using Overclocking.Plugin.Executers;
using Overclocking.Plugin.Utilities;
using Overclocking.Plugin.Worker;
using OverclockingXtuSdkWrapper;
using OverclockingXtuSdkWrapper.Enum;
using System.Reflection;
using System.Text.Json.Nodes;
using Xunit;

namespace IntelConnect.Tests
{
    /// <summary>
    /// Test double of the XTU SDK (or of another interface): each method answers what the test sets, and the calls are recorded.
    /// </summary>
    public class ComDouble : DispatchProxy
    {
        /// <summary>
        /// Keyed by method name only, so overloads share one answer and arguments are ignored; a
        /// call with no answer set throws KeyNotFoundException from the lookup.
        /// </summary>
        private readonly Dictionary<string, Func<object>> _answers = new();

        /// <summary>
        /// Method names in call order. A name is added before its answer runs, so calls that throw
        /// are counted too.
        /// </summary>
        public List<string> Calls { get; } = new();

        /// <summary>
        /// The proxy DispatchProxy creates is itself a ComDouble, so the cast succeeds; the out
        /// parameter gives the same object viewed as the interface.
        /// </summary>
        public static ComDouble Create(out IOverclockingComInterface com)
        {
            com = Create<IOverclockingComInterface, ComDouble>();
            return (ComDouble)com;
        }

        /// <summary>
        /// The value is captured once and returned on every call, boxed as given, so its type must
        /// suit the method's return type (for example an int for GetISOStatus).
        /// </summary>
        public ComDouble Answer(string method, object value) => Answer(method, () => value);

        /// <summary>
        /// The function runs on each call, so answers can change during a test. Setting a method
        /// again replaces its earlier answer.
        /// </summary>
        public ComDouble Answer(string method, Func<object> answer)
        {
            _answers[method] = answer;
            return this;
        }

        /// <summary>
        /// Every later call of the method throws InvalidOperationException("SDK failure"), which
        /// tests use as the SDK's failure.
        /// </summary>
        public ComDouble Throw(string method)
        {
            _answers[method] = () => throw new InvalidOperationException("SDK failure");
            return this;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add(method.Name);
            return _answers[method.Name]();
        }
    }

    /// <summary>
    /// The rules the plug-in's jobs rest on. PlatformEligibilityChecker keeps its answers in static fields
    /// for the whole process; the processor's is cleared wherever a test sets a processor.
    /// </summary>
    public class PluginRuleTests
    {
        /// <summary>
        /// Every process name gets the same fixed answer, which stands for whether the XtuService
        /// process is running.
        /// </summary>
        private class QueryService(bool isRunning) : IQueryService
        {
            public bool IsProcessRunning(string processName) => isRunning;
        }

        private class Dispatcher : IEventDispatcher
        {
            public TaskCompletionSource<string> Cancelled { get; } = new();

            /// <summary>
            /// Dispatch always succeeds, so no event loop stops on a failed send.
            /// </summary>
            public Task<bool> DispatchEventAsync(EventMessageHeader eventMessage) => Task.FromResult(true);

            /// <summary>
            /// Only the first cancellation's reason completes Cancelled; TrySetResult ignores later
            /// ones.
            /// </summary>
            public Task CancelEventAsync(string topic, string reason, int code) => Task.FromResult(Cancelled.TrySetResult(reason));
        }

        private static string SetProcessor(string processorName)
        {
            // The checker caches its SKU answer in this static field. Setting it to null makes the
            // next check read the new registry file rather than reuse an earlier test's result.
            typeof(PlatformEligibilityChecker).GetField("_isPlatformSkuOCEligible", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return TestRegistry.Create(processorName);
        }

        private static PlatformEligibilityChecker NewChecker(IOverclockingComInterface com) =>
            new(new RegistryUtil(NullLogger<RegistryUtil>.Instance), NullLogger<PlatformEligibilityChecker>.Instance, com);

        /// <summary>
        /// The Monitoring instance and the checker are built on the same com as the Initializer, so
        /// one ComDouble answers every call.
        /// </summary>
        private static Initializer NewInitializer(IOverclockingComInterface com, bool isXtuServiceRunning = true) =>
            new(NullLogger<Initializer>.Instance, com, new Monitoring(NullLogger<Monitoring>.Instance, com), new QueryService(isXtuServiceRunning), NewChecker(com));

        private static SpeedOptimizer NewSpeedOptimizer(IOverclockingComInterface com) => new(NullLogger<SpeedOptimizer>.Instance, com);

        [Theory]
        [InlineData(false, 0, 3)]   // ISO not supported
        [InlineData(true, 1, 1)]    // already optimized
        [InlineData(true, 5, 0)]    // ready: EnableISO's result
        public void EnableSpeedOptimizerFollowsIsoStatus(bool isSupported, int isoStatus, int expected)
        {
            // EnableISO answers 0, so the "ready" row expects 0 from it; the other rows return 3
            // for unsupported and the status itself (1) when already optimized.
            var sdk = ComDouble.Create(out var com).Answer("IsISOSupported", isSupported).Answer("GetISOStatus", isoStatus).Answer("EnableISO", 0);

            Assert.Equal(expected, NewSpeedOptimizer(com).EnableSpeedOptimizer());
            // EnableISO is called only when the status is 5: the rows with status 0 and 1 never
            // reach it.
            Assert.Equal(isoStatus == 5, sdk.Calls.Contains("EnableISO"));
        }

        [Theory]
        [InlineData(0, 0)]      // turned off
        [InlineData(6, 6)]      // already off
        [InlineData(-1, 1)]     // another answer: the ISO status
        public void DisableSpeedOptimizerFollowsDisableIso(int disableResult, int expected)
        {
            // GetISOStatus answers 1, which is where the third row's expected 1 comes from: a
            // DisableISO answer other than 0 or 6 is replaced by the current ISO status.
            ComDouble.Create(out var com).Answer("IsISOSupported", true).Answer("DisableISO", disableResult).Answer("GetISOStatus", 1);

            Assert.Equal(expected, NewSpeedOptimizer(com).DisableSpeedOptimizer());
        }

        [Fact]
        public void SpeedOptimizerRethrowsSdkExceptions()
        {
            ComDouble.Create(out var com).Answer("IsISOSupported", true).Throw("GetISOStatus").Throw("DisableISO");
            var speedOptimizer = NewSpeedOptimizer(com);

            // Assert.Throws<Exception> matches the exact type Exception, so this shows the SDK's
            // InvalidOperationException arrives wrapped as InnerException and not rethrown as is.
            Assert.IsType<InvalidOperationException>(Assert.Throws<Exception>(() => speedOptimizer.EnableSpeedOptimizer()).InnerException);
            Assert.IsType<InvalidOperationException>(Assert.Throws<Exception>(() => speedOptimizer.DisableSpeedOptimizer()).InnerException);
        }

        [Fact]
        public void StopMonitoringReportsThatMonitoringStopped()
        {
            var isRunning = true;
            // The StopMonitoring answer sets the shared flag to false, so any later
            // MonitorIsRunning call answers false.
            ComDouble.Create(out var com).Answer("MonitorIsRunning", () => isRunning).Answer("StopMonitoring", () => isRunning = false);

            Assert.True(new Monitoring(NullLogger<Monitoring>.Instance, com).StopMonitoring());
            Assert.False(isRunning);
        }

        [Theory]
        [InlineData("Intel(R) Core(TM) Ultra 9 285K", true)]
        [InlineData("Intel(R) Core(TM) Ultra 7 265", false)]
        public void OnlyUnlockedCoreUltraProcessorsAreEligible(string processorName, bool expected)
        {
            SetProcessor(processorName);
            // No answers are set, so any SDK call made while judging eligibility would throw from
            // the answer lookup.
            ComDouble.Create(out var com);

            Assert.Equal(expected, NewChecker(com).IsPlatformSkuOCEligible);
        }

        /// <summary>
        /// Each expected list starts with NoFlags, and in the third row ocl_check_performed is left
        /// out once another flag is set.
        /// </summary>
        [Theory]
        [InlineData(IsoSystemCompatibilityFlags.NoFlags, new[] { IsoSystemCompatibilityFlags.NoFlags })]
        [InlineData(IsoSystemCompatibilityFlags.ocl_check_performed, new[] { IsoSystemCompatibilityFlags.NoFlags, IsoSystemCompatibilityFlags.ocl_check_performed })]
        [InlineData(IsoSystemCompatibilityFlags.ocl_check_performed | IsoSystemCompatibilityFlags.ocl_service_is_stopped,
            new[] { IsoSystemCompatibilityFlags.NoFlags, IsoSystemCompatibilityFlags.ocl_service_is_stopped })]
        public void CompatibilityFlagsAreListed(IsoSystemCompatibilityFlags flags, IsoSystemCompatibilityFlags[] expected)
        {
            ComDouble.Create(out var com).Answer("GetSystemCompatibilityFlags", flags);

            Assert.Equal(expected, NewChecker(com).GetSystemCompatibilityFlags());
        }

        [Theory]
        [InlineData("Intel(R) Core(TM) Ultra 7 265", true, true, true, IsoSystemCompatibilityFlags.ocl_non_supported_sku)]
        [InlineData(TestRegistry.EligibleProcessor, false, true, true, IsoSystemCompatibilityFlags.ocl_service_is_stopped)]
        [InlineData(TestRegistry.EligibleProcessor, true, false, true, IsoSystemCompatibilityFlags.IsOverclockingSupported)]
        [InlineData(TestRegistry.EligibleProcessor, true, true, false, IsoSystemCompatibilityFlags.ocl_service_is_stopped)]
        [InlineData(TestRegistry.EligibleProcessor, true, true, true, null)]
        public void InitializeChecksSkuServiceSdkAndMonitor(string processorName, bool isXtuServiceRunning, bool isSdkInitialized, bool isMonitorRunning, IsoSystemCompatibilityFlags? expectedFlag)
        {
            SetProcessor(processorName);
            // SDK compatibility flags report overclocking as supported, so a failure in a row
            // comes from the SKU, the service, SDK initialization or the monitor.
            ComDouble.Create(out var com).Answer("InitializeSDK", isSdkInitialized).Answer("MonitorIsRunning", isMonitorRunning)
                .Answer("GetSystemCompatibilityFlags", IsoSystemCompatibilityFlags.ocl_check_performed | IsoSystemCompatibilityFlags.IsOverclockingSupported);

            var result = NewInitializer(com, isXtuServiceRunning).Initialize();

            Assert.Equal(expectedFlag is null, result.IsSuccess);
            // Only the last flag is checked, so flags added earlier in the list are not pinned by
            // this test.
            if (expectedFlag is not null)
                Assert.Equal(expectedFlag, result.SystemCompatibilityFlags.Last());
        }

        /// <summary>
        /// Columns: turn on or off, service running, answer of the varied SDK method (null makes it
        /// throw), then the expected IsInitSuccess, IsCurrentOCOperationSuccess and ISOResult.
        /// </summary>
        [Theory]
        [InlineData(true, true, 5, true, true, 0)]          // on: ISO ready, EnableISO turns it on
        [InlineData(true, true, 1, true, false, 1)]         // on: already optimized
        [InlineData(true, false, 5, false, false, null)]    // on: initialization fails
        [InlineData(true, true, null, true, false, null)]   // on: the SDK throws
        [InlineData(false, true, 0, true, true, 0)]         // off: DisableISO turns it off
        [InlineData(false, true, 6, true, false, 6)]        // off: already off
        [InlineData(false, false, 0, false, false, null)]   // off: initialization fails
        [InlineData(false, true, null, true, false, null)]  // off: the SDK throws
        public void SpeedOptimizerIsTurnedOnAndOff(bool turnOn, bool isXtuServiceRunning, int? isoAnswer, bool expectedInit, bool expectedSuccess, int? expectedIsoResult)
        {
            SetProcessor(TestRegistry.EligibleProcessor);
            var sdk = ComDouble.Create(out var com).Answer("InitializeSDK", true).Answer("MonitorIsRunning", true)
                .Answer("IsISOSupported", true).Answer("EnableISO", 0).Answer("GetISOStatus", 1);
            // Turning on is steered by GetISOStatus and turning off by DisableISO; the other
            // method keeps its fixed answer (GetISOStatus 1 when turning off).
            var isoMethod = turnOn ? "GetISOStatus" : "DisableISO";
            if (isoAnswer is null)
                sdk.Throw(isoMethod);
            else
                sdk.Answer(isoMethod, isoAnswer);
            var worker = new SpeedOptimizerStatePersistenceWorker(NewSpeedOptimizer(com), NullLogger<SpeedOptimizerStatePersistenceWorker>.Instance,
                new RegistryUtil(NullLogger<RegistryUtil>.Instance), NewInitializer(com, isXtuServiceRunning));

            // A failed initialization or a thrown SDK call both end with a null ISOResult. Only
            // initialization failure also clears IsInitSuccess.
            var result = turnOn ? worker.TurnONSpeedOptimizer() : worker.TurnOffSpeedOptimizer();

            Assert.Equal(expectedInit, result.IsInitSuccess);
            Assert.Equal(expectedSuccess, result.IsCurrentOCOperationSuccess);
            Assert.Equal(expectedIsoResult, result.ISOResult);
        }

        [Theory]
        [InlineData(true, 1, "EnableISO")]  // on at sleep, off at wake: turned on
        [InlineData(false, 0, "DisableISO")] // off at sleep, on at wake: turned off
        public void WakeRestoresTheIsoStateSavedAtSleep(bool isIsoOnAtSleep, int expectedSaved, string expectedCall)
        {
            var registry = SetProcessor(TestRegistry.EligibleProcessor);
            // GetISOStatus answers 5 (ready) so that EnableISO is reached when the wake path turns
            // ISO on.
            var sdk = ComDouble.Create(out var com).Answer("InitializeSDK", true).Answer("MonitorIsRunning", true)
                .Answer("IsISOSupported", true).Answer("GetISOStatus", 5).Answer("EnableISO", 0).Answer("DisableISO", 0);
            var worker = new SpeedOptimizerStatePersistenceWorker(NewSpeedOptimizer(com), NullLogger<SpeedOptimizerStatePersistenceWorker>.Instance,
                new RegistryUtil(NullLogger<RegistryUtil>.Instance), NewInitializer(com));

            // IsIsoOn is answered differently at sleep and at wake, the later Answer replacing
            // this one, so the wake step always finds the state changed.
            sdk.Answer("IsIsoOn", isIsoOnAtSleep);
            worker.SaveSpeedOptimizerState();
            Assert.Equal(expectedSaved, TestRegistry.Parameter(registry, "OCStautsAtLastSleep"));
            sdk.Answer("IsIsoOn", !isIsoOnAtSleep);
            worker.PersistSpeedOptimizerState();

            // Only the restoring call is checked; the test does not assert that the opposite call
            // is absent.
            Assert.Contains(expectedCall, sdk.Calls);
        }

        [Fact]
        public void XtuServiceMonitoringStopsRightAfterItStarts()
        {
            var dispatcher = new Dispatcher();
            var worker = new XtuServiceMonitorWorker(NullLogger<XtuServiceMonitorWorker>.Instance, new QueryService(true));

            worker.StartMonitoring(dispatcher);
            worker.StopMonitoring();

            // Wait returns false after 5 s if CancelEventAsync was never called, so the stop must
            // cancel the monitoring event even right after its start.
            Assert.True(dispatcher.Cancelled.Task.Wait(5000));
        }

        [Fact]
        public async Task SuspendResumeXtuAnswersItsFailure()
        {
            // ComDouble.Create only builds the SDK interface, so the life-cycle double is created
            // through DispatchProxy directly.
            var lifeCycleManager = DispatchProxy.Create<IOverclockingLifeCycleManager, ComDouble>();
            ((ComDouble)(object)lifeCycleManager).Throw("SuspendResumeXTU");
            var executer = new SuspendResumeXTUExecuter(NullLogger<SuspendResumeXTUExecuter>.Instance, new CancellationTokenSource(), lifeCycleManager);

            // The SDK failure comes back as IsSuccess false in the JSON response rather than as an
            // exception.
            var response = await executer.ExecuteRequestAsync("""{"IsSuspend":true}""", new Dispatcher());

            Assert.False((bool)JsonNode.Parse(response)["IsSuccess"]);
        }
    }
}
