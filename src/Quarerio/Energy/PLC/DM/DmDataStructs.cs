/*
 * Data types for a concentrator's meter tree: each PlcTreeM225 node lists its PlcTreeM225Meter
 * entries, each meter carries an EPlcMeterStatus flags value, and DeviceParamsResult pairs a
 * device id with an operation and its error code.
 */
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using System;
using System.Collections.Generic;



namespace Quarerio.Energy.PLC.DM
{
    /// <summary>
    /// Statuses combine bitwise, e.g. MeterOffline|DcMeterTypeConflict is 6; OK is 0, so test it by
    /// equality, since HasFlag(OK) is true for any value.
    /// </summary>
    [Flags]
    [ExcludeObfuscation]
    public enum EPlcMeterStatus
    {
        [Settings("OK")]          OK = 0,
        [Settings("Не описан")]           NotExistInDesc = 1, // не существует в концентраторе
        [Settings("Нет связи")]      MeterOffline = 2, // нет связи концентратора со счетчиком
        [Settings("Ошибка типа счетчика")]      DcMeterTypeConflict = 4,// конфликт типов концентратора и счетчика null != meter
        [Settings("состояния связи неизвестно")]     Unknown = 8
    };

  

    public struct DeviceParamsResult
    {
        public string DeviceID;
        public Quarerio.Public.SychronizeDescriptionOperation2 Operation;
        public Quarerio.Public.ErrorCode ErrorCode;
    };

    public struct PlcTreeM225
    {
        public int Id;
        /// <summary>
        /// Copies of this struct share one MetersList instance, so meters added through one copy
        /// show in all of them.
        /// </summary>
        public List<PlcTreeM225Meter> MetersList;
    }

    [ExcludeObfuscation]
    [Serializable]
    public struct PlcTreeM225Meter
    {
        public int Serial;
        public uint ? DecSerial;
        public Energy.PLC.M225.EPLCIIMeterType mType;
        public List<enum_Energy_Meter_ChannelType> Channels;
        public EPlcMeterStatus Status;
        public int ReadTimeout_ms;
        public DateTime? LastReadMeterDt;      
        public int ParentId;
        public uint ? DecParentId;
    }
    
}
