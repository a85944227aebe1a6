/*
 * Client request codes 0x01 to 0x06; PollTIR, PollTIT and PollStatePIKA16 replies add 0x80 to
 * them.
 */
namespace Quarerio.DM.PIKA16.Protocol
{
    public enum CommandClient
    {
        InitTS              = 0x01,
        PollTIR             = 0x02,
        PollTIT             = 0x03,
        PollPIKA16          = 0x04,
        PollTS              = 0x05,
        PollStatePIKA16     = 0x06
    }
}
