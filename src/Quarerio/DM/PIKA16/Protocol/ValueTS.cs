/*
 * Numbered TS channel with its boolean state.
 */
using System;

namespace Quarerio.DM.PIKA16.Protocol
{
    public struct ValueTS
    {
        public Byte Number;
        public Boolean Value;
    }
}
