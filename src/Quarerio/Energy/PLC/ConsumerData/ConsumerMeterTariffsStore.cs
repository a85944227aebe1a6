/*
 * Holds a meter's queued tariff commands and the command variants: intervals for chosen months and
 * weekdays, the number of active tariffs, a list of holidays, and holidays within one month. Each
 * variant overrides CmdType to report its kind, GetInfo to render its parameters as Russian text,
 * and Clone to make a new object of its own type, pass it to CloneTo, then copy the fields it
 * declares. The base ToString builds a label from CmdType plus CmdDt, ServerId and Tag, so a
 * variant only needs to override CmdType to get its own label.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Quarerio.Energy.Common;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.ConsumerData
{
    /// <summary>
    /// Commands for the meter given by MeterSerial, kept in list order.
    /// </summary>
    public class ConsumerMeterTariffStore
    {
        public int MeterSerial;

        public List<ConsumerMeterTariffCommand> CommandsStore = new List<ConsumerMeterTariffCommand>(); 
    }


    public class ConsumerMeterTariffCommand : ConsumerMeterCommand
    {
        /// <summary>
        /// Named labels exist only for SetTariffIntervals and SetTariffsCount; any other kind
        /// prints its enum member name, for example a holidays command starts with "SetHoliDays",
        /// followed by the added time, Id and Segment.
        /// </summary>
        public override string ToString()
        {
            string info = "";
            if (this.CmdType == EConsumerMeterTariffCommandType.SetTariffIntervals)
                info += "Установка параметров тарифной зоны";
            else if (this.CmdType == EConsumerMeterTariffCommandType.SetTariffsCount)
                info += "Установка числа действ. тарифов";
            else
                info += this.CmdType.ToString();
            info += string.Format(" Добавлена: {0:dd/MM/yyyy HH:mm:ss} Id: {1} Segment: {2}", 
                this.CmdDt, this.ServerId, this.Tag);
            return info;
        }

        /// <summary>
        /// The base class reports Unknown; each variant below overrides this, and ToString relies
        /// on it to pick the label.
        /// </summary>
        public virtual EConsumerMeterTariffCommandType CmdType
        {
            get { return EConsumerMeterTariffCommandType.Unknown; }
        }

        /// <summary>
        /// Copies only what CloneTo handles, since the base declares no fields of its own.
        /// </summary>
        public virtual ConsumerMeterTariffCommand Clone()
        {
            ConsumerMeterTariffCommand target = new ConsumerMeterTariffCommand();
            CloneTo(target);
            return target;
        }

    }

    /// <summary>
    /// Sets tariff intervals that apply to the months and weekdays selected by two flag fields.
    /// </summary>
    public class ConsumerMeterTariffCommandSetIntervals : ConsumerMeterTariffCommand
    {
        public ETariffDaysOfWeek TariffsDays;
        public ETariffMonths TariffsMonths;

        public override EConsumerMeterTariffCommandType CmdType
        {
            get
            {
                return EConsumerMeterTariffCommandType.SetTariffIntervals;
            }
        }

        public List<TariffInterval> TariffIntervalsList = new List<TariffInterval>();

        /// <summary>
        /// Example: January and March, Monday only, two intervals gives "Месяцы=(янв,мар); Дни
        /// недели=(пн); Интервалы=([2] a,b)" where a and b are the intervals' ToString text.
        /// </summary>
        public override string GetInfo()
        {
            return string.Format("Месяцы=({0}); Дни недели=({1}); Интервалы=({2})",
                TariffsMonthsToStr(TariffsMonths), TariffsDaysToStr(TariffsDays), IntervalListToStr(TariffIntervalsList));
        }

        /// <summary>
        /// Builds a new list holding the same elements so adding or removing intervals in the copy
        /// leaves the source list alone; a null list stays null in the copy.
        /// </summary>
        public override ConsumerMeterTariffCommand Clone()
        {
            ConsumerMeterTariffCommandSetIntervals target = new ConsumerMeterTariffCommandSetIntervals();
            CloneTo(target);
            if (this.TariffIntervalsList != null)
            {
                target.TariffIntervalsList = new List<TariffInterval>();
                foreach (TariffInterval interval in TariffIntervalsList)
                {
                    target.TariffIntervalsList.Add(interval);
                }
            }
            else
            {
                target.TariffIntervalsList = null;
            }            
            target.TariffsDays = this.TariffsDays;
            target.TariffsMonths = this.TariffsMonths;
            return target;
        }

        /// <summary>
        /// Puts the count in brackets, then the items joined by commas; an empty list gives "[0] "
        /// and a null list gives an empty string.
        /// </summary>
        string IntervalListToStr(List<TariffInterval> tariffIntervalsList)
        {
            if (tariffIntervalsList == null)
                return string.Empty;
            string str = string.Format("[{0}] ",tariffIntervalsList.Count);
            for (int i = 0; i < tariffIntervalsList.Count; i++)
            {
                if (i > 0)
                    str += ",";
                str += tariffIntervalsList[i].ToString();
            }
            return str;
        }

        /// <summary>
        /// Tests each month flag in calendar order and appends its short Russian name, so the
        /// output order never depends on how the flags were combined; no flags gives an empty
        /// string.
        /// </summary>
        string TariffsMonthsToStr(ETariffMonths tariffsMonths)
        {
            string str = string.Empty;
            if ((tariffsMonths & ETariffMonths.January) != ETariffMonths.None)
                str = AddString(str, "янв");
            if ((tariffsMonths & ETariffMonths.February) != ETariffMonths.None)
                str = AddString(str, "фев");
            if ((tariffsMonths & ETariffMonths.March) != ETariffMonths.None)
                str = AddString(str, "мар");
            if ((tariffsMonths & ETariffMonths.April) != ETariffMonths.None)
                str = AddString(str, "апр");
            if ((tariffsMonths & ETariffMonths.May) != ETariffMonths.None)
                str = AddString(str, "май");
            if ((tariffsMonths & ETariffMonths.June) != ETariffMonths.None)
                str = AddString(str, "июн");
            if ((tariffsMonths & ETariffMonths.July) != ETariffMonths.None)
                str = AddString(str, "июл");
            if ((tariffsMonths & ETariffMonths.August) != ETariffMonths.None)
                str = AddString(str, "авг");
            if ((tariffsMonths & ETariffMonths.September) != ETariffMonths.None)
                str = AddString(str, "сен");
            if ((tariffsMonths & ETariffMonths.October) != ETariffMonths.None)
                str = AddString(str, "окт");
            if ((tariffsMonths & ETariffMonths.November) != ETariffMonths.None)
                str = AddString(str, "ноя");
            if ((tariffsMonths & ETariffMonths.December) != ETariffMonths.None)
                str = AddString(str, "дек");

            return str;
        }

        /// <summary>
        /// Same scheme as months: Monday to Sunday first, then the holiday flag as "пр" last.
        /// </summary>
        string TariffsDaysToStr(ETariffDaysOfWeek tariffsDays)
        {
            string str = string.Empty;
            if ((tariffsDays & ETariffDaysOfWeek.Monday) != ETariffDaysOfWeek.None)
                str = AddString(str, "пн");
            if ((tariffsDays & ETariffDaysOfWeek.Tuesday) != ETariffDaysOfWeek.None)
                str = AddString(str, "вт");
            if ((tariffsDays & ETariffDaysOfWeek.Wednesday) != ETariffDaysOfWeek.None)
                str = AddString(str, "ср");
            if ((tariffsDays & ETariffDaysOfWeek.Thursday) != ETariffDaysOfWeek.None)
                str = AddString(str, "чт");
            if ((tariffsDays & ETariffDaysOfWeek.Friday) != ETariffDaysOfWeek.None)
                str = AddString(str, "пт");
            if ((tariffsDays & ETariffDaysOfWeek.Saturday) != ETariffDaysOfWeek.None)
                str = AddString(str, "сб");
            if ((tariffsDays & ETariffDaysOfWeek.Sunday) != ETariffDaysOfWeek.None)
                str = AddString(str, "вс");
            if ((tariffsDays & ETariffDaysOfWeek.Holiday) != ETariffDaysOfWeek.None)
                str = AddString(str,"пр");

            return str;
        }

        /// <summary>
        /// Adds a comma only when something is already there, so the first name has no leading
        /// separator.
        /// </summary>
        string AddString(string oldString, string addString)
        {
            if (string.IsNullOrEmpty(oldString))
            {
                return addString;
            }
            else
            {
                return string.Format("{0},{1}", oldString, addString);
            }
        }


    }

    /// <summary>
    /// Sets how many tariffs are active; TariffsCount starts at 1 unless assigned.
    /// </summary>
    public class ConsumerMeterTariffCommandSetTariffsCount : ConsumerMeterTariffCommand
    {
        public override EConsumerMeterTariffCommandType CmdType
        {
            get
            {
                return EConsumerMeterTariffCommandType.SetTariffsCount;
            }
        }

        public int TariffsCount = 1;

        public override string GetInfo()
        {
            return string.Format("Кол-во тарифов={0}", TariffsCount);
        }

        public override ConsumerMeterTariffCommand Clone()
        {
            ConsumerMeterTariffCommandSetTariffsCount target = new ConsumerMeterTariffCommandSetTariffsCount();
            CloneTo(target);
            target.TariffsCount = this.TariffsCount;
            return target;
        }
    }

    /// <summary>
    /// Sets a list of special days; GetInfo ends each day's text with a semicolon.
    /// </summary>
    public class ConsumerMeterTariffCommandSetHoliDays : ConsumerMeterTariffCommand
    {
        public override EConsumerMeterTariffCommandType CmdType
        {
            get
            {
                return EConsumerMeterTariffCommandType.SetHoliDays;
            }
        }

        public List<TariffSpecialDay> HoliDaysList = new List<TariffSpecialDay>();

        public override string GetInfo()
        {
            StringBuilder str = new StringBuilder();            
            foreach (TariffSpecialDay day in HoliDaysList)
            {
                str.Append(day + ";");
            }
            return string.Format("Дни={0}", str);
        }

        public override ConsumerMeterTariffCommand Clone()
        {
            ConsumerMeterTariffCommandSetHoliDays target = new ConsumerMeterTariffCommandSetHoliDays();
            CloneTo(target);
            // Copies the elements into the copy's own list created by its field initializer, so
            // the two lists are separate.
            target.HoliDaysList.AddRange(this.HoliDaysList);            
            return target;
        }
    }

    /// <summary>
    /// Sets holiday day numbers for the single month held in Month.
    /// </summary>
    public class ConsumerMeterTariffCommandSetHoliDaysOfMonth : ConsumerMeterTariffCommand
    {
        public override EConsumerMeterTariffCommandType CmdType
        {
            get
            {
                return EConsumerMeterTariffCommandType.SetHoliDaysOfMonth;
            }
        }

        public List<int> HoliDaysList = new List<int>();

        public int Month;

        public override string GetInfo()
        {
            StringBuilder str = new StringBuilder();
            foreach (int day in HoliDaysList)
            {
                str.Append(day.ToString() + ";");
            }
            return string.Format("Месяц={0}; Дни={1}", Month, str);
        }

        public override ConsumerMeterTariffCommand Clone()
        {
            ConsumerMeterTariffCommandSetHoliDaysOfMonth target = new ConsumerMeterTariffCommandSetHoliDaysOfMonth();
            CloneTo(target);
            target.Month = this.Month;
            // Day numbers are ints, so the copied list shares nothing with the source.
            target.HoliDaysList.AddRange(this.HoliDaysList);
            return target;
        }
    }

}
