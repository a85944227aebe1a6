/*
 * Connects the Discovery module to a TK16 manager. Outgoing requests are wrapped in TkClientTask
 * objects, tagged with a TaskType and handed to the manager under ModuleType, and results come
 * back through the two I_TK16ClientModule callbacks. Finished tasks are routed by their tag to a
 * matching Complete handler, while data pushed by the server is routed by its first byte, read as
 * a CommandServer. Every handler ends with one IDiscoveryReceive call, and a payload that fails to
 * decode is reported as ErrorCode.ModuleUnknownCommand with default values. A single ClientCommand
 * instance builds all outgoing payloads and decodes all incoming ones, and its public methods lock
 * around its shared buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Quarerio.Energy.TkClient;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Protocols.TK16L;
using Quarerio.DM.Discovery.Protocol;
using System.IO;
using System.Xml;


namespace Quarerio.DM.Discovery.TkClientModule
{
    public class TKClientDiscovery : I_TK16ClientModule, IDisposable
    {
        readonly I_TK16Manager _manager;
        readonly IDiscoveryReceive _dataReceive;
        /// <summary>
        /// Used both by the request builders and by every decode path; because each public
        /// ClientCommand method locks on the instance, builds and decodes from different threads
        /// take turns on its single 100-byte buffer.
        /// </summary>
        readonly Protocol.ClientCommand _clientCommand = new Protocol.ClientCommand();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="manager">Утилита для работы с сервером</param>
        /// <param name="dataReceive">Приемник данных из модуля Discovery</param>
        public TKClientDiscovery(I_TK16Manager manager, IDiscoveryReceive dataReceive)
        {
            _manager = manager;
            _dataReceive = dataReceive;

            // Registration is the last constructor step, after both fields are assigned, so any
            // callback routed here finds _manager and _dataReceive set.
            _manager.ATTACH_MODULE(this);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Undoes the constructor's registration; the manager itself is not disposed here.
            _manager.DEATTACH_MODULE(this);
        }

        #endregion

        ////=================================== ACTION ==================================

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="serverName">Имя сервера</param>
        public bool Connect(string serverName, string password)
        {
            // A null or empty server name fails before any task is created, so the manager is not
            // called and no OnConnected follows.
            if (string.IsNullOrEmpty(serverName)) { return false; }

            // OnModuleTaskComplete later reads this tag to route the finished task to
            // ConnectComplete.
            TkClientTask task = new TkClientTask() { ClientTag = TaskType.Connect };

            return _manager.Connect(task, password, serverName, ModuleType);
        }

        /// <summary>  Disconnect </summary>
        public bool Disconnect()
        {
            TkClientTask task = new TkClientTask() { ClientTag = TaskType.Disconnect };

            return _manager.Disconnect(task, ModuleType);
        }

        /// <summary>
        /// Reflects the manager's connection state; this class keeps no connection state of its
        /// own.
        /// </summary>
        public bool Connected { get { return _manager.Connected; } }

        /// <summary>
        /// Считать настройки модуля
        /// </summary>
        public bool ReadConfig(ushort maxPorsionSize)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.ReadConfig;
            // maxPorsionSize goes to the manager unchanged; the answer arrives as XML in
            // task.InData and is parsed by ReadConfigComplete.
            return _manager.GetModuleDescription(task, maxPorsionSize, ModuleType);
        }

        /// <summary>
        /// Writing is done as a settings synchronization rather than a plain command: the payload
        /// travels as InitializeData of a description block, and the answer returns in
        /// DescSyncResult.
        /// </summary>
        public bool WriteConfig(DeviceParams deviceParams)
        {
            List<SynchronizeDescriptionBlock2> commands = new List<SynchronizeDescriptionBlock2>();
            SynchronizeDescriptionBlock2 command;

            // CommandInit lays out the command byte, discovery type, server TCP port and SendState
            // flag, client IP string, client port and flag, then a two-byte TK count followed by
            // each TK's IP address and port; two-byte values go low byte first, so two TKs give a
            // count of 2 followed by two address-port pairs.
            command = new SynchronizeDescriptionBlock2()
            {
                DeviceID = DataUtils.StringToData(deviceParams.DeviceID),
                InitializeData = _clientCommand.CommandInit(deviceParams.DiscoveryType, deviceParams.ServerParams, deviceParams.ClientParams, deviceParams.TKStaticList),
                ModuleType = ModuleType
            };
            // Exactly one block is sent, which is why WriteConfigComplete inspects only
            // DescSyncResult[0].
            commands.Add(command);

            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.WriteConfig;
            return _manager.SyncDescription(task, commands.ToArray(), ModuleType);
        }

        public bool UpdateSessionID(string sessionID)
        {
            TkClientTask task = new TkClientTask();
            task.ClientTag = TaskType.UpdateSessionID;
            // The completion is routed to UpdateSessionIDComplete, which passes the task's
            // exception and error code on unchanged.
            return _manager.SetSessionId(task, sessionID, ModuleType);
        }
    
        /// <summary>
        /// Запросить список ТК
        /// </summary>
        public bool ReadTKList(string deviceID)
        {
            // OnModuleTaskComplete has no branch for this tag; the TK list itself is decoded only
            // when a CommandServer.ReadTKList message reaches OnModuleDataReceived.
            TkClientTask task = new TkClientTask()
            {
                ClientTag = TaskType.ReadTKList,
                DeviceID = DataUtils.StringToData(deviceID),
                OutData = _clientCommand.CommandReadTKList()
            };
            return _manager.SendCommandAsync(task, ModuleType);
        }


        /// <summary>
        /// Отправить данные в ТК
        /// </summary>
        /// <param name="serialNumber">Уникальный номер ТК</param>
        /// <param name="data">Данные, отправляемы на ТК. Формат не определен.</param>
        public bool DataTK(string deviceID, string serialNumber, byte[] data)
        {
            // The payload is the DataTK command byte, the serial number as a string, a two-byte
            // length written low byte first, and then that many data bytes.
            TkClientTask task = new TkClientTask()
            {
                ClientTag = TaskType.ReadTKList,
                DeviceID = DataUtils.StringToData(deviceID),
                OutData = _clientCommand.CommandDataTK(serialNumber, data)
            };
            return _manager.SendCommandAsync(task, ModuleType);
        }


        ////=================================== OnXXX ==================================



        bool I_TK16ClientModule.OnModuleTaskComplete(TkClientTask task)
        {
            // The check keeps TkClientTaskToStr from formatting the task when this trace level is
            // off.
            if (BelrilixDiagnose.IsTrace(TraceLevel.DataTransmit))
            {
                BelrilixDiagnose.WriteLine(TraceLevel.DataTransmit, "TKClientDiscovery.OnModuleTaskComplete, Task=({0})", TkClientTaskToStr(task));
            }

            TaskType taskType = TaskType.None;
            bool res = false;

            // A null task or a tag that is not a TaskType leaves taskType at None and res false,
            // so no handler runs and the handlers below never receive a null task.
            if ((task != null) && (task.ClientTag is TaskType))
            {
                taskType = (TaskType)task.ClientTag;
                res = true;
            }

            // Tags with no branch here (None, ReadTKList, DataTK) fall through, and for them res
            // stays true because the tag was a TaskType.
            if (taskType == TaskType.Connect)
            {
                res = ConnectComplete(task);
            }
            else if (taskType == TaskType.Disconnect)
            {
                res = DisconnectComplete(task);
            }
            else if (taskType == TaskType.ReadConfig)
            {   
                res = ReadConfigComplete(task);
            }
            else if (taskType == TaskType.WriteConfig)
            { 
                res = WriteConfigComplete(task);
            }
            else if (taskType == TaskType.UpdateSessionID)
            {
                res = UpdateSessionIDComplete(task);
            }
            if (BelrilixDiagnose.IsTrace(TraceLevel.DataTransmit))
            {
                BelrilixDiagnose.WriteLine(TraceLevel.DataTransmit, "TKClientDiscovery.OnModuleTaskComplete - OK, Result={0}", res);
            }
            return res;
        }


        /// <summary> Обработка данных, поступивших от модуля </summary>
        void I_TK16ClientModule.OnModuleDataReceived(ModuleData[] commands)
        {
            if (BelrilixDiagnose.IsTrace(TraceLevel.DataTransmit))
            {
                BelrilixDiagnose.WriteLine(TraceLevel.DataTransmit, "TKClientDiscovery.OnModuleDataReceived, Commands=({0})", DataUtils.ObjectArrayToStr(commands, ModuleDataToStr));
            }

            // A null batch returns early, so the closing trace line is not written either.
            if (commands == null) return;

            foreach (ModuleData command in commands)
            {
                CommandServer commanServer;
                // DecodeCommand reads only the first byte; if that read fails the item is skipped,
                // and values without a branch below are dropped silently. Each handler then
                // decodes the whole payload again and checks that byte a second time.
                if (_clientCommand.DecodeCommand(command.Data, out commanServer))
                {
                    if (commanServer == CommandServer.StateDiscoveryServer)
                    {
                        StateDiscoveryServerComplete(command);
                    }
                    else if (commanServer == CommandServer.StateDiscoveryClient)
                    {
                        StateDiscoveryClientComplete(command);
                    }
                    else if (commanServer == CommandServer.ReadTKList)
                    {
                        ReadTKListComplete(command);
                    }
                    else if (commanServer == CommandServer.StateTK)
                    {
                        StateTKComplete(command);
                    }
                    else if (commanServer == CommandServer.DataTK)
                    {
                        DataTKComplete(command);
                    }
                }
            }

            if (BelrilixDiagnose.IsTrace(TraceLevel.DataTransmit))
            {
                BelrilixDiagnose.WriteLine(TraceLevel.DataTransmit, "TKClientDiscovery.OnModuleDataReceived - OK");
            }
        }

        /// <summary>
        /// Тип модуля
        /// </summary>
        public ushort ModuleType { get { return 100; } }

         
        ////=================================== PRIVATE ==================================

        /// <summary>
        /// Строковое представление задачи для трассировки
        /// </summary>
        private string TkClientTaskToStr(TkClientTask task)
        {
            if (task == null) return string.Empty;
            return string.Format("ClientTag={0}, DeviceID={1}, InData=({2})", DataUtils.EnumToStr(task.ClientTag as Enum), DataUtils.DataToString(task.DeviceID), DataUtils.DataToStr(task.InData));
        }

        /// <summary>
        /// Строковое представление данных модуля для трассировки
        /// </summary>
        private string ModuleDataToStr(ModuleData moduleData)
        {
            return string.Format("DeviceID={0}, Data=({1})", DataUtils.DataToString(moduleData.DeviceID), DataUtils.DataToStr(moduleData.Data));
        }


        /// <summary>
        /// Тип задачи
        /// </summary>
        public enum TaskType
        {
            /// <summary>Нет</summary>
            None,
            /// <summary>Установить соединение</summary>
            Connect,
            /// <summary>Разорвать соединение</summary>
            Disconnect,
            /// <summary>Считать конфигурацию</summary>
            ReadConfig,
            /// <summary>Записать конфигурацию</summary>
            WriteConfig,
            /// <summary>Установить идентификатор сессии</summary>
            UpdateSessionID,
            /// <summary>Читать список ТК</summary>
            ReadTKList,
            /// <summary>Отправить данные в ТК</summary>
            DataTK
        }


        /// <summary> Команда является инерционной относительно Disconnect. Отпавить сигнал об окончании обработки </summary>
        private bool UpdateSessionIDComplete(TkClientTask task)
        {
            // Success and failure produce the same call with the task's own exception and error
            // code, and the method always returns true.
            if ((task.ErrCode != ErrorCode.OK) || (task.TaskExc != null))
            {
                _dataReceive.OnUpdateSessionID(task.TaskExc, task.ErrCode);
                return true;
            }

            _dataReceive.OnUpdateSessionID(task.TaskExc, task.ErrCode);
            return true;
        }


        /// <summary>
        /// DataTK
        /// </summary>
        private void DataTKComplete(ModuleData moduleData)
        {
            // The device ID is converted before decoding, so even a failed decode reports which
            // device sent the message.
            string deviceID = DataUtils.DataToString(moduleData.DeviceID);

            DateTime dateTime;
            string serialNumber;
            LinkState linkState;
            byte[] data;
            // After the command byte come a time stamp, the serial number, a one-byte LinkState, a
            // two-byte length and that many data bytes; if any step fails, every decoded field is
            // discarded in favour of defaults.
            if (!_clientCommand.DecodeDataTK(moduleData.Data, out dateTime, out serialNumber, out linkState, out data))
            {
                _dataReceive.OnDataTK(null, ErrorCode.ModuleUnknownCommand, deviceID, default(DateTime), null, LinkState.None, null);
                return;
            }

            _dataReceive.OnDataTK(null, ErrorCode.OK, deviceID, dateTime, serialNumber, linkState, data);
        }

        /// <summary>
        /// StateTK
        /// </summary>
        private void StateTKComplete(ModuleData moduleData)
        {
            string deviceID = DataUtils.DataToString(moduleData.DeviceID);

            DateTime dateTime;
            string ipAddress;
            string serialNumber;
            LinkState linkState;
            // On failure the IP address and serial number are reported as null, not as the empty
            // strings the decoder had set.
            if (!_clientCommand.DecodeStateTK(moduleData.Data, out dateTime, out ipAddress, out serialNumber, out linkState))
            {
                _dataReceive.OnStateTK(null, ErrorCode.ModuleUnknownCommand, deviceID, default(DateTime), null, null, LinkState.None);
                return;
            }

            _dataReceive.OnStateTK(null, ErrorCode.OK, deviceID, dateTime, ipAddress, serialNumber, linkState);
        }

        /// <summary>
        /// ReadTKList
        /// </summary>
        private void ReadTKListComplete(ModuleData moduleData)
        {
            string deviceID = DataUtils.DataToString(moduleData.DeviceID);

            DateTime dateTime;
            TKState[] tkList;
            // Each entry holds an IP address, serial number, LinkState and two optional time
            // stamps behind a two-byte count, so a count of 3 needs three complete entries, or the
            // whole list is reported as null.
            if (!_clientCommand.DecodeReadTKList(moduleData.Data, out dateTime, out tkList))
            {
                _dataReceive.OnReadTKList(null, ErrorCode.ModuleUnknownCommand, deviceID, default(DateTime), null);
                return;
            }

            _dataReceive.OnReadTKList(null, ErrorCode.OK, deviceID, dateTime, tkList);
        }

        /// <summary>
        /// StateDiscoveryClient
        /// </summary>
        private void StateDiscoveryClientComplete(ModuleData moduleData)
        {
            string deviceID = DataUtils.DataToString(moduleData.DeviceID);

            DateTime dateTime;
            LinkState linkState;
            // After the command byte the decoder expects a time stamp and then a one-byte
            // LinkState.
            if (!_clientCommand.DecodeStateDiscoveryClient(moduleData.Data, out dateTime, out linkState))
            {
                _dataReceive.OnStateDiscoveryClient(null, ErrorCode.ModuleUnknownCommand, deviceID, default(DateTime), LinkState.None);
                return;
            }

            _dataReceive.OnStateDiscoveryClient(null, ErrorCode.OK, deviceID, dateTime, linkState);
        }

        /// <summary>
        /// StateDiscoveryServer
        /// </summary>
        private void StateDiscoveryServerComplete(ModuleData moduleData)
        {
            string deviceID = DataUtils.DataToString(moduleData.DeviceID);

            DateTime dateTime;
            LinkState linkState;
            // A time stamp that decodes to no value yields DateTime's default instead of a
            // failure, so a default dateTime alone does not signal a decode error.
            if (!_clientCommand.DecodeStateDiscoveryServer(moduleData.Data, out dateTime, out linkState))
            {
                _dataReceive.OnStateDiscoveryServer(null, ErrorCode.ModuleUnknownCommand, deviceID, default(DateTime), LinkState.None);
                return;
            }

            _dataReceive.OnStateDiscoveryServer(null, ErrorCode.OK, deviceID, dateTime, linkState);
        }
     
 
        /// <summary>
        /// Обработка ответов на запрос записи конфигурации на сервер
        /// </summary> 
        private bool WriteConfigComplete(TkClientTask task)
        {
            // Counts as a failure on an error code, an exception, a null or empty DescSyncResult, or a
            // kernel or module error in the first block. Each of these is reported as
            // InitResult.Fail with the task's own error values.
            if ((task.ErrCode != ErrorCode.OK) || (task.TaskExc != null) ||
                (task.DescSyncResult == null) ||    //модуль не использует синхронизацию блока настроек
                (task.DescSyncResult.Length == 0) ||
                (task.DescSyncResult.Length > 0 && (task.DescSyncResult[0].KernelResult != ErrorCode.OK || task.DescSyncResult[0].ModuleResult != ErrorCode.OK)))
            {
                _dataReceive.OnWriteConfig(task.TaskExc, task.ErrCode, InitResult.Fail);
                return true;
            }

            // Reached only when the task and the first block are both OK; the first byte of that
            // block's AdditionalData is the server's InitResult.
            InitResult result;
            if (!_clientCommand.DecodeInit(task.DescSyncResult[0].AdditionalData, out result))
            {
                // This path reports a null exception and returns false, whereas the error path
                // above returns true.
                _dataReceive.OnWriteConfig(null, ErrorCode.ModuleUnknownCommand, InitResult.Fail);
                return false;
            }

            // At this point ErrCode is OK and TaskExc is null, so only result carries information.
            _dataReceive.OnWriteConfig(task.TaskExc, task.ErrCode, result);
            return true;
        }


        /// <summary>
        /// Обработка ответов на запрос чтения конфигурации с сервера
        /// </summary> 
        private bool ReadConfigComplete(TkClientTask task)
        {
            //XML-сериализация блоков настроек
            if ((task.ErrCode != ErrorCode.OK) || (task.TaskExc != null))
            {
                // Errors are reported with null DeviceParams and still count as handled.
                _dataReceive.OnReadConfig(task.TaskExc, task.ErrCode, null);
                return true;
            }

            // The default object is kept when InData is empty or deserializes to another type, so
            // the receiver then gets a freshly constructed DeviceParams rather than null.
            XmlAppParams setup = new XmlAppParams();
            if (DataUtils.Length(task.InData) > 0)
            {
                try
                {
                    // InData is parsed as an XML document of XmlAppParams; any exception while
                    // reading or deserializing is reported as ModuleUnknownCommand, and the method
                    // returns false.
                    MemoryStream mem = new MemoryStream(task.InData);
                    XmlReader reder = System.Xml.XmlReader.Create(mem);
                    XmlSerializer deSer = new XmlSerializer(setup.GetType());
                    object obj = deSer.Deserialize(reder);
                    if (obj is XmlAppParams) setup = obj as XmlAppParams;
                }
                catch
                {
                    _dataReceive.OnReadConfig(null, ErrorCode.ModuleUnknownCommand, null);
                    return false;
                }
            }

            // Only the DeviceParams part of the parsed settings is passed on; TraceFile and
            // TraceCache are not used here.
            _dataReceive.OnReadConfig(task.TaskExc, task.ErrCode, setup.DeviceParams);

            return true;
        }

        /// <summary>
        /// полное завершение отключения модуля от контролера TK16L,
        /// сервер закрыл входящий TCP-порт, контроллер закрыл порт на стороне канала COM, 
        /// далее дополнительных обменов между контролером и модулем не будет.
        /// Модуль не должен пытаться читать или писать на COM - ошибка.
        /// </summary>
        private bool DisconnectComplete(TkClientTask task)
        {
            // The disconnect is reported whatever the task's error code; only its exception is
            // passed on.
            _dataReceive.OnDisconnected(task.TaskExc);
            return true;
        }

        /// <summary>
        /// Результат установления соединения
        /// </summary>
        private bool ConnectComplete(TkClientTask task)
        {
            // Without a ConnetResult the receiver gets protocol version 0 and null info, together
            // with the task's exception.
            TkClientTask.ConnectSuccessResult cresult = task.ConnetResult;
            if (cresult != null)
                _dataReceive.OnConnected(task.TaskExc, cresult.protocolVersion, cresult.Info);
            else
                _dataReceive.OnConnected(task.TaskExc, 0, null);

            return true;
        }

    }
}
