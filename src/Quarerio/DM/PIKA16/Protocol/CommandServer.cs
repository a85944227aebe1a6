/*
 * Server codes, all with bit 0x80 set; PollTIR, PollTIT and PollStatePIKA16 reuse the client code
 * plus 0x80.
 */
namespace Quarerio.DM.PIKA16.Protocol
{
    public enum CommandServer
    {
        StateTS             = 0x81,
        PollTIR             = 0x82,
        PollTIT             = 0x83,
        EventPIKA16         = 0x84,
        StateLink           = 0x85,
        PollStatePIKA16     = 0x86
    }
}
