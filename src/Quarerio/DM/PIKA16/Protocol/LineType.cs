/*
 * Serial line kinds for PIKA16, matching the Modbus LineType values 0 to 2.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.PIKA16.Protocol
{
    [ExcludeObfuscation]
    public enum LineType
    {
        [Settings("RS485")]
        RS485   = 0,
        [Settings("IP485")]
        IP485   = 1,
        [Settings("RS232")]
        RS232   = 2
    }
}
