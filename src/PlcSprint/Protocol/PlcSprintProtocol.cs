/*
 * Defines plain data holders and exception types used when exchanging data with a PLC; none of the
 * types shown here does any port I/O. ArchiveDescriptor groups an archive id with its basic,
 * interval and raw code-plus-bytes segments, and SegmentInterval turns its interval code and
 * factor into minutes. ArchiveIntervalData holds a read window and its records, with ToString
 * methods that build one-line dumps. Rss keeps a list of schedule points, each packable into one
 * 32-bit word from a minute count, a day-of-week mask and a month mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using Quarerio.Common.Shared;

namespace PlcSprint.Protocol
{
    public class ArchiveDescriptor
    {
        public uint Avid = 0;
        public SegmentBasic SegBasic;
        public SegmentInterval SegInterval;
        /// <summary>
        /// Extra segments kept as a code plus raw bytes, with no further parsing in this class.
        /// </summary>
        public List<Segment> SegList;

        public class Segment
        {
            public ushort SegCode = 0;
            public byte[] SegData;//variable length
        }

        public class SegmentBasic
        {
            public int MaxLen = 0;//максимальная длина одной записи ( = количество записей * размер записи)
            public EArchiveType ArchType;
            public bool System = false;//архив - системный
        }

        public class SegmentInterval
        {
            public enum ECode
            { 
                Min,
                Hour,
                Day,
                Week,
                Month,
                Year,
            }
            
            public ECode Icode = 0;
            public byte Ifactor = 0;

            public ECode Dcode = 0;
            public byte Dfactor = 0;

            /// <summary>
            /// Only Min, Hour and Day are converted; Week, Month and Year fall to the default and
            /// return 0. For example, Hour with Ifactor 2 gives 120, and Day with Ifactor 3 gives
            /// 4320. Because Ifactor is a byte, the largest result is 255 days, or 367200 minutes,
            /// which fits in an int.
            /// </summary>
            public int GetIntervalMin()
            {
                TimeSpan span;
                switch (Icode)
                { 
                    case ECode.Min:
                        span = new TimeSpan(0, Ifactor, 0);
                        break;
                    case ECode.Hour:
                        span = new TimeSpan(Ifactor, 0, 0);
                        break;
                    case ECode.Day:
                        span = new TimeSpan(Ifactor, 0, 0, 0);
                        break;
                    default:
                        span = new TimeSpan(0);
                        break;
                }
                return (int)(span.TotalMinutes);
            }
 
        }
    }//public class ArchiveDescriptor


    /// <summary>
    /// записи одного архива интервалов, считанного с ПЛК, 
    /// записи отсортированы по времени от старых к новым
    /// </summary>
    public class ArchiveIntervalData
    {
       public uint Avid = 0;
       public int ReadType = 0;
       public DateTime StartDt = DateTime.MinValue;
       public DateTime StopDt = DateTime.MinValue;
       /// <summary>
       /// Record positions of the read window, kept next to the StartDt/StopDt times.
       /// </summary>
       public int StartIndex = 0;
       public int StopIndex = 0;

       /// <summary>
       /// одна запись архива
       /// </summary>
       public class Record
       {
           /// <summary>
           /// Дата/время (по часам ПЛК без учета переходов на летн/зим время)
           /// </summary>
           public DateTime LocalDt = DateTime.MinValue;
           /// <summary>
           /// Дата/время (по часам ПЛК в секундах 2000 года)
           /// </summary>
           public uint MasterTicks = 0;

           public uint ValueU32 = 0;

           public override string ToString()
           {
               // Produces a date as ddMMyy, a time as HHmmss, then the tick count in parentheses
               // and the value after a colon.
               return String.Format("{0:ddMMyy HHmmss}({1}):{2}", this.LocalDt, this.MasterTicks, this.ValueU32);
           }
       }

       /// <summary>
       /// записи архива интервалов (записи отсортированы по времени от старых к новым)
       /// </summary>
       public List<Record> RecList = new List<Record>();

       public override string ToString()
       {
           var sb = new StringBuilder();
           // The id is printed in hex with at least two digits, followed by the record count. For
           // example, id 5 with two records gives "avid:05 [2:" before the records.
           sb.AppendFormat("avid:{0:X2} [{1}:", this.Avid, this.RecList.Count);
           foreach (var rec in this.RecList)
           {
               // Each record is followed by a semicolon, including the last one, before the
               // closing bracket.
               sb.AppendFormat("{0};", rec);
           }
           sb.Append("]");
           return sb.ToString();
       }
    }

    /// <summary>
    /// Misc Common Constants
    /// </summary>
    public class Rss
    {
        public const byte DataFormat = 0;

        public byte T;

        public List<Point> PointList = new List<Point>();

        public class Point
        {
            public ushort MinFrom00;
            public EDaysOfWeek DowMask;
            public EMonths MonthMask;

            /// <summary>
            /// Builds the word with the minute count in bits 0-11, the day mask in bits 12-19 and
            /// the month mask in bits 20-31. The 0xFFF mask drops minute bits above 4095. The byte
            /// cast keeps eight day flags, which is exactly how many EDaysOfWeek has. For example,
            /// MinFrom00 = 90, DowMask = Monday|Friday (0x11) and MonthMask = January gives 0x5A |
            /// 0x11000 | 0x100000 = 0x11105A.
            /// </summary>
            public uint Pack()
            {
                return (MinFrom00 & 0xFFFu) | ((uint)(byte)DowMask << 12) | ((uint)MonthMask << 20);
            }
        }

        /// <summary>
        /// One bit per day plus a holiday bit, so any combination fits in the byte used by
        /// Point.Pack.
        /// </summary>
        [Flags]
        [ExcludeObfuscation]
        public enum EDaysOfWeek
        { 
            [Settings("Понедельник")]
            Monday = 1,
            [Settings("Вторник")]
            Tuesday = (1<<1),
            [Settings("Среда")]
            Wednesday = (1<<2),
            [Settings("Четверг")]
            Thursday = (1<<3),
            [Settings("Пятница")]
            Friday = (1<<4),
            [Settings("Суббота")]
            Saturday = (1<<5),
            [Settings("Воскресенье")]
            Sunday = (1<<6),
            [Settings("Праздники")]
            Holiday = (1<<7), 
        }

        /// <summary>
        /// Twelve single-bit flags occupy bits 0-11, which land in bits 20-31 of the packed point.
        /// </summary>
        [Flags]
        [ExcludeObfuscation]
        public enum EMonths
        { 
            [Settings("Январь")]
            January = (1),
            [Settings("Февраль")]
            February = (1<<1),
            [Settings("Март")]
            March = (1<<2),
            [Settings("Апрель")]
            April = (1<<3),
            [Settings("Май")]
            May = (1<<4),
            [Settings("Июнь")]
            June = (1 << 5),
            [Settings("Июль")]
            July = (1 << 6),
            [Settings("Август")]
            August = (1<<7),
            [Settings("Сентябрь")]
            September = (1<<8),
            [Settings("Октябрь")]
            October = (1 << 9),
            [Settings("Ноябрь")]
            November = (1<<10),
            [Settings("Декабрь")]
            December = (1<<11),
        }
    }

    #region "Exceptions"

    /// <summary>
    /// Исключения при общении по протоколу
    /// </summary>
    //PLC не ответил
    public class ProtocolExceptionNoAnswer : Exception
    {
        /// <summary>
        /// Separate exception types let callers tell an absent answer apart from decode failures,
        /// ignored answers and errors found in an answer.
        /// </summary>
        public ProtocolExceptionNoAnswer(string msg) : base(msg) { }
    }
    //не удалось декодировать пакет
    public class ProtocolExceptionDecodeError : Exception
    {
        public ProtocolExceptionDecodeError(string msg) : base(msg) { }
    }
    //некорректный ответ от PLC, игнорируется
    public class ProtocolExceptionAnwerIncorrect : Exception
    {
        public ProtocolExceptionAnwerIncorrect(string msg) : base(msg) { }
    }
    //при разборе ответа от PLC обнаружена ошибка
    public class ProtocolExceptionAnswerError : Exception
    {
        public ProtocolExceptionAnswerError(string msg) : base(msg) { }
    } 
    #endregion
}
