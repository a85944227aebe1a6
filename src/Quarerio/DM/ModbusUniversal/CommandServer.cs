/*
 * Server reply codes: PollState, ClearCommands and DeleteCommand are 0x81 to 0x83, and
 * CommandResult is 0x24.
 */
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.ModbusUniversal
{
    public enum CommandServer
    {
        [Settings("None")]
        None = 0,
        [Settings("CommandResult")]
        CommandResult = 0x24,
        [Settings("PollState")]
        PollState = 0x81,
        [Settings("ClearCommands")]
        ClearCommands = 0x82,
        [Settings("DeleteCommand")]
        DeleteCommand = 0x83
    }
}
