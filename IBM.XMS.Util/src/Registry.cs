/*
 * Reads a named value from a subkey of HKEY_LOCAL_MACHINE and returns it as text.
 */
using System;
using Microsoft.Win32;

namespace IBM.XMS.Util
{
    public sealed class Registry
    {
        private Registry()
        {
        }

        public static string GetRegistryValue(string keyName, string valueName)
        {
            string result = null;
            // OpenSubKey gives null for an absent key, and GetValue gives null for an absent
            // value, so both cases return null.
            RegistryKey key = OpenRegistryKey(keyName);
            if (key != null)
            {
                Object o = key.GetValue(valueName);
                if (o != null)
                    result = o.ToString();
            }
            return result;
        }

        public static RegistryKey OpenRegistryKey(string keyName)
        {
            return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
        }
    }
}
