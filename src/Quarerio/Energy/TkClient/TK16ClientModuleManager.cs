using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Quarerio.Common.Shared;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using ModuleClientCommand = Quarerio.TK16L.ProtocolModule.ClientCommand;
using ModuleResultCode = Quarerio.TK16L.ProtocolModule.ResultCode;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Менеджер клиентских модулей ТК-16L: одно соединение с ядром контроллера по протоколу TK16L
    /// на все модули. Запросы модулей ставятся в очередь и выполняются по одному в потоке менеджера;
    /// результат возвращается модулю с типом запроса через OnModuleTaskComplete, данные, присланные
    /// ядром (ModuleDeviceCommand2), - через OnModuleDataReceived.
    /// </summary>
    public class TK16ClientModuleManager : I_TK16Manager, IDisposable
    {
        #region Константы

        /// <summary>
        /// Тип модуля учета ядра (нулевой модуль)
        /// </summary>
        public const UInt16 NullModuleType = 0;

        /// <summary>
        /// Код исключения "некорректный пароль" при подключении
        /// </summary>
        public const int PasswordFailExceptionCode = 7007;

        /// <summary>
        /// Период неактивности до отправки KeepAlive, сек
        /// </summary>
        private const UInt16 KeepAliveSec = 10;
        /// <summary>
        /// Used instead of KeepAliveSec when LowSpeedConnection is set. The chosen value is sent in
        /// ServerRegister2 and also drives the KeepAlive timer in ServeIdle.
        /// </summary>
        private const UInt16 KeepAliveLowSpeedSec = 60;
        /// <summary>
        /// Максимальный размер пакета, который принимает клиент
        /// </summary>
        private const UInt16 MaxPacketSize = 65535;
        /// <summary>
        /// Период опроса соединения при отсутствии запросов, мсек
        /// </summary>
        private const int IdleReadTimeout = 50;

        #endregion

        #region Поля

        private readonly ITransfer _transfer;
        private readonly ClientSocket _socket;
        /// <summary>
        /// Both command builders, together with _packetID, are used only on the manager thread, so
        /// they need no lock.
        /// </summary>
        private readonly ClientCommand _command = new ClientCommand();
        private readonly ModuleClientCommand _moduleCommand = new ModuleClientCommand();
        private readonly uint _timeout;

        private readonly List<I_TK16ClientModule> _modules = new List<I_TK16ClientModule>();
        /// <summary>
        /// Also the lock for _current.
        /// </summary>
        private readonly Queue<QueueTask> _queue = new Queue<QueueTask>();
        private QueueTask _current;
        /// <summary>
        /// Set by EnqueueWithoutTask and Dispose, but only waited on while unregistered.
        /// </summary>
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private readonly Thread _thread;
        /// <summary>
        /// Read by the manager thread and written by Dispose from another thread.
        /// </summary>
        private volatile bool _terminate;
        /// <summary>
        /// Set only by ProcessConnect after a successful registration, and cleared by
        /// DropConnection, which Dispose may call from any thread.
        /// </summary>
        private volatile bool _registered;
        /// <summary>
        /// Incremented before each numbered request. In an unchecked context it wraps from 65535 to
        /// 0.
        /// </summary>
        private UInt16 _packetID;
        /// <summary>
        /// Restarted on every frame sent or received. ServeIdle sends KeepAlive once it reaches the
        /// period.
        /// </summary>
        private readonly Stopwatch _idle = new Stopwatch();

        #endregion

        #region Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="transfer">транспорт до ядра контроллера</param>
        /// <param name="timeout">таймаут ответа ядра, мсек</param>
        public TK16ClientModuleManager(ITransfer transfer, uint timeout)
        {
            _transfer = transfer;
            _timeout = timeout;
            _socket = new ClientSocket(transfer);
            // Run starts before the constructor returns, so every field it uses must be assigned
            // above this line.
            _thread = new Thread(Run);
            // A background thread does not keep the process alive if Dispose is never called.
            _thread.IsBackground = true;
            _thread.Name = "TK16ClientModuleManager";
            _thread.Start();
        }

        #endregion

        #region Свойства и события

        /// <summary>
        /// Таймаут ответа ядра, мсек
        /// </summary>
        public uint Timeout
        {
            get { return _timeout; }
        }

        /// <summary>
        /// Медленный канал связи: KeepAlive отправляется реже
        /// </summary>
        public bool LowSpeedConnection { get; set; }

        /// <summary>
        /// Сведения о канале связи
        /// </summary>
        public string LineInfo
        {
            get { return _transfer.LineInfo; }
        }

        /// <summary>
        /// Клиент зарегистрирован в ядре и соединение не разорвано
        /// </summary>
        public bool Connected
        {
            // _registered alone is not enough, because the transport can drop without
            // DropConnection being called.
            get { return _registered && _transfer.Connected; }
        }

        /// <summary>
        /// В очереди или в работе есть запрос
        /// </summary>
        public bool IsAnyWorkInProcess
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count > 0 || _current != null;
                }
            }
        }

        /// <summary>
        /// Отправлен пакет запроса (задача, количество байтов)
        /// </summary>
        public event OnSendTaskDelegate OnSendTaskEvent;

        /// <summary>
        /// Принят пакет ответа (задача, количество байтов)
        /// </summary>
        public event OnRecevedTaskDelegate OnReceivedTaskEvent;

        #endregion

        #region I_TK16Manager

        /// <summary>
        /// A null module is refused, and a module already attached is not added a second time.
        /// </summary>
        public bool ATTACH_MODULE(I_TK16ClientModule _module)
        {
            if (_module == null)
                return false;
            lock (_modules)
            {
                if (!_modules.Contains(_module))
                    _modules.Add(_module);
            }
            return true;
        }

        public bool DEATTACH_MODULE(I_TK16ClientModule _module)
        {
            lock (_modules)
            {
                return _modules.Remove(_module);
            }
        }

        public bool Connect(TkClientTask _task, String TK_pswd, String ClientName, UInt16 ModuleType)
        {
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.ServerRegister2) { Password = TK_pswd, ClientName = ClientName });
        }

        public bool SetTime(TkClientTask _task, UInt32 MaxDeviation_sec, UInt32 MinDeviation_msec, UInt16 MaxDelay_msec, String SetTimePswd, UInt16 ModuleType)
        {
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.SetDateTimeStart2)
            {
                MaxDeviation = MaxDeviation_sec,
                MinDeviation = MinDeviation_msec,
                MaxDelay = MaxDelay_msec,
                Password = SetTimePswd
            });
        }

        public bool GetSessionId(TkClientTask _task, UInt16 ModuleType)
        {
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.RequestSessionID));
        }

        public bool SetSessionId(TkClientTask _task, String newTransactionId, UInt16 ModuleType)
        {
            // The id is stored on the task now, and the UpdateSessionID request reads it from the
            // task when processed. With a null task, Enqueue refuses the request.
            if (_task != null)
                _task.SessionId = newTransactionId;
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.UpdateSessionID));
        }

        public bool SyncDescription(TkClientTask _task, SynchronizeDescriptionBlock2[] InitData, UInt16 ModuleType)
        {
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.ModuleSynchronizeDescription2) { Blocks = InitData });
        }

        public bool GetModuleDescription(TkClientTask _task, UInt16 MaxPortionSize, UInt16 ModuleType)
        {
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.ModuleRequestDescription) { MaxPortionSize = MaxPortionSize });
        }

        public bool SendCommand(TkClientTask _task, UInt16 ModuleType)
        {
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.ModuleDeviceTransaction2));
        }

        public bool SendCommandAsync(TkClientTask _task, UInt16 ModuleType)
        {
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.ModuleDeviceCommand2));
        }

        /// <summary>
        /// Запрос без задачи: результат модулю не возвращается
        /// </summary>
        public bool StartDataTransfer(UInt16 ModuleType)
        {
            // EnqueueWithoutTask is used because Enqueue refuses a null task. Nothing is reported
            // back to a module.
            return EnqueueWithoutTask(new QueueTask(null, ModuleType, CommandTransmit.ModuleStartDataTransfer2));
        }

        /// <summary>
        /// Запрос без задачи: результат модулю не возвращается
        /// </summary>
        public bool StopDataTransfer()
        {
            return EnqueueWithoutTask(new QueueTask(null, NullModuleType, CommandTransmit.ModuleStopDataTransfer2));
        }

        public bool GetUspdLogBook(TkClientTask _task, DateTime StartDt, DateTime EndDt, UInt16 MaxEvents, UInt16 ModuleType)
        {
            QueueTask item = new QueueTask(_task, ModuleType, CommandTransmit.ModuleDeviceTransaction2) { StartDt = StartDt, EndDt = EndDt, MaxEvents = MaxEvents };
            // NullModuleTask sends the request to module 0 of the core. ModuleType still chooses
            // which attached module receives the result.
            item.NullModuleTask = true;
            item.NullModuleTaskID = _internal16lClientQueueTask.enumNullModuleTaskID.UspdLog;
            return Enqueue(item);
        }

        public bool GetTimeSourceState(TkClientTask _task, UInt16 ModuleType)
        {
            QueueTask item = new QueueTask(_task, ModuleType, CommandTransmit.ModuleDeviceTransaction2);
            item.NullModuleTask = true;
            item.NullModuleTaskID = _internal16lClientQueueTask.enumNullModuleTaskID.TimeSourceState;
            return Enqueue(item);
        }

        public bool WriteFile(TkClientTask _task, string filepath, byte[] data, UInt16 MaxPortionSize, UInt16 ModuleType)
        {
            // The file buffer and write progress live on the task, so a null task cannot carry
            // them.
            if (_task == null || string.IsNullOrEmpty(filepath))
                return false;
            _task.WriteFileBuffer = data;
            _task.WriteFileBufferOffset = 0;
            // Progress through the buffer is reset on the task for each write.
            _task.WriteFilePorsionSize = MaxPortionSize;
            QueueTask item = new QueueTask(_task, ModuleType, CommandTransmit.ModuleDeviceTransaction2) { FilePath = filepath };
            item.NullModuleTask = true;
            item.NullModuleTaskID = _internal16lClientQueueTask.enumNullModuleTaskID.WriteFile;
            return Enqueue(item);
        }

        public bool Disconnect(TkClientTask _task, UInt16 ModuleType)
        {
            // UnAssigned marks a disconnect request in Process.
            return Enqueue(new QueueTask(_task, ModuleType, CommandTransmit.UnAssigned));
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // _terminate is set first so Enqueue refuses new requests and Run leaves its loop.
            // _wake releases a Run waiting while unregistered.
            _terminate = true;
            _wake.Set();
            // закрытое соединение прерывает ожидание ответа в потоке менеджера
            DropConnection();
            // A Dispose called on the manager thread, for example from a module callback, must not
            // join itself. The wait is the timeout plus 1 s, capped at int.MaxValue ms; for
            // example, a timeout of 5000 gives 6000.
            if (Thread.CurrentThread != _thread)
                _thread.Join((int)Math.Min(_timeout + 1000, int.MaxValue));
            lock (_modules)
            {
                // Modules are cleared only after the thread has stopped or the join has timed out.
                _modules.Clear();
            }
        }

        #endregion

        #region Очередь

        /// <summary>
        /// Элемент очереди с параметрами запроса
        /// </summary>
        private class QueueTask : _internal16lClientQueueTask
        {
            public QueueTask(TkClientTask task, UInt16 moduleType, CommandTransmit commandType)
            {
                ModuleTask = task;
                ModuleType = moduleType;
                CommandType = commandType;
            }

            public string Password;
            public string ClientName;
            public UInt32 MaxDeviation;
            public UInt32 MinDeviation;
            public UInt16 MaxDelay;
            public SynchronizeDescriptionBlock2[] Blocks;
            public DateTime StartDt;
            public DateTime EndDt;
            public UInt16 MaxEvents;
            public string FilePath;
        }

        private bool Enqueue(QueueTask item)
        {
            // A request without a task is refused, because its result could not be delivered.
            if (item.ModuleTask == null)
                return false;
            return EnqueueWithoutTask(item);
        }

        private bool EnqueueWithoutTask(QueueTask item)
        {
            if (_terminate)
                return false;
            // State is set before the item becomes visible to the manager thread.
            item.State = Quarerio.TK_16L.Kernel.BelrilixTaskState.Ready;
            lock (_queue)
            {
                _queue.Enqueue(item);
            }
            _wake.Set();
            return true;
        }

        private QueueTask Dequeue()
        {
            lock (_queue)
            {
                // Taking the item and setting _current under one lock keeps IsAnyWorkInProcess
                // from seeing neither a queued nor a current request.
                _current = _queue.Count > 0 ? _queue.Dequeue() : null;
                return _current;
            }
        }

        #endregion

        #region Поток менеджера

        /// <summary>
        /// Manager thread: runs one queued request at a time, and between requests serves the
        /// connection while registered.
        /// </summary>
        private void Run()
        {
            while (!_terminate)
            {
                QueueTask item = Dequeue();
                if (item != null)
                {
                    Process(item);
                    // _current is cleared only after Process has delivered the result, so
                    // IsAnyWorkInProcess is still true inside OnModuleTaskComplete.
                    lock (_queue)
                    {
                        _current = null;
                    }
                    continue;
                }
                // Only a registered client reads data pushed by the core and sends KeepAlive.
                // Otherwise the thread waits for a request or Dispose.
                if (_registered)
                {
                    ServeIdle();
                }
                else
                {
                    _wake.WaitOne(IdleReadTimeout, false);
                }
            }
        }

        /// <summary>
        /// Без запросов: прием данных, присланных ядром, и KeepAlive
        /// </summary>
        private void ServeIdle()
        {
            try
            {
                CommandReceive command;
                // A short read lets the loop return to the queue quickly.
                byte[] data = _socket.Read(IdleReadTimeout, out command);
                if (data != null)
                {
                    _idle.Restart();
                    RaiseReceived(null, data.Length);
                    // Only data pushed by the core is handled. Any other packet read while idle is
                    // ignored.
                    if (command == CommandReceive.ModuleDeviceCommand2)
                        ProcessModuleData(data);
                    return;
                }
                // Seconds are converted to milliseconds: 10 gives 10000, or 60000 on a slow line.
                int keepAlive = (LowSpeedConnection ? KeepAliveLowSpeedSec : KeepAliveSec) * 1000;
                if (_idle.ElapsedMilliseconds >= keepAlive)
                {
                    // Exchange sends through Write, which restarts _idle, so the next KeepAlive
                    // comes one full period later.
                    byte[] answer = Exchange(null, _command.CommandKeepAlive(), CommandReceive.KeepAlive, null, ClientTextMessages.NoKeepAlive, enum_ClientExceptionCodes.NoKeepAlive);
                    if (!_command.DecodeKeepAlive(answer))
                        throw new TK16lClientException(ClientTextMessages.ErrorDecodingCommand, enum_ClientExceptionCodes.BadDecode);
                }
            }
            catch (Exception)
            {
                // No task is there to carry the error. Later requests find Connected false and
                // fail with NotConnected.
                DropConnection();
            }
        }

        /// <summary>
        /// Runs one request and delivers its result. On any exception it drops the connection and
        /// fails the rest of the queue.
        /// </summary>
        private void Process(QueueTask item)
        {
            TkClientTask task = item.ModuleTask;
            item.BeginProcess();
            item.State = Quarerio.TK_16L.Kernel.BelrilixTaskState.Running;
            bool dropped = false;
            try
            {
                // Connect and disconnect are checked before Connected, so both run without a
                // connection.
                if (item.CommandType == CommandTransmit.ServerRegister2)
                {
                    ProcessConnect(item);
                }
                else if (item.CommandType == CommandTransmit.UnAssigned)
                {
                    // отключение
                    DropConnection();
                }
                else if (!Connected)
                {
                    // Brings _registered back in line when the transport dropped on its own.
                    _registered = false;
                    if (task != null)
                        task.TaskExc = new TK16lClientException(ClientTextMessages.NoTkConnection, enum_ClientExceptionCodes.NotConnected);
                }
                else
                {
                    // Null-module requests always go as numbered ModuleDeviceTransaction2, so they
                    // take a number like the commands listed in CarriesPacketID.
                    if (item.NullModuleTask || CarriesPacketID(item.CommandType))
                        item.PacketID = ++_packetID;
                    if (item.NullModuleTask)
                        ProcessNullModule(item);
                    else
                        ProcessModule(item);
                }
            }
            catch (TK16lClientException exc)
            {
                if (task != null)
                    task.TaskExc = exc;
                // Any exception, including a timeout or a bad answer, drops the connection.
                dropped = true;
            }
            catch (Exception exc)
            {
                if (task != null)
                    task.TaskExc = new TK16lClientException(ClientTextMessages.ProcessError, enum_ClientExceptionCodes.SocketReadError, exc);
                dropped = true;
            }
            // The connection is dropped before the result is delivered, so OnModuleTaskComplete
            // already sees Connected false. The remaining queue is failed only after this task has
            // been completed.
            if (dropped)
            {
                DropConnection();
            }
            item.CompleteProcess();
            CompleteTask(item);
            if (dropped)
            {
                FailQueue();
            }
        }

        /// <summary>
        /// Регистрация клиента в ядре (ServerRegister2)
        /// </summary>
        private void ProcessConnect(QueueTask item)
        {
            TkClientTask task = item.ModuleTask;
            // Registering again on a live connection starts from a fresh transport connection.
            if (_registered && _transfer.Connected)
                DropConnection();
            _registered = false;
            try
            {
                _transfer.Connect();
            }
            catch (Exception exc)
            {
                // task is never null here, because ServerRegister2 is queued only by Connect
                // through Enqueue, and FailQueue runs it only with a task.
                task.TaskExc = new TK16lClientException(ClientTextMessages.NoTkConnection + " " + exc.Message, enum_ClientExceptionCodes.NotConnected, exc);
                return;
            }
            // Bytes left in the transport are discarded before the first request on the new
            // connection.
            _socket.GetTransfer.PurgeBuffer();
            UInt16 keepAlive = LowSpeedConnection ? KeepAliveLowSpeedSec : KeepAliveSec;
            // The answer timeout in whole seconds, limited to 1-65535. For example, 2500 ms gives
            // 2 and 500 ms gives 1.
            UInt16 keepAliveTimeout = (UInt16)Math.Max(1, Math.Min(UInt16.MaxValue, _timeout / 1000));
            byte[] answer = Exchange(task, _command.CommandServerRegister2(item.ClientName, item.Password, keepAlive, keepAliveTimeout,
                SendDataMode.AfterConfirm, MaxPacketSize, 0, false), CommandReceive.ServerRegisterComplete2, null);
            ErrorCode errorCode;
            UInt16 version;
            string info;
            if (!_command.DecodeServerRegister2(answer, out errorCode, out version, out info))
                throw new TK16lClientException(ClientTextMessages.ErrorDecodingCommand, enum_ClientExceptionCodes.BadDecode);
            // ErrCode is stored even on refusal, so the module can read the reason.
            task.ErrCode = errorCode;
            if (errorCode != ErrorCode.OK)
            {
                if (errorCode == ErrorCode.PasswordFail)
                    task.TaskExc = new TMy_Exception("Некорректный пароль", ExceptionClass.TK16lClient, PasswordFailExceptionCode);
                else
                    task.TaskExc = new TK16lClientException(string.Format("Ядро отказало в регистрации клиента, код {0}", errorCode), enum_ClientExceptionCodes.NotConnected);
                // A refusal is not an exception: the transport is closed, but the queue is not
                // failed here.
                DropConnection();
                return;
            }
            task.ConnetResult = new TkClientTask.ConnectSuccessResult { protocolVersion = version, Info = info };
            // Set last, only after a successful answer, so ServeIdle starts reading only on a
            // registered connection.
            _registered = true;
        }

        /// <summary>
        /// Запросы к модулям ядра
        /// </summary>
        private void ProcessModule(QueueTask item)
        {
            TkClientTask task = item.ModuleTask;
            ErrorCode errorCode;
            UInt16 packetNumber;
            UInt16 moduleType;
            byte[] answer;
            switch (item.CommandType)
            {
                case CommandTransmit.SetDateTimeStart2:
                    {
                        // Setting the time takes two exchanges: permission first, then the value.
                        answer = Exchange(task, _command.CommandSetDateTimeStart2(item.MaxDeviation, item.MinDeviation, item.MaxDelay, item.Password),
                            CommandReceive.SetDateTimeStart2, null);
                        byte result;
                        if (!_command.DecodeSetDateTimeStart2(answer, out result))
                            throw BadDecode();
                        task.ErrCode = (ErrorCode)result;
                        // If the core refuses the first step, no time value is sent.
                        if (task.ErrCode != ErrorCode.OK)
                            return;
                        // Local time and its UTC offset are taken just before the value request is
                        // built.
                        DateTime now = DateTime.Now;
                        answer = Exchange(task, _command.CommandSetDateTimeValue2(now, TimeZoneToStr(now)), CommandReceive.SetDateTimeValue2, null);
                        Int64 delta;
                        UInt16 delayChannel;
                        if (!_command.DecodeSetDateTimeValue2(answer, out delta, out delayChannel, out errorCode))
                            throw BadDecode();
                        task.ErrCode = errorCode;
                        task.DtSetResult = new TkClientTask.SetDateTimeSuccessResult { TimeDelay = delta, ChannelDelay = delayChannel };
                    }
                    break;
                case CommandTransmit.RequestSessionID:
                    {
                        answer = Exchange(task, _command.CommandRequestSessionID(), CommandReceive.SessionID, null);
                        string sessionID;
                        if (!_command.DecodeSessionID(answer, out sessionID))
                            throw BadDecode();
                        task.SessionId = sessionID;
                    }
                    break;
                case CommandTransmit.UpdateSessionID:
                    // The SessionId was stored on the task by SetSessionId.
                    answer = Exchange(task, _command.CommandUpdateSessionID(task.SessionId), CommandReceive.UpdateSessionID, null);
                    if (!_command.DecodeUpdateSessionID(answer, out errorCode))
                        throw BadDecode();
                    task.ErrCode = errorCode;
                    break;
                case CommandTransmit.ModuleSynchronizeDescription2:
                    {
                        answer = Exchange(task, _command.CommandModuleSynchronizeDescription2(item.PacketID, item.ModuleType, item.Blocks),
                            CommandReceive.ModuleSynchronizeDescriptionResult2, item.PacketID);
                        SynchronizeDescriptionBlockResult2[] resultBlocks;
                        if (!_command.DecodeModuleSynchronizeDescription2(answer, out packetNumber, out errorCode, out resultBlocks))
                            throw BadDecode();
                        task.ErrCode = errorCode;
                        task.DescSyncResult = resultBlocks;
                    }
                    break;
                case CommandTransmit.ModuleRequestDescription:
                    ProcessModuleDescription(item);
                    break;
                case CommandTransmit.ModuleDeviceTransaction2:
                    {
                        answer = Exchange(task, _command.CommandModuleDeviceTransaction2(item.PacketID, item.ModuleType, task.DeviceID, task.OutData),
                            CommandReceive.ModuleDeviceTransactionResult2, item.PacketID);
                        byte[] deviceID;
                        byte[] command;
                        if (!_command.DecodeModuleDeviceTransaction2(answer, out packetNumber, out moduleType, out errorCode, out deviceID, out command))
                            throw BadDecode();
                        // An answer for a different module type is treated as a broken exchange
                        // and drops the connection.
                        CheckModuleType(moduleType, item.ModuleType);
                        task.ErrCode = errorCode;
                        task.InData = command;
                    }
                    break;
                case CommandTransmit.ModuleDeviceCommand2:
                    answer = Exchange(task, _command.CommandModuleDeviceCommand2(item.PacketID, item.ModuleType, task.DeviceID, task.OutData),
                        CommandReceive.ModuleDeviceCommandQwitance2, item.PacketID);
                    if (!_command.DecodeModuleDeviceCommandQwitance2(answer, out packetNumber, out errorCode))
                        throw BadDecode();
                    task.ErrCode = errorCode;
                    break;
                case CommandTransmit.ModuleStartDataTransfer2:
                    // task is null for this request, so the decoded code is not stored anywhere.
                    answer = Exchange(task, _command.CommandModuleStartDataTransfer2(item.ModuleType), CommandReceive.ModuleStartDataTransferResult2, null);
                    if (!_command.DecodeModuleStartDataTransfer2(answer, out errorCode))
                        throw BadDecode();
                    break;
                case CommandTransmit.ModuleStopDataTransfer2:
                    answer = Exchange(task, _command.CommandModuleStopDataTransfer2(), CommandReceive.ModuleStopDataTransferResult2, null);
                    if (!_command.DecodeModuleStopDataTransfer2(answer, out errorCode))
                        throw BadDecode();
                    break;
                default:
                    throw new TK16lClientException(ClientTextMessages.BadTask, enum_ClientExceptionCodes.BadTask);
            }
        }

        /// <summary>
        /// Чтение описания модуля порциями: запросы повторяются с позиции, до которой описание уже
        /// прочитано, пока не будет прочитан весь размер описания
        /// </summary>
        private void ProcessModuleDescription(QueueTask item)
        {
            TkClientTask task = item.ModuleTask;
            MemoryStream description = new MemoryStream();
            UInt32 position = 0;
            while (true)
            {
                byte[] answer = Exchange(task, _command.CommandModuleRequestDescription(item.PacketID, item.ModuleType, position, item.MaxPortionSize),
                    CommandReceive.ModuleRequestDescription, item.PacketID);
                UInt16 packetNumber;
                UInt16 moduleType;
                ErrorCode errorCode;
                UInt32 size;
                UInt32 beginPosition;
                byte[] portion;
                if (!_command.DecodeModuleRequestDescription(answer, out packetNumber, out moduleType, out errorCode, out size, out beginPosition, out portion))
                    throw BadDecode();
                CheckModuleType(moduleType, item.ModuleType);
                task.ErrCode = errorCode;
                // On a core error, the portions read so far are dropped and InData is left unset.
                if (errorCode != ErrorCode.OK)
                    return;
                // Each answer must start exactly where the previous one ended. A gap or overlap is
                // treated as a bad answer.
                if (beginPosition != position)
                    throw BadDecode();
                int length = portion == null ? 0 : portion.Length;
                description.Write(portion ?? new byte[0], 0, length);
                position += (UInt32)length;
                // Progress is reported only when the total size is non-zero.
                if (task.getModuleDescProgressDlgt != null && size != 0)
                    task.getModuleDescProgressDlgt((int)position, (int)size);
                // An empty portion ends the loop even below size. For example, size 1000 in
                // portions of 400 ends at positions 400, 800 and 1000, after three requests.
                if (position >= size || length == 0)
                    break;
                // Each further portion gets a new number, so Exchange skips late answers that
                // still carry the old one.
                item.PacketID = ++_packetID;
            }
            task.InData = description.ToArray();
        }

        /// <summary>
        /// Запросы к модулю учета ядра (тип модуля 0)
        /// </summary>
        private void ProcessNullModule(QueueTask item)
        {
            TkClientTask task = item.ModuleTask;
            ModuleResultCode resultCode;
            switch (item.NullModuleTaskID)
            {
                case _internal16lClientQueueTask.enumNullModuleTaskID.UspdLog:
                    {
                        byte[] answer = NullModuleTransaction(item, _moduleCommand.CommandReadJournal(item.StartDt, item.EndDt, item.MaxEvents));
                        // The core error is already in task.ErrCode, and no result is set.
                        if (answer == null)
                            return;
                        TkClientTask.UspdLogBookResult log = new TkClientTask.UspdLogBookResult();
                        if (!_moduleCommand.DecodeReadJournal(answer, out resultCode, out log.isNotFull, out log.Events))
                            throw BadDecodeModule();
                        log.ResCode = resultCode;
                        task.UspdLog = log;
                    }
                    break;
                case _internal16lClientQueueTask.enumNullModuleTaskID.TimeSourceState:
                    {
                        byte[] answer = NullModuleTransaction(item, _moduleCommand.CommandReadTimeSourceState());
                        if (answer == null)
                            return;
                        TkClientTask.TimeSourceState state = new TkClientTask.TimeSourceState();
                        if (!_moduleCommand.DecodeReadTimeSourceState(answer, out resultCode, out state.ClockSrcType, out state.LastSetDtUtc,
                            out state.SrcLinkState, out state.LastClockOffset, out state.TkDataTimeUtc, out state.TkTimeZone))
                            throw BadDecodeModule();
                        state.ResCode = resultCode;
                        task.TimeSrcState = state;
                    }
                    break;
                case _internal16lClientQueueTask.enumNullModuleTaskID.WriteFile:
                    do
                    {
                        byte[] data = task.WriteFileBuffer;
                        byte[] command = _moduleCommand.CommandWriteFile(item.FilePath, ref data, task.WriteFileBufferOffset, task.WriteFilePorsionSize);
                        // на первой порции данные заменяются сжатыми
                        task.WriteFileBuffer = data;
                        byte[] answer = NullModuleTransaction(item, command);
                        if (answer == null)
                            return;
                        if (!_moduleCommand.DecodeWriteFile(answer, out resultCode))
                            throw BadDecodeModule();
                        if (resultCode != ModuleResultCode.OK)
                        {
                            // The module's own result code is not kept, only Fail.
                            task.ErrCode = ErrorCode.Fail;
                            return;
                        }
                        // The offset grows by at least 1 even for a zero portion size. For
                        // example, 3000 bytes in portions of 1024 take three writes, at offsets 0,
                        // 1024 and 2048. The loop bound is the length of the buffer the command
                        // left on the task.
                        task.WriteFileBufferOffset += Math.Max((int)task.WriteFilePorsionSize, 1);
                        // Every portion is a separate numbered transaction.
                        item.PacketID = ++_packetID;
                    }
                    while (task.WriteFileBufferOffset < task.WriteFileBuffer.Length);
                    break;
                default:
                    throw new TK16lClientException(ClientTextMessages.BadTask, enum_ClientExceptionCodes.BadTask);
            }
        }

        /// <summary>
        /// Транзакция с модулем учета ядра. Возвращает ответ модуля или null при ошибке ядра.
        /// </summary>
        private byte[] NullModuleTransaction(QueueTask item, byte[] command)
        {
            TkClientTask task = item.ModuleTask;
            // The module-0 command travels as the payload of ModuleDeviceTransaction2, with no
            // device ID.
            byte[] answer = Exchange(task, _command.CommandModuleDeviceTransaction2(item.PacketID, NullModuleType, null, command),
                CommandReceive.ModuleDeviceTransactionResult2, item.PacketID);
            UInt16 packetNumber;
            UInt16 moduleType;
            ErrorCode errorCode;
            byte[] deviceID;
            byte[] result;
            if (!_command.DecodeModuleDeviceTransaction2(answer, out packetNumber, out moduleType, out errorCode, out deviceID, out result))
                throw BadDecode();
            CheckModuleType(moduleType, NullModuleType);
            task.ErrCode = errorCode;
            // Core errors are not exceptions here: ErrCode carries them and the caller returns
            // without a result.
            if (errorCode != ErrorCode.OK)
                return null;
            return result;
        }

        /// <summary>
        /// Данные, присланные ядром (ModuleDeviceCommand2): раздаются модулям по типу и квитируются
        /// </summary>
        private void ProcessModuleData(byte[] data)
        {
            UInt16 packetNumber;
            ModuleOperationBlock2[] blocks;
            // When called from ServeIdle, a failure here drops the connection. When called from
            // Exchange, it also fails the current request.
            if (!_command.DecodeModuleDeviceCommand2(data, out packetNumber, out blocks))
                throw BadDecode();
            // The packet is acknowledged with OK before delivery, so an exception in a module does
            // not change the acknowledgement.
            Write(null, _command.CommandModuleDeviceCommandQwitance2(packetNumber, ErrorCode.OK));
            // Blocks are grouped by module type, so each module gets one call with all its blocks,
            // in arrival order.
            Dictionary<UInt16, List<ModuleData>> byModule = new Dictionary<UInt16, List<ModuleData>>();
            foreach (ModuleOperationBlock2 block in blocks)
            {
                List<ModuleData> list;
                if (!byModule.TryGetValue(block.ModuleType, out list))
                {
                    list = new List<ModuleData>();
                    byModule.Add(block.ModuleType, list);
                }
                list.Add(new ModuleData { DeviceID = block.DeviceID, Data = block.Command });
            }
            foreach (KeyValuePair<UInt16, List<ModuleData>> pair in byModule)
            {
                // Every attached module of this type receives the data. Task results, by contrast,
                // go to only one module.
                foreach (I_TK16ClientModule module in FindModules(pair.Key))
                {
                    try
                    {
                        module.OnModuleDataReceived(pair.Value.ToArray());
                    }
                    catch (Exception)
                    {
                        // ошибка модуля не разрывает соединение
                    }
                }
            }
        }

        #endregion

        #region Обмен пакетами

        private void Write(TkClientTask task, byte[] frame)
        {
            _socket.Write(frame);
            _idle.Restart();
            // The delegate is copied so an unsubscribe on another thread cannot null it between
            // the check and the call.
            OnSendTaskDelegate onSend = OnSendTaskEvent;
            if (onSend != null)
                onSend(task, frame.Length);
        }

        private void RaiseReceived(TkClientTask task, int bytesCount)
        {
            OnRecevedTaskDelegate onReceived = OnReceivedTaskEvent;
            if (onReceived != null)
                onReceived(task, bytesCount);
        }

        private byte[] Exchange(TkClientTask task, byte[] frame, CommandReceive answerCommand, UInt16? packetID)
        {
            return Exchange(task, frame, answerCommand, packetID, ClientTextMessages.DataPartTimeOut, enum_ClientExceptionCodes.DataPartTimeOut);
        }

        /// <summary>
        /// Отправить запрос и дождаться ответа с кодом answerCommand (и номером пакета packetID, если
        /// он задан). Данные, присланные ядром в это время, обрабатываются, прочие пакеты пропускаются.
        /// </summary>
        private byte[] Exchange(TkClientTask task, byte[] frame, CommandReceive answerCommand, UInt16? packetID, string timeoutText, enum_ClientExceptionCodes timeoutCode)
        {
            Write(task, frame);
            Stopwatch wait = Stopwatch.StartNew();
            while (true)
            {
                // The deadline runs from the send and covers every skipped packet. For example,
                // with a 3000 ms timeout and 1200 ms spent on other packets, the next read waits
                // 1800 ms.
                long remain = (long)_timeout - wait.ElapsedMilliseconds;
                if (remain <= 0)
                    throw new TK16lClientException(timeoutText, timeoutCode);
                CommandReceive command;
                byte[] data = _socket.Read((int)remain, out command);
                // Nothing arrived within the wait, so the loop rechecks the deadline.
                if (data == null)
                    continue;
                _idle.Restart();
                RaiseReceived(task, data.Length);
                // For numbered requests, the number is read as UInt16 at byte 4 of the answer.
                // Answers shorter than 6 bytes never match.
                if (command == answerCommand && (packetID == null || (data.Length >= 6 && TK16LDataUtils.DataToUInt16(data, 4) == packetID.Value)))
                    return data;
                // Data pushed by the core during a request is still delivered and acknowledged.
                // All other unmatched packets are dropped.
                if (command == CommandReceive.ModuleDeviceCommand2)
                    ProcessModuleData(data);
            }
        }

        #endregion

        #region Вспомогательные методы

        private void CompleteTask(QueueTask item)
        {
            TkClientTask task = item.ModuleTask;
            if (task == null)
                return;
            // Only the first attached module of the task's type gets the result, because of the
            // break below.
            foreach (I_TK16ClientModule module in FindModules(item.ModuleType))
            {
                try
                {
                    module.OnModuleTaskComplete(task);
                }
                catch (Exception)
                {
                    // ошибка обработчика модуля не останавливает менеджер
                }
                break;
            }
        }

        private List<I_TK16ClientModule> FindModules(UInt16 moduleType)
        {
            lock (_modules)
            {
                // FindAll returns a copy taken under the lock, so callbacks run without the lock
                // and may attach or detach modules.
                return _modules.FindAll(m => m.ModuleType == moduleType);
            }
        }

        /// <summary>
        /// Соединение разорвано: запросы из очереди завершаются с ошибкой
        /// </summary>
        private void FailQueue()
        {
            // The lock is released between items, so Process and module callbacks run without
            // holding it.
            while (true)
            {
                QueueTask item;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        return;
                    item = _queue.Dequeue();
                }
                if (item.ModuleTask != null)
                {
                    // A Connect that throws here drops the connection again and fails the rest of
                    // the queue through a nested FailQueue.
                    if (item.CommandType == CommandTransmit.ServerRegister2 || item.CommandType == CommandTransmit.UnAssigned)
                    {
                        // подключение и отключение выполняются и без соединения
                        Process(item);
                        continue;
                    }
                    item.ModuleTask.TaskExc = new TK16lClientException(ClientTextMessages.NoTkConnection, enum_ClientExceptionCodes.NotConnected);
                }
                // Items queued without a task, such as data transfer start/stop, are only
                // completed, because CompleteTask ignores them.
                item.CompleteProcess();
                CompleteTask(item);
            }
        }

        private void DropConnection()
        {
            // Cleared first, so Connected reads false even if Disconnect throws.
            _registered = false;
            try
            {
                if (_transfer.Connected)
                    _transfer.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Запросы к модулю с номером пакета, который повторяется в ответе
        /// </summary>
        private static bool CarriesPacketID(CommandTransmit command)
        {
            // This must list every request whose answer Exchange matches by packet number. A
            // request missing here would be sent without a fresh number.
            return command == CommandTransmit.ModuleSynchronizeDescription2 || command == CommandTransmit.ModuleRequestDescription
                || command == CommandTransmit.ModuleDeviceTransaction2 || command == CommandTransmit.ModuleDeviceCommand2;
        }

        private static void CheckModuleType(UInt16 received, UInt16 sent)
        {
            if (received != sent)
                throw new TK16lClientException(ClientTextMessages.ErrorReceiveModuleType, enum_ClientExceptionCodes.BadModuleType);
        }

        private static TK16lClientException BadDecode()
        {
            return new TK16lClientException(ClientTextMessages.ErrorDecodingCommand, enum_ClientExceptionCodes.BadDecode);
        }

        private static TK16lClientException BadDecodeModule()
        {
            return new TK16lClientException(ClientTextMessages.ErrorDecodingModuleCommand, enum_ClientExceptionCodes.BadDecodeModule);
        }

        /// <summary>
        /// Часовой пояс в виде "+05-00"
        /// </summary>
        private static string TimeZoneToStr(DateTime dateTime)
        {
            // The offset for that moment, so daylight saving time is included.
            TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime);
            // The sign comes from the whole offset and the digits from its absolute parts: +5:00
            // gives "+05-00" and -3:30 gives "-03-30".
            return string.Format("{0}{1:00}-{2:00}", offset < TimeSpan.Zero ? "-" : "+", Math.Abs(offset.Hours), Math.Abs(offset.Minutes));
        }

        #endregion
    }
}
