using System;
using System.Collections.Generic;
using Quarerio.Energy.Common;

namespace DataCollect.Public
{
    /// <summary>
    /// Срез показаний счетчика на момент DateCheck, по каналам
    /// </summary>
    public class ConsumerMeterDrum
    {
        public DateTime DateCheck = DateTime.MinValue;
        public EConsumerMeterDrumType DrumType;
        public List<ConsumerMeterDrumChannel> DataByChannels = new List<ConsumerMeterDrumChannel>();
    }

    /// <summary>
    /// Показание одного канала среза с флагом достоверности
    /// </summary>
    public class ConsumerMeterDrumChannel
    {
        public enum_Energy_Meter_ChannelType DrumChType;
        public ushort MeterSpecificChannel;
        public double DrumValue;
        public ValueFlag DrumFlag;
    }

    /// <summary>
    /// Ответ счетчика на прямую команду УСПД; IUspdMeterDirectCommands decodes into it.
    /// </summary>
    public class BaseUspdDirectMeterAnswer
    {
    }
}
