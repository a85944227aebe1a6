/*
 * Command kinds for a device, numbered 0 to 5; PollState, ClearCommands and DeleteCommand are 2, 3
 * and 4 here, one more than their CommandClient values 1, 2 and 3.
 */
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.ModbusUniversal
{
    public enum CommandDeviceType
    {
        [Settings("None")]
        None        = 0,
        [Settings("AddModbusCommand")]
        AddModbusCommand = 1,
        [Settings("PollState")]
        PollState = 2,
        [Settings("ClearCommands")]
        ClearCommands = 3,
        [Settings("DeleteCommand")]
        DeleteCommand = 4,
        [Settings("AddCheckValue")]
        AddCheckValue = 5
    }
}
