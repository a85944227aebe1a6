/*
 * Channel request codes; replies in CommandServer set bit 0x80 on the same code, so GetDevices
 * goes from 0x01 to 0x81.
 */
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.Channel.Protocol
{
    public enum CommandClient
    {
        [Settings("None")]
        None        = 0x00,
        [Settings("GetDevices")]
        GetDevices  = 0x01,
        [Settings("GetDevices")]
        GetDeviceState = 0x02
    }
}
