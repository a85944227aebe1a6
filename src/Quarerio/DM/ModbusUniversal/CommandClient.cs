/*
 * Client codes: Command is 181 and the others run from 0 to 3; CommandServer replies set 0x80 on
 * the latter, so PollState 1 becomes 0x81.
 */
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.ModbusUniversal
{
    public enum CommandClient
    {
        [Settings("None")]
        None        = 0,
        [Settings("Command")]
        Command     = 181,
        [Settings("PollState")]
        PollState = 1,
        [Settings("ClearCommands")]
        ClearCommands = 2,
        [Settings("DeleteCommand")]
        DeleteCommand = 3
    }
}
