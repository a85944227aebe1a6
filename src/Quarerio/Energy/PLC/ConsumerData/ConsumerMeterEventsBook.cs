/*
 * Keeps a meter's event log as a list of records, each holding a timestamp, a common event code
 * and the meter's own numeric code. Clone on the book builds a new book with the same serial and
 * fills its list with per-record copies.
 */
using System;
using System.Collections.Generic;


using Quarerio.Energy.Common;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.ConsumerData
{
    /// <summary>
    /// Event log of one meter, identified by MeterSerial.
    /// </summary>
    public class ConsumerMeterEventBook
    {
        public int MeterSerial;
        public List<ConsumerMeterEventRecord> Event_array = new List<ConsumerMeterEventRecord>();

        /// <summary>
        /// Ф-ия признака обновления данных.
        /// True - данные обновлены. (или еще только создаются)
        /// False - созданы из базы данных.
        /// </summary>
        public bool Updated;

        public static string EvtCodeToString(enum_Energy_Meter_Event_Code code)
        {
            return SettingsAttribute.EnumToStr(code);
        }

        /// <summary>
        /// Records are cloned one by one, so edits to the copy's list or records do not reach this
        /// book.
        /// </summary>
        public ConsumerMeterEventBook Clone()
        {
            ConsumerMeterEventBook target = new ConsumerMeterEventBook();
            target.MeterSerial = MeterSerial;
            foreach (ConsumerMeterEventRecord item in Event_array)
            {                
                target.Event_array.Add(item.Clone());
            }
            return target;
        }
    }

    public class ConsumerMeterEventRecord
    {
        public DateTime eventDt;
        public enum_Energy_Meter_Event_Code eventCode;
        public long MeterSpecificEventCode;

        /// <summary>
        /// Base form ignores the code and returns an empty string.
        /// </summary>
        public virtual string CodeToInfoString(int code)
        {            
            return "";
        }

        public ConsumerMeterEventRecord Clone()
        {
            ConsumerMeterEventRecord target = new ConsumerMeterEventRecord();
            target.eventCode = this.eventCode;
            target.eventDt = this.eventDt;
            target.MeterSpecificEventCode = this.MeterSpecificEventCode;
            return target;
        }

    }
}
