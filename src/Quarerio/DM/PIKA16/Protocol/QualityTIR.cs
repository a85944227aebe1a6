/*
 * Byte-sized quality flags for a TIR value; bits combine, so 0x0C means NotInit plus PowerReset.
 */
using System;

namespace Quarerio.DM.PIKA16.Protocol
{
    [Flags]
    public enum QualityTIR : byte
    {
        CalcNotRun      = 0x01,
        Poll            = 0x02,
        NotInit         = 0x04,
        PowerReset      = 0x08,
        NotConnected    = 0x10
    }
}
