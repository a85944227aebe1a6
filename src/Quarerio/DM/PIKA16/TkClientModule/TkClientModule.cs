/*
 * Client-side module that turns GUI requests for a device into tasks for a shared manager and
 * delivers the results to an IPIKA16DataReceive receiver. Each public call builds a TkClientTask,
 * tags it with a TaskType and hands it to the manager along with ModuleType. When a task finishes,
 * the manager calls OnModuleTaskComplete, which uses that tag to pick a completion handler. The
 * handler checks the error code and exception, decodes any reply bytes, and passes the outcome to
 * the matching receiver callback. The constructor attaches the module to the manager and Dispose
 * detaches it.
 */
using System;
using System.Collections.Generic;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16L;
using Quarerio.Public.Exceptions;
using Quarerio.DM.PIKA16.Protocol;
using Quarerio.Public;
using Quarerio.Common.Shared;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace Quarerio.DM.PIKA16.TkClientModule
{
    public partial class TKClientPIKA16 : I_TK16ClientModule, IDisposable
    {
        /// <summary>
        /// Shared manager that carries every request to the server and calls OnModuleTaskComplete
        /// back with the same task object; the module attaches itself in the constructor and
        /// detaches in Dispose.
        /// </summary>
        I_TK16Manager _manager;
        private IPIKA16DataReceive _dataReceive;
        /// <summary>
        /// Encodes outgoing command bytes and decodes reply bytes for this module; one instance
        /// serves all requests.
        /// </summary>
        private Protocol.ClientCommand _clientCommand = new Protocol.ClientCommand();

        /// <summary>
        /// Stored as ClientTag on each task so the completion callback can route the reply; None
        /// has no handler and falls through to false in OnModuleTaskComplete.
        /// </summary>
        public enum TaskType
        {
            None = 0x0000,
            Connect,
            Disconnect,
            ReadConfig,
            WriteConfig,
            PollStatePIKA16,
            UpdateSessionID,
        }

        public TKClientPIKA16(I_TK16Manager manager, IPIKA16DataReceive dataReceive)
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
        /// Подключиться к серверу
        /// </summary>
        /// <param name="serverName">Сетевое имя сервера</param>
        /// <param name="password">Пароль</param>
        public bool Connect(string serverName, string password)
        {
            // A null or empty server name fails at once and no task reaches the manager; the
            // password is passed on without checks.
            if (serverName == null || serverName ==  string.Empty)
            {
                return false;
            }

            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.Connect;
            return _manager.Connect(task, password, serverName, ModuleType);
        }
        
        /// <summary>
        /// Отключиться от сервера
        /// </summary>
        public bool Disconnect()
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.Disconnect;
            return _manager.Disconnect(task, ModuleType);
        }
        
        /// <summary>
        /// Проверка на существование соединения
        /// </summary>
        public bool Connected
        {
            get { return _manager.Connected; }
        }

        /// <summary>
        /// Прочитать описание модуля источника: читает с сервера байты, с учетом ограничения на размер порции, и вызывает обработчик onProgress, пока данные не будут считаны полностью
        /// </summary>
        /// <param name="maxPorsionSize">Необходимое значение размера порции по возможности.</param>
        public bool ReadConfig(ushort maxPorsionSize)
        {
            // Same request with no progress callback.
            return ReadConfig(maxPorsionSize, null);
        }

        /// <summary>
        /// Прочитать описание модуля источника: читает с сервера байты, с учетом ограничения на размер порции, и вызывает обработчик onProgress, пока данные не будут считаны полностью
        /// </summary>
        /// <param name="maxPorsionSize">Необходимое значение размера порции по возможности.</param>
        /// <param name="onProgress">Функция обратного вызова отображения в GUI хода процесса загрузки.</param>
        public bool ReadConfig(ushort maxPorsionSize, GetModuleDescProgressDelegate onProgress)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.ReadConfig;
            // The progress delegate travels on the task, so the manager can report each portion as
            // it arrives.
            task.getModuleDescProgressDlgt = onProgress;
            return _manager.GetModuleDescription(task, maxPorsionSize, ModuleType);
        }

        /// <summary>
        /// Запись конфигурации в модуль
        /// </summary>
        /// <param name="devicesParams">Параметры устройств</param>
        public bool WriteConfig(DeviceParams[] devicesParams)
        {
            // With null devicesParams the list stays empty, and an empty array is still sent to
            // the manager as a sync request with no blocks.
            List<SynchronizeDescriptionBlock2> synchronizeDescriptionBlocks = new List<SynchronizeDescriptionBlock2>();
            if (devicesParams != null)
            {
                for (int i = 0; i < devicesParams.Length; i++)
                {
                    SynchronizeDescriptionBlock2 sdb = new SynchronizeDescriptionBlock2();
                    sdb.DeviceID = DataUtils.StringToData(devicesParams[i].DeviceID);
                    // CommandInit packs each device's addresses, poll periods and signal
                    // parameters into the initialization bytes carried by its block.
                    sdb.InitializeData = _clientCommand.CommandInit(
                        devicesParams[i].LineAddress, 
                        devicesParams[i].BaseAddress,
                        devicesParams[i].PeriodPollTS,
                        devicesParams[i].PeriodPollTIR,
                        devicesParams[i].ParamsTS,
                        devicesParams[i].ParamsTIR,
                        devicesParams[i].ParamsTIT);
                    sdb.ModuleType = this.ModuleType;
                    synchronizeDescriptionBlocks.Add(sdb);
                }
            }

            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.WriteConfig;
            return _manager.SyncDescription(task, synchronizeDescriptionBlocks.ToArray(), this.ModuleType);
        }
        
        /// <summary>
        /// Отправить команду опроса состояния связанного по SPI устройства и получить сохраненные данные
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        public bool PollStatePIKA16(string deviceID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.PollStatePIKA16;
            // The device ID string is converted to the byte form the task carries; OutData holds
            // the encoded poll command, and its reply is decoded in PollStatePIKA16Complete.
            task.DeviceID = DataUtils.StringToData(deviceID);
            task.OutData = _clientCommand.CommandPollStatePIKA16();
            return _manager.SendCommand(task, ModuleType);
        }

        /// <summary>
        /// Обновить сессию для работы с модулем
        /// </summary>
        /// <param name="sessionID">Номер сессии</param>
        public bool UpdateSessionID(string sessionID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.UpdateSessionID;
            return _manager.SetSessionId(task, sessionID, this.ModuleType);
        }

    }
}
namespace Quarerio.DM.PIKA16.TkClientModule
{
    public partial class TKClientPIKA16 : I_TK16ClientModule, IDisposable
    {
        /// <summary>
        /// Called by the manager when a task finishes; the tag set when the task was created picks
        /// the handler. A null task, or a tag that is not a TaskType (for example from another
        /// module), returns false.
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
            else if (taskType == TaskType.PollStatePIKA16)
            {
                return PollStatePIKA16Complete(task.TaskExc, task.ErrCode, task.InData);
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
            return false;
        }

        public void OnModuleDataReceived(ModuleData[] Commands)
        {
            // Этот модуль не ожидает получения данных не от одной из своих функций
        }

        /// <summary>
        /// Constant 404, sent with every request so the manager can tell this module's tasks apart.
        /// </summary>
        public ushort ModuleType
        {
            get
            {
                return 404;
            }
        }

        /// <summary>
        /// Forwards the exception and error code unchanged to the receiver and returns true on both
        /// paths.
        /// </summary>
        private bool UpdateSessionIDComplete(TMy_Exception except, ErrorCode errorCode)
        {
            if ((errorCode != ErrorCode.OK) || (except != null))
            {
                _dataReceive.OnUpdateSessionIDPIKA16(except, errorCode);
                return true;
            }
            _dataReceive.OnUpdateSessionIDPIKA16(except, errorCode);
            return true;
        }

        private bool WriteConfigComplete(TMy_Exception except, ErrorCode errorCode, TkClientTask task)
        {
            // The call counts as failed on a transport error code, an exception, a missing result
            // array, or a first result entry whose kernel or module status is not OK.
            if ((errorCode != ErrorCode.OK) || (except != null) ||
                (task.DescSyncResult == null) ||
                (task.DescSyncResult.Length > 0 && (task.DescSyncResult[0].KernelResult != ErrorCode.OK || task.DescSyncResult[0].ModuleResult != ErrorCode.OK)))
            {
                // When the failure comes only from the result array, the code is changed to Fail
                // so the receiver never sees OK for a failed sync; the reported count is 0.
                if (except == null && errorCode == ErrorCode.OK)
                {
                    errorCode = ErrorCode.Fail;
                }
                _dataReceive.OnWriteConfigPIKA16(except, errorCode, 0);
                return true;
            }

            // Counts result entries whose operation is Initialization. Three entries with two of
            // them Initialization report 2; an empty result array passes the checks above and
            // reports 0.
            int nCount = 0;
            for (int i = 0; i < task.DescSyncResult.Length; i++)
            {
                if (task.DescSyncResult[i].Operation == SychronizeDescriptionOperation2.Initialization)
	            {
		            nCount++;
	            }
            }

            _dataReceive.OnWriteConfigPIKA16(except, errorCode, nCount);
            return true;
        }

        private bool PollStatePIKA16Complete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            // On error the receiver still gets a default state object rather than null, with a
            // null timestamp.
            StatePIKA16 statePIKA16 = new StatePIKA16();
            if ((errorCode != ErrorCode.OK) || (except != null))
            {
                _dataReceive.OnPollStatePIKA16(except, errorCode, null, statePIKA16);
                return true;
            }

            DateTime? dateTime = null;
            // A reply that does not decode is reported as ModuleUnknownCommand and returns false,
            // while the error path above returns true.
            if (!_clientCommand.DecodePollStatePIKA16(data, out dateTime, out statePIKA16))
            {
                _dataReceive.OnPollStatePIKA16(except, ErrorCode.ModuleUnknownCommand, null, statePIKA16);
                return false;
            }
            _dataReceive.OnPollStatePIKA16(except, errorCode, dateTime, statePIKA16);
            return true;
        }

        private bool ReadConfigComplete(TMy_Exception except, ErrorCode errorCode, byte[] data)
        {
            if ((errorCode != ErrorCode.OK) || (except != null))
            {
                _dataReceive.OnReadConfigPIKA16(except, errorCode, null);
                return true;
            }

            // Starts from default parameters, so an empty reply reports the default device list
            // instead of failing.
            XmlAppParams appParams = new XmlAppParams();
            if (DataUtils.Length(data) > 0)
            {
                try
                {
                    MemoryStream stream = new MemoryStream(data);
                    XmlReader reader = XmlReader.Create(stream);
                    XmlSerializer xml = new XmlSerializer(appParams.GetType());
                    object obj = xml.Deserialize(reader);
                    // If the deserialized object has another type, the defaults stay in place.
                    if (obj is XmlAppParams)
                    {
                        appParams = obj as XmlAppParams;
                    }
                }
                catch
                {
                    // Any exception while parsing or deserializing is reported as
                    // ModuleUnknownCommand with no device list, and the method returns false.
                    _dataReceive.OnReadConfigPIKA16(except, ErrorCode.ModuleUnknownCommand, null);
                    return false;
                }
            }
            _dataReceive.OnReadConfigPIKA16(except, errorCode, appParams.DevicesParams.ToArray());
            return true;
        }

        private bool DisconnectComplete(TkClientTask task)
        {
            _dataReceive.OnDisconnected(task.TaskExc);
            return true;
        }

        private bool ConnectComplete(TkClientTask task)
        {
            // Without a connect result the receiver gets protocol version 0 and null info,
            // together with whatever exception the task holds.
            TkClientTask.ConnectSuccessResult connectSuccessResult = task.ConnetResult;
            if (connectSuccessResult != null)
            {
                _dataReceive.OnConnected(task.TaskExc, connectSuccessResult.protocolVersion, connectSuccessResult.Info);
            }
            else
            {
                _dataReceive.OnConnected(task.TaskExc, 0, null);
            }
            return true;
        }
    }
}
