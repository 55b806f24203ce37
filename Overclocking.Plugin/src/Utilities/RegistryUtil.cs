/*
 * Reads and writes values under HKEY_LOCAL_MACHINE. GetRegistryValue returns the stored value, or
 * the caller's default when the key or value is missing or access fails. GetRegistryValueInt
 * builds on it to accept a stored integer or numeric string. SetRegistryValue writes a DWORD,
 * creating the key path when absent, and reports the outcome as a bool.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Overclocking.Plugin.Utilities
{
    public class RegistryUtil
    {
        ILogger<RegistryUtil> _logger;

        public RegistryUtil(ILogger<RegistryUtil> logger)
        {
            _logger = logger;
        }

        public object? GetRegistryValue(string regKey_Path, string keyName, object? defaultValue = null)
        {
            try
            {
                // OpenSubKey gives null for a missing key, and the null-conditional read then
                // yields null, so both cases end in the default.
                using (RegistryKey? hkey = Registry.LocalMachine.OpenSubKey(regKey_Path))
                {
                    object? keyValue = hkey?.GetValue(keyName);
                    if (keyValue != null)
                        return keyValue;
                    else
                        _logger.LogWarning($"Registry key {keyName} not found.");
                    return defaultValue;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error accessing registry: {ex.Message}");
                return defaultValue;
            }
        }

        public int GetRegistryValueInt(string regKey_Path, string keyName, int defaultValue)
        {
            // The default is passed through, so a miss comes back as that boxed int. Example: a
            // stored string "42" returns 42, "abc" returns the default, and a value of another
            // type such as a long also returns the default.
            object? regValue = GetRegistryValue(regKey_Path, keyName, defaultValue);
            if (regValue is string stringValue)
            {
                if (int.TryParse(stringValue, out int intValue))
                    return intValue;
            }
            else if (regValue is int intValue)
            {
                return intValue;
            }
            return defaultValue;
        }

        public bool SetRegistryValue(string registryPath, string keyName, int keyValue)
        {
            if (string.IsNullOrEmpty(registryPath))
            {
                _logger.LogError("Registry path cannot be null or empty.");
                return false;
            }
            try
            {
                // Opened writable; when the key does not exist, CreateSubKey below creates the
                // whole path before writing.
                using (RegistryKey? hkey = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {
                    if (hkey == null)
                    {
                        using (RegistryKey? newKey = Registry.LocalMachine.CreateSubKey(registryPath))
                        {
                            if (newKey != null)
                            {
                                newKey.SetValue(keyName, keyValue, RegistryValueKind.DWord);
                            }
                        }
                    }
                    else
                    {
                        hkey.SetValue(keyName, keyValue, RegistryValueKind.DWord);
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unable to set registry value");
                return false;
            }
        }

    }
}
