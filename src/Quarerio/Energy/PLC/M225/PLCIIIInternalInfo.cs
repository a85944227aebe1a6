/*
 * Delegates, journal event kinds and command codes for the concentrator's internal protocol. In
 * EPCL_PTYPE every GET_ code has bit 0x80 set and every SET_ code has it clear, and paired names
 * differ only by that bit, e.g. SET_TIMEDATE 0x01 and GET_TIMEDATE 0x81.
 */
using Quarerio.Energy.Common;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.M225
{
    public delegate bool CheckToterminateCallBackDelegate();

    public delegate void UpdateJournalDelegate(M225JournalWorkItem item);

    /// <summary>
    /// No member has the value 1, so a stored 1 does not map to a named event.
    /// </summary>
    [ExcludeObfuscation]
    public enum EM225JournalWorkItemEventType
    {
        [Settings("Обработка")]
        Work = 0,
        [Settings("Установка времени")]
        SetDateTime = 2,
        [Settings("Добавление команд")]
        WriteChildCommands = 3
    };

    public enum EPCL_PTYPE
    {
        GET_TIMEDATE = 0x81,
        SET_TIMEDATE = 0x01,
        GET_VERINFO = 0x83,
        GET_NL_PAGE = 0x90,
        GET_SEG_STATUS = 0x9A,
        SET_SEG_STATUS = 0x1A,
        SET_SEG_REQ = 0x1B,
        GET_SEG_REQ = 0x9B,
        GET_SEG_ANS = 0x9C,
        GET_SEG_NUM = 0x99,
        SET_SEG_NUM = 0x19,
        GET_MOD_CONFIG = 0x97,
        GET_P_LIST = 0x94,
        SET_P_LIST = 0x14,
        GET_PARENT = 0x9F,
        SET_PARENT = 0x1F,
        SET_CLEAR_ST = 0x7D,
        SET_CONFIG = 0x00,
        GET_CONFIG = 0x80,
        SET_DEL_NODE = 0x16,
        SET_ADDR = 0x06,
        SET_BDAY = 0x09,
        GET_BDAY = 0x89,
        SET_PTENABLE = 0x0B,
        GET_LASTPACKET = 0x82,
        GET_LASTMONTH = 0x85,
        GET_PLCEMPTY = 0x8A,
        SET_PLCCOMM = 0x0C,
        OPEN_FRM_STREAM = 0x7A,
        WRITE_FRM_STR = 0x7E,
        SET_ADD_NODE = 0x15,
        SET_CLR_ALL_SEG = 0x1D
    };

    /// <summary>
    /// Eight segments, numbered 0 to 7: segment 0 for direct meter reads, segments 1 to 5 for cycle
    /// commands (CycleCommandsLastCmdSegment = 6 - 1 = 5), and segments 6 and 7 for direct commands
    /// (8 - 2 and 8 - 1). Changing TotalSegments moves all of these boundaries.
    /// </summary>
    public struct M225PLCIISEGMENTMAP
    {
        public const byte TotalSegments = 8;
        public const byte DirectMeterReadSegment = 0; // сегмент прямого чтения счетчика
        public const byte CycleCommandsFirstCmdSegment = 1; // сегмент первой команды
        public const byte CycleCommandsLastCmdSegment = (DirectCommandsFirstCmdSegment - 1); // сегмент последней команды
        public const byte DirectCommandsFirstCmdSegment = (TotalSegments - 2); // сегмент первой команды
        public const byte DirectCommandsLastCmdSegment = (TotalSegments - 1); // сегмент последней команды
    };

    /// <summary>
    /// DISABLE is -1, so this enum has to stay signed; the other periods run from 0 to 3.
    /// </summary>
    public enum PLCII_STS_CYCLE_PERIOD
    {
        DISABLE = -1, // постоянный!
        CYCLE = 0,
        DAY = 1,
        WEEK = 2,
        MONTH = 3
    };
}
