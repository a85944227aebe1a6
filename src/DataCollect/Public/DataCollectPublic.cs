using System;
using Quarerio.Public;
using Quarerio.Energy.Common;
using Quarerio.TK_16L.Kernel;
using Quarerio.Common.Shared;

namespace DataCollect.Public
{
   /// <summary>
    /// Перечислимый тип обозначающий тип считанных данных
    /// </summary>
    [FlagsAttribute]
    public enum DataType
    {
        /// <summary>
        /// These are bit flags, so granularities combine, e.g. Day | LessDay = 12. All is a single
        /// bit, not the union of the rest. None is 0, so HasFlag(None) is always true.
        /// </summary>
        [Settings("Неопределенный")]
        None        = 0,      // Неопределенный       
        [Settings("Все данные")]
        All         = 1,      // Все данные             
        [Settings("Месячные")]
        Month       = 2,      // Месячные               
        [Settings("Суточные")]
        Day         = 4,      // Суточные               
        [Settings("Менее суток")]
        LessDay     = 8,      // Менее суток            
        [Settings("Менее 30 минут")]
        Less30min   = 16     // Менее 30 минут                       
    }    

    /// <summary>
    /// перечислимый тип обозначающий тип сверки времени (текущих суток или архива)
    /// </summary>
    public enum EConsumerMeterDrumType
    {
        /// <summary>
        /// Members start at 1, so default(EConsumerMeterDrumType) is 0 and matches no member.
        /// </summary>
        [Settings("Авточтение")]
        AutoRead = 1,
        [Settings("Периодический срез")]
        PeriodicallyCut = 2,
        [Settings("Текущий срез")]
        CurrentValue = 3
    }

    /// <summary>
    /// Тип записи в журнале USPD
    /// </summary>
    public struct EventJournalUSPD
    {
        /// <summary>
        /// As a struct, a default entry has null Info and Params, so readers must allow for null.
        /// </summary>
        public DateTime DateTime;
        public Quarerio.TK_16L.Kernel.EventJournalType EventType;
        public string Info;
        public string[] Params;
    }

    /// <summary>
    /// Тип записи в журнале счётчика
    /// </summary>
    public struct EventJournalMeter
    {
        public DateTime DateTime;
        public enum_Energy_Meter_Event_Code EventType;
        /// <summary>
        /// Keeps the meter's own event number next to the common EventType.
        /// </summary>
        public long MeterSpecificEventCode;
        public string Info;
    }

    /// <summary>
    /// Интерфейс доступа к данным УСПД в режиме прямого доступа
    /// </summary>
    public interface IUspdMeterDirectCommands
    {
        BaseUspdDirectMeterAnswer DecodeCmdAnswer(byte[] cmdSendToMeter, byte[] cmdReceiveFromMeter);
        BaseUspdDirectMeterAnswer[] ReturnAllResultAnswerTypes();
    }

    /// <summary>
    /// Структура для статистики опроса
    /// </summary>
    public struct TimePollParams
    {
        public DateTime StartPoll;
        public Stopwatch TimeoutAnswer;
        public DateTime Receive;
    }

}
