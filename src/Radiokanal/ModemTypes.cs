/*
 * Defines the parameters for sending one command (protocol, version, packet number, flags, command
 * bytes) and a two-value OK/Fail result.
 */
using Quarerio.TK_16L.RK;

namespace Radiokanal
{
    public struct SendCommandParams
    {
        public Protocol.ProtocolType ProtocolType;
        public byte   Version;
        /// <summary>
        /// Being a byte, the packet number ranges from 0 to 255.
        /// </summary>
        public byte   NumberPacket;
        public Protocol.CommandParam CommandParam;
        public byte[] Command;
    }

    public enum ProcessResult
    {
        OK,
        Fail
    }

}
