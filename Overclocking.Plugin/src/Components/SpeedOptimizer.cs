/*
 * Switches the speed optimizer on and off through IOverclockingComInterface and reports the
 * outcome as an integer code. Both switch methods first ask the SDK whether the feature is
 * supported and return 3 if it isn't. Otherwise, Enable reads the current status and calls
 * EnableISO only when that status is 5. Disable calls DisableISO at once and falls back to a
 * status read for results other than 6 and 0. SDK exceptions in the two switch methods and in
 * IsIsoOn are logged and rethrown wrapped in a plain Exception. Start only logs.
 */
using Microsoft.Extensions.Logging;
using OverclockingXtuSdkWrapper;

namespace Overclocking.Plugin.Components
{
    public class SpeedOptimizer
    {
        private readonly IOverclockingComInterface _ocComInterface;
        private readonly ILogger<SpeedOptimizer> _logger;
        public SpeedOptimizer(ILogger<SpeedOptimizer> logger, IOverclockingComInterface ocComInterface)
        {
            _ocComInterface = ocComInterface;
            _logger = logger;
        }

        /// <summary>
        /// Start Speed Optimizer
        /// </summary>
        public void Start()
        {
            _logger.LogInformation("Speed Optimizer started");
        }


        /// <summary>
        /// Check if ISO is supported by the platform
        /// </summary>
        public bool IsISOSupported()
        {
            // Asks the SDK on every call; unlike PlatformEligibilityChecker.IsIsoSupported,
            // nothing is cached and nothing is caught here.
            return _ocComInterface.IsISOSupported();
        }


        /// <summary>
        /// API To Enable Speed Optimizer
        /// </summary>
        public int EnableSpeedOptimizer()
        {
            _logger.LogInformation("Speed Optimizer : Enable ISO - Attempting to validate and Turn on ISO");

            int isoSetResult;
            try
            {
                if (!IsISOSupported())
                {
                    isoSetResult = 3; //denotes that speed optimizer is not supported
                    _logger.LogWarning("Speed Optimizer : Enable ISO - Speed Optimizer not supported");
                }
                else
                {
                    // The returned integer mixes status values and tune results. Statuses 1 and 2
                    // come back unchanged with no further SDK call, status 5 is replaced by the
                    // result of EnableISO, and any other status is returned as read. For example,
                    // status 2 returns 2, while status 5 followed by an EnableISO result r returns
                    // r.
                    int isoStatus = _ocComInterface.GetISOStatus();
                    if (isoStatus is 1 or 2)
                    {
                        _logger.LogWarning("Speed Optimizer : Enable ISO - Speed Optimizer already optimized");
                        isoSetResult = isoStatus;
                    }
                    else if (isoStatus is 5)
                    {
                        _logger.LogInformation("Speed Optimizer : Enable ISO - Enabling ISO");
                        int isoTuneResult = _ocComInterface.EnableISO();
                        _logger.LogInformation($"Speed Optimizer : Enable ISO - ISO Tune Result = {isoTuneResult}");
                        isoSetResult = isoTuneResult;
                    }
                    else
                    {
                        isoSetResult = isoStatus;
                    }
                }
                _logger.LogInformation($"Speed Optimizer : Enable ISO - ISO Result = {isoSetResult}");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Speed Optimizer : Exception occured while enabling ISO ");
                // The inner exception keeps the SDK error; callers see only the outer message
                // unless they inspect it.
                throw new Exception("Enabling ISO Failed", e);
            }
            return isoSetResult;
        }

        /// <summary>
        /// API To Disable Speed Optimizer
        /// </summary>
        public int DisableSpeedOptimizer()
        {
            _logger.LogInformation("Speed Optimizer : Disable ISO - Attempting to turn off ISO");
            int isoSetResult;
            try
            {
                if (!IsISOSupported())
                {
                    isoSetResult = 3; //denotes that speed optimizer is not supported
                    _logger.LogWarning("Speed Optimizer : Disable ISO - Speed Optimizer not supported");
                }
                else
                {
                    // Disable is attempted without a prior status read; result codes 6 and 0 are
                    // handed back as they are.
                    int isoTuneResult = _ocComInterface.DisableISO();
                    _logger.LogInformation($"Speed Optimizer : Disable ISO - ISO Tune Result = {isoTuneResult}");
                    if (isoTuneResult is 6) // ISO off
                    {
                        _logger.LogWarning("Speed Optimizer : Disable ISO - ISO already Off");
                        isoSetResult = isoTuneResult;
                    }
                    else if (isoTuneResult is 0) // OC and ISO lock off
                    {
                        _logger.LogInformation("Speed Optimizer : Disable ISO - Successfully disabled Intel Speed Optimizer");
                        isoSetResult = isoTuneResult;
                    }
                    else
                    {
                        // For any other tune result the caller gets a fresh status instead, so
                        // that tune code appears only in the log.
                        isoSetResult = _ocComInterface.GetISOStatus();
                    }
                }
                _logger.LogInformation($"Speed Optimizer : Disable ISO - ISO Result = {isoSetResult}");
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Exception occured while enabling ISO - {e}");
                throw new Exception("Disabling ISO Failed", e);
            }
            return isoSetResult;
        }


        /// <summary>
        /// Check if speed optimizer is on 
        /// </summary>
        public bool IsIsoOn()
        {
            try
            {
                // Failures follow the same wrap-and-rethrow pattern as the switch methods, so a
                // failed query never reads as false.
                return _ocComInterface.IsIsoOn();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception occured while querying for ISO Status ON");
                throw new Exception("Query for IS ISO ON failed", e);
            }
        }
    }
}
