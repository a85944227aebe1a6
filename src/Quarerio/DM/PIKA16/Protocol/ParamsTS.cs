/*
 * Settings for one TS channel: its number and its minimum impulse delay.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.PIKA16.Protocol
{
    [Serializable]
    [ExcludeObfuscation]
    public struct ParamsTS
    {
        public Byte Number;
        public Byte MinDelayImpulse;
    }
}
