/*
 * Delta check on a Single value at a byte offset; CurrentValue is internal and excluded from XML
 * serialization.
 */
using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    [ExcludeObfuscation]
    public struct CheckValueParams
    {
        public Boolean CheckValue;
        public Byte OffsetValue;
        public Single DeltaValue;

        [XmlIgnore]
        internal Single? CurrentValue;
    }
}
