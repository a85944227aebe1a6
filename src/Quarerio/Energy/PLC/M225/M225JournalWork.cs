using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.M225
{
    /// <summary>
    /// Журнал работы концентратора M225
    /// </summary>
    [ExcludeObfuscation]
    public class M225JournalWork
    {
        public int M225ID;
        public List<M225JournalWorkItem> EventsList = new List<M225JournalWorkItem>();
    }

    /// <summary>
    /// Запись журнала работы концентратора
    /// </summary>
    [ExcludeObfuscation]
    public class M225JournalWorkItem
    {
        public DateTime EvtDt = DateTime.MinValue;
        public EM225JournalWorkItemEventType EvtCode;
        public EPLCIIErrorCode EvtErrCode;
        public float Parameter;
        public string StrParameter;
        /// <summary>
        /// Unset times hold 2000-01-01, the first date a DateTime2000 field holds.
        /// </summary>
        public DateTime Time1 = new DateTime(2000, 1, 1);
        public DateTime Time2 = new DateTime(2000, 1, 1);

        /// <summary>
        /// Текст записи для показа: результат, затем параметры, которые заданы.
        /// </summary>
        public string GetInfo()
        {
            string info = SettingsAttribute.EnumToStr(EvtErrCode);
            if (EvtCode == EM225JournalWorkItemEventType.SetDateTime)
                info += string.Format("; {0:dd.MM.yyyy HH:mm:ss} -> {1:dd.MM.yyyy HH:mm:ss}", Time1, Time2);
            else if (EvtCode == EM225JournalWorkItemEventType.WriteChildCommands)
                info += string.Format("; команд: {0}", Parameter);
            if (!string.IsNullOrEmpty(StrParameter))
                info += "; " + StrParameter;
            return info;
        }
    }
}
