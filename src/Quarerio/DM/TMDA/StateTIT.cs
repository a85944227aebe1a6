using System;

namespace Quarerio.DM.TMDA
{
    /// <summary>
    /// Same timing fields as StateTIR, without StartValue or IsMeasure.
    /// </summary>
    public struct StateTIT
    {
        public byte Number;
        public int PollPhase; //смещение опроса в миллисекундах относительно конфигурации ТМДА
        public int PollPeriod; //период опроса в миллисекундах
        public DateTime LastTimePoll;
        public DateTime LastAccess;
    }
}
