/*
 * Settings for one numbered TIR channel: measure time, absolute or shifted timing, and minimum
 * impulse delay.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.PIKA16.Protocol
{
    [Serializable]
    [ExcludeObfuscation]
    public struct ParamsTIR
    {
        public Byte Number;
        public UInt16 MeasureTime;
        public Boolean UseAbsoluteTime;
        public UInt16 ShiftTime;
        public Byte MinDelayImpulse;
    }
}
