/*
 * Modbus framing variant: None, RTU or TCP, stored as 0, 1 and 2.
 */
using System;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.ModbusUniversal
{
    [Serializable]
    [ExcludeObfuscation]
    public enum ModbusProtocol
    {
        [Settings("None")]
        None        = 0,
        [Settings("Rtu")]
        Rtu         = 1,
        [Settings("Tcp")]
        Tcp         = 0x02
    }
}
