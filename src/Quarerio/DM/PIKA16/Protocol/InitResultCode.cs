/*
 * Outcome of a PIKA16 init: 0 OK, 1 Fail.
 */
namespace Quarerio.DM.PIKA16.Protocol
{
    public enum InitResultCode
    {
        OK      = 0x00,
        Fail    = 0x01
    }
}
