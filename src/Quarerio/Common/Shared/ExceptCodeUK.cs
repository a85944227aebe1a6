/*
 * Numeric error codes for contactor operations: opening and querying it, reading TIR, TIT, TS and
 * TU values, creating and setting event objects, reading events, writing and reading EEPROM,
 * reading the CPU id, and waiting for events.
 */
namespace Quarerio.Common.Shared
{
    public enum ExceptCodeUK
    {
        /// <summary>
        /// Codes start at 1, so zero is not a named code.
        /// </summary>
        InvalidHandle                       = 1,
        FailedOpenContactor                 = 2,
        FailedGetContactorInfo              = 3,
        FailedGetTIRValue                   = 4,
        FailedSetTU                         = 5,
        FailedGetTITValue                   = 6,
        /// <summary>
        /// Values are explicit, so declaration order does not follow numeric order here:
        /// FailedSetTSEvent is 7 and FailedCreateTSEvent is 8.
        /// </summary>
        FailedCreateTSEvent                 = 8,
        FailedSetTSEvent                    = 7,
        FailedCreateTITEvent                = 9,
        FailedSetTITEvent                   = 10,
        FailedCreateTUEvent                 = 11,
        FailedSetTUEvent                    = 12,
        FailedReadEvents                    = 13,
        IncorrectReadEvents                 = 14,
        FailedSetTITPresets                 = 15,
        FailedGetTSMask                     = 16,
        FailedGetTUValue                    = 17,
        FailedSetTUCyclic                   = 18,
        FailedSetTITValueState              = 19,
        FailedSetTUState                    = 20,
        FailedWriteEEPROM                   = 21,
        FailedWriteEEPROMInvalidArguments   = 22,
        FailedReadEEPROM                    = 23,
        FailedReadCpuId                     = 24,
        FailedWaitEvent                     = 25,
        FailedSetTUMask                     = 26
    }
}
