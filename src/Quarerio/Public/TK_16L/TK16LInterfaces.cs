/*
 * Declares the contracts between the TK16L kernel and its modules. The script interfaces exchange
 * Item records for refreshes, writes and commands. The serial-port functions register an
 * ITK16_L_KDSM_Serial_Port_Thread_Support handler under an id, and that handler's Work receives
 * the port, the id, a connected flag and a watchdog, and can ask to unsubscribe. The
 * server-protocol handler answers device and module requests through out parameters. Most calls
 * take an ITK16_L_WatchDog that can be toggled and given a current-action message while the work
 * runs.
 */
using System;
using System.IO.Ports;
using Quarerio.Public.SerialPorts;

namespace Quarerio.Public.TK_16L
{
    public enum BufferMode
    {
        None = 0,
        Buffer = 1,
        Save = 2
    }

    public interface ITK16LScriptKernel
    {
        bool IsEnabled();
        bool IsConnected();
        void SynchronizeItems(Item[] items);
        void AddItems(Item[] items);
        void DeleteItems(string rootItemID);
        void OnDataChange(Item[] items);
        void OnCommand(string cmnd, Priority priority);
    }

    public interface ITK16LScriptModule
    {
        /// <summary>
        /// Each module call receives an ITK16_L_WatchDog, whose ToggleWatchDog and SetCurrentAction
        /// can be used while that call runs.
        /// </summary>
        void Refresh(string[] itemIDs, ITK16_L_WatchDog watchdog);
        void Write(Item[] items, ITK16_L_WatchDog watchdog);
        void Command(string cmnd, Priority priority, ITK16_L_WatchDog watchdog);
    }

    public interface ITK16_L_KDSM_Serial_Port_Thread_Support
    {
        /// <summary>
        /// unSubscribe is an out parameter, so every implementation has to assign it before
        /// returning.
        /// </summary>
        void Work(IClient_Serial_Port_Interface port, object id, bool connected, ITK16_L_WatchDog watchDog, out bool unSubscribe);
    }

    public interface ITK16_L_KDSM_Server_Protocol_Support
    {
        /// <summary>
        /// All results come back through out parameters, which C# requires each implementation to
        /// assign on every normal return.
        /// </summary>
        void OnInitializeDevice(string serverName, byte[] deviceID, byte[] initializationData, out ErrorCode result, out byte[] initializationAnswer, ITK16_L_WatchDog watchdog);
        void OnDenitializeDevice(string serverName, byte[] deviceID, out ErrorCode result, ITK16_L_WatchDog watchdog);
        void OnSynchronizeDescription(string serverName, SynchronizeDescription[] descript, out SynchronizeDescriptionResult[] descriptResult, ITK16_L_WatchDog watchdog);
        void OnRequestModulesState(string serverName, out string version, out uint size, out Module_State2 state, ITK16_L_WatchDog watchdog);
        void OnRequestInitializedDevice(string serverName, out ModuleInitialized[] initialized, ITK16_L_WatchDog watchdog);
        void OnDeviceTransaction(string serverName, byte[] deviceID, byte[] Command, out ErrorCode ErrorCode, out byte[] Answer, ITK16_L_WatchDog watchdog);
        void OnDeviceCommand(string serverName, byte[] deviceID, byte[] Command, out ErrorCode ErrorCode, ITK16_L_WatchDog watchdog);
    }

    public interface ITK16_L_Kernel_Serial_Ports_Functions
    {
        /// <summary>
        /// A local subscription names the port by line type and number. The remote variants take an
        /// IP address, a TCP port and a line number, and Subscribe_Remote_Serial_Port_Access2 also
        /// takes a line type.
        /// </summary>
        bool Subscribe_Local_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id, int WatchDogRefreshPeriod, eTK16L_Serial_Line_Type line, int number, int Bound, int DataBits, StopBits stopB, Parity port_parity);
        bool Subscribe_Remote_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id, int WatchDogRefreshPeriod, string IP_address, int tcp_Port, byte line_number, int Bound, int DataBits, StopBits stopB, Parity port_parity);
        /// <summary>
        /// Takes the same handler and id pair that the subscribe calls receive.
        /// </summary>
        bool UnSubscribe_From_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id);
        /// <summary>
        /// Returns ISynchronizeSerialPort, so callers get Lock(waitTimeout) and UnLock in addition
        /// to Open and Close.
        /// </summary>
        ISynchronizeSerialPort Access_Local_Serial_Port_Interface(eTK16L_Serial_Line_Type line, int number);
        bool Subscribe_Remote_Serial_Port_Access2(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id, int WatchDogRefreshPeriod, eTK16L_Serial_Line_Type line, string IP_address, int tcp_Port, byte line_number, int Bound, int DataBits, StopBits stopB, Parity port_parity);
    }

    public interface ITK16_L_WatchDog
    {
        void ToggleWatchDog();
        void SetCurrentAction(string message);
        void StopWatchdog();
    }

    public struct Item
    {
        public string ItemID;
        /// <summary>
        /// Type records a System.TypeCode alongside the boxed Value.
        /// </summary>
        public TypeCode Type;
        public object Value;
        public Quality Quality;
        public DateTime DateTime;
    }

    public struct ModuleCommands
    {
        public byte[] DeviceID;
        public byte[] Command;
    }

    public enum Priority
    {
        /// <summary>
        /// Levels rise from Idle = 0 to TimeCritical = 6.
        /// </summary>
        Idle = 0,
        Lowest = 1,
        Lower = 2,
        Normal = 3,
        Higher = 4,
        Highest = 5,
        TimeCritical = 6
    }

    public enum Quality
    {
        None = 0,
        /// <summary>
        /// Good = 192 (0xC0) and Bad = 64 (0x40) are bit patterns, not an ordinal scale, and None =
        /// 0 is the default.
        /// </summary>
        Good = 192,
        Bad = 64
    }

    public delegate void ServerConnectDisconnect(string servername);

    public delegate void ServerDataRequestReceived(string servername);

    public enum eTK16L_Serial_Line_Type
    {
        /// <summary>
        /// slt_Unknown = 0 is what an unset line-type field holds.
        /// </summary>
        slt_Unknown = 0,
        slt_RS232 = 1,
        slt_RS485 = 2,
        slt_IP485 = 3,
        slt_TCPIP = 4,
        slt_INT_PLC = 5
    }
}
