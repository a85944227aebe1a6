using System;
using System.Collections.Generic;
using DataCollect.Public;
using Quarerio.Energy.Common;

namespace DataCollect.Public.Serialization
{
    /// <summary>
    /// Профиль нагрузки одного счетчика (сериализуемый): значения по суткам и каналам.
    /// MeterID has the caller's key type; DataCollect.Public.Common matches profiles by it.
    /// </summary>
    public class ConsumerMeterProfile<T> where T : IComparable
    {
        public T MeterID = default(T);
        public int PeriodIntegration_s;
        public List<ConsumerMeterProfileDay> ArrayDayValues = new List<ConsumerMeterProfileDay>();
    }

    /// <summary>
    /// Значения профиля за одни сутки по всем каналам
    /// </summary>
    public class ConsumerMeterProfileDay
    {
        public DateTime ProfileDay = DateTime.MinValue;
        public List<ConsumerMeterProfileChannel> ChannelsValues = new List<ConsumerMeterProfileChannel>();
    }

    /// <summary>
    /// Значения одного канала за сутки: одно значение и один флаг на каждый период ChPeriod_s.
    /// </summary>
    public class ConsumerMeterProfileChannel
    {
        public enum_Energy_Meter_ChannelType ChannelType;
        public ushort MeterSpecificChannel;
        public double[] DayValuesDouble;
        public ValueFlag[] DayFlags;
        public int ChPeriod_s = 1800;

        /// <summary>
        /// For XmlSerializer; leaves both arrays null.
        /// </summary>
        public ConsumerMeterProfileChannel()
        {
        }

        /// <summary>
        /// period_sec must divide the seconds of a day (1800 gives 48 slots).
        /// </summary>
        public ConsumerMeterProfileChannel(int period_sec)
        {
            if ((24 * 3600) % period_sec != 0)
            {
                throw new ArgumentException("период профиля не кратен секундам суток");
            }
            ChPeriod_s = period_sec;
            DayFlags = new ValueFlag[24 * 3600 / period_sec];
            DayValuesDouble = new double[DayFlags.Length];
        }
    }

    /// <summary>
    /// Показатели качества одного счетчика (сериализуемые)
    /// </summary>
    public class ConsumerMeterQualityProfile<T> where T : IComparable
    {
        public T MeterId = default(T);
        public List<Energy_Meter_Quality> QualityProfile = new List<Energy_Meter_Quality>();
    }

    /// <summary>
    /// События журнала одного счетчика (сериализуемые)
    /// </summary>
    public class MeterEventsStore<T> where T : IComparable
    {
        public T MeterID = default(T);
        public List<EventJournalMeter> Events = new List<EventJournalMeter>();
    }
}
