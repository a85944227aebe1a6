/*
 * Holds one day of a meter channel's profile: one quality flag per interval, plus an array of
 * values. The constructors size the arrays from the interval period and allocate at most one value
 * array, the one matching the stored value type. GetDoubleValueByIndex reads from that same array,
 * so the type field and the allocated array must stay in step. FindAdditionalValue searches a
 * separately filled list of extra records by their start time.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    [ExcludeObfuscation]
    public class Energy_Meter_Profile_Channel
    {
        public enum_Energy_Meter_ChannelType Channel_Type;

        /// <summary>
        /// The default of 1800 seconds gives 48 half-hour intervals per day, which matches the
        /// 48-element arrays built by the first two constructors; only the period constructor
        /// changes it.
        /// </summary>
        public int ChPeriod_sec = 1800;

        public enum_Energy_Meter_Profile_Channel_Stored_Value_Type Day_Values_Stored_Value_Type;

        [Settings("Качество значения"), ExcludeObfuscation]
        public enum ProfileFlags
        {
            [Settings("OK")]
            OK = 0,
            [Settings("Доп. данные")]
            AdditionalData = 0x01,
            [Settings("Нет данных")]
            NoDataInMeter = 0x02,
            [Settings("Не зарег.")]
            NotRecordedValue = 0x04,
            [Settings("Неполн.")]
            NotCompleteValue = 0x08,
            [Settings("Значение введено")]
            ManualInputValue = 9,
            [Settings("Перех.з/л")]
            DstChangeActive = 10,
        }

        public float[] Day_Values_Float;

        public double[] Day_Values_Double;

        public Int64[] Day_Values_INT64;

        public ProfileFlags[] Day_Flags;

        public List<Energy_Meter_Profile_Load_Additional_Value> Additional_Day_Values;

        public Energy_Meter_Profile_Channel()
        {
            // The size of 48 assumes the default 1800-second period, so this constructor always
            // yields a half-hour float channel.
            Day_Flags = new ProfileFlags[48];
            Day_Values_Float = new float[48];
            Day_Values_Stored_Value_Type = enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float;
        }

        /// <summary>
        /// Создание нового канала. По умолчанию будет массив на получасовые интервалы.
        /// </summary>
        /// <param name="valueType">тип храняей в канале данных</param>
        public Energy_Meter_Profile_Channel(enum_Energy_Meter_Profile_Channel_Stored_Value_Type valueType)
        {
            Day_Flags = new ProfileFlags[48];
            Day_Values_Stored_Value_Type = valueType;
            // Any type outside the three cases leaves every value array null, while the flags are
            // still allocated.
            switch (Day_Values_Stored_Value_Type)
            {
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double:
                    Day_Values_Double = new double[48];
                    break;
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float:
                    Day_Values_Float = new float[48];
                    break;
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_INT64:
                    Day_Values_INT64 = new Int64[48];
                    break;
            }
        }

        /// <summary>
        /// Конструткор с заранее заданным периодом профиля.
        /// </summary>
        public Energy_Meter_Profile_Channel(enum_Energy_Meter_Profile_Channel_Stored_Value_Type valueType, int Period_sec)
        {
            // The period must divide a day evenly. For example, 900 gives 96 intervals, while 7
            // throws. A period of 0 fails on the modulo before the check can run.
            if ((86400 % Period_sec) != 0) throw new Energy_Meter_Exceptions(" Неподдерживаемый запрос данных", 1);

            Day_Flags = new ProfileFlags[(86400) / (Period_sec)];
            Day_Values_Stored_Value_Type = valueType;
            ChPeriod_sec = Period_sec;
            switch (Day_Values_Stored_Value_Type)
            {
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double:
                    Day_Values_Double = new double[(86400) / (Period_sec)];
                    break;
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float:
                    Day_Values_Float = new float[(86400) / (Period_sec)];
                    break;
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_INT64:
                    Day_Values_INT64 = new Int64[(86400) / (Period_sec)];
                    break;
            }
        }

        /// <summary>
        /// This is a linear scan with exact DateTime equality. It returns the first match, or null
        /// when the list was never created or nothing matches.
        /// </summary>
        public Energy_Meter_Profile_Load_Additional_Value FindAdditionalValue(DateTime initRecDt)
        {
            if (Additional_Day_Values == null)
                return null;
            foreach (var v in Additional_Day_Values)
            {
                if (v.initRecordDateTime == initRecDt)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// There is no bounds check, so the index must fall within the active array. If the type
        /// has no matching array, the call throws. An unknown type returns -1, which looks the same
        /// as a stored -1. Int64 values above 2^53 may lose precision when widened to double.
        /// </summary>
        public double GetDoubleValueByIndex(int index)
        {
            switch (Day_Values_Stored_Value_Type)
            {
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double:
                    return Day_Values_Double[index];
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float:
                    return Day_Values_Float[index];
                case enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_INT64:
                    return Day_Values_INT64[index];
            }
            return -1;
        }


    }
}
