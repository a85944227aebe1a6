/*
 * PIKA16 command kinds: read device info, write a register, read state.
 */
namespace Quarerio.DM.PIKA16
{
    public enum CommandType
    {
        None            = 0x00,
        ReadDeviceInfo  = 0x01,
        WriteRegister   = 0x02,
        ReadState       = 0x03
    }
}
