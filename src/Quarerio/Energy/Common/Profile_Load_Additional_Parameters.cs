using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Windows.Forms;

using Quarerio.Common.Shared;
using Quarerio.Energy.Common;

namespace Quarerio.Energy.Common
    {
    /// <summary>
    // объекты специфичных типов это дополнительное поле с дополнительной информацией о параметре.
    // каждый объект представляет собой подкласс от этого класса и работет так, как будто это класс, содержащий различную информацию
    // в действительности это может быть структура этих данных
    // и их типы
    /// </summary>
    [ExcludeObfuscation]
    public abstract class Energy_Meter_ProfileLoad_Additional_Value_Information_Object
        {
        /// <summary>
        /// Возвращает информацию об объекте в виде строки в форме: Имя (Значение)
        /// </summary>
        /// <returns></returns>
        public abstract string ToInfoString();
        /// <summary>
        /// Implementations must keep this byte layout in step with GetMeterObjectFromByteArray,
        /// which reads an object back starting at index in buf.
        /// </summary>
        public abstract byte[] GetMeterObjectAsByteArray();
        public abstract Energy_Meter_ProfileLoad_Additional_Value_Information_Object
            GetMeterObjectFromByteArray(byte[] buf,int index);
        public abstract string Code_To_String(int Code);
        }


    /// <summary>
    /// Дополнительные данные канала профиля нагрузки
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Profile_Load_Additional_Value
        {
        /// <summary>
        /// A DateTime.MinValue left in these fields means the time was never set.
        /// </summary>
        public DateTime initRecordDateTime = DateTime.MinValue;
        public DateTime time_start = DateTime.MinValue;
        public DateTime time_end = DateTime.MinValue;

        public enum_Energy_Meter_Profile_Channel_Stored_Value_Type 
            Values_Stored_Type;
        public float Value_Float;
        public double Value_Double;
        public Int64 Value_Int64;

        /// <summary>
        /// Holds meter-specific details for this value. It may be null when the meter gives none.
        /// </summary>
        public Energy_Meter_ProfileLoad_Additional_Value_Information_Object MeterSpecificTypeObject;
        public Energy_Meter_Profile_Load_Additional_Value()
            {
            // A parameterless constructor is needed by XmlSerializer, and it defaults the stored
            // type to float, so a value built this way is read from Value_Float unless the type is
            // changed.
            Values_Stored_Type =
                enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float;
            }
        public Energy_Meter_Profile_Load_Additional_Value(
            enum_Energy_Meter_Profile_Channel_Stored_Value_Type
            valueType)
            {
            Values_Stored_Type = valueType;
            }
        public double ValueToDouble()
            {
            // Only the field that matches Values_Stored_Type is read; the other two value fields
            // are ignored even if they hold data.
            if (Values_Stored_Type ==
                enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float)
                {
                return (Value_Float);
                }
            if (Values_Stored_Type ==
                 enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_INT64
                )
                {
                // Large Int64 values lose precision in the conversion to double once they are
                // beyond 2^53, for example 9007199254740993 reads back as 9007199254740992.
                return Value_Int64;
                }
            if (Values_Stored_Type ==
                 enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double
                )
                {
                return (Value_Double);
                }
            // Fallback for any stored-type value not handled above: the result is 0.0, so a zero
            // here does not prove the meter recorded zero.
            return (0.0);
            }

        }

    /// <summary>
    /// Состояние событий счетчика энергии
    /// которое представляет собой список событий, связанных с этим счетчиком
    /// каждое событие инкапсулируется в структуру события
    /// </summary>
        
    [ExcludeObfuscation]
    public class Energy_Meter_Profile_Events_State
        {
        static public String EvtCodeToString(enum_Energy_Meter_Event_Code code)
            { 
            // The text comes from SettingsAttribute.EnumToStr, so the wording for each event code
            // is set there and not in this class.
            return(SettingsAttribute.EnumToStr(code));
            }

        /// <summary>
        /// Время начала записи состояния счетчика
        /// </summary>
        public DateTime date_start = DateTime.MinValue;
        /// <summary>
        /// Время окончания записи состояния счетчика
        /// </summary>
        public DateTime date_end = DateTime.MinValue;
        /// <summary>
        /// Version of meter
        /// </summary>
        public enum_Energy_Meter_Type MeterType;
        /// <summary>
        /// Массив событий этого счетчика
        /// </summary>
        public List<Event_struct> Event_array = new List<Event_struct>();
        public Energy_Meter_Profile_Events_State()
            {
            }
        }
    }
