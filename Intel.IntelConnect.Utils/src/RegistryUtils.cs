/*
 * Reads every value under a key in HKEY_LOCAL_MACHINE and returns the data of those whose type is
 * a string. Value names are dropped.
 */
using System.Collections.Generic;

using Microsoft.Win32;

namespace Intel.IntelConnect.Utils
{
    public class RegistryUtils
    {
        public static  List<string> GetKeySubStringValues(string Key)
        {

            List<string> keySubStringValues = new List<string>();
            // A missing key, or one that cannot be opened and yields null, gives an empty list
            // rather than an error.
            using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(Key))
            {
                if (key != null)
                {
                    string[] values = key.GetValueNames();
                    foreach (var item in values)
                    {
                        // Non-string data, such as DWORD, binary or multi-string values, is
                        // skipped silently.
                        if (key.GetValue(item) is not string stringValue)
                        {
                            continue;
                        }
                        keySubStringValues.Add(stringValue);
                    }
                }
            }
            return keySubStringValues;
        }
    }
}
