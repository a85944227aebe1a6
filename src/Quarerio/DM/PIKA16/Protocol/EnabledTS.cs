/*
 * Wraps the byte number of an enabled TS channel.
 */
using System;

namespace Quarerio.DM.PIKA16.Protocol
{
    public struct EnabledTS
    {
        public Byte Number;
    }
}
