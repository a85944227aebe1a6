/*
 * Lists byte-sized completion results whose values equal those of the matching Action members:
 * 0x00 for read, 0x80 for write and 0x81 for delayed write.
 */
using Quarerio.Common.Shared;

namespace PlcSprint.Protocol
{
    public enum ActionResult: byte
    {
        [Settings("ReadComplete")]
        ReadComplete = 0x00,
        [Settings("WriteComplete")]
        WriteComplete = 0x80,
        [Settings("WriteDelayComplete")]
        WriteDelayComplete = 0x81,
    }
}
