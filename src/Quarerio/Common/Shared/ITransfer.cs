/*
 * Byte-stream transport contract: connect, write a slice, read with a timeout, purge buffered
 * input, and notify handlers on completed receives and on disconnection.
 */
using System;

namespace Quarerio.Common.Shared
{
    public interface ITransfer
    {
        void Connect();
        void Disconnect();
        Boolean Connected { get; }
        void Write(Byte[] data, Int32 offset, Int32 length);
        Byte[] Read(Int32 timeout);
        void PurgeBuffer();
        CompleteReceiveHandler OnCompleteReceive { get; set; }
        DisconnectedHandler OnDisconnected { get; set; }
        string LineInfo { get; }
    }
}
