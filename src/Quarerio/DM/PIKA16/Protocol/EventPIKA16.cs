/*
 * PIKA16 event kinds; the only member, ResetPIKA16, is zero.
 */
namespace Quarerio.DM.PIKA16.Protocol
{
    public enum EventPIKA16
    {
        ResetPIKA16 = 0x00
    }
}
