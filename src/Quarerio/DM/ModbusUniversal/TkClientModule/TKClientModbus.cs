/*
 * Works as a module of type 1500 inside a TK client manager. It turns Modbus requests into manager
 * tasks and turns completed tasks into calls on an IModbusReceive. Each public request creates a
 * TkClientTask, tags it with a TaskType, passes it with ModuleType to the manager and returns the
 * manager's bool. The manager later calls OnModuleTaskComplete, which uses the tag to pick a
 * private completion method; that method decodes any reply through ClientCommand and reports to
 * the receiver. The constructor registers the module and Dispose unregisters it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Xml;
using System.Xml.Serialization;

using Quarerio.Common.Shared;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.Exceptions;

namespace Quarerio.DM.ModbusUniversal.TkClientModule
{
    public class TKClientModbus : I_TK16ClientModule, IDisposable
    {
        /// <summary>
        /// Every task this class creates stores one of these values in ClientTag, and
        /// OnModuleTaskComplete uses it to choose the completion method. None has no handler.
        /// </summary>
        public enum TaskType
        {
            None = 0, 
            Connect = 1, 
            Disconnect = 2,
            ReadConfig = 3,
            WriteConfig = 4,
            AddCommand = 5,
            PollStateModbus = 6,
            UpdateSessionID = 7,
        }

        /// <summary>
        /// Регистрация модуля в tk_client за указанным tk_client_manager
        /// </summary>
        public TKClientModbus(I_TK16Manager manager, IModbusReceive dataReceive)
        {
            _manager = manager;
            _dataReceive = dataReceive;
            // Attaching here registers the module as soon as it exists; Dispose is the only place
            // that detaches it.
            _manager.ATTACH_MODULE(this);
        }

        public void Dispose()
        {
            _manager.DEATTACH_MODULE(this);
        }

        public bool Connect(string serverName, string password)
        {
            // A null or empty server name is rejected before any task is created, so no completion
            // callback follows.
            if(string.IsNullOrEmpty(serverName))
            {
                return false;
            }
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.Connect;
            return _manager.Connect(task, password, serverName, this.ModuleType);
        }

        public bool Disconnect()
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.Disconnect;
            return _manager.Disconnect(task, this.ModuleType);
        }

        public bool Connected
        {
            get
            {
                return _manager.Connected;
            }
        }

        public bool ReadConfig(ushort maxPorsionSize)
        {
            return ReadConfig(maxPorsionSize, null);
        }

        /// <summary>
        /// maxPorsionSize is passed to the manager unchanged, and the optional progress delegate is
        /// stored on the task. The description comes back later in ReadConfigComplete as serialized
        /// XML.
        /// </summary>
        public bool ReadConfig(ushort maxPorsionSize, GetModuleDescProgressDelegate onProgress)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.ReadConfig;
            task.getModuleDescProgressDlgt = onProgress;
            return _manager.GetModuleDescription(task, maxPorsionSize, this.ModuleType);
        }

        public bool WriteConfig(DeviceParams[] devicesParams)
        {
            // A null array still sends a request, with an empty block list. Each device becomes
            // one block whose ID is converted with StringToData and whose init data ClientCommand
            // builds from the device's line and remote addresses. Elements must not be null,
            // because their DeviceID is read directly.
            List<SynchronizeDescriptionBlock2> blocks = new List<SynchronizeDescriptionBlock2>();
            if (devicesParams != null)
            {
                for (int i = 0; i < devicesParams.Length; i++)
                {
                    SynchronizeDescriptionBlock2 block = new SynchronizeDescriptionBlock2()
                    {
                        DeviceID = devicesParams[i].DeviceID.StringToData(),
                        InitializeData = _clientCommand.CommandInit(devicesParams[i].LineAddress, devicesParams[i].RemoteAddress), 
                        ModuleType = this.ModuleType,
                    };
                    blocks.Add(block);
                }
            }
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.WriteConfig;
            return _manager.SyncDescription(task, blocks.ToArray(), this.ModuleType);
        }

        public bool AddCommand(string deviceID, CmndParams cmndParams)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.AddCommand;
            task.DeviceID = deviceID.StringToData();
            // ClientCommand encodes the Modbus request into the task's outgoing data, which is
            // addressed to the device named by deviceID.
            task.OutData = _clientCommand.CommandModbus(cmndParams);
            return _manager.SendCommand(task, this.ModuleType);
        }

        public bool PollStateModbus(string deviceID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.PollStateModbus;
            task.DeviceID = deviceID.StringToData();
            task.OutData = _clientCommand.CommandPollState();
            return _manager.SendCommand(task, this.ModuleType);
        }

        public bool UpdateSessionID(string sessionID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.UpdateSessionID;
            return _manager.SetSessionId(task, sessionID, this.ModuleType);
        }

        public bool OnModuleTaskComplete(TkClientTask task)
        {
            // A null task and a task without a TaskType tag are refused with false. A TaskType
            // with no branch below, such as None, also ends in false.
            if (task == null || !(task.ClientTag is TaskType))
            {
                return false;
            }
            TaskType type = (TaskType)(task.ClientTag);
            if (type == TaskType.Connect)
            {
                return ConnectComplete(task);
            }
            else if (type == TaskType.Disconnect)
            {
                return DisconnectComplete(task);
            }
            else if (type == TaskType.AddCommand)
            {
                return AddCommandComplete(task.TaskExc, task.ErrCode);
            }
            else if (type == TaskType.PollStateModbus)
            {
                return PollStateModbusComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            else if (type == TaskType.ReadConfig)
            {
                return ReadConfigComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            else if (type == TaskType.WriteConfig)
            {
                return WriteConfigComplete(task.TaskExc, task.ErrCode, task);
            }
            else if (type == TaskType.UpdateSessionID)
            {
                return UpdateSessionIDComplete(task.TaskExc, task.ErrCode);
            }
            return false;
        }

        public void OnModuleDataReceived(ModuleData[] commands)
        {

        }
        public ushort ModuleType
        {
            // Passed as the module type with every manager call and in each WriteConfig block.
            get { return 1500; }
        }

        private bool AddCommandComplete(TMy_Exception except, ErrorCode errorCode)
        {
            _dataReceive.OnAddCommandModbus(except, errorCode);
            return true;
        }

        private bool UpdateSessionIDComplete(TMy_Exception except, ErrorCode errorCode)
        {
            _dataReceive.OnUpdateSessionIDModbus(except, errorCode);
            return true;
        }

        private bool WriteConfigComplete(TMy_Exception except, ErrorCode errorCode, TkClientTask task)
        {
            // Counts as failure when the error code is not OK, there is an exception, the result
            // array is missing, or the first result has a kernel or module code other than OK.
            // Only the first result is checked, and an empty array counts as success.
            if (errorCode != ErrorCode.OK || except != null || 
                task.DescSyncResult == null || (task.DescSyncResult.Length > 0 && 
                (task.DescSyncResult[0].KernelResult != Quarerio.Public.ErrorCode.OK ||
                task.DescSyncResult[0].ModuleResult != ErrorCode.OK)))
            {
                // When the failure comes only from the result array, the code is changed to Fail
                // so the receiver never sees OK with a null result. For example, errorCode OK, no
                // exception and a ModuleResult other than OK is reported as Fail.
                if (except == null && errorCode == ErrorCode.OK)
                {
                    errorCode = ErrorCode.Fail;
                }
                _dataReceive.OnWriteConfigModbus(except, errorCode, null);
                return true;
            }
            List<InitResultCode> resultCodes = new List<InitResultCode>();
            // Only entries with the Initialization operation carry init results; the others are
            // skipped. The first entry that fails to decode reports ModuleUnknownCommand and
            // returns false, and the codes already decoded are discarded.
            for (int i = 0; i < task.DescSyncResult.Length; i++)
            {
                if (task.DescSyncResult[i].Operation == SychronizeDescriptionOperation2.Initialization)
                {
                    InitResultCode resultCode;
                    if (!_clientCommand.DecodeInit(task.DescSyncResult[i].AdditionalData, out resultCode))
                    {
                        _dataReceive.OnWriteConfigModbus(null, ErrorCode.ModuleUnknownCommand, null);
                        return false;
                    }
                    resultCodes.Add(resultCode);
                }
            }
            _dataReceive.OnWriteConfigModbus(null, errorCode, resultCodes.ToArray());
            return true;
        }

        private bool PollStateModbusComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            // Starting with an empty array lets the error path pass an empty state list instead of
            // null.
            StateModbus[] state = new StateModbus[] { };
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnPollStateModbus(except, errorCode, null, state);
                return true;
            }
            DateTime? date;
            // DecodePollState assigns its out values, so they are passed on even when decoding
            // fails.
            if (!_clientCommand.DecodePollState(data, out date, out state))
            {
                _dataReceive.OnPollStateModbus(null, ErrorCode.ModuleUnknownCommand, date, state);
                return false;
            }
            _dataReceive.OnPollStateModbus(null, errorCode, date, state);
            return true;
        }

        private bool ReadConfigComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadConfigModbus(except, errorCode, null);
                return true;
            }
            XmlAppParams xmlAppParams = new XmlAppParams();
            // With an empty payload no parsing is attempted, and the devices of a newly
            // constructed XmlAppParams are reported with the original code.
            if (DataUtils.Length<byte>(data) > 0)
            {
                try
                {
                    MemoryStream xmlStream = new MemoryStream(data);
                    XmlReader dcReader = XmlReader.Create(xmlStream);
                    XmlSerializer dcSerializer = new XmlSerializer(xmlAppParams.GetType());
                    object objXml = dcSerializer.Deserialize(dcReader);
                    // If the result is not an XmlAppParams, the default instance is kept.
                    if (objXml is XmlAppParams)
                    {
                        xmlAppParams = (objXml as XmlAppParams);
                    }
                }
                catch
                {
                    // Any exception from creating the reader or deserializing, such as malformed
                    // XML, is reported as ModuleUnknownCommand, and the method returns false.
                    _dataReceive.OnReadConfigModbus(null, ErrorCode.ModuleUnknownCommand, null);
                    return false;
                }
            }
            _dataReceive.OnReadConfigModbus(null, errorCode, xmlAppParams.DevicesParams.ToArray());
            return true;
        }

        /// <summary>
        /// Отключение от сервера
        /// </summary>
        /// <returns></returns>
        private bool DisconnectComplete(TkClientTask task)
        {
            // The task's exception, which may be null, is the only value forwarded.
            _dataReceive.OnDisconnected(task.TaskExc);
            return true;
        }
        /// <summary>
        /// Подключение к серверу
        /// </summary>
        /// <returns></returns>
        private bool ConnectComplete(TkClientTask task)
        {
            // A missing connect result still produces an OnConnected call, with protocol version 0
            // and null info. Either way the receiver learns the outcome and gets any exception.
            TkClientTask.ConnectSuccessResult result = task.ConnetResult;
            if (result != null)
            {
                _dataReceive.OnConnected(task.TaskExc, result.protocolVersion, result.Info);
            }
            else
            {
                _dataReceive.OnConnected(task.TaskExc, 0, null);
            }
            return true;
        }
        /// <summary>
        /// Encodes outgoing commands and decodes replies; one instance serves every request of this
        /// module.
        /// </summary>
        private readonly ClientCommand _clientCommand = new ClientCommand();
        
        private readonly I_TK16Manager _manager; 
        private readonly IModbusReceive _dataReceive;
    }
}
