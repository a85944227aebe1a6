/*
 * Request codes, result codes and request parameter structs for the client protocol. Each
 * CommandClient member has a CommandServer member of the same name whose value is the client value
 * with bit 0x80 set, e.g. ReadMeterState 1 becomes 0x81 and ReadAllDrums 13 becomes 0x8D, while
 * None stays 0 in both. The parameter structs carry a meter id and a StartDT to EndDT window, plus
 * a command id list or a channel mask where a request needs one.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.DM.Protocol
{
    public enum CommandClient
    {
        [Settings("None")]
        None = 0,
        [Settings("ReadMeterState")]
        ReadMeterState = 1,
        [Settings("ReadConsumerPower")]
        ReadConsumerPower = 2,
        [Settings("AddCommands")]
        AddCommands = 3,
        [Settings("ReadDrums")]
        ReadDrums = 4,
        [Settings("ReadTariffStore")]
        ReadTariffStore = 5,
        /// <summary>
        /// The label GetConfigHash differs from the member name and from the label CheckConfig on
        /// CommandServer.CheckConfigHash, so a lookup by label does not pair these two; match them
        /// by name or value.
        /// </summary>
        [Settings("GetConfigHash")]
        CheckConfigHash = 6,
        [Settings("ReadWorkStore")]
        ReadWorkStore = 7,
        [Settings("ReadTopology")]
        ReadTopology = 8,
        [Settings("ReadProfileStore")]
        ReadProfileStore = 9,
        [Settings("ReadConsumerEvent")]
        ReadConsumerEvent = 10,
        [Settings("ReadCommandStore")]
        ReadCommandStore = 11,
        [Settings("AddMeterCommands")]
        AddMeterCommands = 12,
        [Settings("ReadAllDrums")]
        ReadAllDrums = 13
    };

    /// <summary>
    /// Unlike the neighbouring enums, this one has no Settings labels; OK is 0, so a default
    /// CommandResult reads as OK.
    /// </summary>
    public enum CommandResult
    {
        OK = 0,
        Fail = 1,
        MetetNotExist = 2,
        NotSupported = 3
    };

    public enum CommandServer
    {
        [Settings("None")]
        None = 0,
        [Settings("ReadMeterState")]
        ReadMeterState = 0x81,
        [Settings("ReadConsumerPower")]
        ReadConsumerPower = 0x82,
        [Settings("AddCommands")]
        AddCommands = 0x83,
        [Settings("ReadDrums")]
        ReadDrums = 0x84,
        [Settings("ReadTariffStore")]
        ReadTariffStore = 0x85,
        [Settings("CheckConfig")]
        CheckConfigHash = 0x86,
        [Settings("ReadWorkStore")]
        ReadWorkStore = 0x87,
        [Settings("ReadTopology")]
        ReadTopology = 0x88,
        [Settings("ReadProfileStore")]
        ReadProfileStore = 0x89,
        [Settings("ReadConsumerEvent")]
        ReadConsumerEvent = 0x8A,
        [Settings("ReadCommandStore")]
        ReadCommandStore = 0x8B,
        [Settings("AddMeterCommands")]
        AddMeterCommands = 0x8C,
        [Settings("ReadAllDrums")]
        ReadAllDrums = 0x8D
    };

    public enum InitResult
    {
        [Settings("OK")]
        OK = 0,
        [Settings("Fail")]
        Fail = 1
    };

    /// <summary>
    /// The struct enforces no order between StartDT and EndDT. CommandIDList is an array reference,
    /// so copies of the struct share it, and it may be null.
    /// </summary>
    public struct MeterCommandParams
    {
        public int MeterID;
        public DateTime StartDT;
        public DateTime EndDT;
        public int[] CommandIDList;
    }

    public struct MeterParams
    {
        public int MeterID;
        public DateTime StartDT;
        public DateTime EndDT;
    }

    public struct MeterProfileStoreParams
    {
        public int MeterID;
        public DateTime StartDT;
        public DateTime EndDT;
        public ulong MaskChannels;
    }
}
