/*
 * Fixed IP address and TCP port of one device.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.Discovery.Protocol
{
    [ExcludeObfuscation]
    public struct TKStaticParams
    {
        public String IpAddress;
        public UInt16 TcpPort;
    }
}
