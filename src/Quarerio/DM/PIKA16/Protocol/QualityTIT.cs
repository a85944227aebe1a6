/*
 * Byte-sized TIT quality flags; bit 0x01 has no member, and 0x14 means NotConnected plus
 * OutOfRange.
 */
using System;

namespace Quarerio.DM.PIKA16.Protocol
{
    [Flags]
    public enum QualityTIT : byte
    {
        Poll            = 0x02,
        NotConnected    = 0x04,
        NotInit         = 0x08,
        OutOfRange      = 0x10
    }
}
