/*
 * Line kind for Modbus; as their labels state, TCPIP carries Modbus RTU framing over TCP and
 * ModbusTCP uses Modbus TCP framing.
 */
using System;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.ModbusUniversal
{
    [Serializable]
    [ExcludeObfuscation]
    public enum LineType
    {
        [Settings("RS485")]
        RS485   = 0,
        [Settings("IP485")]
        IP485   = 1,
        [Settings("RS232")]
        RS232   = 2,
        [Settings("TCP (Modbus RTU)")]
        TCPIP   = 3,
        [Settings("TCP (Modbus TCP)")]
        ModbusTCP = 4
    }
}
