/*
 * Poll bookkeeping for one TIR channel: start value, poll phase and period, last poll and access
 * times, and a measuring flag.
 */
using System;

namespace Quarerio.DM.PIKA16
{
    public struct StateTIR
    {
        public Byte Number;
        public UInt16 StartValue;
        public Int32 PollPhase;
        public Int32 PollPeriod;
        public DateTime LastTimePoll;
        public Boolean IsMeasure;
        public DateTime LastAccess;
    }
}
