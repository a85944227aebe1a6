/*
 * Channel reply codes set bit 0x80 on the client code, and asynchronous variants also set 0x40, so
 * GetDevices 0x01 becomes 0x81, or 0xC1 when asynchronous.
 */
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.Channel.Protocol
{
    public enum CommandServer
    {
        [Settings("None")]
        None        = 0x00,
        [Settings("GetDevices")]
        GetDevices  = 0x81,
        [Settings("GetDevicesAsync")]
        GetDevicesAsync = 0xC1,
        [Settings("GetDeviceState")]
        GetDeviceState = 0x82,
        [Settings("GetDeviceStateAsync")]
        GetDeviceStateAsync = 0xC2
    }
}
