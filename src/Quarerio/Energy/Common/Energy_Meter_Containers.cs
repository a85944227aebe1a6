using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Показания (барабаны) счетчика за период Date_Start..Date_End
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Drums_Container
    {
        public DateTime Date_Start = DateTime.MinValue;
        public DateTime Date_End = DateTime.MaxValue;
        public enum_Energy_Meter_Drum_Type DrumType;
        public List<Energy_Meter_Drum> Drums_Array = new List<Energy_Meter_Drum>();
    }

    /// <summary>
    /// Срез показаний счетчика на момент Date_Check
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Drum
    {
        public DateTime Date_Check = DateTime.MinValue;
        public List<Energy_Meter_Drum_Channel> DataByChannels = new List<Energy_Meter_Drum_Channel>();
    }

    /// <summary>
    /// Показание одного канала среза и расход за интервал
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Drum_Channel
    {
        public enum_Energy_Meter_ChannelType Drum_ChannelType;
        public double Drum_value;
        public double Interval_Consumption;
    }

    /// <summary>
    /// Профили нагрузки, считанные со счетчика
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Profiles_Load_Container
    {
    }
}
