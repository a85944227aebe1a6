/*
 * Describes what a meter supports as a struct of Boolean switches, channel arrays and clock
 * limits, with no behaviour of its own. Callers check the switches before trying profile,
 * event-log, energy or clock operations. They use the arrays to choose which parameters and
 * channels to request. A default instance has every switch false and every array null.
 */
using System;

using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    [ExcludeObfuscation]
    public struct Energy_Meter_Capabilities
    {
        /// <summary>
        /// Максимальное время между двумя запросами опроса в секундах.
        /// </summary>
        public Int32 MaxCallRefreshTimeOut_sec;

        /// <summary>
        /// The parameter types the meter can supply; the array is null until something assigns it.
        /// </summary>
        public enum_Energy_Meter_Parameter_Type[] MeterParameterCap;

        public Boolean ReadProfileLoadNminSupported;
        public Boolean QualitySupported;

        #region Срезы профиля
        /// <summary>
        /// Поддерживается чтение профиля нагрузки
        /// </summary>
        public Boolean ReadProfileLoadSupported;

        /// <summary>
        /// Каналы профиля нагрузки
        /// </summary>
        public enum_Energy_Meter_ChannelType[] ProfileLoadChannelsSupported;
        /// <summary>
        /// Access and random-access switches are separate from the plain read-support switches in
        /// this region, so each is checked on its own.
        /// </summary>
        public Boolean ProfileLoadDataAccess;
        public Boolean ReadEventLogSupported;
        public Boolean EventLogRandomAcessSupported;
        #endregion
        #region Накопленная энергия
        public Boolean TotalEnergyMonthReadSupported;
        public Boolean CurrentTotalEnergyReadSupported;
        public Boolean TotalEnergyDayReadSupported;
        public Boolean TotalEnergyDayRandomAcessSupported;
        public Boolean TotalEnergyMonthRandomAcessSupported;
        public Boolean MonthEnergyConsumptionSupported;
        public Boolean DayEnergyConsumptionSupported;

        /// <summary>
        /// Channels for accumulated energy, kept apart from the profile-load channel list, so the
        /// two sets can differ.
        /// </summary>
        public enum_Energy_Meter_ChannelType[] TotalEnergyChannelsSupported;
        #endregion

        #region Часы
        /// <summary>
        /// Two independent switches: one for correcting the meter time, one for setting the meter
        /// date and time.
        /// </summary>
        public Boolean CorrectMeterTimeAcess;
        public Boolean SetMeterDateTimeAcess;

        //максимальное расхождение часов
        public UInt32 MaxClockSync;
        //Период коррекции часов
        public UInt32 ClockSyncTimeOut;
        #endregion
    }
}
