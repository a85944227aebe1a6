/*
 * Defines the command codes of the link protocol and the blocks exchanged for module operations.
 * Receive codes sit in the 0x100 range and transmit codes below it. For most commands the receive
 * code is the transmit code plus 0x100; Login, for example, is 0x01 out and 0x101 in. The structs
 * carry a UInt16 ModuleType together with byte-array payloads.
 */
using System;
using System.Xml.Serialization;

namespace Quarerio.Protocols.TK16L
{
    public enum CommandReceive
    {
        Unкnown = 0,
        Login = 0x101,                      //IN
        ProtocolVersion = 0x102,            //IN
        SetDateTimeStart = 0x103,           //IN
        SetDateTimeValue = 0x104,           //IN
        OutgoingModuleData = 0x106,         //IN
        IncomingModuleData = 0x107,         //IN
        EventJournal = 0x108,               //IN
        SessionID = 0x109,                  //IN
        UpdateSessionID = 0x10A,            //IN
        KeepAlive = 0x10B,                  //IN
        /// <summary>
        /// Members are not listed in value order, so 0x133 and 0x134 come before 0x10C. Every value
        /// is explicit, so reordering lines changes nothing, but editing a value changes the code.
        /// </summary>
        SetDateTimeStart2 = 0x133,          //IN
        SetDateTimeValue2 = 0x134,          //IN
        SetServerParamsComplete2 = 0x10C,   //IN
        ServerRegisterComplete2 = 0x10D,    //IN
        ModuleInitializeDeviceResult2 = 0x110,  //IN
        ModuleDeInitializeDeviceResult2 = 0x111,    //IN
        ModuleSynchronizeDescriptionResult2 = 0x117,    //IN
        ModulesStateResult2 = 0x113,        //IN
        ModuleRequestInitializedResult2 = 0x114,  //IN
        ModuleStartDataTransferResult2 = 0x115,  //IN
        ModuleStopDataTransferResult2 = 0x116,  //IN
        ModuleDeviceTransactionResult2 = 0x120, //IN
        /// <summary>
        /// Pairing by name does not hold here. 0x121 is transmit ModuleDeviceCommand2 0x21 plus
        /// 0x100, and receive ModuleDeviceCommand2 0x122 matches transmit
        /// ModuleDeviceCommandQwitance2 0x22.
        /// </summary>
        ModuleDeviceCommandQwitance2 = 0x121,
        ModuleDeviceCommand2 = 0x122,           //IN
        RequestTimeZoneInfoResult2 = 0x123,
        ModuleRequestDescription = 0x130
    }

    public enum CommandTransmit
    {
        UnAssigned = 0,
        Login = 0x01,
        ProtocolVersion = 0x02,
        SetDateTimeStart = 0x03,
        SetDateTimeValue = 0x04,
        /// <summary>
        /// Reboot has no receive counterpart, since CommandReceive has no 0x105.
        /// </summary>
        Reboot = 0x05,
        OutgoingModuleData = 0x06,
        IncomingModuleDataConfirm = 0x07,
        EventJournalConfirm = 0x08,
        RequestSessionID = 0x09,
        UpdateSessionID = 0x0A,
        KeepAlive = 0x0B,
        SetDateTimeStart2 = 0x33,
        SetDateTimeValue2 = 0x34,
        SetServerParams2 = 0x0C,
        ServerRegister2 = 0x0D,
        ModuleInitializeDevice2 = 0x10,
        ModuleDeInitializeDevice2 = 0x11,
        ModuleSynchronizeDescription2 = 0x17,
        RequestModulesState2 = 0x13,
        ModuleRequestInitialized2 = 0x14,
        ModuleStartDataTransfer2 = 0x15,
        ModuleStopDataTransfer2 = 0x16,
        ModuleDeviceTransaction2 = 0x20,
        ModuleDeviceCommand2 = 0x21,
        ModuleDeviceCommandQwitance2 = 0x22,
        RequestTimeZoneInfo2 = 0x23,
        ModuleRequestDescription = 0x30
    }

    public enum ServerParamterType2
    {
        /// <summary>
        /// Null is the only named value.
        /// </summary>
        Null = 0
    }
    public struct ServerParameter2
    {
        public ServerParamterType2 DataType;
        public UInt16 LivePeriodMin;
    }

    /// <summary>
    /// The Byte[] fields in this struct and the following ones are null in a default instance.
    /// </summary>
    public struct ModuleOperationBlock2 
    {
        public UInt16 ModuleType;
        public Byte[] DeviceID;
        public Byte[] Command;
    }

    public struct ModuleStateBlock2
    {
        public UInt16 ModuleType;
        public String Version;
        public UInt32 Size;
        public Quarerio.Public.Module_State2 State;
    }

    public struct ModuleInitializedBlock2  
    {
        public UInt16 ModuleType;
        public Byte[] DeviceID;
        /// <summary>
        /// InitCRC is an unsigned 32-bit value, kept per module type and device id.
        /// </summary>
        public UInt32 InitCRC;
    }

    //Инициализирующая запись для синхронизации состояния базы прибора ( в сети могут быть разные версии)
    public struct SynchronizeDescriptionBlock2 
    {
        public UInt16 ModuleType;
        public Byte[] DeviceID;
        public Byte[] InitializeData;
    }

    public struct SynchronizeDescriptionBlockResult2
    {
        public UInt16 ModuleType;
        public Byte[] DeviceID;
        public Quarerio.Public.SychronizeDescriptionOperation2 Operation;
        /// <summary>
        /// Two separate ErrorCode fields keep the kernel outcome and the module outcome apart, and
        /// AdditionalData may carry extra bytes alongside them.
        /// </summary>
        public Quarerio.Public.ErrorCode KernelResult;
        public Quarerio.Public.ErrorCode ModuleResult;
        public Byte[] AdditionalData;
    }
}
