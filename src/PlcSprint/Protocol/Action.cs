/*
 * Lists byte-sized request actions; both write kinds have the high bit set, 0x80 and 0x81, and
 * Read is 0x00.
 */
using Quarerio.Common.Shared;

namespace PlcSprint.Protocol
{
    public enum Action: byte
    {
        [Settings("Read")]
        Read = 0x00,
        [Settings("Write")]
        Write = 0x80,
        [Settings("WriteDelay")]
        WriteDelay = 0x81,
    }
}
