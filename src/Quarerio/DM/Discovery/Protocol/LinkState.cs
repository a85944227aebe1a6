/*
 * Device link status seen by discovery: None 0 is the default, OK is 1, and values 2 to 4 name
 * connect and answer failures.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Discovery.Protocol
{
    [ExcludeObfuscation]
    public enum LinkState
    {
        [Settings("None")]
        None = 0x00,
        [Settings("OK")]
        OK = 0x01,
        [Settings("ConnectError")]
        ConnectError = 0x02,
        [Settings("ConnectNotExist")]
        ConnectNotExist = 0x03,
        [Settings("TimeoutAnswer")]
        TimeoutAnswer = 0x04        
    }
}
