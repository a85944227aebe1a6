/*
 * Defines direct meter commands for tariff schedules, holidays and per-tariff energy limits, plus
 * a day-month holiday record. Each command class reports its own command type through cmdType and
 * builds a Russian description in ToString. The tariff table command keeps a 48-slot half-hour
 * mask, and UpdateTariffIntervalsList rebuilds the interval list from it, so the mask must be
 * filled before that call for the description to match.
 */
using System.Collections.Generic;
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC.PlcMeter.Commands
{
    public class PlcMeterCommandSetTariffsTable : PlcMeterCommandBase
    {
        public List<TariffInterval> TariffIntervalsList { get; set; }

        public ETariffDaysOfWeek TariffsDays { get; set; }
        public ETariffMonths TariffsMonths { get; set; }

        /// <summary>
        /// One tariff number per half-hour slot of a day (48 × 30 min = 24 h).
        /// UpdateTariffIntervalsList reads the values as 1-based.
        /// </summary>
        public readonly int[] TariffIntervalsMask = new int[48];

        private EPlcMeterDirectCommandType _cmdType;

        public PlcMeterCommandSetTariffsTable(bool t16)
        {
            TariffIntervalsList = new List<TariffInterval>();
            // Set through the property so _cmdType always holds one of the two table command
            // types.
            T16 = t16;
        }

        /// <summary>
        /// True selects the SetTariffTable16 command type. False selects SetTariffTable. The getter
        /// derives the flag back from _cmdType.
        /// </summary>
        public bool T16
        {
            get { return _cmdType == EPlcMeterDirectCommandType.SetTariffTable16; }
            set { _cmdType = value ? EPlcMeterDirectCommandType.SetTariffTable16 : EPlcMeterDirectCommandType.SetTariffTable; }
        }

        public override EPlcMeterDirectCommandType cmdType
        {
            get { return _cmdType; }
        }

        /// <summary>
        /// Collapses each run of equal adjacent mask values into one interval. For example, slots
        /// 0–1 = 1 and slots 2–47 = 2 give 00:00–01:00 with (ETariffNum)0 and 01:00–24:00 with
        /// (ETariffNum)1. The list therefore always ends with at least one entry.
        /// </summary>
        public void UpdateTariffIntervalsList()
        {
            TariffIntervalsList.Clear();

            int lastTariffNum = TariffIntervalsMask[0];
            int lastTimeIntervalStart = 0;

            // The bound is inclusive so the pass at index 48 flushes the last run, which no value
            // change would otherwise close.
            for (int lowTariffInterval = 0; lowTariffInterval <= TariffIntervalsMask.Length; lowTariffInterval++)
            {
                if (lowTariffInterval >= TariffIntervalsMask.Length || lastTariffNum != TariffIntervalsMask[lowTariffInterval])
                {
                    // Minutes above 59 roll into hours, so slot 48 becomes 1440 minutes, a full
                    // day.
                    var startTime = new System.TimeSpan(0, 30 * lastTimeIntervalStart, 0);
                    var endTime = new System.TimeSpan(0, 30 * lowTariffInterval, 0);
                    TariffIntervalsList.Add(new TariffInterval { StartTime = startTime, EndTime = endTime, TariffNum = (ETariffNum)(lastTariffNum - 1) });

                    if (lowTariffInterval >= TariffIntervalsMask.Length)
                        break;
                    lastTariffNum = TariffIntervalsMask[lowTariffInterval];
                    lastTimeIntervalStart = lowTariffInterval;
                }
            }
        }

        public override string ToString()
        {
            string res = "Установка Тарифного расписания:[";
            string[] dayNamesList = { "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Вс", "Вх" };
            for (int i = 0; i < dayNamesList.Length; i++)
            {
                // Bit i of the flags selects the i-th name. Eight day flags and twelve month flags
                // are tested.
                if ((TariffsDays & (ETariffDaysOfWeek)(1 << i)) > 0)
                {
                    res += dayNamesList[i];
                }
            }
            res += "]; [";

            string[] monNamesList = { "Янв", "Фев", "Мар", "Апр", "Май", "Июн", "Июл", "Авг", "Сен", "Окт", "Ноя", "Дек" };
            for (int i = 0; i < monNamesList.Length; i++)
            {
                if ((TariffsMonths & (ETariffMonths)(1 << i)) > 0)
                {
                    res += monNamesList[i];
                }
            }
            res += "]; ";

            foreach (TariffInterval interval in TariffIntervalsList)
            {
                res += interval.ToString();
            }
            return res;
        }
    }
    public class PlcMeterCommandSetHolyDays : PlcMeterCommandBase
    {
        public List<HolyDay> HolyDaysList = new List<HolyDay>();

        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetHolyDays; }
        }
        public override string ToString()
        {
            string hd = string.Empty;
            foreach (HolyDay day in HolyDaysList)
            {
                // Each holiday is appended as " dd.mm;" via HolyDay.ToString.
                hd += string.Format(" {0};", day);
            }

            return "Установка выходных дней: " + hd;
        }
    }
    public class PlcMeterCommandSetHolyDaysOfMonth : PlcMeterCommandBase
    {
        public enum EMonth
        {
            January = 1,
            February = 2,
            March = 3,
            April = 4,
            May = 5,
            June = 6,
            July = 7,
            August = 8,
            September = 9,
            October = 10,
            November = 11,
            December = 12
        }
        public EMonth Month;
        public List<int> HolyDaysList = new List<int>();

        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetHolyDaysOfMonth; }
        }
        public override string ToString()
        {
            string hd = string.Empty;
            foreach (int day in HolyDaysList)
            {
                hd += string.Format("{0};", day);
            }

            // The month is printed as its number 1–12, not its name.
            return "Установка выходных месяца:" + (int)Month + " дни:" + hd;
        }
    }
    public class PlcMeterCommandSetEnergyTariffsLimits : PlcMeterCommandBase
    {
        public PlcMeterValue[] TariffsenergyLimits = new PlcMeterValue[4];
        public enum ESetEnergyLimitMode
        {
            SetNewLimits = 1,
            AddNewLimits = 2,
            DisableLimit = 3
        }

        /// <summary>
        /// Readonly and never reassigned here, so every instance carries SetNewLimits.
        /// </summary>
        public readonly ESetEnergyLimitMode LimitsMode = ESetEnergyLimitMode.SetNewLimits;

        public PlcMeterCommandSetEnergyTariffsLimits()
        {
            // Filling all four slots keeps ToString from meeting null entries unless a caller
            // replaces one.
            for (int acyrualType = 0; acyrualType < TariffsenergyLimits.Length; acyrualType++)
                TariffsenergyLimits[acyrualType] = new PlcMeterValue();
        }

        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetTariffsEnergyLimits; }
        }
        public override string ToString()
        {
            string mes = "Установка потарифных лимитов энергии: ";
            for (int n = 0; n < TariffsenergyLimits.Length; n++)
                mes += " T" + n + ":" + TariffsenergyLimits[n];
            return mes;
        }
    }

    public class HolyDay
    {
        public int Day;
        public int Month;
        public override string ToString()
        {
            // Two-digit day then month, e.g. Day 5, Month 3 → "05.03".
            return string.Format("{0:00}.{1:00}", Day, Month);
        }
    }
}
