using System;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Параметр счетчика, который возвращает библиотека счетчика (Manage_Energy_Meter)
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Parameter
    {
    }

    /// <summary>
    /// Текущее время счетчика и его отклонение от системных часов
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Parameter_MeterDateTimeNow : Energy_Meter_Parameter
    {
        /// <summary> Системное время чтения </summary>
        public DateTime Read_DateTime = DateTime.MinValue;
        /// <summary> Время счетчика </summary>
        public DateTime MeterDateTime = DateTime.MinValue;
        /// <summary> Отклонение часов счетчика от системных, с </summary>
        public double DisplacementMeterClockFromSystemClock;
        /// <summary> Задержка ответа, мс </summary>
        public uint PacketDelay_msec;
    }

    /// <summary>
    /// Серийный номер счетчика
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Parameter_MeterSerialNumber : Energy_Meter_Parameter
    {
        public string MeterSerial = string.Empty;
    }

    /// <summary>
    /// Правила перехода на летнее/зимнее время в счетчике
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Parameter_SeasonTimeSwitch : Energy_Meter_Parameter
    {
        /// <summary>
        /// Момент перехода: день недели dstWeekMonth-й недели месяца dstMonth, время
        /// </summary>
        [ExcludeObfuscation]
        public class DstChangeRule
        {
            public DayOfWeek dstDayWeek;
            public int dstWeekMonth;
            public int dstMonth;
            public int dstHour;
            public int dstMin;
            public int dstSec;
        }

        public DstChangeRule DateSummerTimeSwitching = new DstChangeRule();
        public DstChangeRule DateWinterTimeSwitching = new DstChangeRule();
        /// <summary> Переход разрешен </summary>
        public bool DstChangeAcess;
        public int InteralSwitch;
    }

    /// <summary>
    /// Конфигурация профиля нагрузки счетчика
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_ProfileConfiguration
    {
        /// <summary> Период интегрирования, мин </summary>
        public int PeriodIntegration;
    }
}
