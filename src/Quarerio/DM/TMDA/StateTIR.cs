using System;

namespace Quarerio.DM.TMDA
{
    public struct StateTIR
    {
        /// <summary>
        /// PollPhase and PollPeriod are int milliseconds, e.g. 60000 is a one-minute period.
        /// </summary>
        public byte Number;
        public ushort StartValue; //первоначальное значение для расчета
        public int PollPhase; //смещение опроса в миллисекундах относительно конфигурации ТМДА
        public int PollPeriod; //период опроса - измерения в миллисекундах
        public DateTime LastTimePoll; //момент последнего изменения std::time_t
        public bool IsMeasure;
        public DateTime LastAccess;
    }
}
