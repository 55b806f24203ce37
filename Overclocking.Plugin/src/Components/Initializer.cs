/*
 * Decides whether overclocking can be used and brings up the SDK behind IOverclockingComInterface,
 * returning an InitializerResult that holds a success flag and a list of compatibility flags.
 * Initialize runs its checks in a fixed order: first the processor model eligibility from
 * PlatformEligibilityChecker, then whether a process named XtuService exists, and only then the
 * private SDK start-up. That start-up also requires the Monitoring component to report its monitor
 * as running. When one of the first two checks fails, or when the monitor is not running after a
 * successful start-up, the chain stops with a single flag. A failed SDK start-up instead asks the
 * platform for its full set of compatibility flags. Start only logs.
 */
using Microsoft.Extensions.Logging;
using Overclocking.Plugin.DataObject;
using OverclockingXtuSdkWrapper;
using OverclockingXtuSdkWrapper.Enum;

namespace Overclocking.Plugin.Components
{
    public class Initializer
    {
        private readonly IOverclockingComInterface _ocComInterface;
        private readonly ILogger<Initializer> _logger;
        private readonly Monitoring _monitoring;
        private readonly IQueryService _queryService;
        private readonly PlatformEligibilityChecker _platformEligibilityChecker;

        public Initializer(ILogger<Initializer> logger,
                           IOverclockingComInterface ocComInterface,
                           Monitoring monitoring,
                           IQueryService queryService,
                           PlatformEligibilityChecker platformEligibilityChecker)
        {
            _ocComInterface = ocComInterface;
            _logger = logger;
            _monitoring = monitoring;
            _queryService = queryService;
            _platformEligibilityChecker = platformEligibilityChecker;
        }

        /// <summary>
        /// Start Initializer
        /// </summary>
        public void Start()
        {
            _logger.LogInformation("Initializer started");
        }


        /// <summary>
        /// Initialize Overclocking SDK to Fetch intelOCLib.dll and interface with it to support OC operation on powertools UI component
        /// </summary>
        private InitializerResult InitializeSDK()
        {
            InitializerResult overclockingResult = new InitializerResult();
            try
            {
                // A false return here is a handled failure path: the platform's compatibility
                // flags are fetched so the caller can see why, and the list is logged only when it
                // is non-null and non-empty.
                if (!_ocComInterface.InitializeSDK())
                {
                    _logger.LogInformation("Initializer : SDK Initialization failed");
                    overclockingResult.SystemCompatibilityFlags = _platformEligibilityChecker.GetSystemCompatibilityFlags();
                    overclockingResult.IsSuccess = false;
                    if (overclockingResult.SystemCompatibilityFlags is not null && overclockingResult.SystemCompatibilityFlags.Count > 0)
                        _logger.LogInformation("OCLCM - Compatibility issue List [Initialize failure] - " + String.Join(", ", overclockingResult.SystemCompatibilityFlags));
                }
                else
                {
                    // A successful SDK start still counts as a failure when the monitor isn't
                    // running; the result then carries only ocl_service_is_stopped, which is the
                    // same flag Initialize reports when the process is missing.
                    if (!_monitoring.IsMonitorRunning())
                    {
                        _logger.LogInformation("Initializer : XTU service stopped running");
                        overclockingResult.IsSuccess = false;
                        overclockingResult.SystemCompatibilityFlags = [IsoSystemCompatibilityFlags.ocl_service_is_stopped];
                        return overclockingResult;
                    }
                    _logger.LogInformation("Initializer : SDK Initialization success");
                    overclockingResult.IsSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while fetching the compatibility flags,
                // leaves IsSuccess false and the flags as they were before the throw, or as
                // InitializerResult initialises them.
                _logger.LogError(ex, $"Initializer : Exception occured while Initialization - {ex}");
                overclockingResult.IsSuccess = false;
            }
            return overclockingResult;
        }


        /// <summary>
        /// Start the initialization flow
        /// The reason for having a separate method of InitializeSDK is to InitializeSDK anytime when necessary
        /// </summary>
        public InitializerResult Initialize()
        {
            InitializerResult overclockingResult = new InitializerResult();
            // The eligibility property reads the registry only on its first use and then caches
            // the answer statically, so later calls here cost no lookup.
            if (!_platformEligibilityChecker.IsPlatformSkuOCEligible)
            {
                overclockingResult.IsSuccess = false;
                overclockingResult.SystemCompatibilityFlags = [IsoSystemCompatibilityFlags.ocl_non_supported_sku];
                return overclockingResult;
            }
            else
            {
                // The name is matched without an extension; if no such process exists, the SDK is
                // not touched at all.
                if (!_queryService.IsProcessRunning("XtuService"))
                {
                    overclockingResult.IsSuccess = false;
                    overclockingResult.SystemCompatibilityFlags = [IsoSystemCompatibilityFlags.ocl_service_is_stopped];
                    _logger.LogInformation("OCLCM : XTU not running");
                    return overclockingResult;
                }
                return InitializeSDK();
            }
        }

        /// <summary>
        /// Wrapper Method for benchmark Dll to load
        /// </summary>
        public bool InitializeBenchmarkSDK()
        {
            // Passes the SDK's answer straight through; unlike InitializeSDK, nothing here catches
            // exceptions.
            return _ocComInterface.InitializeBenchmarkSDK();
        }
    }
}
