/*
 * Discovery server settings: the TCP port and a flag for sending state.
 */
using System;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.Discovery.Protocol
{
    [ExcludeObfuscation]
    public struct ServerParams
    {
        public UInt16 TcpPort;
        public Boolean SendState;
    }
}
