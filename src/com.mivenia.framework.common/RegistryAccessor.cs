using System;
using Microsoft.Win32;

namespace com.mivenia.framework.common
{
    /// <summary>
    /// Reads string values from the registry. A missing key or value, or a platform
    /// without a registry, reads as null.
    /// </summary>
    public static class RegistryAccessor
    {
        public static string HKLMReadString(string key, string value)
        {
            return readString(() => Registry.LocalMachine, key, value);
        }

        public static string HKCUReadString(string key, string value)
        {
            return readString(() => Registry.CurrentUser, key, value);
        }

        private static string readString(Func<RegistryKey> root, string key, string value)
        {
            try
            {
                using (var regKey = root().OpenSubKey(key, false))
                {
                    return regKey == null ? null : regKey.GetValue(value) as string;
                }
            }
            catch (Exception)
            {
                // no registry on this platform
                return null;
            }
        }
    }
}
