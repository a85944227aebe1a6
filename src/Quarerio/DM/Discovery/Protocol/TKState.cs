/*
 * Snapshot of one device in a discovery list; both timestamps are nullable, so a missing connect
 * or transfer is null rather than a default DateTime.
 */
using System;
using Quarerio.DM.Channel.Protocol;

namespace Quarerio.DM.Discovery.Protocol
{
    public struct TKState
    {
        public String IpAddress;
        public String SerialNumber;
        public LinkState LinkState;
        public DateTime? LastDiscoveryConnect;
        public DateTime? LastDataTransfer;
    }
}
