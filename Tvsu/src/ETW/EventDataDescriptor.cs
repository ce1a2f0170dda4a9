namespace Tvsu.ETW
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Matches the native EVENT_DATA_DESCRIPTOR: where one piece of an event's payload lies.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct EventDataDescriptor
    {
        public UInt64 DataPointer;
        public UInt32 Size;
        public UInt32 Reserved;
    }

    /// <summary>
    /// Matches the native EVENT_FILTER_DESCRIPTOR that the enable callback receives.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct EventFilterDescriptor
    {
        public UInt64 Ptr;
        public UInt32 Size;
        public UInt32 Type;
    }
}
