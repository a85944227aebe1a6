/*
 * Serializable Modbus device status: None by default, OK, or ChannelFail for a channel failure.
 */
using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    [Serializable]
    [ExcludeObfuscation]
    public enum DeviceState
    {
        [Settings("None")]
        None            = 0,
        [Settings("OK")]
        OK              = 1,
        [Settings("ChannelFail")]
        ChannelFail     = 0x2
    }
}
