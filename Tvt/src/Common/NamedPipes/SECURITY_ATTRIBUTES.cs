using System;
using System.Runtime.InteropServices;

namespace Tvt.Common.NamedPipes
{
    /// <summary>
    /// Sequential layout keeps field order as in the native SECURITY_ATTRIBUTES, so instances can
    /// be passed to Win32 calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// This must be set to the marshalled size of the struct before the native call.
        /// </summary>
        public int nLength;//Describes the size of the struct in bytes (C++)
        public IntPtr lpSecurityDescriptor;//If IntPtr.Zero the object is assigned the default security descriptor of the process that it's created within. 
        public bool bInheritHandle;//Bool value indicating whether the returned handle is inheritable. 
    }
}
