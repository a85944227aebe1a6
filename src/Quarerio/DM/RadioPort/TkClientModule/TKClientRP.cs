using System;
using System.Collections.Generic;
using System.IO;
using Quarerio.Common.Shared;
using Quarerio.DM.RadioPort.TkClientModule;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.Exceptions;

namespace Quarerio.DM.RadioPort.Protocol
{
    #region TKClientRP

    /// <summary>
    /// Клиент модуля РП (RP-422, тип модуля 45). Каждый запрос ставит в очередь менеджера
    /// TkClientTask с тегом TaskType; результат приходит в OnModuleTaskComplete и передается
    /// в IRadioPortReceive.
    /// </summary>
    public class TKClientRP : I_TK16ClientModule, IDisposable
    {
        /// <summary>
        /// Тип операции
        /// </summary>
        public enum TaskType
        {
            ReadConfig = 1,
            WriteConfig = 2,
            PollStateRP = 3,
            UpdateSessionID = 4
        }

        private I_TK16Manager _manager;
        private IRadioPortReceive _dataReceive;

        private Quarerio.DM.RadioPort.ClientCommand _clientCommand = new Quarerio.DM.RadioPort.ClientCommand();

        #region Public members

        /// <summary>
        /// Results come through OnModuleTaskComplete only while attached. Dispose detaches.
        /// </summary>
        public TKClientRP(I_TK16Manager manager, IRadioPortReceive dataReceive)
        {
            _manager = manager;
            _dataReceive = dataReceive;
            _manager.ATTACH_MODULE(this);
        }

        public void Dispose()
        {
            _manager.DEATTACH_MODULE(this);
        }

        /// <summary>
        /// Чтение конфигурации модуля.
        /// </summary>
        public bool ReadConfig(UInt16 maxPorsionSize)
        {
            return ReadConfig(maxPorsionSize, null);
        }

        /// <summary>
        /// Чтение конфигурации модуля.
        /// </summary>
        public bool ReadConfig(UInt16 maxPorsionSize, GetModuleDescProgressDelegate onProgress)
        {
            TkClientTask task = new TkClientTask();
            // ClientTag is the only thing OnModuleTaskComplete uses to route the result back.
            task.ClientTag = TaskType.ReadConfig;
            task.getModuleDescProgressDlgt = onProgress;
            return _manager.GetModuleDescription(task, maxPorsionSize, ModuleType);
        }

        /// <summary>
        /// Запись конфигурации модуля: по одному блоку инициализации на устройство.
        /// </summary>
        public bool WriteConfig(DeviceParams[] devicesParams)
        {
            List<SynchronizeDescriptionBlock2> listSyncDescrBlock = new List<SynchronizeDescriptionBlock2>();
            // A null array still sends a synchronization, with no blocks.
            if (devicesParams != null)
            {
                for (int i = 0; i < devicesParams.Length; i++)
                {
                    SynchronizeDescriptionBlock2 block = new SynchronizeDescriptionBlock2();
                    block.DeviceID = DataUtils.StringToData(devicesParams[i].DeviceID);
                    block.InitializeData = _clientCommand.CommandInit(devicesParams[i].IpAddress, devicesParams[i].TcpPort,
                        devicesParams[i].PeriodPollTS, devicesParams[i].PeriodPollTIR,
                        devicesParams[i].ParamsTS, devicesParams[i].ParamsTIR, devicesParams[i].ParamsTU, devicesParams[i].ParamsTIT);
                    block.ModuleType = ModuleType;
                    listSyncDescrBlock.Add(block);
                }
            }
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.WriteConfig;
            return _manager.SyncDescription(task, listSyncDescrBlock.ToArray(), ModuleType);
        }

        /// <summary>
        /// Опрос состояния устройства РП.
        /// </summary>
        public bool PollStateRP(string deviceID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.PollStateRP;
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandPollStateRP();
            return _manager.SendCommand(task, ModuleType);
        }

        /// <summary>
        /// Обновить идентификатор сессии.
        /// </summary>
        public bool UpdateSessionID(string sessionID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.UpdateSessionID;
            return _manager.SetSessionId(task, sessionID, ModuleType);
        }

        #endregion

        #region I_TK16ClientModule

        public bool OnModuleTaskComplete(TkClientTask task)
        {
            // Tasks without a TaskType tag belong to another module and are not handled here.
            if (task == null || !(task.ClientTag is TaskType))
            {
                return false;
            }

            TaskType taskType = (TaskType)task.ClientTag;
            if (taskType == TaskType.PollStateRP)
            {
                return PollStateRPComplete(task.TaskExc, task.ErrCode, task.InData);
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
                _dataReceive.OnUpdateSessionIDRP(task.TaskExc, task.ErrCode);
                // The receiver gets the code as is; nothing is decoded.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unsolicited data from the module is not used by this client.
        /// </summary>
        public void OnModuleDataReceived(ModuleData[] commands)
        { }

        public UInt16 ModuleType
        {
            get { return Common.ModuleType; }
        }

        #endregion

        #region Complete methods

        private bool WriteConfigComplete(TMy_Exception except, ErrorCode errorCode, TkClientTask task)
        {
            // This is a failure when there is a transport error, an exception, no result array, or
            // a first result reporting kernel or module failure. An empty result array passes and
            // yields an empty init list.
            if (errorCode != ErrorCode.OK || except != null ||
                task.DescSyncResult == null ||
                (task.DescSyncResult.Length > 0 &&
                (task.DescSyncResult[0].KernelResult != ErrorCode.OK ||
                task.DescSyncResult[0].ModuleResult != ErrorCode.OK)))
            {
                // Result-level failures arrive with an OK code and no exception; Fail is sent so
                // the receiver never sees OK with null results.
                if (except == null && errorCode == ErrorCode.OK)
                {
                    errorCode = ErrorCode.Fail;
                }
                _dataReceive.OnWriteConfigRP(except, errorCode, null);
                return true;
            }

            List<InitResult> initResults = new List<InitResult>();
            for (int i = 0; i < task.DescSyncResult.Length; i++)
            {
                // Only Initialization results carry init data; other operations are skipped.
                if (task.DescSyncResult[i].Operation == SychronizeDescriptionOperation2.Initialization)
                {
                    InitResult initResult;
                    if (!_clientCommand.DecodeInit(task.DescSyncResult[i].AdditionalData, out initResult))
                    {
                        // One undecodable result rejects the whole batch. The receiver gets
                        // ModuleUnknownCommand and no results.
                        _dataReceive.OnWriteConfigRP(null, ErrorCode.ModuleUnknownCommand, null);
                        return false;
                    }
                    initResults.Add(initResult);
                }
            }
            _dataReceive.OnWriteConfigRP(null, errorCode, initResults.ToArray());
            return true;
        }

        private bool PollStateRPComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            // A fresh StateRP is passed on the error path, where nothing is decoded.
            StateRP stateRP = new StateRP();
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnPollStateRP(except, errorCode, null, stateRP);
                return true;
            }

            DateTime? dateTime;
            if (!_clientCommand.DecodePollStateRP(data, out dateTime, out stateRP))
            {
                _dataReceive.OnPollStateRP(except, ErrorCode.ModuleUnknownCommand, null, stateRP);
                return false;
            }

            _dataReceive.OnPollStateRP(except, errorCode, dateTime, stateRP);
            return true;
        }

        private bool ReadConfigComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            if (errorCode != ErrorCode.OK || except != null)
            {
                _dataReceive.OnReadConfigRP(except, errorCode, null);
                return true;
            }

            // Модуль отдает свой файл настроек (settings45.xml); пустые данные - пустой список.
            XmlAppParams appParams = new XmlAppParams();
            if (data != null && data.Length > 0)
            {
                try
                {
                    MemoryStream memStream = new MemoryStream(data);
                    System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(memStream);
                    System.Xml.Serialization.XmlSerializer xmlSerializer =
                        new System.Xml.Serialization.XmlSerializer(appParams.GetType());
                    object obj = xmlSerializer.Deserialize(xmlReader);
                    // A root of another type leaves the defaults, that is, an empty device list.
                    if (obj is XmlAppParams)
                    {
                        appParams = obj as XmlAppParams;
                    }
                }
                catch
                {
                    // Any parse failure is reported as ModuleUnknownCommand with no devices.
                    _dataReceive.OnReadConfigRP(except, ErrorCode.ModuleUnknownCommand, null);
                    return false;
                }
            }

            // Only the device list is passed on; trace and timeout settings from the file are
            // dropped.
            _dataReceive.OnReadConfigRP(except, errorCode, appParams.DevicesParams.ToArray());
            return true;
        }

        #endregion
    }

    #endregion
}
