/*
 * Bundles an IP address string, a 32-bit port and a line byte into one value.
 */
using System;
using Quarerio.Common.Shared;




namespace Quarerio.Energy.Common
{
    [ExcludeObfuscation]
    public struct Remote_set
    {
        public string strIP;
        public Int32 port;
        public byte line;
    }
}
