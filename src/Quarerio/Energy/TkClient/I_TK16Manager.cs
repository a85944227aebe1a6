/*
 * Declares the manager through which client modules are attached and requests go to a TK16 device,
 * along with the exception codes, data block and delegates shared with it. Request methods take a
 * TkClientTask and a ModuleType and return a bool. StartDataTransfer takes only the type, and
 * StopDataTransfer takes neither.
 */
using System;
using Quarerio.Energy.IO;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16L;
using Quarerio.Protocols.TK16LEnergy;

namespace Quarerio.Energy.TkClient
{
    public interface I_TK16Manager
    {
        bool ATTACH_MODULE(I_TK16ClientModule _module);
        bool DEATTACH_MODULE(I_TK16ClientModule _module);

        bool Connect(TkClientTask _task, String TK_pswd, String ClientName, UInt16 ModuleType);

        bool SetTime(TkClientTask _task, UInt32 MaxDeviation_sec, UInt32 MinDeviation_msec, UInt16 MaxDelay_msec, String SetTimePswd, UInt16 ModuleType);

        bool GetSessionId(TkClientTask _task, UInt16 ModuleType);
        bool SetSessionId(TkClientTask _task, String newTransactionId, UInt16 ModuleType);

        bool SyncDescription(TkClientTask _task, SynchronizeDescriptionBlock2[] InitData, UInt16 ModuleType);
        bool GetModuleDescription(TkClientTask _task, UInt16 MaxPortionSize, UInt16 ModuleType);

        bool SendCommand(TkClientTask _task, UInt16 ModuleType);
        bool SendCommandAsync(TkClientTask _task, UInt16 ModuleType);

        bool StartDataTransfer(UInt16 ModuleType);
        bool StopDataTransfer();

        bool GetUspdLogBook(TkClientTask _task, DateTime StartDt, DateTime EndDt, UInt16 MaxEvents, UInt16 ModuleType);
        bool GetTimeSourceState(TkClientTask _task, UInt16 ModuleType);

        bool Disconnect(TkClientTask _task, UInt16 ModuleType);
        bool Connected { get; }
        bool WriteFile(TkClientTask _task, string filepath, byte[] data, UInt16 MaxPortionSize, UInt16 ModuleType);
    }

    /// <summary>
    /// Values are implicit, running from 0 for Info to 11 for NoKeepAlive, so inserting a member
    /// shifts every code after it.
    /// </summary>
    public enum enum_ClientExceptionCodes
    {
        Info,
        NotConnected,
        BadTask,
        CloseConnection,
        BadModuleType,
        BadDecode,
        DataPartTimeOut,
        ReceiveTimeOut,
        SocketReadError,
        SocketSendError,
        BadDecodeModule,
        NoKeepAlive,
    }

    /// <summary>
    /// Both fields are arrays, so a default ModuleData holds null in each.
    /// </summary>
    public struct ModuleData
    {
        public byte[] DeviceID;
        public byte[] Data;
    }

    /// <summary>
    /// This delegate and the next take the task and a byte count. WriteMsgLogDelegate takes an int
    /// uspdId and a message instead.
    /// </summary>
    public delegate void OnRecevedTaskDelegate(TkClientTask task, int bytesCount);
    public delegate void OnSendTaskDelegate(TkClientTask task, int bytesCount);
    public delegate void WriteMsgLogDelegate(int uspdId, string msg);
}
