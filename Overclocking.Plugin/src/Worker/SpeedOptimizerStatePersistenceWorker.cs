/*
 * Saves the ISO on/off state to the registry and later restores it. SaveSpeedOptimizerState writes
 * OCStautsAtLastSleep, and PersistSpeedOptimizerState reads it back and turns the optimizer on or
 * off to match. TurnONSpeedOptimizer and TurnOffSpeedOptimizer each run Initializer.Initialize
 * first and act only when it succeeds. Both then map the outcome into an AutoOverclockingResult
 * through GetReturnResult. Exceptions are caught in every public method and turned into log
 * entries or failure results.
 */
using Microsoft.Extensions.Logging;
using Overclocking.Contract.Messages;
using Overclocking.Plugin.Components;
using Overclocking.Plugin.Contract.DataObjects;
using Overclocking.Plugin.Utilities;

namespace Overclocking.Plugin.Worker
{
    public class SpeedOptimizerStatePersistenceWorker
    {
        private ILogger<SpeedOptimizerStatePersistenceWorker> _logger;

        private readonly SpeedOptimizer _speedOptimizer;

        private readonly RegistryUtil _registryUtil;

        private readonly Initializer _initializer;
        public SpeedOptimizerStatePersistenceWorker(SpeedOptimizer speedOptimizer, ILogger<SpeedOptimizerStatePersistenceWorker> logger, RegistryUtil regUtil, Initializer initializer)
        {
            _logger = logger;
            _speedOptimizer = speedOptimizer;
            _registryUtil = regUtil;
            _initializer = initializer;
        }

        /// <summary>
        /// Set only by SaveSpeedOptimizerState; PersistSpeedOptimizerState uses its own local of
        /// the same name.
        /// </summary>
        private bool isIsoOn;
        public void SaveSpeedOptimizerState()
        {
            int regValue;
            try
            {
                isIsoOn = _speedOptimizer.IsIsoOn();
                // Stored values are 1 for on and 0 for off; the catch below stores 2 when IsIsoOn
                // throws.
                regValue = isIsoOn ? 1 : 0;
            }
            catch
            {
                regValue = 2;
            }
            // Written even when reading the state failed, so a later PersistSpeedOptimizerState
            // sees 2 rather than an older value.
            _registryUtil.SetRegistryValue("SYSTEM\\CurrentControlSet\\Services\\Intel Network Helper Service\\Parameters", "OCStautsAtLastSleep", regValue);
            _logger.LogInformation($"ISOPersistenceWorker : Stored OCStatusAtLastSleep with Value - {regValue}");
        }

        public void PersistSpeedOptimizerState()
        {
            try
            {
                // A missing value defaults to 2, the same value written when the state could not
                // be read, so neither restore branch runs.
                var lastStoredValue = _registryUtil.GetRegistryValueInt("SYSTEM\\CurrentControlSet\\Services\\Intel Network Helper Service\\Parameters", "OCStautsAtLastSleep", 2);
                _logger.LogInformation($"ISOPersistenceWorker : ISO State Before Sleep - {lastStoredValue}");

                bool isIsoOn = _speedOptimizer.IsIsoOn();
                _logger.LogInformation($"ISOPersistenceWorker : Is ISO On - {isIsoOn}");

                // Only a mismatch acts: stored 1 with ISO now off turns it on, and stored 0 with
                // ISO now on turns it off; stored 2 or a matching state does nothing.
                if (lastStoredValue == 1 && !isIsoOn)
                {
                    var result = TurnONSpeedOptimizer();
                    if (result.IsCurrentOCOperationSuccess)
                        _logger.LogInformation("ISOPersistenceWorker: Turn on ISO successful");
                    else
                        _logger.LogWarning($"ISOPersistenceWorker: Turn on ISO failed - ISO Result - {result.ISOResult}");
                }
                else if (lastStoredValue == 0 & isIsoOn)
                {
                    var result = TurnOffSpeedOptimizer();
                    if (result.IsCurrentOCOperationSuccess)
                        _logger.LogInformation("ISOPersistenceWorker: Turn off ISO successful");
                    else
                        _logger.LogWarning($"ISOPersistenceWorker: Turn off ISO failed - {result.ISOResult}");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from the registry read or IsIsoOn, is only logged and not
                // retried.
                _logger.LogError(ex, "Unable To Persist Speed Optimizer state");
            }
        }

        public AutoOverclockingResult TurnONSpeedOptimizer()
        {
            var autoOverclockingResult = new AutoOverclockingResult();
            // Declared outside the try so the catch can report whatever Initialize returned; if
            // Initialize itself throws, this default object is used.
            var initializerResult = new DataObject.InitializerResult();
            _logger.LogInformation("OCLCM : Turning on ISO");
            try
            {
                initializerResult = _initializer.Initialize();
                if (initializerResult.IsSuccess)
                {
                    var isoResult = _speedOptimizer.EnableSpeedOptimizer();
                    // 0 is the only success code; every other code, including 1 and 2, which are
                    // logged as already optimized, gives a failure result that carries the code in
                    // ISOResult.
                    if (isoResult == 0)
                    {
                        autoOverclockingResult = GetReturnResult(Constant.OCSuccessReturn, initializerResult, isoResult);
                    }
                    else
                    {
                        if (isoResult == 1 || isoResult == 2)
                        {
                            _logger.LogInformation("OCLCM : ISO already optimized");
                        }
                        autoOverclockingResult = GetReturnResult(Constant.ToggleSpeedOptimizerFailureReturn, initializerResult, isoResult);
                    }
                }
                else
                {
                    // An init failure passes no code, so ISOResult stays null and the
                    // compatibility flags are returned.
                    autoOverclockingResult = GetReturnResult(Constant.InitalizeFailReturn, initializerResult, null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while turning on ISO");
                // The exception result takes IsInitSuccess from initializerResult, which is still
                // the default object if Initialize threw.
                autoOverclockingResult = GetReturnResult(Constant.ExceptionFailReturn, initializerResult, null);
            }
            return autoOverclockingResult;
        }

        public AutoOverclockingResult TurnOffSpeedOptimizer()
        {
            var autoOverclockingResult = new AutoOverclockingResult();
            var initializerResult = new DataObject.InitializerResult();
            _logger.LogInformation("OCLCM : Turning OFF ISO");
            try
            {
                initializerResult = _initializer.Initialize();
                if (initializerResult.IsSuccess)
                {
                    // Same mapping as TurnONSpeedOptimizer: 0 succeeds, and 6, logged as already
                    // off, still yields a failure result.
                    int? isoResult = _speedOptimizer.DisableSpeedOptimizer();
                    if (isoResult == 0)
                    {
                        autoOverclockingResult = GetReturnResult(Constant.OCSuccessReturn, initializerResult, isoResult);
                    }
                    else
                    {
                        if (isoResult == 6)
                        {
                            _logger.LogWarning("OCLCM : ISO is already OFF");
                        }
                        autoOverclockingResult = GetReturnResult(Constant.ToggleSpeedOptimizerFailureReturn, initializerResult, isoResult);
                    }
                }
                else
                {
                    autoOverclockingResult = GetReturnResult(Constant.InitalizeFailReturn, initializerResult, null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while turning off ISO");
                autoOverclockingResult = GetReturnResult(Constant.ExceptionFailReturn, initializerResult, null);
            }
            return autoOverclockingResult;
        }

        /// <summary>
        /// Builds a fresh result from one of four constant strings. ISOResult is always copied, and
        /// a string matching none of the constants leaves every other property at its default.
        /// Compatibility flags are passed on only for init and exception failures. IsInitSuccess
        /// comes from initializerResult except in the init-failure and success cases, which set it
        /// to false and true.
        /// </summary>
        private static AutoOverclockingResult GetReturnResult(string processingResult, DataObject.InitializerResult initializerResult, int? isoResult)
        {
            var autoOverclockingResult = new AutoOverclockingResult();
            autoOverclockingResult.ISOResult = isoResult;
            if (processingResult == Constant.InitalizeFailReturn)
            {
                autoOverclockingResult.IsCurrentOCOperationSuccess = false;
                autoOverclockingResult.IsInitSuccess = false;
                autoOverclockingResult.SystemCompatibilityFlagsList = initializerResult.SystemCompatibilityFlags;
            }
            if (processingResult == Constant.ExceptionFailReturn)
            {
                autoOverclockingResult.IsCurrentOCOperationSuccess = false;
                autoOverclockingResult.IsInitSuccess = initializerResult.IsSuccess;
                autoOverclockingResult.SystemCompatibilityFlagsList = initializerResult.SystemCompatibilityFlags;
            }
            if (processingResult == Constant.OCSuccessReturn)
            {
                autoOverclockingResult.IsCurrentOCOperationSuccess = true;
                autoOverclockingResult.IsInitSuccess = true;
                autoOverclockingResult.SystemCompatibilityFlagsList = null;
            }
            if (processingResult == Constant.ToggleSpeedOptimizerFailureReturn)
            {
                autoOverclockingResult.IsCurrentOCOperationSuccess = false;
                autoOverclockingResult.IsInitSuccess = initializerResult.IsSuccess;
                autoOverclockingResult.SystemCompatibilityFlagsList = null;
            }
            return autoOverclockingResult;
        }
    }
}
