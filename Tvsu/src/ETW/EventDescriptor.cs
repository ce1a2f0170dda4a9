/*
 * The sequential layout keeps the field order that EventWrite expects, so ETWLib can pass the
 * struct by ref. The constructor copies its arguments into the fields in the same order.
 */
namespace Tvsu.ETW
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    internal struct EventDescriptor
    {
        public ushort Id;
        public byte Version;
        public byte Channel;
        public byte Level;
        public byte Opcode;
        public ushort Task;
        public ulong Keyword;
        internal EventDescriptor(ushort id, byte ver, byte chan, byte level, byte opcode, ushort task, ulong keyword)
        {
            this.Id = id;
            this.Version = ver;
            this.Channel = chan;
            this.Level = level;
            this.Opcode = opcode;
            this.Task = task;
            this.Keyword = keyword;
        }
    }
}
