/*
 * Numbered TIR channel with an unsigned 32-bit value.
 */
using System;

namespace Quarerio.DM.PIKA16.Protocol
{
    public struct ValueTIR
    {
        public Byte Number;
        public UInt32 Value;
    }
}
