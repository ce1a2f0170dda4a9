/*
 * Registers an ETW provider under a fixed GUID and writes string messages to it as single events.
 * Init must run before LogMessage, because LogMessage writes through the registration handle that
 * Init stores. That handle is wrapped in a SafeHandle subclass so that releasing it unregisters
 * the provider.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Runtime.Versioning;

namespace Tvsu.ETW
{
    /// <summary>
    /// Class that holds the native ETW Logging function 
    /// </summary>
    public sealed class ETWLib
    {
        internal Guid ProviderGuid = new Guid("B7775B99-C98C-4E9F-B2BA-AD07DE2B8EB0");
        /// <summary>
        /// The descriptor used for every write. In constructor argument order it is Id 1, Version
        /// 0, Channel 0, Level 4, Opcode 0, Task 0 and Keyword 5.
        /// </summary>
        private EventDescriptor TransferEvent = new EventDescriptor(1, 0, 0, 4, 0, 0, 5);
        private EventRegSafeHandle evtRegHandle;
        /// <summary>
        /// Static so the delegate passed to native code stays reachable. If it were collected, ETW
        /// could call into a freed delegate.
        /// </summary>
        private static EtwNativeMethods.EventEnableCallback enableCallback;

        public int Init()
        {
            ulong regHandle = 0L;
            int rs = 0;
            Guid TraceProviderGuid = ProviderGuid;

            if (enableCallback == null)
            {
                enableCallback = new EtwNativeMethods.EventEnableCallback(OnEnableCallback);
            }

            // rs is the Win32 status from EventRegister. The handle is wrapped whatever that
            // status is; a zero handle counts as invalid and is never unregistered.
            rs = EtwNativeMethods.EventRegister(ref TraceProviderGuid, enableCallback, IntPtr.Zero, out regHandle);

            evtRegHandle = new EventRegSafeHandle(regHandle);
            return rs;
        }
        private static void OnEnableCallback(ref System.Guid sourceId, uint isEnabled, byte level, ulong matchAnyKeyword, ulong matchAllKeyword, ref EventFilterDescriptor filterData, IntPtr callbackContext) 
        {}

        public unsafe int LogMessage(string param)
        {
            byte* pd = stackalloc byte[sizeof(EventDataDescriptor)];

            if ((IntPtr)pd == IntPtr.Zero)
            {
                return 1;
            }

            // One extra char holds the terminating null. The buffer is UTF-16 at two bytes per
            // char, so "abc" gives iLen 4 and an 8-byte payload.
            System.Int32 iLen = param.Length + 1;
            EventDataDescriptor* pdat = (EventDataDescriptor*)pd;

            IntPtr pValue = Marshal.AllocHGlobal(iLen * 2);

            char[] charValues = new char[iLen];
            param.CopyTo(0, charValues, 0, param.Length);
            charValues[iLen - 1] = '\0';

            Marshal.Copy(charValues, 0, pValue, iLen);

            pdat->DataPointer = (UInt64)(Int64)pValue;
            pdat->Size = (UInt32)(iLen * 2);

            // Sends one data descriptor that points at the unmanaged copy. The copy is freed only
            // after EventWrite returns, and rc is its Win32 status.
            int rc = EtwNativeMethods.EventWrite(evtRegHandle.UnsafeValue, ref TransferEvent, 1, (IntPtr)pd);
            Marshal.FreeHGlobal(pValue);
            return rc;
        }

        private sealed class EventRegSafeHandle : SafeHandle
        {
            private readonly ulong evtRegHandle;

            public EventRegSafeHandle(ulong handle)
                : base(IntPtr.Zero, true)
            {
                evtRegHandle = handle;
            }

            public override bool IsInvalid
            {
                get { return (evtRegHandle == 0); }
            }

            internal ulong UnsafeValue
            {
                get { return evtRegHandle; }
            }

            protected override bool ReleaseHandle()
            {
                if (IsInvalid)
                {
                    return true;
                }
                return EtwNativeMethods.EventUnregister(evtRegHandle) == 0;
            }
        }
    }
}
