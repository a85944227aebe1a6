/*
 * Connection state of a device on a channel, with None as the zero default.
 */
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.Channel.Protocol
{
    public enum DeviceState
    {
        [Settings("None")]
        None            = 0,
        [Settings("Connected")]
        Connected       = 1,
        [Settings("Disconnected")]
        Disconnected    = 2
    }
}
