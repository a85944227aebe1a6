using System;
using System.Collections.Generic;

using Quarerio.Common.Shared;
using Quarerio.Energy.Common;

namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Данные профиля нагрузки
    /// </summary>
    public class ProfileChannelValues
    {
        /// <summary>
        /// Тип канала профиля нагрузки
        /// </summary>
        public enum_Energy_Meter_ChannelType ChannelType;
        /// <summary>
        /// Тип значений, переданного в пакете
        /// </summary>
        public enum_Energy_Meter_Profile_Channel_Stored_Value_Type ValueType;
        /// <summary>
        /// Количество значений
        /// </summary>
        public UInt16 CountValues;
        /// <summary>
        /// Флаги значений в профиле
        /// </summary>
        public List<Energy_Meter_Profile_Channel.ProfileFlags> ValuesFlags = new List<Energy_Meter_Profile_Channel.ProfileFlags>();
        /// <summary>
        /// Значения профиля типа float
        /// </summary>
        public List<float> ValuesFloat = new List<float>();
        /// <summary>
        /// Значения профиля типа double
        /// </summary>
        public List<double> ValuesDouble = new List<double>();
        /// <summary>
        /// Значения профиля типа Int64
        /// </summary>
        public List<Int64> ValuesInt64 = new List<Int64>();
        /// <summary>
        /// Дополнительные значения
        /// </summary>
        public List<ProfileChannelAddValue> AddValues = new List<ProfileChannelAddValue>();
    }
        /// <summary>
    /// Данные профиля нагрузки для канала ti
    /// </summary>
    public class TiProfileChannelValues
    {
        /// <summary>
        /// Тип канала профиля нагрузки
        /// </summary>
        public enum_Energy_Meter_ChannelType ChannelType;
        /// <summary>
        /// Количество значений
        /// </summary>
        public UInt16 CountValues;
        /// <summary>
        /// Флаги значений в профиле
        /// </summary>
        public List<byte> ValuesFlags = new List<byte>();
        /// <summary>
        /// Значения профиля типа double
        /// </summary>
        public List<double> ValuesDouble = new List<double>();
    }
    /// <summary>
    /// Данные дополнительного значения профиля нагрузки
    /// </summary>
    public class ProfileChannelAddValue
    {
        /// <summary>
        /// Час времени профиля нагрузки
        /// </summary>
        public DateTime DateTime;
        /// <summary>
        /// Метка начала действия тарифа
        /// </summary>
        public DateTime StartDT;
        /// <summary>
        /// Метка окончания действия тарифа
        /// </summary>
        public DateTime EndDT;
        /// <summary>
        /// Значение профиля типа float
        /// </summary>
        public float AddValueFloat;
        /// <summary>
        /// Значение профиля типа double
        /// </summary>
        public double AddValueDouble;
        /// <summary>
        /// Значение профиля типа Int64
        /// </summary>
        public Int64 AddValueInt64;
        /// <summary>
        /// Библиотечный объект Хранитель
        /// </summary>
        public byte[] LibraryObject = new byte[] { };
    }
}
