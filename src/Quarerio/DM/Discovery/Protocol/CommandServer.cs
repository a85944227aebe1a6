/*
 * Discovery reply codes, all with bit 0x80 set; 0x81, 0x83 and 0x85 match client codes 0x01, 0x03
 * and 0x05, while 0x82 and 0x84 have no client code with the same low value.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Discovery.Protocol
{
    public enum CommandServer
    {
        [Settings("None")]
        None = 0x00,
        [Settings("StateDiscoveryServer")]
        StateDiscoveryServer = 0x81,
        [Settings("StateDiscoveryClient")]
        StateDiscoveryClient = 0x82,
        [Settings("ReadTKList")]
        ReadTKList = 0x83,
        [Settings("StateTK")]
        StateTK = 0x84,
        [Settings("DataTK")]
        DataTK = 0x85
    }
}
