/*
 * Turns requests such as connecting, reading and writing the device description, reading meter
 * stores and topology, and adding commands into tasks for a shared manager, then routes each
 * finished task back to an IPLCReceive receiver. Each request method tags a new TkClientTask with
 * a TaskType value, builds any payload with the one shared ClientCommand instance, and hands the
 * task to the manager together with ModuleType, returning the manager's bool. When the manager
 * calls OnModuleTaskComplete, the tag selects a handler that checks the error code and exception,
 * decodes the reply with the same ClientCommand, and calls the matching receiver method. Byte
 * counts reported by a concrete manager are added to per-category session statistics under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.TkClient;
using System.Xml;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Protocols.TK16L;
using Quarerio.Public.Exceptions;
using Quarerio.Public;


namespace Quarerio.Energy.PLC.DM.TkClientModule
{
    /// <summary>
    /// Registers itself with the manager in the constructor and deregisters in Dispose, so an
    /// instance keeps receiving completions and byte counts until it is disposed.
    /// </summary>
    public class TKClientPLC : I_TK16ClientModule, IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds the byte counters and also serves as the lock object for the send and receive
        /// handlers and GetSessionStat. Because it is readonly, the lock target cannot change.
        /// </summary>
        readonly Tk16LSessionStatistics _sessionStat;
        /// <summary>
        /// Calls Copy() while holding the same lock the byte handlers use, so the snapshot is never
        /// taken while a counter update is half done.
        /// </summary>
        public void GetSessionStat(out Tk16LSessionStatistics stat)
        {
            lock (_sessionStat)
            {
                stat = _sessionStat.Copy();
            }
        }
        
        /// <summary>
        /// Optional log sink. WriteMsgLog does nothing while it is null, and several request
        /// methods skip building their detailed log text entirely when it is null.
        /// </summary>
        public WriteMsgLogDelegate OnWriteMsgLog;
        I_TK16Manager _manager;
        IPLCReceive _dataReceive;
        /// <summary>
        /// One encoder/decoder serves every outgoing payload and every reply decode in this class.
        /// </summary>
        Protocol.ClientCommand _clientCommand = new Protocol.ClientCommand();

        #endregion

        /// <summary>
        /// The byte-count events are wired only when the manager is the concrete
        /// TK16ClientModuleManager; with any other I_TK16Manager the statistics stay at zero.
        /// ATTACH_MODULE runs after every field is assigned.
        /// </summary>
        public TKClientPLC(I_TK16Manager manager, IPLCReceive dataReceive)
		{
            _sessionStat = new Tk16LSessionStatistics();
            _manager = manager;
            _dataReceive = dataReceive;
            TK16ClientModuleManager concreteManager = _manager as TK16ClientModuleManager;
            if (concreteManager != null)
            {
                concreteManager.OnSendTaskEvent += OnSendTask;
                concreteManager.OnReceivedTaskEvent += OnReceivedTask;
            }

            _manager.ATTACH_MODULE(this);
        }

        /// <summary>
        /// Adds every received byte count to the total first, even for untagged tasks, then to one
        /// per-category counter chosen by the task's tag. Example: 120 bytes for a ReadAllDrums
        /// task raise TotalStat.ReceiveBytes and DrumsStat.ReceiveBytes by 120 each; a ReadTopology
        /// task raises only the total.
        /// </summary>
        void OnReceivedTask( TkClientTask task, int bytesCount )
        {
            lock (_sessionStat)
            {
                _sessionStat.TotalStat.ReceiveBytes += bytesCount;
                if (task == null || task.ClientTag == null)
                    return;

                TKClientPLC.TaskType t = (TKClientPLC.TaskType)task.ClientTag;
                // Drums and all-drums reads share one counter, while event reads and profile reads
                // each have their own. Every other task type counts only toward the total.
                switch (t)
                {
                    case TKClientPLC.TaskType.ReadConsumerEvent:
                        _sessionStat.MeterEventsStat.ReceiveBytes += bytesCount;
                        break;
                    case TKClientPLC.TaskType.ReadDrums:
                    case TKClientPLC.TaskType.ReadAllDrums:
                        _sessionStat.DrumsStat.ReceiveBytes += bytesCount;
                        break;
                    case TKClientPLC.TaskType.ReadProfileStore:
                        _sessionStat.MeterProfileStat.ReceiveBytes += bytesCount;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Counterpart of OnReceivedTask for outgoing bytes, using the same category mapping but
        /// writing into SentBytes.
        /// </summary>
        void OnSendTask(TkClientTask task, int bytesCount)
        {
            lock (_sessionStat)
            {
                _sessionStat.TotalStat.SentBytes += bytesCount;
                if (task == null || task.ClientTag == null)
                    return;

                TKClientPLC.TaskType t = (TKClientPLC.TaskType)task.ClientTag;
                switch (t)
                {
                    case TKClientPLC.TaskType.ReadConsumerEvent:
                        _sessionStat.MeterEventsStat.SentBytes += bytesCount;
                        break;
                    case TKClientPLC.TaskType.ReadDrums:
                    case TKClientPLC.TaskType.ReadAllDrums:
                        _sessionStat.DrumsStat.SentBytes += bytesCount;
                        break;
                    case TKClientPLC.TaskType.ReadProfileStore:
                        _sessionStat.MeterProfileStat.SentBytes += bytesCount;
                        break;
                    default:
                        break;
                }
            }
        }

        #region I_PLC_TKClient methds

        /// <summary>
        /// Undoes the constructor in reverse order: it detaches the two byte-count handlers, then
        /// deregisters from the manager.
        /// </summary>
        public void Dispose()
        {
            TK16ClientModuleManager manager = _manager as TK16ClientModuleManager;
            if (manager != null)
            {                
                manager.OnSendTaskEvent -= OnSendTask;
                manager.OnReceivedTaskEvent -= OnReceivedTask;
            }
            _manager.DEATTACH_MODULE(this);
        }
        
		/// <summary>
		/// A null or empty server name returns false before any log line or task is created.
		/// Otherwise it returns the manager's result; the connection outcome is reported later
		/// through ConnectComplete and OnConnected.
		/// </summary>
		public bool Connect(string serverName, string password)
		{
            if (serverName == null || serverName == String.Empty)
                return false;

            WriteMsgLog("Connect");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.Connect; 
            return _manager.Connect(task, password, serverName, this.ModuleType);
		}

		/// <summary>
		/// Has no precondition check. The outcome arrives later through DisconnectComplete, which
		/// forwards only the task exception.
		/// </summary>
		public bool Disconnect()
		{
            WriteMsgLog("Disconnect");
            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.Disconnect;
            return _manager.Disconnect(task, this.ModuleType);
		}

		/// <summary>
		/// Reads the manager's state directly, because this class keeps no connection flag of its
		/// own.
		/// </summary>
		public bool Connected
		{
			get
			{
	             return _manager.Connected; 
			}
		}

        /// <summary>
        /// Overload without progress reporting; it passes a null callback.
        /// </summary>
        public bool ReadConfig(UInt16 maxPorsionSize)
        {
            return ReadConfig(maxPorsionSize, null);
        }

        /// <summary>
        /// The optional progress delegate travels on the task for the manager to use, and
        /// maxPorsionSize is passed on unchanged. The parsed description is delivered by
        /// ReadConfigComplete.
        /// </summary>
        public bool ReadConfig(UInt16 maxPorsionSize, GetModuleDescProgressDelegate onProgress)
        {
            WriteMsgLog("Read config");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadConfig;
            task.getModuleDescProgressDlgt = onProgress;
            return _manager.GetModuleDescription(task, maxPorsionSize, this.ModuleType);
        }

        /// <summary>
        /// Passed with every log message; this class uses it for nothing else.
        /// </summary>
        public int DbObjectId
        { get; set; }

        void WriteMsgLog(string msg)
        {
            if (OnWriteMsgLog != null)
                OnWriteMsgLog(DbObjectId, msg);
        }

        /// <summary>
        /// Serializes the description with PLC_DESC.CollectXml to obtain its hash, and uses the XML
        /// text only for the log line. The command carries the hash and no device ID, and the
        /// comparison result comes back through CheckConfigHashComplete.
        /// </summary>
        public bool CheckConfigHash(PLC_DESC config)
        {
            WriteMsgLog("Check config hash");
            MemoryStream Description = new MemoryStream();
            byte[] hash;
            PLC_DESC.CollectXml(config, Description, out hash);
            string str = string.Empty;
            // Any failure while re-reading the XML for logging is swallowed and leaves the logged
            // text empty; the command is still sent.
            try
            {
                XmlDocument d = new XmlDocument();
                // XmlDocument.Load reads from the stream's current position, so the stream is
                // rewound before loading.
                Description.Position = 0;
                d.Load(Description);
                str = d.InnerXml;
            }
            catch
            { }

            WriteMsgLog("hash config: " + str);

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.CheckConfigHash;
            task.DeviceID = null;
            task.OutData = _clientCommand.CommandCheckConfigHash(hash);
            return _manager.SendCommand(task, this.ModuleType);
        }

        /// <summary>
        /// Sends the whole serialized description as one synchronization block, unlike
        /// CheckConfigHash, which sends only the hash. The hash returned here is not used. The
        /// block carries this module's type and no device ID.
        /// </summary>
        public bool WriteConfig(PLC_DESC config)
        {
            WriteMsgLog("Write config");
            List<SynchronizeDescriptionBlock2> synchDescrBlocks = new List<SynchronizeDescriptionBlock2>();
            SynchronizeDescriptionBlock2 block = new SynchronizeDescriptionBlock2();
            block.ModuleType = this.ModuleType;
            block.DeviceID = null;
            MemoryStream Description = new MemoryStream();
            byte[] hash = null;
            PLC_DESC.CollectXml(config, Description, out hash);
            // MemoryStream.ToArray copies the full contents whatever the current position is, so
            // the payload is complete before the stream is rewound for logging below.
            block.InitializeData = _clientCommand.CommandInit(Description.ToArray(), 0, (int)Description.Length);
            synchDescrBlocks.Add(block);
            string str = string.Empty;
            try
            {
                XmlDocument d = new XmlDocument();
                Description.Position = 0;
                d.Load(Description);
                str = d.InnerXml;
            }
            catch
            { }
            WriteMsgLog("write config: " + str);

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.WriteConfig;
            // Completion is handled by WriteConfigComplete, which reads DescSyncResult from the
            // task rather than InData.
            return _manager.SyncDescription(task, synchDescrBlocks.ToArray(), this.ModuleType);
        }

        /// <summary>
        /// Passes the session string straight to the manager. The completion handler reports only
        /// the error code and exception.
        /// </summary>
        public bool UpdateSessionID(string sessionID)
        {
            WriteMsgLog("Update session id");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.UpdateSessionID;
            return _manager.SetSessionId(task, sessionID, this.ModuleType);
        }

        /// <summary>
        /// The request methods from here on follow one pattern: a log line, a task tagged with its
        /// request type, the device ID converted by DataUtils.StringToData, a payload built by
        /// _clientCommand, and SendCommand. The bool is the manager's result, and decoded data
        /// arrives later through _dataReceive.
        /// </summary>
        public bool ReadMeterState(string deviceID, bool compress, MeterParams[] meterList)
        {
            WriteMsgLog("Read meter state");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadMeterState;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadMeterState(compress, meterList);
            return _manager.SendCommand(task, this.ModuleType);
        }

        public bool ReadConsumerPower(string deviceID, bool compress, UInt16 maxCount, MeterCommandParams[] meterList)
        {
            WriteMsgLog("Read consumer power");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadConsumerPower;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadConsumerPower(compress, maxCount, meterList);
            return _manager.SendCommand(task, this.ModuleType);
        }

        public bool AddCommands(string deviceID, ConsumerPowerManagementStore commands)
        {
            WriteMsgLog("Add commands");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.AddCommands;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandAddCommands(commands);
            return _manager.SendCommand(task, this.ModuleType);
        }

        /// <summary>
        /// Per-meter log lines are formatted only when a log sink is attached. A null meterList
        /// produces just the header line and is still passed to the encoder.
        /// </summary>
        public bool ReadDrums(string deviceID, bool compress, UInt16 maxCount, MeterParams[] meterList)
        {
            if (OnWriteMsgLog != null)
            {
                WriteMsgLog("Read drums dev:" + deviceID);
                if (meterList != null)
                {
                    foreach (var item in meterList)
                    {
                        WriteMsgLog(String.Format("meter[{0}] from {1:dd/MM/yyyy HH:mm:ss} to {2:dd/MM/yyyy HH:mm:ss} ", item.MeterID, item.StartDT, item.EndDT));
                    }
                }
            }
            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadDrums;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadDrums(compress, maxCount, meterList);
            return _manager.SendCommand(task, this.ModuleType);
        }
        
        /// <summary>
        /// Differs from ReadDrums only in its tag and encoder call. The tag makes
        /// OnModuleTaskComplete choose the all-drums decoder, although both replies are delivered
        /// through OnReadDrums.
        /// </summary>
        public bool ReadAllDrums(string deviceID, bool compress, UInt16 maxCount, MeterParams[] meterList)
        {
            if (OnWriteMsgLog != null)
            {
                WriteMsgLog("Read all drums dev:" + deviceID);
                if (meterList != null)
                {
                    foreach (var item in meterList)
                    {
                        WriteMsgLog(String.Format("meter[{0}] from {1:dd/MM/yyyy HH:mm:ss} to {2:dd/MM/yyyy HH:mm:ss} ", item.MeterID, item.StartDT, item.EndDT));
                    }
                }
            }
            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadAllDrums;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadAllDrums(compress, maxCount, meterList);
            return _manager.SendCommand(task, this.ModuleType);
        }

        public bool ReadTariffStore(string deviceID, bool compress, UInt16 maxCount, MeterParams[] meterList)
        {
            WriteMsgLog("Read tariff store");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadTariffStore;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadTariffStore(compress, maxCount, meterList);
            return _manager.SendCommand(task, this.ModuleType);
        }

        /// <summary>
        /// Takes one time range instead of a per-meter list, and logs every argument.
        /// </summary>
        public bool ReadWorkStore(string deviceID, bool compress, UInt16 maxCount, DateTime startDT, DateTime endDT)
        {
            WriteMsgLog("Read work store devID=" + deviceID + " compress=" + compress.ToString() + " maxcount=" + maxCount.ToString() + "  startDT=" + startDT.ToString() + " endDT=" + endDT.ToString());

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadWorkStore;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadWorkStore(compress, maxCount, startDT, endDT);
            return _manager.SendCommand(task, this.ModuleType);
        }

        /// <summary>
        /// Sends no device ID. On completion the reply is decoded in two stages, first as a command
        /// and then as XML.
        /// </summary>
        public bool ReadTopology()
        {
            WriteMsgLog("Read topology");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadTopology;
            task.DeviceID = null;
            task.OutData = _clientCommand.CommandReadTopology();
            return _manager.SendCommand(task, this.ModuleType);
        }

        /// <summary>
        /// Logs the header line unconditionally and per-meter ranges only when a sink is attached.
        /// No maxCount is sent for this store.
        /// </summary>
        public bool ReadProfileStore(string deviceID, bool compress, MeterProfileStoreParams[] meterList)
        {
            WriteMsgLog("Read profile store");
            if (OnWriteMsgLog != null )
            {
                if ( meterList != null)
                    foreach (var item in meterList)
                    {
                        WriteMsgLog(String.Format("meter[{0}] from {1:dd/MM/yyyy HH:mm:ss} to {2:dd/MM/yyyy HH:mm:ss} ", item.MeterID, item.StartDT, item.EndDT));
                    }
            }
            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadProfileStore;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadProfileStore(compress, meterList);
            return _manager.SendCommand(task, this.ModuleType);
        }

        /// <summary>
        /// Collects all meter ranges into a single log line. For example, two meters give
        /// "[2]:id1(start-end);id2(start-end);", and a null list leaves nothing after the arrow.
        /// </summary>
        public bool ReadConsumerEvent(string deviceID, bool compress, UInt16 maxCount, MeterParams[] meterList)
        {
            if (OnWriteMsgLog != null)
            {
                StringBuilder sb = new StringBuilder();
                if (meterList != null)
                {
                    sb.AppendFormat("[{0}]:", meterList.Length);
                    foreach (var item in meterList)
                    {
                        sb.AppendFormat("{0}({1:dd/MM/yyyy HH:mm:ss}-{2:dd/MM/yyyy HH:mm:ss});", item.MeterID, item.StartDT, item.EndDT);
                    }
                }
                WriteMsgLog("Read consumer event->" + sb);
            }
            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadConsumerEvent;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadConsumerEvent(compress, maxCount, meterList);
            return _manager.SendCommand(task, this.ModuleType);
        }

        /// <summary>
        /// Uses MeterCommandParams rather than MeterParams; the reply is decoded by
        /// ReadCommandStoreComplete.
        /// </summary>
        public bool ReadCommandStore(string deviceID, bool compress, UInt16 maxCount, MeterCommandParams[] meterList)
        {
            WriteMsgLog("Read command store");

            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.ReadCommandStore;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandReadCommandStore(compress, maxCount, meterList);
            return _manager.SendCommand(task, this.ModuleType);
        }

        /// <summary>
        /// Sends direct meter commands. The outcome is a CommandResult delivered by
        /// AddMeterCommandsComplete.
        /// </summary>
        public bool AddMeterCommands(string deviceID, ConsumerMeterDirectCommandsStore commands)
        {
            WriteMsgLog("add meter command");
            TkClientTask task = new TkClientTask();
            task.ClientTag = TKClientPLC.TaskType.AddMeterCommands;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandAddMeterCommands(commands);
            return _manager.SendCommand(task, this.ModuleType);
        }

        #endregion

        #region I_TK16ClientModule


        /// <summary>
        /// Called by the manager when a task finishes. Tasks whose ClientTag is missing or is not a
        /// TaskType, and TaskType.None, return false without touching the receiver. Each handler
        /// returns true when it passed along an error or a decoded reply, and false only when
        /// decoding failed, so false does not signal a transport error.
        /// </summary>
        public bool OnModuleTaskComplete(TkClientTask task)
        {
            if (task == null || task.ClientTag == null || !(task.ClientTag is TKClientPLC.TaskType))
                return false;
            TKClientPLC.TaskType type = (TKClientPLC.TaskType)task.ClientTag;
            switch (type)
            {
                case TKClientPLC.TaskType.Connect:
                    return ConnectComplete(task);
                case TKClientPLC.TaskType.Disconnect:
                    return DisconnectComplete(task);
                case TKClientPLC.TaskType.ReadConfig:
                    // Most handlers receive the task's exception, error code and raw reply.
                    // WriteConfig needs the whole task for DescSyncResult, and Connect and
                    // Disconnect read their results from the task themselves.
                    return ReadConfigComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.WriteConfig:
                    return WriteConfigComplete(task.TaskExc, task.ErrCode, task);
                case TKClientPLC.TaskType.UpdateSessionID:
                    return UpdateSessionIDComplete(task.TaskExc, task.ErrCode);
                case TKClientPLC.TaskType.ReadMeterState:
                    return ReadMeterStateComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadConsumerPower:
                    return ReadConsumerPowerComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.AddCommands:
                    return AddCommandsComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadDrums:
                    return ReadDrumsComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadAllDrums:
                    return ReadAllDrumsComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadTariffStore:
                    return ReadTariffStoreComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.CheckConfigHash:
                    return CheckConfigHashComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadWorkStore:
                    return ReadWorkStoreComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadTopology:
                    return ReadTopologyComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadProfileStore:
                    return ReadProfileStoreComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadConsumerEvent:
                    return ReadConsumerEventComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.ReadCommandStore:
                    return ReadCommandStoreComplete(task.TaskExc, task.ErrCode, task.InData);
                case TKClientPLC.TaskType.AddMeterCommands:
                    return AddMeterCommandsComplete(task.TaskExc, task.ErrCode, task.InData);
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Unsolicited module data is ignored here.
        /// </summary>
        public void OnModuleDataReceived(ModuleData[] Commands)
        {
        }

        /// <summary>
        /// Constant code passed with every request to the manager and with the WriteConfig block.
        /// </summary>
        public ushort ModuleType
        {
            get
            {
                return 3092;
            }
        }

        /// <summary>
        /// Stored in each task's ClientTag and read back on completion and in the byte-count
        /// handlers. Values after None are implicit, so inserting a member shifts every later
        /// value.
        /// </summary>
        [ExcludeObfuscation]
        public enum TaskType
        {
            None = 0,
            Connect,
            Disconnect,
            ReadConfig,
            WriteConfig,
            UpdateSessionID,
            ReadMeterState,
            ReadConsumerPower,
            AddCommands,
            ReadDrums,
            ReadTariffStore,
            CheckConfigHash,
            ReadWorkStore,
            ReadTopology,
            ReadProfileStore,
            ReadConsumerEvent,
            ReadCommandStore,
            AddMeterCommands,
            ReadAllDrums
        }

        /// <summary>
        /// Shared by the handlers below: an error code other than OK, or any exception, is passed
        /// through with empty results and returns true. A reply the decoder rejects is reported as
        /// ModuleUnknownCommand and returns false, and a decoded reply goes out with the original
        /// code. Here the error case reports CommandResult.Fail.
        /// </summary>
        bool AddMeterCommandsComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("AddMeterCommandsComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnAddMeterCommands(except, errorCode, CommandResult.Fail);                
                return true;
            }
            CommandResult result = CommandResult.OK;
            // result is preset to OK, but as an out argument it is always overwritten by the
            // decoder, and a decode failure forwards whatever value it left.
            if (!_clientCommand.DecodeAddMeterCommands(data, out result))
            {
                _dataReceive.OnAddMeterCommands(except, ErrorCode.ModuleUnknownCommand, result);
                return false;
            }
            _dataReceive.OnAddMeterCommands(except, errorCode, result);
            return true;
        }

        /// <summary>
        /// On decode failure, the overflow flag and any partial array from the decoder are still
        /// passed along with ModuleUnknownCommand.
        /// </summary>
        bool ReadCommandStoreComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadCommandStoreComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadCommandStore(except, errorCode, false, null);
                return true;
            }
            bool isOverflow = false;
            ConsumerMeterDirectCommandsStore[] res = null;
            if (!_clientCommand.DecodeReadCommandStore(data, out isOverflow, out res))
            {
                _dataReceive.OnReadCommandStore(except, ErrorCode.ModuleUnknownCommand, isOverflow, res);
                return false;
            }

            _dataReceive.OnReadCommandStore(except, errorCode, isOverflow, res);
            return true;
        }

        /// <summary>
        /// Works like the other store handlers, but also logs the error code and exception text,
        /// the decode failure, and, on success with a sink attached, a per-meter event summary.
        /// </summary>
        bool ReadConsumerEventComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadConsumerEventComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                string exceptStr = "";
                if (except != null)
                    exceptStr = except.ToString();
                WriteMsgLog("ReadConsumerEventComplete error="+errorCode.ToString() + " "+exceptStr);
                _dataReceive.OnReadConsumerEvent(except, errorCode, false, null);
                return true;
            }
            bool isOverflow = false;
            ConsumerMeterEventBook[] res = null;
            if (!_clientCommand.DecodeReadConsumerEvent(data, out isOverflow, out res))
            {
                WriteMsgLog("ReadConsumerEventComplete decode FAIL");
                _dataReceive.OnReadConsumerEvent(except, ErrorCode.ModuleUnknownCommand, isOverflow, res);
                return false;
            }
            // The summary needs both a sink and a non-null array. For example, one meter with two
            // events logs "[1]:serial:([2]:code:time;code:time;)".
            if (OnWriteMsgLog != null && res != null)
            {
                StringBuilder str = new StringBuilder();
                str.AppendFormat("[{0}]:",res.Length);
                foreach (var item in res)
                {
                    str.AppendFormat("{0}:([{1}]:",item.MeterSerial,item.Event_array.Count);
                    foreach (var rec in item.Event_array)
                    {
                        str.AppendFormat("{0}:{1:dd/MM/yyyy HH:mm:ss};", rec.eventCode, rec.eventDt);
                    }
                    str.Append(")");
                }
                WriteMsgLog(string.Format("ReadConsumerEventComplete->overflow:{0} {1}", isOverflow, str));
            }
            _dataReceive.OnReadConsumerEvent(except, errorCode, isOverflow, res);
            return true;
        }

        /// <summary>
        /// Profile replies carry no overflow flag; only the meter array is delivered.
        /// </summary>
        bool ReadProfileStoreComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadProfileStoreComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                string exceptStr = "";
                if (except != null)
                    exceptStr = except.ToString();
                WriteMsgLog("ReadProfileStoreComplete error=" + errorCode.ToString() + " " + exceptStr);
                _dataReceive.OnReadProfileStore(except, errorCode, null);
                return true;
            }
            ConsumerMeterProfile[] metersData = null;
            if (!_clientCommand.DecodeReadProfileStore(data, out metersData))
            {
                WriteMsgLog("ReadProfileStoreComplete decode FAIL");
                _dataReceive.OnReadProfileStore(except, ErrorCode.ModuleUnknownCommand, metersData);
                return false;
            }

            _dataReceive.OnReadProfileStore(except, errorCode, metersData);
            return true;
        }

        /// <summary>
        /// Decodes in two stages: the command reply yields XML bytes, then M225MetersTree.ParseXml
        /// builds the tree and update time. A failure in either stage reports ModuleUnknownCommand
        /// with a null time and tree. The reply is passed to the receiver only after both stages
        /// succeed.
        /// </summary>
        bool ReadTopologyComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            if (errorCode != ErrorCode.OK || except != null)
            {
                WriteMsgLog("ReadTopologyComplete error");
                _dataReceive.OnReadTopology(except, errorCode, null, null);
                return true;
            }
            byte[] xml;
            if (!_clientCommand.DecodeReadTopology(data, out xml))
            {
                WriteMsgLog("ReadTopologyComplete decode FAIL");
                _dataReceive.OnReadTopology(except, ErrorCode.ModuleUnknownCommand, null, null);
                return false;
            }
            List<PlcTreeM225> root;
            DateTime? time_update = null;
            // Offset 0 with DataUtils.Length(xml) parses the entire decoded buffer.
            if (!M225MetersTree.ParseXml(xml, 0, DataUtils.Length(xml), out root, out time_update))
            {
                WriteMsgLog("ReadTopologyComplete decode2 FAIL");
                _dataReceive.OnReadTopology(except, ErrorCode.ModuleUnknownCommand, null, null);
                return false;
            }
            WriteMsgLog("ReadTopologyComplete OK");
            // Logs each root node's id and meter count. A null root is delivered without these
            // lines.
            if (root != null)
                foreach (PlcTreeM225 item in root)
                {
                    WriteMsgLog(String.Format("ReadTopologyComplete OK [{0}] child count {1}",item.Id,item.MetersList.Count));
                }
            _dataReceive.OnReadTopology(except, errorCode, time_update, root);

            return true;
        }

        /// <summary>
        /// Delivers one journal object rather than an array, along with the decoder's overflow
        /// flag.
        /// </summary>
        bool ReadWorkStoreComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadWorkStoreComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                WriteMsgLog("ReadWorkStoreComplete execute OnReadWorkStore error code=" + errorCode.ToString());
                if (except != null)
                    WriteMsgLog("ReadWorkStoreComplete execute OnReadWorkStore except=" + except.ToString());
                _dataReceive.OnReadWorkStore(except, errorCode, false, null);
                return true;
            }
            bool isOverflow = false;
            M225JournalWork journal = null;
            if (!_clientCommand.DecodeReadWorkStore(data, out isOverflow, out journal))
            {
                WriteMsgLog("ReadWorkStoreComplete execute OnReadWorkStore error module unknown command");
                _dataReceive.OnReadWorkStore(except, ErrorCode.ModuleUnknownCommand, isOverflow, journal);
                return false;
            }
            WriteMsgLog("ReadWorkStoreComplete execute OnReadWorkStore normal");
            _dataReceive.OnReadWorkStore(except, errorCode, isOverflow, journal);
            return true;
        }

        /// <summary>
        /// The equality flag is false on both transport error and decode failure, so the receiver
        /// must check the error code to tell a mismatch from a failure.
        /// </summary>
        bool CheckConfigHashComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("CheckConfigHashComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnCheckConfigHash(except, errorCode, false);
                return true;
            }
            bool fIsHashEqual;
            if (!_clientCommand.DecodeCheckConfigHash(data, out fIsHashEqual))
            {
                _dataReceive.OnCheckConfigHash(except, ErrorCode.ModuleUnknownCommand, false);
                return false;
            }
            _dataReceive.OnCheckConfigHash(except, errorCode, fIsHashEqual);
            return true;
        }

        /// <summary>
        /// Follows the shared pattern, passing the decoder's overflow flag and tariff array.
        /// </summary>
        bool ReadTariffStoreComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadTariffStoreComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadTariffStore(except, errorCode, false, null);
                return true;
            }
            bool isOverflow = false;
            ConsumerMeterTariffStore[] data1 = null;
            if (!_clientCommand.DecodeReadTariffStore(data, out isOverflow, out data1))
            {
                _dataReceive.OnReadTariffStore(except, ErrorCode.ModuleUnknownCommand, isOverflow, data1);
                return false;
            }

            _dataReceive.OnReadTariffStore(except, errorCode, isOverflow, data1);
            return true;
        }

        /// <summary>
        /// Follows the shared pattern for per-range drum readings.
        /// </summary>
        bool ReadDrumsComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadDrumsComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadDrums(except, errorCode, false, null);
                return true;
            }
            bool isOverflow = false;
            ConsumerMeterDrumsContainer[] data1 = null;
            if (!_clientCommand.DecodeReadDrums(data, out isOverflow, out data1))
            {
                _dataReceive.OnReadDrums(except, ErrorCode.ModuleUnknownCommand, isOverflow, data1);
                return false;
            }
            _dataReceive.OnReadDrums(except, errorCode, isOverflow, data1);
            return true;
        }

        /// <summary>
        /// Uses the all-drums decoder but reports through OnReadDrums, so the callback is the same
        /// as for ReadDrums.
        /// </summary>
        bool ReadAllDrumsComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadAllDrumsComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadDrums(except, errorCode, false, null);
                return true;
            }
            bool isOverflow = false;
            ConsumerMeterDrumsContainer[] data1 = null;
            if (!_clientCommand.DecodeReadAllDrums(data, out isOverflow, out data1))
            {
                _dataReceive.OnReadDrums(except, ErrorCode.ModuleUnknownCommand, isOverflow, data1);
                return false;
            }

            _dataReceive.OnReadDrums(except, errorCode, isOverflow, data1);
            return true;
        }

        /// <summary>
        /// Same structure as AddMeterCommandsComplete, reporting through OnAddCommands.
        /// </summary>
        bool AddCommandsComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("AddCommandsComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnAddCommands(except, errorCode, CommandResult.Fail);
                return true;
            }
            CommandResult result = CommandResult.OK;
            if (!_clientCommand.DecodeAddCommands(data, out result))
            {
                _dataReceive.OnAddCommands(except, ErrorCode.ModuleUnknownCommand, result);
                return false;
            }

            _dataReceive.OnAddCommands(except, errorCode, result);
            return true;
        }

        /// <summary>
        /// Follows the shared pattern, delivering power-management stores and the overflow flag.
        /// </summary>
        bool ReadConsumerPowerComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadConsumerPowerComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadConsumerPower(except, errorCode, false, null);
                return true;
            }
            bool isOverflow = false;
            ConsumerPowerManagementStore[] data1 = null;
            if (!_clientCommand.DecodeReadConsumerPower(data, out isOverflow, out data1))
            {
                _dataReceive.OnReadConsumerPower(except, ErrorCode.ModuleUnknownCommand, isOverflow, data1);
                return false;
            }

            _dataReceive.OnReadConsumerPower(except, errorCode, isOverflow, data1);
            return true;
        }

        /// <summary>
        /// Meter state has no overflow flag, and both failure paths deliver a null array.
        /// </summary>
        bool ReadMeterStateComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadMeterStateComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadMeterState(except, errorCode, null);
                return true;
            }
            ConsumerMeterCurrentState[] metersData;
            if (!_clientCommand.DecodeReadMeterState(data, out metersData))
            {
                _dataReceive.OnReadMeterState(except, ErrorCode.ModuleUnknownCommand, null);
                return false;
            }

            _dataReceive.OnReadMeterState(except, errorCode, metersData);
            return true;
        }

        /// <summary>
        /// Has no reply payload to decode. Both branches forward the same code and exception and
        /// return true.
        /// </summary>
        bool UpdateSessionIDComplete(TMy_Exception except, ErrorCode errorCode)
        {
            WriteMsgLog("UpdateSessionIDComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnUpdateSessionID(except, errorCode);
                return true;
            }

            _dataReceive.OnUpdateSessionID(except, errorCode);
            return true;
        }

        /// <summary>
        /// The write counts as failed on an error code or exception, when DescSyncResult is null,
        /// or when the first entry's kernel or module result is not OK; only that first entry is
        /// checked here. An empty DescSyncResult passes and delivers an empty array with the
        /// original code.
        /// </summary>
        bool WriteConfigComplete(TMy_Exception except, ErrorCode errorCode, TkClientTask task)
        {
            WriteMsgLog("WriteConfigComplete");
            if (errorCode != ErrorCode.OK || except != null ||
                task.DescSyncResult == null || 
                (task.DescSyncResult.Length > 0 && (task.DescSyncResult[0].KernelResult != ErrorCode.OK || task.DescSyncResult[0].ModuleResult != ErrorCode.OK)))
            {
                // When the failure came only from the sync results, with code OK and no exception,
                // the code becomes ErrorCode.Fail so the receiver is not handed OK with null
                // results.
                if (except == null && errorCode == ErrorCode.OK)
                    errorCode = ErrorCode.Fail;
                _dataReceive.OnWriteConfig(except, errorCode, null);
                return true;
            }

            List<InitResult> results_init = new List<InitResult>();
            // Only Initialization entries are decoded and added, so the delivered array can be shorter than
            // DescSyncResult. For example, three entries with one Initialization yield one InitResult.
            for (int i = 0; i < task.DescSyncResult.Length; i++)
            {
                // Only an initial value, since DecodeInit must assign the out argument.
                InitResult results = InitResult.OK;
                if (task.DescSyncResult[i].Operation == SychronizeDescriptionOperation2.Initialization)
                {
                    // One undecodable Initialization entry aborts the whole delivery with
                    // ModuleUnknownCommand and null results, even if earlier entries decoded.
                    if (!_clientCommand.DecodeInit(task.DescSyncResult[i].AdditionalData, out results))
                    {
                        _dataReceive.OnWriteConfig(except, ErrorCode.ModuleUnknownCommand, null);
                        return false;
                    }
                    results_init.Add(results);
                }
            }
            _dataReceive.OnWriteConfig(except, errorCode, results_init.ToArray());
            return true;
        }

        /// <summary>
        /// A reply whose DataUtils.Length is 0 is not treated as an error: it delivers a new, empty
        /// PLC_DESC with the original code. Any exception from parsing is reported as
        /// ModuleUnknownCommand with a null description.
        /// </summary>
        bool ReadConfigComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            WriteMsgLog("ReadConfigComplete");
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadConfig(except, errorCode, null);
                return true;
            }
            PLC_DESC Description = new PLC_DESC();
            if (DataUtils.Length(data) > 0)
            {
                try
                {
                    MemoryStream mem = new MemoryStream(data);
                    Description = PLC_DESC.ParseXml(mem);
                }
                catch
                {
                    _dataReceive.OnReadConfig(except, ErrorCode.ModuleUnknownCommand, null);
                    return false;
                }
            }
            _dataReceive.OnReadConfig(except, errorCode, Description);
            return true;
        }

        /// <summary>
        /// Ignores ErrCode and always returns true, forwarding only the task exception.
        /// </summary>
        bool DisconnectComplete(TkClientTask task)
        {
            WriteMsgLog("DisconnectComplete");
            _dataReceive.OnDisconnected(task.TaskExc);
            return true;
        }

        /// <summary>
        /// Does not consult the error code. Without a ConnetResult the receiver gets protocol
        /// version 0 and null info alongside the task exception.
        /// </summary>
        bool ConnectComplete(TkClientTask task)
        {
            WriteMsgLog("ConnectComplete");
            TkClientTask.ConnectSuccessResult result = task.ConnetResult;
            if (result != null)
                _dataReceive.OnConnected(task.TaskExc, result.protocolVersion, result.Info);
            else
                _dataReceive.OnConnected(task.TaskExc, 0, null);
            return true;
        }

        #endregion
    }
}
