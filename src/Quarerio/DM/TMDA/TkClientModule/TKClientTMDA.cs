using System;
using System.Collections.Generic;
using System.IO;
using Quarerio.Energy.TkClient;
using Quarerio.DM.TMDA.Protocol;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Protocols.TK16L;

namespace Quarerio.DM.TMDA.TkClientModule
{
    #region TKClientTMDA

    /// <summary>
    /// Client module for device type 403. Each public request queues a TkClientTask whose ClientTag
    /// is a TaskType, and returns whether the manager accepted it. The result comes back later
    /// through OnModuleTaskComplete and is forwarded to the ITMDADataReceive given to the
    /// constructor.
    /// </summary>
    public class TKClientTMDA : I_TK16ClientModule, IDisposable
    {
        /// <summary>
        /// Type of the operation
        /// </summary>
        public enum TaskType
        {
            None = 0,

            /// <summary>
            /// Login to the server.
            /// </summary>
            Connect = 1,

            /// <summary>
            /// Logout from the server.
            /// </summary>
            Disconnect,

            /// <summary>
            /// Reading configuration from the server.
            /// </summary>
            ReadConfig,

            /// <summary>
            /// Writing configuration to the server.
            /// </summary>
            WriteConfig,

            /// <summary>
            /// Poll state of the devices.
            /// </summary>
            PollStateTMDA,

            UpdateSessionID
        }

        private I_TK16Manager _manager;
        private ITMDADataReceive _dataReceive;

        private Protocol.ClientCommand _clientCommand = new Protocol.ClientCommand();

        #region Public members

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager"> Client services.</param>
        /// <param name="dataReceive"> Result processing interface.</param>
        public TKClientTMDA(I_TK16Manager manager, ITMDADataReceive dataReceive)
        {
            _manager = manager;
            _dataReceive = dataReceive;

            // Attaching here makes the manager route completions to this instance. They keep
            // arriving until Dispose detaches it.
            _manager.ATTACH_MODULE(this);
        }

        /// <summary>
        /// Freeing memory.
        /// </summary>
        public void Dispose()
        {
            _manager.DEATTACH_MODULE(this);
        }

        /// <summary>
        /// Login to server.
        /// </summary>
        /// <param name="serverName"> Server name.</param>
        /// <param name="password"> Password.</param>
        /// <returns> 
        /// True - command added to queue.
        /// False  - command didn't add to queue.
        /// </returns>
        public bool Connect(string serverName, string password)
        {
            // A null or empty server name is refused before anything is queued, so no OnConnected
            // callback follows a false return.
            if (serverName == null || serverName == string.Empty)
            {
                return false;
            }

            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.Connect;
            return _manager.Connect(task, password, serverName, ModuleType);
        }

        /// <summary>
        /// Logout from server.
        /// </summary>
        /// <returns> 
        /// True - command added to queue.
        /// False  - command didn't add to queue.
        /// </returns>
        public bool Disconnect()
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.Disconnect;
            return _manager.Disconnect(task, ModuleType);
        }

        /// <summary>
        /// Connection state to server.
        /// </summary>        
        public bool Connected
        {
            get
            {
                return _manager.Connected;
            }
        }

        /// <summary>
        /// Read configuration from server.
        /// </summary>
        /// <param name="maxPorsionSize"> Maximum part of data.</param>
        /// <returns> 
        /// true - command added to queue.
        /// false - command didn't add to queue.
        /// </returns>
        public bool ReadConfig(UInt16 maxPorsionSize)
        {
            return ReadConfig(maxPorsionSize, null);
        }

        /// <summary>
        /// Read configuration from server.
        /// </summary>
        /// <param name="maxPorsionSize"> Maximum part of data.</param>
        /// <param name="onProgress"> Event for progress reading data.</param>
        /// <returns> 
        /// true - command added to queue.
        /// false - command didn't add to queue.
        /// </returns>
        public bool ReadConfig(UInt16 maxPorsionSize, GetModuleDescProgressDelegate onProgress)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.ReadConfig;
            task.getModuleDescProgressDlgt = onProgress;
            return _manager.GetModuleDescription(task, maxPorsionSize, ModuleType);
        }

        /// <summary>
        /// Write configuration to server.
        /// </summary>
        /// <param name="devicesParams"> Parameters of devices.</param>
        /// <returns> 
        /// true - command added to queue.
        /// false - command didn't add to queue.
        /// </returns>
        public bool WriteConfig(DeviceParams[] devicesParams)
        {
            List<SynchronizeDescriptionBlock2> listSyncDescrBlock = new List<SynchronizeDescriptionBlock2>();
            // A null array is not refused. An empty block list is still sent to SyncDescription.
            if (devicesParams != null)
            {
                for (int i = 0; i < devicesParams.Length; i++)
                {
                    SynchronizeDescriptionBlock2 block = new SynchronizeDescriptionBlock2();
                    block.DeviceID = DataUtils.StringToData(devicesParams[i].DeviceID);
                    block.InitializeData = _clientCommand.CommandInit(devicesParams[i].LineAddress, devicesParams[i].BaseAddress,
                        devicesParams[i].PeriodPollTS, devicesParams[i].PeriodPollTIR,
                        devicesParams[i].ParamsTS, devicesParams[i].ParamsTIR, devicesParams[i].ParamsTIT);
                    // Every block carries this module's type, the same value passed to the manager
                    // below.
                    block.ModuleType = ModuleType;
                    listSyncDescrBlock.Add(block);
                }
            }
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.WriteConfig;
            return _manager.SyncDescription(task, listSyncDescrBlock.ToArray(), ModuleType);
        }

        /// <summary>
        /// Poll TMDA devices.
        /// </summary>
        /// <param name="deviceID"> Empty string - send broadcast.
        /// Not empty string - send to device. </param>
        /// <returns> 
        /// true - command added to queue.
        /// false - command didn't add to queue.
        /// </returns>
        public bool PollStateTMDA(string deviceID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.PollStateTMDA;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandPollStateTMDA();

            return _manager.SendCommand(task, ModuleType);
        }

        /// <summary>
        /// Update session ID in devices.
        /// </summary>
        /// <param name="sessionID"> New session ID.</param>
        /// <returns>
        /// true  - command added to queue.
        /// false - command didn't add to queue.
        /// </returns>
        public bool UpdateSessionID(string sessionID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.UpdateSessionID;

            return _manager.SetSessionId(task, sessionID, ModuleType);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Dispatches a completed task by its tag. Tasks whose ClientTag is not a TaskType are
        /// rejected with false and no listener call.
        /// </summary>
        public bool OnModuleTaskComplete(TkClientTask task)
        {
            if (task == null || !(task.ClientTag is TaskType))
            {
                return false;
            }

            TaskType taskType = (TaskType)task.ClientTag;
            if (taskType == TaskType.Connect)
            {
                return ConnectComplete(task);
            }
            else if (taskType == TaskType.Disconnect)
            {
                return DisconnectComplete(task);
            }
            else if (taskType == TaskType.PollStateTMDA)
            {
                return PollStateTMDAComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            else if (taskType == TaskType.ReadConfig)
            {
                return ReadConfigComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            else if (taskType == TaskType.WriteConfig)
            {
                return WriteConfigComplete(task.TaskExc, task.ErrCode, task);
            }
            else if (taskType == TaskType.UpdateSessionID)
            {
                return UpdateSessionIDComplete(task.TaskExc, task.ErrCode);
            }

            // TaskType.None, or any value without a branch, is not handled.
            return false;
        }

        /// <summary>
        /// Unsolicited data from the manager is ignored by this module.
        /// </summary>
        public void OnModuleDataReceived(ModuleData[] Commands)
        { }

        /// <summary>
        /// Passed with every request to the manager and written into every configuration block.
        /// </summary>
        public UInt16 ModuleType
        {
            get
            {
                return 403;
            }
        }

        #region Complete methods

        /// <summary>
        /// Both branches notify the listener in the same way, so it always receives the outcome,
        /// success or not.
        /// </summary>
        private bool UpdateSessionIDComplete(TMy_Exception except, ErrorCode errorCode)
        {
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnUpdateSessionIDTMDA(except, errorCode);
                return true;
            }

            _dataReceive.OnUpdateSessionIDTMDA(except, errorCode);
            return true;
        }

        private bool WriteConfigComplete(TMy_Exception except, ErrorCode errorCode, TkClientTask task)
        {
            // The write counts as failed if the call failed, the result array is missing, or the
            // first result's kernel or module code is not Success. Only the first entry is
            // checked. An empty result array is treated as success with zero updates.
            if (errorCode != ErrorCode.OK || except != null ||
                task.DescSyncResult == null ||
                (task.DescSyncResult.Length > 0 &&
                (task.DescSyncResult[0].KernelResult != ErrorCode.OK ||
                task.DescSyncResult[0].ModuleResult != ErrorCode.OK)))
            {
                // A rejected result without an exception would otherwise reach the listener with
                // Success, so it is reported as Fail.
                if (except == null && errorCode == ErrorCode.OK)
                {
                    errorCode = ErrorCode.Fail;
                }
                _dataReceive.OnWriteConfigTMDA(except, errorCode, 0);
                return true;
            }

            // Counts results whose operation is Update. For example, three results with two
            // Updates give 2.
            int countUpdate = 0;
            for (int i = 0; i < task.DescSyncResult.Length; i++)
            {
                if (task.DescSyncResult[i].Operation == SychronizeDescriptionOperation2.Initialization)
                {
                    countUpdate++;
                }
            }
            _dataReceive.OnWriteConfigTMDA(except, errorCode, countUpdate);
            return true;
        }

        private bool PollStateTMDAComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            // On failure the listener gets this fresh, undecoded state and a null time.
            StateTMDA stateTMDA = new StateTMDA();

            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnPollStateTMDA(except, errorCode, null, stateTMDA);
                return true;
            }

            DateTime? datetime = null;
            // A reply that cannot be decoded is reported as ModuleUnknownCommand and returns
            // false. Transport errors return true.
            if (!_clientCommand.DecodePollStateTMDA(data, out datetime, out stateTMDA))
            {
                _dataReceive.OnPollStateTMDA(except, ErrorCode.ModuleUnknownCommand, null, stateTMDA);
                return false;
            }

            _dataReceive.OnPollStateTMDA(except, errorCode, datetime, stateTMDA);
            return true;
        }

        private bool ReadConfigComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadConfigTMDA(except, errorCode, null);
                return true;
            }

            // When no data arrives, deserialization is skipped and the listener receives the
            // devices list of a default XmlAppParams.
            XmlAppParams appParams = new XmlAppParams();
            if (DataUtils.Length<byte>(data) > 0)
            {
                try
                {
                    MemoryStream memStream = new MemoryStream(data);                    
                    System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(memStream);
                    System.Xml.Serialization.XmlSerializer xmlSerializer = 
                        new System.Xml.Serialization.XmlSerializer(appParams.GetType());
                    object obj = xmlSerializer.Deserialize(xmlReader);
                    // Any other deserialized type is ignored, and the default parameters are kept.
                    if (obj is XmlAppParams)
                    {
                        appParams = obj as XmlAppParams;
                    }
                }
                catch
                {
                    // Any XML or serialization error is reported as ModuleUnknownCommand with a
                    // null list, and the method returns false.
                    _dataReceive.OnReadConfigTMDA(except, ErrorCode.ModuleUnknownCommand, null);
                    return false;
                }
            }

            _dataReceive.OnReadConfigTMDA(except, errorCode, appParams.DevicesParams.ToArray());
            return true;
        }

        private bool DisconnectComplete(TkClientTask task)
        {
            _dataReceive.OnDisconnected(task.TaskExc);
            return true;
        }

        private bool ConnectComplete(TkClientTask task)
        {
            // Without a connect result the listener gets protocol version 0 and null info.
            TkClientTask.ConnectSuccessResult connectResult = task.ConnetResult;
            if (connectResult != null)
            {
                _dataReceive.OnConnected(task.TaskExc, connectResult.protocolVersion, connectResult.Info);
            }
            else
            {
                _dataReceive.OnConnected(task.TaskExc, 0, null);
            }

            return true;
        }

        #endregion

        #endregion
    }

    #endregion
}
