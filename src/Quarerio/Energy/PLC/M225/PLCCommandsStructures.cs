/*
 * Byte-sized codes for the PLC-II host link and for the meter types it reports, a segment status
 * record, and tariff day flags in the ConsumerData namespace. For the two packet names used by
 * both send and receive, the receive code is the send code with bit 0x80 set: FREE_PACKET goes
 * from 0x40 to 0xC0 and SET_PLC_HOST_DT from 0x02 to 0x82.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.IO; 
using Quarerio.Energy.PLC.PlcMeter;
using Quarerio.Energy.PLC.PlcMeter.Commands;
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC.M225
{  
    public enum EPLCIIHostSendPacketType
    {    
        FREE_PACKET = 0x40,
        SET_PLC_HOST_DT = 0x02,
        PLC_GET_CFG = 0x01,
    };
    
    public enum EPLCIIHostReceivePacketType
    {   
        FREE_PACKET = 0xC0,
        SET_PLC_HOST_DT = 0x82
    };
    
    /// <summary>
    /// Declaration order is not numeric order: FATAL_PLC_ERROR is 0xFA and is declared between 0x2
    /// and 0x3. All values fit in one byte, and AutoDetect (0) is the default.
    /// </summary>
    [Settings("Тип счетчика")]
    [ExcludeObfuscation]
    [Serializable]
    public enum EPLCIIMeterType
    {
        [Settings("Авто")]
        [Description("Автоматическое определение типа")]
        AutoDetect = 0,
        [Settings("M20X")]
        [Description("Инкотекс PLCII M20X")] // PLCII
        M20X = 0x1,
        [Settings("M23X")]
        [Description("Инкотекс PLCII M23X")] // PLCII
        M23X = 0x2,
        [Settings("Авария")]
        [Description("Инкотекс PLCII Авария")] // PLCII
        FATAL_PLC_ERROR = 0xfa,
        [Settings("PLC3 прибор")]
        [Description("Инкотекс PLCIII прибор")]
        PLC3 = 0x3, 
        [Settings("M208 PLC3")]
        [Description("Инкотекс PLCIII M208")] // PLCIII
        PLC3_M208 = 0x4,
        [Settings("M238 PLC3")]
        [Description("Инкотекс PLCIII M238")] // PLCIII
        PLC3_M308 = 0x5,
        [Settings("CE836 модем")]
        [Description("Энергомера CE836 модем")]
        EnergomeraCe836 = 0x6,
        [Settings("CE208")]
        [Description("Энергомера CE208")]
        EnergomeraCe208 = 0x7,
        [Settings("CE308")]
        [Description("Энергомера CE308")]
        EnergomeraCe308 = 0x8
    };
    
    /// <summary>
    /// Status comes from PLCII_SEG_STS.ESegmentStatus; childAddr and Num are plain ints with no
    /// range check here.
    /// </summary>
    [ExcludeObfuscation]
    public struct SegmentStatus
    {     
        public int childAddr; // на кого ли сегмент
        public int Num; // номер_<M225PLCIISEGMENTMAP>
        public PLCII_SEG_STS.ESegmentStatus Status;
    };
}

namespace Quarerio.Energy.PLC.ConsumerData
{
    /// <summary>
    /// Days combine as flags: Monday to Friday give 0x1F and the weekend gives 0x60. SpecialWorkDay
    /// at 0x100 needs a ninth bit, so the full set does not fit in one byte. None (0) means no day.
    /// </summary>
    [Flags]
    [ExcludeObfuscation]
    public enum ETariffDaysOfWeek
    {
        None = 0,
        [Settings("Понедельник")]
        Monday = 0x1,
        [Settings("Вторник")]
        Tuesday = 0x2,
        [Settings("Среда")]
        Wednesday = 0x4,
        [Settings("Четверг")]
        Thursday = 0x8,
        [Settings("Пятница")]
        Friday = 0x10,
        [Settings("Суббота")]
        Saturday = 0x20,
        [Settings("Воскресенье")]
        Sunday = 0x40,
        [Settings("Праздники")]
        Holiday = 0x80,
        [Settings("Перенесенные рабочие дни")]
        SpecialWorkDay = 0x100,
    };
}
