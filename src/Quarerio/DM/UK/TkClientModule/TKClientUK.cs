namespace Quarerio.DM.UK.TkClientModule
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using Quarerio.Common.Shared;
    using Quarerio.Energy.TkClient;
    using Quarerio.Public;
    using Quarerio.Public.Exceptions;
    using Quarerio.Protocols.TK16L;
    using TkClientTask =Quarerio.Energy.TkClient.TkClientTask ;
    /// <summary>
    /// Class contain all client command.
    /// </summary>
    public class TKClientUK : I_TK16ClientModule, IDisposable
    {
        /// <summary>
        /// Indicate task type.
        /// </summary>
        public enum TaskType
        {
            None = 0,
            Connect = 1,
            Disconnect = 2,
            PollStateUK = 3,
            ReadConfig = 4,
            WriteConfig = 5,
            UpdateSessionID = 6,
            PollResourceTK = 7,
            SetTuMask = 8,
            SetTitValueMask = 9,
            SetTime=10,
            ControlTU=11,
            ReadCpuId = 12
        }
        private I_TK16Manager _manager;
        private IUKReceive _dataReceive;
        /// <summary>
        /// Contain all command for decoding.
        /// </summary>
        private Quarerio.DM.UK.ClientCommand _clientCommand = new Quarerio.DM.UK.ClientCommand();
        /// <summary>
        ///  Class constructor.
        /// </summary>
        public TKClientUK(I_TK16Manager manager, IUKReceive dataReceive)
        {
            // save objest
            _manager = manager;
            _dataReceive = dataReceive;
            // attach module TK_16L
            _manager.ATTACH_MODULE(this);
        }
        /// <summary>
        /// Calls DEATTACH_CLIENT_MODULE
        /// </summary>
        public void Dispose()
        {
            // Deattach module UK16
            _manager.DEATTACH_MODULE(this);
        }
        /// <summary>
        /// Connect TK_16L.
        /// </summary>
        /// <param name="serverName">Server name.</param>
        /// <param name="password">Password.</param>
        public bool Connect(String serverName, string password)
        {
            // An empty or null server name fails here without contacting the manager, so no
            // Connect completion follows.
            if ((serverName == null) || (serverName == string.Empty))
            {
                return false;
            }
            return _manager.Connect(new TkClientTask() { ClientTag = TaskType.Connect },
                password, serverName, ModuleType);
        }
        /// <summary>
        /// Disconnict TK_16L.
        /// </summary>
        public bool Disconnect()
        {
            return _manager.Disconnect(
                new TkClientTask() { ClientTag = TaskType.Disconnect },
                ModuleType);
        }
        /// <summary>
        /// Get connect state
        /// </summary>
        public bool Connected
        {
            get { return _manager.Connected; }
        }
        /// <summary>
        /// Read UK module config.
        /// </summary>
        public bool ReadConfig(ushort maxPorsionSize)
        {
            // Without a progress callback, the caller learns the outcome only from OnReadConfigUK.
            return ReadConfig(maxPorsionSize, null);
        }
        /// <summary>
        /// Read UK module config.
        /// </summary>
        public bool ReadConfig(ushort maxPorsionSize, GetModuleDescProgressDelegate onProgress)
        {
            return _manager.GetModuleDescription(
                new TkClientTask()
                    {
                        ClientTag = TaskType.ReadConfig,
                        getModuleDescProgressDlgt = onProgress
                    },
                maxPorsionSize,
                ModuleType);
        }
        /// <summary>
        /// Write UK module config.
        /// </summary>
        /// <param name="deviceParams">Config UK</param>
        public bool WriteConfig(DeviceParams deviceParams)
        {
            // Exactly one block is sent, tagged with this module's type, so the result is read
            // from DescSyncResult[0] in WriteConfigComplete.
            var block = new System.Collections.Generic.List<SynchronizeDescriptionBlock2>();
            SynchronizeDescriptionBlock2 des = new SynchronizeDescriptionBlock2();
            des.DeviceID = DataUtils.StringToData(deviceParams.DeviceID);
            des.InitializeData = _clientCommand.CommandInit(deviceParams.ParamsTS, deviceParams.ParamsTIR, deviceParams.ParamsTU, deviceParams.ParamsTIT);
            des.ModuleType = ModuleType;
            block.Add(des);
            return _manager.SyncDescription(
                new TkClientTask()
                    {
                        ClientTag = TaskType.WriteConfig,
                    },
                block.ToArray(),
                ModuleType);
        }
        /// <summary>
        /// Poll status UK.
        /// </summary>
        public bool PollStateUK()
        {
            // Commands for the module itself carry an empty DeviceID.
            return _manager.SendCommand(
			new TkClientTask()
			{
				ClientTag=TaskType.PollStateUK,
                DeviceID = new Byte[] { },
                OutData = _clientCommand.CommandPollStateUK()
			},
            ModuleType);
        }
        /// <summary>
        /// Update sesion ID
        /// </summary>
        /// <param name="sessionID">Session ID</param>
        public bool UpdateSessionID(string sessionID)
        {
            return _manager.SetSessionId(
                new TkClientTask()
                {
                    ClientTag= TaskType.UpdateSessionID,
                },
            sessionID,
            ModuleType);
        }
        /// <summary>
        /// Poll resource UK.
        /// </summary>
        public bool PollResourceTK()
        {
            // Data transfer is started before the poll is sent; it is stopped in
            // OnModuleDataReceived only after a ResourceTK reply decodes.
            _manager.StartDataTransfer(ModuleType);
            return _manager.SendCommand(
			new TkClientTask()
			{
				ClientTag=TaskType.PollResourceTK,
                DeviceID = new Byte[] { },
                OutData = _clientCommand.CommandPollResourceTK()
			},
            ModuleType);
        }
        /// <summary>
        /// Set TU mask
        /// </summary>
        /// <param name="mask">Mask</param>
        public bool SetTUMask(UInt32 mask)
        {
            return _manager.SendCommand(
			new TkClientTask()
			{
                ClientTag = TaskType.SetTuMask,
                DeviceID = new Byte[] { },
                OutData = _clientCommand.CommandSetTUMask(mask)
			},
            ModuleType);
        }
        /// <summary>
        /// Read CPU ID
        /// </summary>
        /// <returns>True - OK. False - False</returns>
        public bool ReadCpuId()
        {
            return _manager.SendCommand(
                new TkClientTask()
                {
                    ClientTag = TaskType.ReadCpuId,
                    DeviceID = new Byte[] { },
                    OutData = _clientCommand.CommandReadCpuId()
                },
            ModuleType);
        }
        /// <summary>
        /// Set TIT value
        /// </summary>
        /// <param name="adcValue">ADC value</param>
        /// <param name="adcMask">ADC mask</param>
        /// <returns>True - OK. False - Fail</returns>
        public bool SetTITValueMask(UInt16 adcValue, UInt16 adcMask)
        {
            return _manager.SendCommand(
			new TkClientTask()
			{
                ClientTag = TaskType.SetTitValueMask,
                DeviceID = new Byte[] { },
                OutData = _clientCommand.CommandSetTITValueMask(adcValue, adcMask)
			},
            ModuleType);
        }
        /// <summary>
        /// Switching TU procedure
        /// </summary>
        /// <param name="number">TU index</param>
        /// <param name="flagControlTU">LS | HOLD</param>
        /// <param name="holdTimeOn">Hold time TU if LS(ON)</param>
        /// <param name="holdTimeOff">Hold time TU if LS(OFF)</param>
        /// <returns>True - OK. False - Fail</returns>
        public bool ControlTU(Byte number, FlagControlTU flagControlTU, UInt16 holdTimeOn, UInt16 holdTimeOff)
        {
            // As in PollResourceTK, data transfer is started before the switching command is sent.
            _manager.StartDataTransfer(ModuleType);

            return _manager.SendCommand(
			new TkClientTask()
			{
                ClientTag = TaskType.ControlTU,
                DeviceID = new Byte[] { },
                OutData = _clientCommand.CommandControlTU(number, flagControlTU, holdTimeOn, holdTimeOff)
			},
            ModuleType);
        }
        /// <summary>
        /// Set date and time
        /// </summary>
        public bool SetTime(UInt32 maxDeviationS, UInt32 minDeviationMs, UInt16 maxDelayMs, string setTimePswd)
        {
            return _manager.SetTime(new TkClientTask()
            {
                ClientTag = TaskType.SetTime,
            },
            maxDeviationS,
            minDeviationMs,
            maxDelayMs,
            setTimePswd,
            ModuleType);
        }
        /// <summary>
        /// Complete task event handler.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public Boolean OnModuleTaskComplete(TkClientTask task)
        {
            // Tags that are not a TaskType come from another module and are left unhandled
            // (false).
            if ((task == null) || !(task.ClientTag is TaskType))
            {
                return false;
            }
            var taskType = (TaskType)task.ClientTag;
            if (taskType == TaskType.Connect)
            {
                return ConnectComplete(task);
            }
            if (taskType == TaskType.Disconnect)
            {
                return DisconnectComplete(task);
            }
            if (taskType == TaskType.PollStateUK) 
            {
                return PollStateUKComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            if (taskType == TaskType.ReadConfig)
            {
                return ReadConfigComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            if (taskType == TaskType.WriteConfig)
            {
                return WriteConfigComplete(task.TaskExc, task.ErrCode, task);
            }
            if (taskType == TaskType.UpdateSessionID)
            {
                return UpdateSessionIDComplete(task.TaskExc, task.ErrCode);
            }
            // Task success only means the poll was sent; the resource data arrives later as a
            // ResourceTK packet in OnModuleDataReceived. Only a failure is reported from here,
            // with all counts set to zero, and that path reaches the final return false.
            if (taskType == TaskType.PollResourceTK)
            {
                if (task.TaskExc != null ||
                    task.ErrCode != ErrorCode.OK)
                {
                    PollResourceTKComplete(task.TaskExc, task.ErrCode, 0, 0, 0, 0, 0);
                }
                else
                {
                    return true;
                }
            }
            else if (taskType == TaskType.SetTuMask)
            {
                return SetTuMaskComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            else if (taskType == TaskType.SetTitValueMask)
            {
                return SetTitValueMaskComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            else if (taskType == TaskType.SetTime)
            {
                return SetTimeComplete(task.TaskExc, task.ErrCode, task.DtSetResult);
            }
            else if (taskType == TaskType.ControlTU)
            {
                if (task.TaskExc != null ||
                    task.ErrCode != ErrorCode.OK)
                {
                    ControlTUComplete(task.TaskExc, task.ErrCode, null, CompleteCodeControlTU.OK);
                }
                else
                {
                    return true;
                }
            }
            else if (taskType == TaskType.ReadCpuId)
            {
                return ReadCpuIdComplete(task.TaskExc, task.ErrCode, task.InData);
            }
            return false;
        }
        /// <summary>
        /// Module data received event handler.
        /// </summary>
        /// <param name="Commands">Received data</param>
        public void OnModuleDataReceived(ModuleData[] Commands)
        {
            if (Commands == null)
            {
                return;
            }
            // Each packet starts with a one-byte server command code; packets whose first byte
            // cannot be read, or whose code is not listed below, are skipped.
            for (int i = 0; i < Commands.Length; i++)
            {
                Byte command = 0;
                int index = 0;
                if (DataUtils.DataToByte(Commands[i].Data, ref index, out command))
                {
                    switch ((CommandServer)command)
                    {
                        // Responce on ControlTU - OK
                        case CommandServer.ControlTU:
                            // A bare acknowledgement carries no server time, so the local UTC time
                            // is reported instead.
                            ControlTUComplete(null, ErrorCode.OK, DataUtils.DateTimeUtcNow, CompleteCodeControlTU.OK);
                            break;
                        // Возвращает результат о завершении процедурs переключения ТУ
                        case CommandServer.CompleteControlTU:
                            {
                                DateTime? dt;
                                CompleteCodeControlTU completeCodeUk;
                                // A packet that does not decode is dropped without notifying the
                                // listener.
                                if (_clientCommand.DecodeCompleteControlTU(Commands[i].Data, out dt, out completeCodeUk))
                                {
                                    ControlTUComplete(null, ErrorCode.OK, dt, completeCodeUk);
                                }
                            }
                            break;
                        // Responce on PollResourcetK.
                        case CommandServer.ResourceTK:
                            {
                                Byte version = 0;
                                Byte modifacation = 0;
                                Byte countTs = 0;
                                Byte countTit = 0;
                                Byte countTu = 0;
                                if ((_clientCommand.DecodeResourceTK(
                                        Commands[i].Data,
                                        out version,
                                        out modifacation,
                                        out countTs,
                                        out countTit,
                                        out countTu)))
                                {
                                    // Response is OK.
                                    PollResourceTKComplete(
                                        null,
                                        ErrorCode.OK,
                                        version,
                                        modifacation,
                                        countTs,
                                        countTit,
                                        countTu);

                                    // Transfer is stopped only after a reply that decodes, so a
                                    // malformed packet leaves it running.
                                    _manager.StopDataTransfer();
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Constant. The same value goes with every manager call and is written into the
        /// WriteConfig block.
        /// </summary>
        public ushort ModuleType
        {
            get { return 37; }
        }

        /// <summary>
        /// Notify about PollResourceTK responce.
        /// </summary>
        /// <param name="except">Exception</param>
        /// <param name="errorCode">Error code</param>
        /// <param name="version">Version firmware</param>
        /// <param name="modification">Modification firmware</param>
        /// <param name="countTS">Count TS</param>
        /// <param name="countTIT">Oount TIT</param>
        /// <param name="countTU">Count TU</param>
        private void PollResourceTKComplete(TMy_Exception except, ErrorCode errorCode, Byte version, Byte modification, Byte countTS, Byte countTIT, Byte countTU)
        {
            _dataReceive.OnPollResourceTKUK(except, errorCode, version, modification,
                                             countTS, countTIT, countTU);
        }
        /// <summary>
        /// Notify about UpdateSessionID responce.
        /// </summary>
        /// <param name="except">Exception</param>
        /// <param name="errorCode">Error code</param>
        private Boolean UpdateSessionIDComplete(TMy_Exception except, ErrorCode errorCode)
        {
            // Both branches make the same call; the listener tells success from failure by except
            // and errorCode.
            if ((errorCode != ErrorCode.OK) ||
                (except != null))
            {
                // Notify user about error
                _dataReceive.OnUpdateSessionIDUK(except, errorCode);
                return true;
            }
            // Positive responce
            _dataReceive.OnUpdateSessionIDUK(except, errorCode);
            return true;
        }
        /// <summary>
        /// Notify about WriteConfig responce.
        /// </summary>
        /// <param name="except"></param>
        /// <param name="errorCode"></param>
        private bool WriteConfigComplete(TMy_Exception except, ErrorCode errorCode, TkClientTask task)
        {
            // Any transport error, missing sync result, or kernel or module rejection in the first
            // result is reported as InitResultCode.Fail.
            if ((errorCode != ErrorCode.OK ) ||
                (except != null) || 
                (task.DescSyncResult==null) ||
                ((task.DescSyncResult.Length>0) 
                &&((task.DescSyncResult[0].KernelResult != ErrorCode.OK)||
                    (task.DescSyncResult[0].ModuleResult != ErrorCode.OK))))
            {
                // Notify user about error
                _dataReceive.OnWriteConfigUK(except, errorCode, InitResultCode.Fail);
                return true;
            }
            InitResultCode initResultCode=InitResultCode.OK;
            // Module-level init code is taken from the first result's AdditionalData; undecodable
            // data is reported as ModuleUnknownCommand.
            if (!_clientCommand.DecodeInit(task.DescSyncResult[0].AdditionalData, out initResultCode))
            { //wrong data
                _dataReceive.OnWriteConfigUK(except, ErrorCode.ModuleUnknownCommand, InitResultCode.Fail);
                return false;
            }
           
            // Positive responce
            _dataReceive.OnWriteConfigUK(except, errorCode, initResultCode);
            return true;
        }
        private bool ReadConfigComplete(TMy_Exception except, ErrorCode errorCode, Byte[] data)
        {
            // Проверка на ОШИБКИ
            if ((errorCode != ErrorCode.OK) ||
                (except != null))
            {
                // Notify user about error
                _dataReceive.OnReadConfigUK(except, errorCode, null);
                return true;
            }
            // With no payload bytes, or with a payload that deserializes to another type, the
            // DeviceParams of a freshly constructed XmlAppParams are reported as success.
            XmlAppParams xmlAppParams = new XmlAppParams();
            if (DataUtils.Length(data) > 0)
            {
                // Any parse or deserialization exception becomes ModuleUnknownCommand with null
                // params, and the method returns false.
                try
                {
                    MemoryStream ms = new MemoryStream(data);
                    XmlReader reader = XmlReader.Create(ms);
                    XmlSerializer serializer = new XmlSerializer(xmlAppParams.GetType());
                    Object obj = serializer.Deserialize(reader);
                    if (obj is XmlAppParams)
                    {
                        xmlAppParams = obj as XmlAppParams;
                    }
                }
                catch
                {
                    // Notify user about error
                    _dataReceive.OnReadConfigUK(except, ErrorCode.ModuleUnknownCommand, null);
                    return false;
                }
            }
            // Responce is OK
            _dataReceive.OnReadConfigUK(except, errorCode, xmlAppParams.DeviceParams);
            return true;
        }
        /// <summary>
        /// Notify about PollStateUKComplete responce.
        /// </summary>
        /// <param name="except"></param>
        /// <param name="errorCode"></param>
        private bool PollStateUKComplete(TMy_Exception except, ErrorCode errorCode, Byte[] data)
        {
            // On error the listener receives a new, empty StateUK rather than null.
            StateUK stateUK = new StateUK();
            // Проверка на ошибки
            if ((errorCode != ErrorCode.OK) ||
                (except != null))
            {
                // Уведомление о ошибке
                _dataReceive.OnPollStateUK(except, errorCode, null, stateUK);
                return true;
            }
            // Decode
            DateTime? dt = null;
            if (!(_clientCommand.DecodePollStateUK(data, out dt, out stateUK)))
            {
                _dataReceive.OnPollStateUK(except, ErrorCode.ModuleUnknownCommand, null, stateUK);
                return false;
            }
            // Положительный ответ
            _dataReceive.OnPollStateUK(except, errorCode, dt, stateUK);
            return true;
        }
        /// <summary>
        /// Notify about disconnect responce.
        /// </summary>
        /// <param name="task"></param>
        private bool DisconnectComplete(TkClientTask task)
        {
            // Notify user about connection lost.
            _dataReceive.OnDisconnected(task.TaskExc);
            return true;
        }
        /// <summary>
        /// Notify about connect responce.
        /// </summary>
        private bool ConnectComplete(TkClientTask task)
        {
            // When the connect result is missing, protocol version 0 and null info are reported
            // alongside the task exception.
            var connectResult = task.ConnetResult;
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
        /// <summary>
        /// Напоминание о заврешении процедурs переключения ТУ
        /// </summary>
        /// <param name="except">Exception</param>
        /// <param name="errorCode">Error code</param>
        /// <param name="utcDt">UTC дата/время сервера, на котором устанавливается завершенный признак переключения ТУ</param>
        private void ControlTUComplete(TMy_Exception except, ErrorCode errorCode, DateTime? utcDt, CompleteCodeControlTU completeCodeUk)
        {
            _dataReceive.OnSetTuMask(except, errorCode, utcDt, completeCodeUk);
        }
        /// <summary>
        /// Notify about SetTuMask responce.
        /// </summary>
        /// <param name="except"></param>
        /// <param name="errorCode"></param>
        private bool SetTuMaskComplete(TMy_Exception except, ErrorCode errorCode, Byte[] data)
        {
            // Проверка на ошибки
            if ((errorCode != ErrorCode.OK) ||
                (except != null))
            {
                // Уведомление о ошибке
                _dataReceive.OnSetTuMask(except, errorCode, null, CompleteCodeControlTU.OK);
                return true;
            }
            // Decode
            DateTime? dt = null;
            CompleteCodeControlTU completeCodeUk;
            // The reply to SetTuMask is decoded in the same format as the CompleteControlTU
            // packet.
            if (!(_clientCommand.DecodeCompleteControlTU(data, out dt, out completeCodeUk)))
            {
                _dataReceive.OnSetTuMask(null, ErrorCode.ModuleUnknownCommand, null, CompleteCodeControlTU.OK);
                return false;
            }
            // Положительный ответ
            _dataReceive.OnSetTuMask(null, errorCode, dt, completeCodeUk);
            return true;
        }
        /// <summary>
        /// Notify about SetTitValueMask responce.
        /// </summary>
        /// <param name="except"></param>
        /// <param name="errorCode"></param>
        private bool SetTitValueMaskComplete(TMy_Exception except, ErrorCode errorCode, Byte[] data)
        {
            // Проверка на ошибки
            if ((errorCode != ErrorCode.OK) ||
                (except != null))
            {
                // Уведомление о ошибке
                _dataReceive.OnSetTitValueMask(except, errorCode, null, ESetTitValueErrorCode.OK);
                return true;
            }
            // Decode
            DateTime? dt = null;
            ESetTitValueErrorCode titValueErrorCode;
            if (!(_clientCommand.DecodeSetTITValueMask(data, out dt, out titValueErrorCode)))
            {
                _dataReceive.OnSetTitValueMask(null, ErrorCode.ModuleUnknownCommand, null, ESetTitValueErrorCode.OK);
                return false;
            }
            // Положительный ответ
            _dataReceive.OnSetTitValueMask(null, errorCode, dt, titValueErrorCode);
            return true;
        }
        private bool SetTimeComplete(TMy_Exception except, ErrorCode errorCode, TkClientTask.SetDateTimeSuccessResult setDtResult)
        {
            // A null result (for example after a failure) is reported as zero time and channel
            // delays.
            _dataReceive.OnSetTime(except, errorCode, setDtResult == null?0:setDtResult.TimeDelay, setDtResult == null?(ushort)0:setDtResult.ChannelDelay);
            return true;
        }

        private bool ReadCpuIdComplete(TMy_Exception except, ErrorCode errorCode, Byte[] data)
        {
            // Проверка на ошибки
            if ((errorCode != ErrorCode.OK) ||
                (except != null))
            {
                // Уведомление о ошибке
                _dataReceive.OnReadCpuId(except, errorCode, EReadCpuIdErrorCode.OK, null);
                return true;
            }
            // Decode
            EReadCpuIdErrorCode tmpErrorCode;
            string tmpCpuId;
            if (!(_clientCommand.DecodeReadCpuId(data, out tmpErrorCode, out tmpCpuId)))
            {
                _dataReceive.OnReadCpuId(null, ErrorCode.ModuleUnknownCommand, EReadCpuIdErrorCode.OK, null);
                return false;
            }
            // Положительный ответ
            _dataReceive.OnReadCpuId(null, errorCode, tmpErrorCode, tmpCpuId);
            return true;
        }
    }
}
