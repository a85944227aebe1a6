using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    [Serializable]
    [ExcludeObfuscation]
    public class StateTIR
    {
        #region Helper

        /// <summary>
        /// MeasureTime and ShiftTime are converted from minutes to milliseconds. For example,
        /// MeasureTime 15 gives a period of 900,000.
        /// </summary>
        public void Init(ParamsTIR paramsTIR)
        {
            ParamsTIR = paramsTIR;
            Number = paramsTIR.Number;
            PollPeriod = paramsTIR.MeasureTime * 60 * 1000;
            PollPhase = paramsTIR.ShiftTime * 60 * 1000;
            SetStartValue(0);
            // Without absolute time, the phase becomes the offset of the current time within the
            // month, modulo the period. At 00:07:30 on the 1st with a 5-minute period, the phase
            // is 450,000 % 300,000 = 150,000. A zero period keeps phase 0 and avoids dividing by
            // zero.
            if (!paramsTIR.UseAbsoluteTime)
            {
                DateTime dt = DateTime.Now;
                long shiftTime = Common.ShiftTime(dt);
                PollPhase = 0;
                if (PollPeriod > 0)
                {
                    PollPhase = (int)(shiftTime % PollPeriod);
                }
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Параметры ТИР
        /// </summary>
        public ParamsTIR ParamsTIR = new ParamsTIR();
        /// <summary>
        /// Последний опрос
        /// </summary>
        public DateTime LastTimePoll = DateTime.MinValue;
        /// <summary>
        /// Последний доступ
        /// </summary>
        public DateTime LastAccess = DateTime.MinValue;
        /// <summary>
        /// Последняя проверка на переполнение
        /// </summary>
        public DateTime LastCheckOverflow = DateTime.MinValue;
        /// <summary>
        /// Номер строба измерения
        /// </summary>
        public byte Number;
        /// <summary>
        /// Стартовое значение
        /// </summary>
        public ushort StartValue;
        /// <summary>
        /// Фаза опроса
        /// </summary>
        public int PollPhase;
        /// <summary>
        /// Период опроса
        /// </summary>
        public int PollPeriod;
        /// <summary>
        /// Идет измерение?
        /// </summary>
        public bool IsMeasure;
        /// <summary>
        /// Предыдущее значение
        /// </summary>
        public ushort LastValue;
        /// <summary>
        /// Значение
        /// </summary>
        public UInt32 BufferValue;
        /// <summary>
        /// Было пропадание питания
        /// </summary>
        public bool PowerFail;
        /// <summary>
        /// Установить стартовое значение
        /// </summary>
        /// <param name="value">стартовое значение</param>
        public void SetStartValue(ushort value)
        {
            // Clears the accumulated values. The overflow check restarts from the last poll time,
            // which is DateTime.MinValue on a fresh object.
            StartValue = value;
            LastValue = 0;
            BufferValue = 0;
            LastCheckOverflow = LastTimePoll;
            PowerFail = false;
        }

        #endregion
    }

    [Serializable]
    [ExcludeObfuscation]
    public class StateTIT
    {
        /// <summary>
        /// Параметры ТИТ
        /// </summary>
        public ParamsTIT ParamsTIT;
        /// <summary>
        /// Номер
        /// </summary>
        public byte Number;
        /// <summary>
        /// Фаза опроса
        /// </summary>
        public int PollPhase;
        /// <summary>
        /// Период опроса
        /// </summary>
        public int PollPeriod;
        /// <summary>
        /// Время последнего опроса 
        /// </summary>
        public DateTime LastTimePoll;
        /// <summary>
        /// Последний доступ
        /// </summary>
        public DateTime LastAccess;
    }

    [Serializable]
    [ExcludeObfuscation]
    public class StateParams
    {
        /// <summary>
        /// A new instance starts with empty arrays rather than null.
        /// </summary>
        public StateTIR[] StateTIR = new StateTIR[0];
        public StateTIT[] StateTIT = new StateTIT[0];
        public StateTU StateTU = new StateTU();
    }
}
