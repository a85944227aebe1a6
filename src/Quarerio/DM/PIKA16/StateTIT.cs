/*
 * Poll bookkeeping for one TIT channel: phase, period, and last poll and access times.
 */
using System;

namespace Quarerio.DM.PIKA16
{
    public struct StateTIT
    {
        public Byte Number;
        public Int32 PollPhase;
        public Int32 PollPeriod;
        public DateTime LastTimePoll;
        public DateTime LastAccess;
    }
}
