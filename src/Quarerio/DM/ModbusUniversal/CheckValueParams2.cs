/*
 * Configurable value check tied to a Modbus command id: CheckType selects none, Delta or Border,
 * and ValueType with OrderData describe how the value at OffsetValue is read.
 */
using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    [ExcludeObfuscation]
    public struct CheckValueParams2
    {
        public UInt16 CmndID;
        public CheckValueType CheckType;
        public Byte OffsetValue;
        public ValueType ValueType;
        public OrderData OrderData;
        /// <summary>
        /// Typed as Object so these fields can hold a value of whichever ValueType is configured.
        /// </summary>
        public Object DeltaValue;
        public Object MinValue;
        public Object MaxValue;

        [XmlIgnore]
        internal Object CurrentValue;
    }

    [ExcludeObfuscation]
    public enum CheckValueType
    {
        [Settings("None")]
        None    = 0,
        [Settings("Delta")]
        Delta   = 1,
        [Settings("Border")]
        Border  = 2
    }

    [ExcludeObfuscation]
    [Flags]
    public enum OrderData
    {
        [Settings("None")]
        None            = 0x00,
        [Settings("HighByte")]
        HighByte        = 0x01,
        [Settings("HighRegister")]
        HighRegister    = 0x02
    }
}
