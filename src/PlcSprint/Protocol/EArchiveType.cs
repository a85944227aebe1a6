/*
 * Numbers six archive kinds from 0 to 5, with explicit values so their order can change without
 * renumbering them.
 */
namespace PlcSprint.Protocol
{
    public enum EArchiveType
    {
        Interval = 0,
        Differential = 0x1,
        FixValues = 0x2,
        EventLog = 0x3,
        IntervalMinValues = 0x4,
        IntervalMaxValues = 0x5
    }
}
