/*
 * P/Invoke declarations for the advapi32 calls that register an ETW provider, write events and
 * unregister it, plus a helper that turns the last Win32 error into an HRESULT.
 */
namespace Tvsu.ETW
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    [SecuritySafeCritical]
    internal static class EtwNativeMethods
    {
        /// <summary>
        /// The signature ETW calls when a session enables or disables the provider.
        /// </summary>
        internal delegate void EventEnableCallback([In] ref Guid sourceId, [In] uint isEnabled, [In] byte level, [In] ulong matchAnyKeyword, [In] ulong matchAllkeyword, [In] ref EventFilterDescriptor fileterData, [In] IntPtr callbackContext);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32), DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int EventRegister([In] ref Guid providerId,[In] EventEnableCallback enableCallback, [In] IntPtr callbackContext, out ulong regHandle);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern int EventUnregister([In] ulong regHandle);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern int EventWrite([In] ulong regHandle, [In] ref EventDescriptor eventDescriptor, [In] uint userDataCount, [In] IntPtr userData);
        internal static int GetHRForLastWin32Error()
        {
            int error = Marshal.GetLastWin32Error();
            // A value with the high bit set is already an HRESULT and is returned unchanged.
            // Otherwise its low 16 bits are combined with 0x80070000, so error 5 becomes
            // 0x80070005.
            if ((error & 0x80000000L) == 0x80000000L)
            {
                return error;
            }
            return (error & 0xffff | -2147024896);
        }
    }
}
