/*
 * Standard Modbus function codes for reading and writing coils, discrete inputs and registers,
 * with values as in the Modbus specification.
 */
namespace Quarerio.DM.ModbusUniversal.Modbus
{
    public enum Command
    {
        ReadCoils               = 0x01,
        ReadDiscreteInputs      = 0x02,
        ReadHoldingRegisters    = 0x03,
        ReadInputRegisters      = 0x04,
        WriteSingleCoil         = 0x05,
        WriteSingleRegister     = 0x06,
        WriteMultipleCoils      = 0x0F,
        WriteMultipleRegisters  = 0x10
    }
}
