/*
 * Holds serializable settings for one line: TCP port, listen timeout, TK number and path bytes,
 * protocol type and version.
 */
using System;
using System.Xml.Serialization;
using Quarerio.TK_16L.RK;
using Quarerio.Common.Shared;

namespace Radiokanal.Client
{
    [Serializable]
    [ExcludeObfuscation]
    public struct LineParams
    {
        public int TcpPort;
        public int ListenTimeout;
        public byte NumberTK;
        /// <summary>
        /// Because this is an array, copying a LineParams value shares the same PathToTK bytes
        /// rather than duplicating them.
        /// </summary>
        public byte[] PathToTK;
        public Protocol.ProtocolType ProtocolType;
        public byte Version;
    }
}
