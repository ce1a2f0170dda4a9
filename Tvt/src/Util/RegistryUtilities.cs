using Microsoft.Win32;

namespace Tvt.Util
{
    /// <summary>String values in HKLM; key paths may end with a backslash.</summary>
    public static class RegistryUtilities
    {
        public enum REGUTIL_KEYS
        {
            HKEY_LOCAL_MACHINE
        }

        public static void WriteRegistryValue(REGUTIL_KEYS root, string key, string name, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key.TrimEnd('\\')))
            {
                k.SetValue(name, value);
            }
        }

        /// <summary>Deletes the value; a missing one throws only when throwOnMissing is set.</summary>
        public static void DeleteRegName(REGUTIL_KEYS root, string key, string name, bool throwOnMissing)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key.TrimEnd('\\'), true))
            {
                if (k != null)
                {
                    k.DeleteValue(name, throwOnMissing);
                }
                else if (throwOnMissing)
                {
                    throw new System.ArgumentException("No registry key " + key);
                }
            }
        }
    }
}
