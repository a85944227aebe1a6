/*
 * Numbered TIT channel with an unsigned 16-bit reading.
 */
using System;

namespace Quarerio.DM.PIKA16.Protocol
{
    public struct ValueTIT
    {
        public Byte Number;
        public UInt16 Value;
    }
}
