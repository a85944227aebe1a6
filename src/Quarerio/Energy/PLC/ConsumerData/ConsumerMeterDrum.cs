using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;

namespace Quarerio.Energy.PLC.ConsumerData
{
    /// <summary>
    /// Показания барабанов (интеграторов) одного счетчика
    /// </summary>
    [ExcludeObfuscation]
    public class ConsumerMeterDrumsContainer
    {
        public int MeterSerial;
        public List<ConsumerMeterDrum> DrumsArray = new List<ConsumerMeterDrum>();
    }

    /// <summary>
    /// Показания счетчика на момент DateCheck по каналам
    /// </summary>
    [ExcludeObfuscation]
    public class ConsumerMeterDrum
    {
        public DateTime DateCheck = DateTime.MinValue;
        public List<ConsumerMeterDrumChannel> DataByChannels = new List<ConsumerMeterDrumChannel>();
    }

    /// <summary>
    /// Показание одного канала
    /// </summary>
    [ExcludeObfuscation]
    public class ConsumerMeterDrumChannel
    {
        public enum_Energy_Meter_ChannelType DrumChType;
        public double DrumValue;
    }
}
