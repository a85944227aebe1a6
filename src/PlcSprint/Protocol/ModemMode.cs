/*
 * Names three modem roles with implicit values 0 to 2, each tagged by a Settings string.
 */
using Quarerio.Common.Shared;

namespace PlcSprint.Protocol
{
    public enum ModemMode
    {
        [Settings("Modem")]
        Modem,
        [Settings("SystemModem")]
        SystemModem,
        [Settings("DisplayUnit")]
        DisplayUnit,
    }
}
