using System;
using System.Runtime.InteropServices;

namespace Tvt.Common.NamedPipes
{
    /// <summary>
    /// Represents the C++ struct SECURTY_DESCRIPTOR
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_DESCRIPTOR
    {
        /// <summary>
        /// Field order and sizes must match the native layout; only the struct size matters here,
        /// since every field is private.
        /// </summary>
        private byte Revision;//Revision level of the security descriptor.
        private byte Sbz1;//Alignment
        private UInt16 Control;//Array of flags which controll behaviour
        private IntPtr Owner;//SD owner (SID structure)
        private IntPtr Group;//SD group (SID structure)
        private IntPtr Sacl;
        private IntPtr Dacl;
    }
}
