/*
 * Answers, and remembers, whether this machine may use the overclocking and speed-optimizer
 * features. The processor-model check reads the CPU name from the registry through RegistryUtil
 * and matches it against a fixed pattern; the other answers come from IOverclockingComInterface.
 * Each answer is computed lazily on first read and kept in a static field, so every instance
 * shares it and it lasts until the process ends. Some properties also have setters that overwrite
 * the stored answer. GetSystemCompatibilityFlags differs: it queries the SDK on every call and
 * splits the combined flag value into a list.
 */
using Microsoft.Extensions.Logging;
using OverclockingXtuSdkWrapper;
using Overclocking.Plugin.Utilities;
using OverclockingXtuSdkWrapper.Enum;
using System.Text.RegularExpressions;

namespace Overclocking.Plugin.Components
{
    /// <summary>
    /// This should be the only place where registry value can be retrieved
    /// </summary>
    public class PlatformEligibilityChecker
    {
        /// <summary>
        /// Null means the answer is not yet determined. Because these fields are static, a value
        /// stored through one instance is seen by all the others, and this class changes them only
        /// through the lazy getters and the setters.
        /// </summary>
        private static bool? _isPlatformISOEligible;
        private static bool? _isPlatformSkuOCEligible;
        private static bool? _isPlatformOCsupported;
        private static bool? _isISOSupported;
        private static bool? _systemUnlocked;
        private static bool? _turboBoostTechnologyEnabled;
        private static int? _numOfBins;
        private static string _processorName = String.Empty;
        private readonly RegistryUtil _regUtil;
        private readonly ILogger<PlatformEligibilityChecker> _logger;
        private readonly IOverclockingComInterface _comInterface;

        public PlatformEligibilityChecker(RegistryUtil regUtil, ILogger<PlatformEligibilityChecker> logger, IOverclockingComInterface comInterface)
        {
            _regUtil = regUtil;
            _logger = logger;
            _comInterface = comInterface;
        }

        /// <summary>
        /// Reads the first processor's name string and returns the raw name through the out
        /// parameter; it returns true only when the cleaned name matches the pattern. A missing
        /// value or any exception yields false, and in those cases the out value stays empty.
        /// </summary>
        private bool VerifyIfPlatformEligible(out string processorNameResult)
        {
            processorNameResult = string.Empty;
            try
            {
                var nodePath = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0\";
                var registryValue = _regUtil.GetRegistryValue(nodePath, "ProcessorNameString");
                if (registryValue is not null)
                {
                    // After the fixed prefix, the pattern needs a tier digit of 5, 7 or 9, then a
                    // three-digit model that is not 200 and does not start with 0 or 1, then a
                    // whole-word K, KF or HX suffix; the comparison ignores case. For example,
                    // 285K and 265KF pass, 200K fails the lookahead, and 155H fails both the digit
                    // rule and the suffix.
                    var pattern = @"^Intel Core Ultra [579] \b(?!200|[01]\d{2})\d{3}(K|KF|HX)\b";
                    var processorName = (string)registryValue;
                    processorNameResult = processorName;
                    // Trademark marks become spaces and the double-space replacement then
                    // collapses the gap, so "X(TM) Y" becomes "X  Y" and then "X Y", which matches
                    // the single spaces the pattern expects.
                    processorName = processorName.Replace("(TM)", " ").Replace("(tm)", " ").Replace("(R)", " ").Replace("(r)", " ").Replace("(C)", " ").Replace("(c)", " ").Replace("®", " ").Replace("©", " ").Replace("™", " ").Replace("    ", " ").Replace("  ", " ");
                    if (Regex.IsMatch(processorName, pattern, RegexOptions.IgnoreCase))
                    {
                        _logger.LogInformation("PlatformEligibilityChecker : Matches names of supported platforms");
                        // The cache is written here directly as well; the IsPlatformSkuOCEligible
                        // getter then stores the same true again.
                        _isPlatformSkuOCEligible = true;
                        return true;
                    }
                    else
                    {
                        _logger.LogInformation("PlatformEligibilityChecker : Platform does not support Overclocking");
                        return false;
                    }
                }
                else
                {
                    _logger.LogInformation("PlatformEligibilityChecker : Processor name not found in Registry");
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception while retrieving processorName register value");
                return false;
            }
        }

        public bool IsPlatformSkuOCEligible
        {
            get
            {
                if (_isPlatformSkuOCEligible is null)
                {
                    // This is the only place that fills _processorName, so ProcessorName returns
                    // an empty string until this property has been read once.
                    _isPlatformSkuOCEligible = VerifyIfPlatformEligible(out _processorName);
                    _logger.LogInformation($"PlatformEligibilityChecker - IsPlatformSkuOCEligible = {_isPlatformSkuOCEligible.Value} ");
                }
                return (bool)_isPlatformSkuOCEligible;
            }
        }

        public bool IsPlatformOCSupported
        {
            get
            {
                if (_isPlatformOCsupported is null)
                {
                    try
                    {
                        _isPlatformOCsupported = _comInterface.IsOverclockSupported();
                        // Reading NumOfBins here triggers its own lazy SDK query the first time,
                        // so the first read of this property also fixes the bin count, whatever
                        // the CPU load is at that moment.
                        _logger.LogInformation($"PlatformEligibilityChecker - Num Of Bins = {NumOfBins}");
                        _logger.LogInformation($"PlatformEligibilityChecker - IsPlatformOCSupported = {_isPlatformOCsupported.Value} ");
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "PlatformEligibilityChecker : Exception while checking if overclocking is supported");
                        // A failure is cached as false, so the SDK is not asked again for the life
                        // of the process; the ISO, unlock and turbo properties behave the same
                        // way.
                        _isPlatformOCsupported = false;
                    }
                }
                return (bool)_isPlatformOCsupported;
            }
        }

        public bool IsIsoSupported
        {
            get
            {
                if (_isISOSupported is null)
                {
                    try
                    {
                        _isISOSupported = _comInterface.IsISOSupported();
                        _logger.LogInformation($"PlatformEligibilityChecker - IsIsoSupported = {_isISOSupported.Value} ");
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "PlatformEligibilityChecker : Exception while checking if ISO is supported");
                        _isISOSupported = false;
                    }
                }
                return (bool)_isISOSupported;
            }
        }

        public bool SystemUnlocked
        {
            get
            {
                if (_systemUnlocked is null)
                {
                    try
                    {
                        _systemUnlocked = _comInterface.IsSystemUnlocked();
                        _logger.LogInformation($"PlatformEligibilityChecker - SystemUnlocked = {_systemUnlocked.Value} ");
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "PlatformEligibilityChecker : Exception while checking if system is unlocked");
                        _systemUnlocked = false;
                    }
                }
                return (bool)_systemUnlocked;
            }
            set
            {
                // Overwrites the cached answer; later reads return this value without asking the
                // SDK.
                _systemUnlocked = value;
            }
        }

        public bool IsTurboBoostTechnologyEnabled
        {
            get
            {
                if (_turboBoostTechnologyEnabled is null)
                {
                    try
                    {
                        _turboBoostTechnologyEnabled = _comInterface.IsTurboBoostTechnologyEnabled();
                        _logger.LogInformation($"PlatformEligibilityChecker - Turbo Boost technology enabled = {_turboBoostTechnologyEnabled.Value} ");
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "PlatformEligibilityChecker : Exception while checking if turbo boost technology is enabled");
                        _turboBoostTechnologyEnabled = false;
                    }
                }
                return (bool)_turboBoostTechnologyEnabled;
            }
            set
            {
                _turboBoostTechnologyEnabled = value;
            }
        }

        //This value Must be queried on idle CPU to get proper max bins value 
        public int? NumOfBins
        {
            get
            {
                if (_numOfBins is null)
                {
                    try
                    {
                        _numOfBins = _comInterface.NumAllowedOCTurboBins();
                        _logger.LogInformation($"PlatformEligibilityChecker - Num of OC Turbo Bins = {_numOfBins.Value} ");
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "PlatformEligibilityChecker : Exception while fetching NumAllowedOCTurboBins");
                        // Unlike the boolean properties, a failure leaves the cache null, so the
                        // next read queries the SDK again; setting the property to null likewise
                        // forces a fresh query.
                        _numOfBins = null;
                    }
                }
                return _numOfBins;
            }
            set
            {
                _numOfBins = value;
            }
        }

        public string ProcessorName
        {
            get
            {
                return _processorName;
            }
        }

        public List<IsoSystemCompatibilityFlags> GetSystemCompatibilityFlags()
        {
            var sysflag = _comInterface.GetSystemCompatibilityFlags();
            return GetErrorFlagsList(sysflag);
        }

        /// <summary>
        /// Walks every declared enum member in ascending order of value and keeps each one whose
        /// bits are all present in sysflag.
        /// </summary>
        private static List<IsoSystemCompatibilityFlags> GetErrorFlagsList(IsoSystemCompatibilityFlags sysflag)
        {
            var errorFlags = new List<IsoSystemCompatibilityFlags>();
            foreach (IsoSystemCompatibilityFlags flag in Enum.GetValues(typeof(IsoSystemCompatibilityFlags)))
            {
                if (sysflag.HasFlag(flag))
                {
                    // ocl_check_performed is dropped whenever other bits are set alongside it, so
                    // it appears in the list only when it makes up the entire value.
                    if (sysflag > IsoSystemCompatibilityFlags.ocl_check_performed && flag.Equals(IsoSystemCompatibilityFlags.ocl_check_performed))
                        continue;
                    errorFlags.Add(flag);
                }
            }
            return errorFlags;
        }
    }
}
