/*
 * States how a device is identified: not at all, by device id, or by route.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Channel.Protocol
{
    public enum DeviceIdIdent
    {
        [Settings("None")]
        None        = 0,
        [Settings("DeviceId")]
        DeviceId    = 1,
        [Settings("Route")]
        Route       = 0x2
    }
}
