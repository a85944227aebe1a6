using System;
using System.Collections.Generic;
using Quarerio.Energy.Common;
using Quarerio.Common.Shared;


namespace Quarerio.Energy.PLC.ConsumerData
{
    public class ConsumerMeterProfile
    {
        public int MeterSerial;
        public int PeriodIntegration_s;
        public List<ConsumerMeterProfileDay> ArrayDayValues = new List<ConsumerMeterProfileDay>();
    }

    public class ConsumerMeterProfileDay
    {
        public DateTime ProfileDay = DateTime.MinValue;
        // Каждый массив элементов класса SumerMeterProfileChannel соответствует всем интегрированным данным одного дня для одного канала                
        public List<ConsumerMeterProfileChannel> ChannelsValues = new List<ConsumerMeterProfileChannel>();

    }


    /// <summary>
    /// Содержит данные одного канала за период времени (сутки, месяц)
    /// </summary>
    public class ConsumerMeterProfileChannel
    {
        public enum_Energy_Meter_ChannelType ChannelType;        

        public double[] DayValuesDouble; // массив значений канала интегрированных за определенный период времени (сутки, месяц)
        public ProfileFlags[] DayFlags;// массив флагов значений для определенного суточного, периода времени (сутки, месяц)
        public List<ConsumerMeterProfileLoadAdditionalValue> Additional_Day_Values; // массив дополнительных значений
        public int ChPeriod_s = 1800;

        /// <summary>
        /// Bits 0-3 are single flags. ManualInputValue (9) and DstChangeActive (10) are whole
        /// values, not bits: 9 equals AdditionalData|NotCompleteValue and 10 equals
        /// NoDataInMeter|NotCompleteValue. A bit test for NotCompleteValue therefore matches both
        /// of them too.
        /// </summary>
        [Quarerio.Common.Shared.Settings("Качество значения")]
        public enum ProfileFlags : int
        {
            [Quarerio.Common.Shared.Settings("OK")]                   OK = 0,
            [Quarerio.Common.Shared.Settings("Доп. данные")]          AdditionalData = (1 << 0), // Наличие дополнительных данных для этого значения
            [Quarerio.Common.Shared.Settings("Нет данных")]           NoDataInMeter = (1 << 1), 
            [Quarerio.Common.Shared.Settings("Не зарег.")]            NotRecordedValue = (1 << 2), // значение не зарегистрировано в счетчике (бит спецификации из документации на счетчик норм.23.07.2012г.)
            [Quarerio.Common.Shared.Settings("Неполн.")]              NotCompleteValue = (1 << 3), // значение обновлено не полностью (бит спецификации из документации на счетчик норм.23.07.2012г.)
            [Quarerio.Common.Shared.Settings("Значение введено")]     ManualInputValue = 9,
            [Quarerio.Common.Shared.Settings("Перех.з/л")]            DstChangeActive = 10
        }

        /// <summary>
        /// Leaves both arrays null and ChPeriod_s at 1800. Whoever uses this must allocate them.
        /// </summary>
        public ConsumerMeterProfileChannel()
        { 
        }

        /// <summary>
        /// Period_sec must divide the 86400 seconds of a day: 1800 gives 48 slots and 900 gives 96.
        /// 7000 leaves 2400 over and throws ArgumentException. Zero throws DivideByZeroException
        /// from the modulo.
        /// </summary>
        public ConsumerMeterProfileChannel(int Period_sec)
        {
            if ((24*3600) % Period_sec != 0)
            {
                throw new ArgumentException("период профиля не кратен скундам суток");
            }            
            ChPeriod_s = Period_sec;
            int i_rec_in_day = 24*3600/Period_sec;
            // Flags and values share one length, with one slot per period of the day.
            DayFlags = new ProfileFlags[i_rec_in_day]; 
            DayValuesDouble = new double[DayFlags.Length];
        }

    }

    /// <summary>
    /// Содержит дополнительные значения для суток
    /// </summary>
    public class ConsumerMeterProfileLoadAdditionalValue
    {
        public double ValueDouble;
        public DateTime initRecordDateTime = DateTime.MinValue;
        public DateTime TimeStart = DateTime.MinValue;
        public DateTime TimeEnd = DateTime.MinValue;        
    }

 
}
