using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Public.Exceptions;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Событие журнала сеанса связи со счетчиком
    /// </summary>
    [ExcludeObfuscation]
    public class EnergyMeterSessionEvent
    {
        public DateTime evt_dt = DateTime.MinValue;
        public enum_MeterSessionEventCodes evt_code;
        public enum_StandartError evt_subcode;
        public float Parameter;
        public string strParameter = string.Empty;
        /// <summary>
        /// Unset times hold 1900-01-01, the date an empty DateTime1900 field reads back as.
        /// </summary>
        public DateTime time1 = new DateTime(1900, 1, 1);
        public DateTime time2 = new DateTime(1900, 1, 1);
    }

    /// <summary>
    /// Журнал работы по счетчику: записи о каждом шаге процедуры опроса. Each Add*/Get* call
    /// appends one event stamped with the current time; an exception passed in marks the step as
    /// failed and its message goes to strParameter.
    /// </summary>
    [ExcludeObfuscation]
    public class EnergyServerEventLogBook : List<EnergyMeterSessionEvent>
    {
        EnergyMeterSessionEvent AddRecord(enum_MeterSessionEventCodes code, Exception ex)
        {
            EnergyMeterSessionEvent item = new EnergyMeterSessionEvent();
            item.evt_dt = DateTime.Now;
            item.evt_code = code;
            // A TMy_Exception carries its enum_StandartError code (port 1001.., meter 2001..,
            // protocol 3001..); any other exception counts as an internal error.
            TMy_Exception tmyException = ex as TMy_Exception;
            if (ex == null)
                item.evt_subcode = enum_StandartError.Success;
            else if (tmyException != null)
                item.evt_subcode = (enum_StandartError)tmyException.ErrorCode;
            else
                item.evt_subcode = enum_StandartError.ProtocolInternalError;
            if (ex != null)
                item.strParameter = ex.Message;
            Add(item);
            return item;
        }

        public void AddConnectToMeterEventRecord()
        {
            AddRecord(enum_MeterSessionEventCodes.ConnectToMeter, null);
        }

        public void AddGetParametersConfigurationEventRecord(Exception ex)
        {
            AddRecord(enum_MeterSessionEventCodes.GetParametersConfiguration, ex);
        }

        public void AddErrorConfigEventRecord(enum_StandartError error)
        {
            AddErrorConfigEventRecord(error, string.Empty);
        }

        public void AddErrorConfigEventRecord(enum_StandartError error, string info)
        {
            EnergyMeterSessionEvent item = AddRecord(enum_MeterSessionEventCodes.ErrorConfig, null);
            item.evt_subcode = error;
            item.strParameter = info ?? string.Empty;
        }

        /// <summary>
        /// Отклонение часов счетчика от системных, с
        /// </summary>
        public void AddGetClockDisplacementEventRecord(Exception ex, double displacement_sec)
        {
            AddRecord(enum_MeterSessionEventCodes.GetClockDisplacement, ex).Parameter = (float)displacement_sec;
        }

        public void AddExceedMaxDisplacementEventRecord(int displacement_sec)
        {
            AddRecord(enum_MeterSessionEventCodes.ExceedMaxDisplacement, null).Parameter = displacement_sec;
        }

        public void AddExceedMaxDisplacementEventRecord(DateTime readDateTime, int displacement_sec)
        {
            EnergyMeterSessionEvent item = AddRecord(enum_MeterSessionEventCodes.ExceedMaxDisplacement, null);
            item.Parameter = displacement_sec;
            item.time1 = readDateTime;
        }

        /// <summary>
        /// Коррекция времени счетчика с meterDateTime на newDateTime
        /// </summary>
        public void AddClockSetEventRecord(Exception ex, DateTime meterDateTime, DateTime newDateTime)
        {
            EnergyMeterSessionEvent item = AddRecord(enum_MeterSessionEventCodes.ClockSet, ex);
            item.time1 = meterDateTime;
            item.time2 = newDateTime;
            item.Parameter = (float)(newDateTime - meterDateTime).TotalSeconds;
        }

        public void AddClockSetEventRecord(DateTime readDateTime, Exception ex, DateTime meterDateTime, DateTime newDateTime)
        {
            AddClockSetEventRecord(ex, meterDateTime, newDateTime);
            this[Count - 1].evt_dt = readDateTime;
        }

        public void AddClockSetSuccessEventRecord()
        {
            AddRecord(enum_MeterSessionEventCodes.ClockSetSuccess, null);
        }

        public void ClockSetFailEventRecord()
        {
            AddRecord(enum_MeterSessionEventCodes.ClockSetFail, null);
        }

        public void GetCurrentDrumsEventRecord(Exception ex, DateTime dateTime)
        {
            AddRecord(enum_MeterSessionEventCodes.GetCurrentDrums, ex).time1 = dateTime;
        }

        public void GetProfilesLoadEventRecord(Exception ex, DateTime start, DateTime end)
        {
            AddPeriodRecord(enum_MeterSessionEventCodes.GetProfilesLoad, ex, start, end);
        }

        public void GetLogBookEventRecord(Exception ex, DateTime start, DateTime end)
        {
            AddPeriodRecord(enum_MeterSessionEventCodes.GetLogBook, ex, start, end);
        }

        public void GetMonthDrumsEventRecord(Exception ex, DateTime start, DateTime end)
        {
            AddPeriodRecord(enum_MeterSessionEventCodes.GetMonthDrums, ex, start, end);
        }

        public void GetDayDrumsEventRecord(Exception ex, DateTime start, DateTime end)
        {
            AddPeriodRecord(enum_MeterSessionEventCodes.GetDayDrums, ex, start, end);
        }

        public void CloseMeterSessionEventRecord()
        {
            AddRecord(enum_MeterSessionEventCodes.CloseMeterSession, null);
        }

        public void CloseMeterSessionEventRecord(Exception ex)
        {
            AddRecord(enum_MeterSessionEventCodes.CloseMeterSession, ex);
        }

        void AddPeriodRecord(enum_MeterSessionEventCodes code, Exception ex, DateTime start, DateTime end)
        {
            EnergyMeterSessionEvent item = AddRecord(code, ex);
            item.time1 = start;
            item.time2 = end;
        }
    }
}
