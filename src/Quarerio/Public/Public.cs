/*
 * Gathers shared result codes, file options and records that describe module initialization and
 * description synchronization. The file enums hold the same values as the Win32 constants they are
 * named after, so their bit patterns must not change.
 */
using System;

namespace Quarerio.Public
{
    public enum ErrorCode
    {
        OK = 0,
        InnerError = 1,
        PasswordFail = 2,
        MaxDelayChannelFail = 3,
        ProtocolError = 4,
        MaxDeltaFail = 5,
        SetDateTimeError = 6,
        SetTimeZoneError = 7,
        SaveDatabaseError = 8,
        MinDeltaFail = 9,
        /// <summary>
        /// Codes jump from 10 to 20 and then to Fail = 100, leaving 11 to 19 unassigned.
        /// </summary>
        SetRTCDateTimeError = 10,
        WriteSessionError = 20,
        WriteParamsError = 21,
        WriteConnectParamsError = 22,
        ModuleNotExist = 23,
        ModuleCommandDecodeError = 24,
        ModuleUnknownCommand = 25,
        ModuleDescriptionFileNotExist = 26,
        ModuleChannelInitNotExist = 27,
        ModuleChannelRouteDecodeError = 28,
        ModuleChannelRouteUnknown = 29,
        ModuleChannelAnswerTimeout = 30,
        ModuleChannelRouteUnavailable = 31,
        ModuleChannelLinkError = 32,
        Fail = 100
    }

    public enum ExceptCodeWinAPI
    {
        FailedCreateFile = 1,
        FailedGetFileSize = 2,
        FailedCloseHandle = 3,
        FailedSetFilePointer = 4,
        FailedFlushFileBuffers = 5,
        FailedSetEndOfFile = 6,
        FailedReadFile = 7,
        FailedWriteFile = 8,
        DataNotWriten = 9,
        IncorrectHandle = 10,
        FailedGetFileAttributes = 11,
        FailedSetFileAttributes = 12
    }

    [Flags]
    public enum FileAccessEx : uint
    {
        /// <summary>
        /// [Flags] lets these high bits be OR-ed, so Read | Write gives 0xC0000000.
        /// </summary>
        Read = 0x80000000,
        Write = 0x40000000,
        Execute = 0x20000000,
        All = 0x10000000
    }

    public enum FileFlagsEx : uint
    {
        None = 0,
        /// <summary>
        /// Each member is a single bit, so options can be combined, for example WriteThrough |
        /// SequentialScan = 0x88000000.
        /// </summary>
        WriteThrough = 0x80000000,
        Overlapped = 0x40000000,
        RandomAccess = 0x10000000,
        SequentialScan = 0x08000000,
        DeleteOnClose = 0x04000000
    }

    public enum FileModeEx
    {
        CreateNew = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5,
        OpenForLoader = 6
    }

    public enum FileShareEx
    {
        None = 0,
        Read = 1,
        Write = 2,
        /// <summary>
        /// ReadWrite = 3 is exactly Read | Write.
        /// </summary>
        ReadWrite = 3,
        Delete = 4
    }

    [Flags]
    public enum FormatMessageFlags
    {
        AllocateBuffer = 0x00000100,
        IgnoreInserts = 0x00000200,
        FromString = 0x00000400,
        FromHModule = 0x00000800,
        FromSystem = 0x00001000,
        ArgumentArray = 0x00002000,
        /// <summary>
        /// MaxWidthMask covers the whole low byte (0xFF) rather than a single option bit.
        /// </summary>
        MaxWidthMask = 0x000000FF
    }

    public struct ModuleInitialized
    {
        public byte[] DeviceID;
        public uint InitCRC;
    }

    public enum Module_State2
    {
        Stoped = 0,
        Running = 1
    }

    public enum SychronizeDescriptionOperation2
    {
        Initialization = 0,
        DeInitialization = 1
    }

    public struct SynchronizeDescription
    {
        public byte[] DeviceID;
        /// <summary>
        /// Both arrays are null in a default-constructed value.
        /// </summary>
        public byte[] InitializeData;
    }

    public struct SynchronizeDescriptionResult
    {
        public byte[] DeviceID;
        /// <summary>
        /// Operation tells whether Result and AdditionalData belong to an initialization or a
        /// deinitialization.
        /// </summary>
        public SychronizeDescriptionOperation2 Operation;
        public ErrorCode Result;
        public byte[] AdditionalData;
    }
}
