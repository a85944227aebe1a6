/*
 * Result of applying a Modbus command configuration: OK, a badly formatted command, or a channel
 * error.
 */
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.ModbusUniversal
{
    public enum InitResultCode
    {
        [Settings("OK")]
        OK                  = 0,
        [Settings("EncorrectFormatCommand")]
        EncorrectFormatCommand = 1,
        [Settings("ChannelError")]
        ChannelError        = 2
    }
}
