/*
 * Holds the results of meter commands, with an optional timestamp on the base class. Tariff
 * answers carry four per-tariff values plus a total, and IsValid checks them against each other.
 * Profile answers carry interval records, and ClearDataByAskDt fits them to a requested window: it
 * drops records from far-off days, fills gaps with NoData placeholders and sorts by time. The
 * other classes mostly hold a few values and format them as Russian text.
 */
using System;

namespace Quarerio.Energy.PLC.PlcMeter.Commands
{
    public class PlcMeterCommandAnswerBase
    {
        /// <summary>
        /// This stays null unless a caller sets it.
        /// </summary>
        public DateTime? Dt = null;
    }

    public class PlcMeterCommandAnswerTariffsData : PlcMeterCommandAnswerBase
    {
        /// <summary>
        /// The constructor fills all four slots, so IsValid and ToString can index T1-T4 without
        /// null checks.
        /// </summary>
        public PlcMeterValue[] TariffsValues = new PlcMeterValue[4];        
        public PlcMeterValue AggValues = new PlcMeterValue();

        public PlcMeterCommandAnswerTariffsData()
        {
            for (int i = 0; i < TariffsValues.Length; i++)
            {
                TariffsValues[i] = new PlcMeterValue();
            }
        }

        /// <summary>
        /// Валидация данных (проверка суммарного и по тарифам данных - не должны отличатся более чем на 50Втч)
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // All four sums start at zero. Even when every tariff leaves AO, RI or RO null, that
            // sum is 0 and not null.
            PlcMeterValue tAggValues = new PlcMeterValue(){AI = 0, AO = 0, RI = 0, RO = 0};
            foreach (PlcMeterValue iValue in TariffsValues)
            {
                tAggValues.AI += iValue.AI;
                if (iValue.AO != null)
                    tAggValues.AO += iValue.AO;
                if (iValue.RI != null)
                    tAggValues.RI += iValue.RI;
                if (iValue.RO != null)
                    tAggValues.RO += iValue.RO;
            }
            // The tariff sum is taken modulo 1 000 000 000 before it is compared with the total.
            // Example: tariffs 999 999 990 and 30 sum to 1 000 000 020, which becomes 20. A total
            // of 10 differs by 10, so the check passes.
            if (Math.Abs(AggValues.AI - (tAggValues.AI % 1000000000)) > 50) return false;
            // AO, RI and RO are checked only when the total reports them. If the total has AO but
            // no tariff does, AO is compared against 0.
            if (AggValues.AO != null && Math.Abs((double)AggValues.AO - ((double)tAggValues.AO % 1000000000)) > 50) return false;
            if (AggValues.RI != null && Math.Abs((double)AggValues.RI - ((double)tAggValues.RI % 1000000000)) > 50) return false;
            if (AggValues.RO != null && Math.Abs((double)AggValues.RO - ((double)tAggValues.RO % 1000000000)) > 50) return false;
            return true;
        }

        public override string ToString()
        {
            return $"Т1:[{TariffsValues[0]}] Т2:[{TariffsValues[1]}] Т3:[{TariffsValues[2]}] Т4:[{TariffsValues[3]}] Сумма:[{AggValues}]";
        }        
    }

    public class PlcMeterCommandAnswerTariffsDataAtDate : PlcMeterCommandAnswerTariffsData
    {
        public bool Empty;
        public DateTime DrmDt;

        public override string ToString()
        {
            // When Empty is set, only the date is printed, followed by EMPTY.
            return $"DrmDt:{DrmDt:dd/MM/yyyy HH:mm:ss} {(Empty ?"EMPTY":base.ToString())}";
        }
        
    }

    public class PlcMeterValue
    {
        public double AI;
        /// <summary>
        /// A null value means the quantity was not reported. ToString leaves it out, and Clone and
        /// Clear keep it null.
        /// </summary>
        public double? AO = null;
        public double? RI = null;
        public double? RO = null;
        public double? Plc3Flag = null;

        public override string ToString()
        {
            return "АП=" + AI.ToString("### ### ##0.###") + " Втч"+
                (AO != null ? " АО=" +((double)AO).ToString("### ### ##0.###") + " Втч" : "") +
                (RI != null ? " РП=" +((double)RI).ToString("### ### ##0.###") + " ВАрч" : "") +
                (RO != null ? " РO=" +((double)RO).ToString("### ### ##0.###") + " ВАрч" : "");
        }

        public PlcMeterValue Clone()
        {
            // Only AI, AO, RI and RO are copied, so Plc3Flag is always null in the copy.
            var rc = new PlcMeterValue();

            rc.AI = AI;
            if (AO != null) rc.AO = AO;
            if (RI != null) rc.RI = RI;
            if (RO != null) rc.RO = RO;
            return rc;
        }

        public void Clear()
        {
            AI = 0;
            // Only quantities that are present are zeroed, so a cleared value still shows which
            // quantities exist.
            if (AO != null) AO = 0;
            if (RI != null) RI = 0;
            if (RO != null) RO = 0;
        }
    }

    public class PlcMeterProfileRecValue:PlcMeterValue
    {
        public DateTime RecDt;

        private bool _noData;
        /// <summary>
        /// Setting NoData also sets all four per-quantity flags. Setting one of those flags later
        /// does not change NoData.
        /// </summary>
        public bool NoData
        {
            get { return _noData; }
            set
            {
                _noData = value;
                AiNoData = _noData;
                AoNoData = _noData;
                RiNoData = _noData;
                RoNoData = _noData;

            }
        }
        public bool AiNoData { get; set; }
        public bool AoNoData { get; set; }
        public bool RiNoData { get; set; }
        public bool RoNoData { get; set; }        
    }

    public class PlcMeterCommandAnswerCurrParameterData : PlcMeterCommandAnswerBase
    {
        public float Value;

        public override string ToString()
        {
            return $"{Value: ### ##0.###}";
        }
    }

    public class PlcMeterCommandAnswerCurrPhasesParameterData : PlcMeterCommandAnswerBase
    {
        public float ValueL1;
        public float ValueL2;
        public float ValueL3;
        public override string ToString()
        {
            return $"Ф1:{ValueL1: ### ##0.###} Ф2:{ValueL2: ### ##0.###} Ф3:{ValueL3: ### ##0.###}";
        }
    }

    public class PlcMeterCommandAnswerCurrPhasesPowerData : PlcMeterCommandAnswerBase
    {
        public float PValueL1;
        public float PValueL2;
        public float PValueL3;
        public float PValueLAgg;
        public override string ToString()
        {
            return $"Ф1:{PValueL1: ### ##0.###} Ф2:{PValueL2: ### ##0.###} Ф3:{PValueL3: ### ##0.###} СУММ:{PValueLAgg: ### ##0.###}";
        }
    }

    public class PlcMeterCommandAnswerCurrUIPData : PlcMeterCommandAnswerBase
    {
        public float U_Value;
        public float I_Value;
        public float P_Value;

        public override string ToString()
        {
            return $"U={U_Value: ### ##0.###}В I={I_Value: ### ##0.###}A P={P_Value: ### ##0.###}Вт";
        }
    }

    public class PlcMeterCommandAnswerCurrMeterDt:PlcMeterCommandAnswerBase
    {
        public DateTime MeterDt;
        
        public override string ToString()
        {
            return $"{MeterDt:dd/MM/yyyy HH:mm:ss}";
        }
    }

   
    public class PlcMeterCommandAnswerTariffsLimitsData : PlcMeterCommandAnswerTariffsData
    {
        public enum EEnergyLimitMode
        {
            NormalMode = 0, //Энергия расходуется в пределах лимита
            LimitExceed = 170, //Лимит исчерпан
        }
        /// <summary>
        /// All four statuses start as NormalMode (0). In ToString, any nonzero status prints the
        /// over-limit wording.
        /// </summary>
        public EEnergyLimitMode[] LimitsStatus = new EEnergyLimitMode[4];
        public override string ToString()
        {
            // PlcMeterValue does not implement IFormattable, so the number format here is ignored
            // and the value's own ToString text is used.
            return $"Т1: {(LimitsStatus[0] == 0 ? "Норма, остаток" : "Лимит превышен на")}: {TariffsValues[0]:### ### ### ### ##0.###} Втч; " +
                $"Т2: {(LimitsStatus[1] == 0 ? "Норма, остаток" : "Лимит превышен на")}: {TariffsValues[1]:### ### ### ### ##0.###} Втч; " +
                $"Т3: {(LimitsStatus[2] == 0 ? "Норма, остаток" : "Лимит превышен на")}: {TariffsValues[2]:### ### ### ### ##0.###} Втч; " +
                $"Т4:{(LimitsStatus[3] == 0 ? "Норма, остаток" : "Лимит превышен на")}: {TariffsValues[3]:### ### ### ### ##0.###} Втч";
        }
    }

    public class PlcMeterCommandAnswerSetMeterDtByConcentratorClock : PlcMeterCommandAnswerBase
    {
        public enum ESetMeterDtResult
        {
            OK = 0,
            FailSetClock = 1,
            NoMeter = 2,
            InvalidRequest = 254,
            NotSupportedRequest = 255
        }
        public ESetMeterDtResult Result;

        public override string ToString()
        {
            if (Result == ESetMeterDtResult.OK) return "Время счетчика успешно установлено";
            // A code outside the named members prints as its number.
            return "Ошибка установки времени: " + Result;
        }

    }

    public class PlcMeterCommandAnswerReadReleMode : PlcMeterCommandAnswerBase
    {
        public EReleMode Mode;
        public ELimitMode LimitMode;
        public override string ToString()
        {
            // Any mode other than the three tested keeps the relay-on text. Any LimitMode other
            // than On prints power control as off.
            string s = "Реле включено";
            if (Mode == EReleMode.ByLimits) s = "Управление реле по лимитам";
            else if (Mode == EReleMode.ReleOFF) s = "Реле выключено";
            else if (Mode == EReleMode.PressButtonsEmulation) s = "Эмуляция нажатия кнопок";
            if (LimitMode == ELimitMode.On) s += "; Контроль мощности вкл.";
            else
                s += "; Контроль мощности выкл.";
            return s;
        }
    }

    public class PlcMeterCommandAnswerReadHolyDays : PlcMeterCommandAnswerBase
    {
        public System.Collections.Generic.List<HolyDay> HolyDaysList = new System.Collections.Generic.List<HolyDay>(); 
        public override string ToString()
        {
            string s = string.Empty;
            foreach (HolyDay iday in HolyDaysList)
            {
                s += $" {iday};";
            }
            return "Праздничные дни: " + s;
        }
    }

    public class PlcMeterCommandAnswerReadLogBook : PlcMeterCommandAnswerBase
    {
        public System.Collections.Generic.List<Quarerio.Energy.PLC.ConsumerData.ConsumerMeterEventRecord> LogBookRecords = new System.Collections.Generic.List<Quarerio.Energy.PLC.ConsumerData.ConsumerMeterEventRecord>(); 
        public override string ToString()
        {
            string s = string.Empty;
            foreach (Quarerio.Energy.PLC.ConsumerData.ConsumerMeterEventRecord r in LogBookRecords)
            {

                // Records are joined with no separator between them.
                s += $"{r.eventDt:dd/MM/yyyy HH:mm:ss}:{Quarerio.Energy.PLC.ConsumerData.ConsumerMeterEventBook.EvtCodeToString(r.eventCode)}";
            }
            return s;
        }
    }

    public class PlcMeterCommandAnswerProfileData : PlcMeterCommandAnswerBase
    {
        public System.Collections.Generic.List<PlcMeterProfileRecValue> RecList = new System.Collections.Generic.List<PlcMeterProfileRecValue>();
        public int RecInterval;
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < RecList.Count; i++)
            {                
                // A date is printed before the first record and again wherever the calendar date
                // changes. Each record ends with 1 if it has data and 0 if NoData is set. The
                // closing bracket is added even when the list is empty.
                if (i == 0)
                {
                    sb.Append(RecList[i].RecDt.ToString("dd-MM-yyyy") + ":[");
                }
                else if (RecList[i - 1].RecDt.Date != RecList[i].RecDt.Date)
                {
                    sb.Append(RecList[i].RecDt.ToString("dd-MM-yyyy") + " ");
                }
                sb.Append($"{RecList[i].RecDt:HH:mm}({RecList[i]}:{((RecList[i].NoData)?0:1)})");
            }
            return sb + "] ";
        }

        /// <summary>
        /// Отборс записей начиная с указанной даты, для того, чтобы прочитанные ранее профили с более ранней датой не попали в результат (чтение пошло с сегмента выше)
        /// Результат будет отсортирован по возрастанию записей.
        /// </summary>
        /// <param name="readFromDt">Дата с которой читались записи этого запроса</param>
        /// <param name="createRecCount">Количество записей этого запроса</param>
        /// <returns></returns>
        public bool ClearDataByAskDt(DateTime readFromDt, int createRecCount)
        {
            //Округлим вод к ближайшей записи профиля
            TimeSpan tsStartTimeOfDay = readFromDt.TimeOfDay;
            // This moves the time to the next interval boundary strictly after it, and RecInterval
            // must be positive. With a 30-minute interval, 10:10 gives 610 % 30 = 10, then 10:00 +
            // 30 = 10:30. Exactly 10:00 also becomes 10:30.
            readFromDt = readFromDt.AddMinutes(-(tsStartTimeOfDay.TotalMinutes % RecInterval)).AddMinutes(RecInterval);

            //Удаляем все записи, время которых не попадает в диапазон дат
            for (int i = 0; i < RecList.Count; i++)
            {                
                // A record is kept only if its calendar date is within one day of the rounded
                // date. With a rounded date of the 10th, the 9th, 10th and 11th are kept.
                if (Math.Abs((readFromDt.Date - RecList[i].RecDt.Date).TotalDays) > 1)
                {                    
                    RecList.RemoveAt(i--);
                    continue;
                }
            }

            // If nothing is left, the result becomes createRecCount consecutive NoData
            // placeholders starting at the rounded time, and the method returns true.
            if (RecList.Count <= 0)
            {
                RecList.Clear();
                while (createRecCount-- > 0)
                {
                    RecList.Add(new PlcMeterProfileRecValue(){RecDt = readFromDt, NoData=true});
                    readFromDt = readFromDt.AddMinutes(RecInterval);
                }
                return true;
            }

            //Если запрошенная дата чтения профиля имеет дату до даты самой старой записи, то необходимо дообавить пустышки к октету,
            // чтобы заполнить пропуски между запрашиваемой датой и датой приходящего от счетчика по сети октета
            DateTime leftDt = readFromDt;
            // The left bound is the earlier of the rounded start and the first remaining record.
            if (RecList[0].RecDt < leftDt) leftDt = RecList[0].RecDt;

            //Необходимо дообавить пустышки к октету,
            // чтобы заполнить пропуски между датой приходящего от счетчика по сети октета и датой самой старшей из запрашиваемых 
            DateTime rightDt = leftDt.AddMinutes(RecInterval*createRecCount);
            // The right bound spans createRecCount intervals from the left bound, and is pushed
            // out to the last record if that record is later.
            if (rightDt < RecList[RecList.Count - 1].RecDt) rightDt = RecList[RecList.Count - 1].RecDt;
            
            //Доозаполним для попыток высчитать пропуски в профиле, т.е. кэш профилей на счетчике может быть не полный.
            bool isNewValue = false;
            // This walks the grid from left to right, excluding the right bound, and adds a
            // placeholder wherever no record has exactly that time. Example: a 30-minute interval,
            // left 10:00, count 2 gives right 11:00. With only a 10:00 record, one placeholder is
            // added at 10:30. Records that fall off the grid match no step.
            while (leftDt < rightDt)
            {
                bool isFind = false;
                for (int i = 0; i < RecList.Count; i++)
                {
                    if (RecList[i].RecDt == leftDt)
                    {
                        isFind = true; break;
                    }
                }
                if (!isFind)
                {
                    RecList.Add(new PlcMeterProfileRecValue() { NoData = true, RecDt = leftDt });
                    isNewValue = true;
                }
                leftDt = leftDt.AddMinutes(RecInterval);
            }

            // Placeholders are appended at the end, so sorting restores time order.
            RecList.Sort((v1, v2) => v1.RecDt.CompareTo(v2.RecDt));

            // This is true only if at least one placeholder was added.
            return isNewValue;
        }
    }

    public class PlcMeterCommandAnswerMeterVariantData : PlcMeterCommandAnswerBase
    {
        /// <summary>
        /// The default of 5000 stays until an answer sets it.
        /// </summary>
        public int MeterConstant = 5000;
        public long MeterVariant;
        public override string ToString()
        {
            return $"Постоянная счетчика:{MeterConstant}; Исполнение:{MeterVariant}";
        }
    }
    public class PlcMeterCommandAnswerMeterSoftVerData : PlcMeterCommandAnswerBase
    {
        public int Version = 1;
        public override string ToString()
        {
            // The version is packed into three bytes, high to low. Example: 0x010203 prints as
            // 1.2.3.
            return $"Версия ПО:{(Version >> 16) & 0xFF}.{(Version >> 8) & 0xFF}.{Version & 0xFF};";
        }
    }
}
