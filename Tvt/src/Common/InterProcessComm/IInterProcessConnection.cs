/*
 * Contract for a connection between processes that connects, exchanges text or raw bytes, closes,
 * and reports progress as a state whose names pair a running step with its finished form, such as
 * Writing and WroteData.
 */
using System;
using System.IO.Pipes;

namespace Tvt.Common.InterProcessComm
{
    public interface IInterProcessConnection : IDisposable
    {
        int NativeHandle { get; }

        void Connect();

        void Close();

        string Read(); 

        byte[] ReadBytes();

        void Write(string text);

        void WriteBytes(byte[] bytes);

        InterProcessConnectionState GetState();
    }

    public enum InterProcessConnectionState
    {
        NotSet,
        Error,
        Creating,
        Created,
        WaitingForClient,
        ConnectedToClient,
        ConnectingToServer,
        ConnectedToServer,
        Reading,
        ReadData,
        Writing,
        WroteData,
        Flushing,
        FlushedData,
        Disconnecting,
        Disconnected,
        Closing,
        Closed
    }
}
