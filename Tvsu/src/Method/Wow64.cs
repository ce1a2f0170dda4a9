using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Tvsu.Method
{
    /// <summary>
    /// The registry value kinds that Settings asks Wow64RegistryKey for.
    /// </summary>
    public enum RegType
    {
        STRING,
        STRINGARRAY,
        INT32,
        BYTEARRAY
    }

    /// <summary>
    /// File-system and registry redirection of a 32-bit process on a 64-bit OS. Elsewhere there is
    /// no redirection, and the calls change nothing.
    /// </summary>
    public static class Wow64
    {
        private static IntPtr oldValue;

        /// <summary>True while a 32-bit process on a 64-bit OS has redirection off.</summary>
        public static bool Disabled { get; private set; }

        private static bool Applies
        {
            get { return System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess; }
        }

        public static void DisableRedirection()
        {
            if (Applies && !Disabled)
            {
                Disabled = Wow64DisableWow64FsRedirection(out oldValue);
            }
        }

        public static void EnableRedirection()
        {
            if (Applies && Disabled)
            {
                Disabled = !Wow64RevertWow64FsRedirection(oldValue);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);
    }

    /// <summary>
    /// Reads registry values as raw bytes from the 64-bit view while redirection is off, else from
    /// the process's own view. Roots are named as in "HKEY_LOCAL_MACHINE".
    /// </summary>
    public static class Wow64RegistryKey
    {
        private static object Read(string root, string key, string field)
        {
            RegistryHive hive;
            if (!Enum.TryParse(root.Replace("HKEY_", "").Replace("_", ""), true, out hive))
            {
                return null;
            }
            RegistryView view = Wow64.Disabled ? RegistryView.Registry64 : RegistryView.Default;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey subKey = baseKey.OpenSubKey(key))
            {
                return subKey == null ? null : subKey.GetValue(field);
            }
        }

        /// <summary>True when the key holds the value.</summary>
        public static bool OpenRegKey(string root, string key, string field)
        {
            return Read(root, key, field) != null;
        }

        /// <summary>
        /// The value's bytes as the registry stores them: strings NUL-terminated (a multi-string
        /// ends in two NULs), a DWORD in 4 bytes, binary as it is; null when it is missing.
        /// </summary>
        public static byte[] QueryRegValue(string root, string key, string field, RegType type)
        {
            object value = Read(root, key, field);
            if (value is string)
            {
                return Encoding.Default.GetBytes((string)value + "\0");
            }
            if (value is string[])
            {
                return Encoding.Default.GetBytes(string.Join("\0", (string[])value) + "\0\0");
            }
            if (value is int)
            {
                return BitConverter.GetBytes((int)value);
            }
            return value as byte[];
        }
    }
}
