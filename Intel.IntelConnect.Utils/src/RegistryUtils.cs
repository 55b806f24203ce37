using System.Collections.Generic;

using Microsoft.Win32;

namespace Intel.IntelConnect.Utils
{
    public class RegistryUtils
    {
        public static  List<string> GetKeySubStringValues(string Key)
        {

            List<string> keySubStringValues = new List<string>();
            using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(Key))
            {
                if (key != null)
                {
                    string[] values = key.GetValueNames();
                    foreach (var item in values)
                    {
                        object? getValueKey = key.GetValue(item);
                        if (getValueKey is not string)
                        {
                            continue;
                        }
                        keySubStringValues.Add((string)getValueKey);
                    }
                }
            }
            return keySubStringValues;
        }
    }
}
