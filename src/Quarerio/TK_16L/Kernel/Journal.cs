/*
 * Journal event records: the base class holds the event kind and timestamp, and each subclass sets
 * its own kind in its constructor and overrides DetailToStr to render its extra fields as a
 * Russian detail line. Callers can read EventType to tell records apart and call DetailToStr
 * through the base type without knowing the subclass.
 */
using System;
using System.Windows.Forms;
using Quarerio.Common;
using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    [ExcludeObfuscation]
    public class EventJournal
    {
        public EventJournalType EventType;
        /// <summary>
        /// The base version returns an empty string, so an event with no subclass-specific data
        /// shows no detail text.
        /// </summary>
        public virtual string DetailToStr()
        {
            return String.Empty;
        }
        /// <summary>
        /// DateTime.MinValue stands for a record whose time has not been assigned yet.
        /// </summary>
        public DateTime DateTime = DateTime.MinValue;
    }

    [ExcludeObfuscation]
    public class EventJournalCorrectTimeDevice : EventJournal
    {
        /// <summary>
        /// Rendered with a trailing " с" (seconds). String.Format here uses the current culture, so
        /// 1.5 may print as "1,5".
        /// </summary>
        public double ShiftTime;
        public EventJournalCorrectTimeDevice()
        {
            EventType = EventJournalType.CorrectTimeDevice;
        }
        public override string DetailToStr()
        {
            return String.Format("Коррекция = {0} с", ShiftTime);
        }
    }

    [ExcludeObfuscation]
    public class EventJournalParameterize : EventJournal
    {
        /// <summary>
        /// Starts empty, so the detail line reads "Пользователь = " with no name until the field is
        /// set.
        /// </summary>
        public string UserName = String.Empty;
        public EventJournalParameterize()
        {
            EventType = EventJournalType.Parameterize;
        }
        public override string DetailToStr()
        {
            return String.Format("Пользователь = {0}", UserName);
        }
    }

    [ExcludeObfuscation]
    public class EventJournalCorrectPassword : EventJournal
    {
        public string UserName = String.Empty;
        public EventJournalCorrectPassword()
        {
            EventType = EventJournalType.CorrectPassword;
        }
        public override string DetailToStr()
        {
            return String.Format("Пользователь = {0}", UserName);
        }
    }

    [ExcludeObfuscation]
    public class EventJournalCorrectTimeMeter : EventJournal
    {
        public string PointName = String.Empty;
        public string MeterNumber = String.Empty;
        public int MeterType;
        /// <summary>
        /// The detail line joins point name, meter number and shift. For example, "A1", "123" and 2
        /// give "Точка измерения = A1, Номер счетчика = 123, Коррекция = 2 с".
        /// </summary>
        public double ShiftTime;
        public EventJournalCorrectTimeMeter()
        {
            EventType = EventJournalType.CorrectTimeMeter;
        }
        public override string DetailToStr()
        {
            return String.Format("Точка измерения = {0}, Номер счетчика = {1}, Коррекция = {2} с",
                PointName, MeterNumber, ShiftTime);
        }
    }

    [ExcludeObfuscation]
    public class EventJournalMeterStateChange : EventJournal
    {
        public string PointName = String.Empty;
        public string MeterNumber = String.Empty;
        public int MeterType;
        /// <summary>
        /// True renders "Связь есть" (link present), and false renders "Связи нет" (no link).
        /// </summary>
        public bool MeterOnline;
        public EventJournalMeterStateChange()
        {
            EventType = EventJournalType.ChangeMeterLinkState;
        }
        public override string DetailToStr()
        {
            return String.Format("Точка измерения = {0}, Номер счетчика = {1}, {2}",
                PointName, MeterNumber, MeterOnline ? "Связь есть" : "Связи нет");
        }
    }

    [ExcludeObfuscation]
    public class EventJournalChangeDaylightSavingTime : EventJournal
    {
        /// <summary>
        /// True selects the summer-time wording ("летнее") and false the winter-time wording
        /// ("зимнее").
        /// </summary>
        public bool IsDaylightSavingTime;
        public EventJournalChangeDaylightSavingTime()
        {
            EventType = EventJournalType.ChangeDaylightSavingTime;
        }
        public override string DetailToStr()
        {
            return String.Format("Переход на {0} время,", IsDaylightSavingTime ? "летнее" : "зимнее");
        }
    }
}
