/*
 * Connects callers to a TK module manager for one module type, ModuleID 0x0C0A. Public request
 * methods build a TkClientTask tagged with an enum_InternalTaskType, usually with a payload
 * encoded by the TK16LEnergy ClientCommand, and hand it to the manager; their Boolean result only
 * says whether the manager accepted it. The manager later calls OnModuleTaskComplete, which
 * decodes the reply by tag into a DataUnit and queues it in CompletedTasks. It also calls
 * OnModuleDataReceived, which decodes pushed quality records into ReceivedData; both calls set
 * GoWorkEvent. A background thread started by the constructor attaches the object to the manager,
 * releases ThrStartEvent (which most request methods wait on), then drains both queues, shifts
 * timestamps by each known meter's ClockShiftH and reports every result through
 * I_ModuleDataReceive. Byte counters per category are kept in a lock-guarded statistics object fed
 * by the concrete manager's send and receive events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Quarerio.Protocols.TK16L;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Energy.IO;
using Quarerio.Energy.Common;
using Quarerio.Common.Shared;
using Quarerio.TK16L.ProtocolModule;
using System.Linq;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;
using ResultCode = Quarerio.Protocols.TK16LEnergy.ResultCode;
using ENERGY_TI = Quarerio.Energy.IO.ENERGY_STRUCTURE.ENERGY_TI;
using ENERGY_METER = Quarerio.Energy.IO.ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Implements the module interface the manager calls back into. The object attaches itself from
    /// its own worker thread in RunThr and detaches in Dispose, so results can only be delivered
    /// while that thread is running.
    /// </summary>
    public class TK16ClientEnergy : I_TK16ClientModule, IDisposable
    {
        #region private members

        /// <summary>
        /// Timeout of the terminate check in the loop condition of RunThr. The worker looks at
        /// ThreadTerminateEvent once per pass, after processing, and waits at most this long for it
        /// before starting the next wait for work.
        /// </summary>
        const int WaitTerminateTimeOut_msec = 10;
        /// <summary>
        /// Upper bound for one wait on GoWorkEvent. When it expires with nothing to do, the loop
        /// goes straight to the terminate check, so an idle worker wakes about every 30 seconds.
        /// </summary>
        const int WaitAnyWorkTimeOut_msec = 30000;
        /// <summary>
        /// Module type passed with every manager call, returned by ModuleType and compared with the
        /// ModuleType of each description-sync result block in DecodeSyncDescResult.
        /// </summary>
        const ushort ModuleID = 0x0C0A;

        /// <summary>
        /// Tag stored in TkClientTask.ClientTag. It selects the decoder in OnModuleTaskComplete,
        /// the callback branch in RunThr and the statistics bucket in OnSendTask and
        /// OnReceivedTask. Values start at 1, so a zero-valued tag matches no member.
        /// </summary>
        internal enum enum_InternalTaskType
        {
            /// <summary>
            /// Соединение с модулем
            /// </summary>
            Connect = 1,
            /// <summary>
            /// Разорвать соединение
            /// </summary>
            Disconnect,
            /// <summary>
            /// Получить профиль основной
            /// </summary>
            GetMainProfile,
            /// <summary>
            /// Получить месячные бары
            /// </summary>
            GetMonthDrums,
            /// <summary>
            /// Получить журнал событий
            /// </summary>
            GetEvents,
            /// <summary>
            /// Получить сессию на сервере
            /// </summary>
            GetSessionID,
            /// <summary>
            /// Установить время
            /// </summary>
            SetTime,
            /// <summary>
            /// Синхронизация описания
            /// </summary>
            SyncDesc,
            /// <summary>
            /// Записать параметры сессии 
            /// </summary>
            SetSessionID,
            /// <summary>
            /// Чтение сессионных журналов
            /// </summary>
            GetMeterSessionLog,
            /// <summary>
            /// Чтение конфигурации модуля
            /// </summary>
            GetModuleDesc,
            /// <summary>
            /// Чтение журнала УСПД
            /// </summary>
            GetUspdLog,
            /// <summary>
            /// Чтение дневных барографов
            /// </summary>
            GetDayDrums,
            /// <summary>
            /// Чтение полупрофиля
            /// </summary>
            GetSecondProfile,
            /// <summary>
            /// Запуск передачи качества
            /// </summary>
            StartReadQuality,
            /// <summary>
            /// Остановка передачи качества
            /// </summary>
            StopReadQuality,
            /// <summary>
            /// Чтение состояния источника точного времени сервера
            /// </summary>
            GetTimeSourceState,
            /// <summary>
            /// Запись файла на сервер
            /// </summary>
            WriteFile,
            /// <summary>
            /// Чтение профилей тип. инфо
            /// </summary>
            GetTiProfile,
            /// <summary>
            /// Чтение барографов тип инфо
            /// </summary>
            GetTiDrums,
            /// <summary>
            /// Чтение журнала тип. инфо
            /// </summary>
            GetTiEvents,
            /// <summary>
            /// Синхронизация архива компрессированного описания
            /// </summary>
            SyncCompressXmlDesc,
            /// <summary>
            /// Получить хэш описания
            /// </summary>
            GetXmlDescHash,
            /// <summary>
            /// Добавить команды контроля потребления
            /// </summary>
            AddPowerCommand,
            /// <summary>
            /// Прочитать мощность потребителей
            /// </summary>
            ReadConsumerPower,
            /// <summary>
            /// Добавление в очередь команды приборам учета
            /// </summary>
            AddMeterDirectCommands,
            /// <summary>
            /// Читать очередь команд приборам учета
            /// </summary>
            ReadMeterDirectCommandsStore,
            /// <summary>
            /// Читать очередь команд тарифных расписаний
            /// </summary>
            ReadTariffStore,
            /// <summary>
            /// Перезагрузка
            /// </summary>
            Reboot,
            /// <summary>
            /// Синхронизация описания в режиме сжатого ХМЛ
            /// </summary>
            SyncDescLikeCompressXml,
            /// <summary>
            /// Опросить счетчик незамедлительно
            /// </summary>
            PollMeterCommand,
        }

        /// <summary>
        /// Decoded outcome of one finished task. OnModuleTaskComplete and its Decode helpers fill
        /// it on the manager's thread, and RunThr consumes it on the worker thread.
        /// </summary>
        internal class DataUnit
        {
            /// <summary>
            /// Selects the RunThr branch. Decoders may overwrite it: DecodeDrums always writes
            /// GetMonthDrums, and the hash exchange relabels units as SyncCompressXmlDesc.
            /// </summary>
            public enum_InternalTaskType DataID;
            /// <summary>
            /// Result code decoded from the reply payload. For description sync it holds the code
            /// of the last result block decoded.
            /// </summary>
            public ResultCode ResultCode;
            /// <summary>
            /// Transport-level error copied from task.ErrCode. When it is not OK, the decoders
            /// return early with Data left null, and the callback receives this code.
            /// </summary>
            public ErrorCode ProcessErrCode;
            /// <summary>
            /// Command-level code decoded from the reply. For profiles, drums, events and session
            /// logs only OK, NotExistActiveMeter and DataBaseError pass the decoder.
            /// </summary>
            public ResultCode CmdErrCode;
            /// <summary>
            /// Payload whose runtime type depends on DataID: ProfileLoadData, DrumsData,
            /// EventLogData, a boxed CommandResult, a hash string and so on. RunThr casts it
            /// directly by DataID.
            /// </summary>
            public Object Data;
            /// <summary>
            /// Set whenever a decoder returns false. RunThr does not read this flag; callbacks
            /// learn of the failure through ProccessExc instead.
            /// </summary>
            public bool DataDecodeFail;
            /// <summary>
            /// Exception passed on to the callback. It holds either the task's own exception or a
            /// BadDecodeModule client exception created when decoding fails.
            /// </summary>
            public TMy_Exception ProccessExc;
        }

        /// <summary>
        /// Set by TerminateThread. The worker tests it only in its loop condition, after finishing
        /// the current pass.
        /// </summary>
        ManualResetEvent ThreadTerminateEvent;
        /// <summary>
        /// Manual-reset wake-up for the worker. Producers set it while holding their list lock, and
        /// the worker resets it only after seeing both queues empty under the same locks.
        /// </summary>
        ManualResetEvent GoWorkEvent;
        /// <summary>
        /// Set once by RunThr after ATTACH_MODULE returns, whether attach succeeded or not, and
        /// never reset. Request methods block on it so nothing is sent before attach has been
        /// tried.
        /// </summary>
        ManualResetEvent ThrStartEvent;
        /// <summary>
        /// Set on every non-empty quality batch in OnModuleDataReceived and reset by
        /// WaitQualityDataReceived, which uses it to detect that data is still flowing.
        /// </summary>
        ManualResetEvent _waitQualityEvent;
        /// <summary>
        /// Queue of decoded task results. The list also serves as the lock that orders
        /// GoWorkEvent.Set in TerminateThread and OnModuleTaskComplete against the reset in RunThr.
        /// </summary>
        List<DataUnit> CompletedTasks;
        /// <summary>
        /// Queue of decoded quality records. OnModuleDataReceived fills it, and RunThr empties it
        /// under the same lock before forwarding a batch.
        /// </summary>
        List<QualityData> ReceivedData;
        /// <summary>
        /// Receiver of all result callbacks, which are invoked on the worker thread. DoClose nulls
        /// it.
        /// </summary>
        I_ModuleDataReceive DataFeedBack;
        /// <summary>
        /// Transport to the module. All requests go through it with ModuleID, and it calls
        /// OnModuleTaskComplete and OnModuleDataReceived back.
        /// </summary>
        I_TK16Manager TkManager;
        Thread Thr;
        /// <summary>
        /// Gate for WaitQualityDataReceived, set only by StartQualityTransferCashOnly. Until that
        /// has been called, waiting returns at once.
        /// </summary>
        bool _startQualityTransferCashOnlySended = false;
        /// <summary>
        /// Builds the payloads of meter, TI, quality and consumer requests and decodes their
        /// replies; the same instance is used on the caller's thread and the manager's thread.
        /// </summary>
        Protocols.TK16LEnergy.ClientCommand TK16L_Energy_client;
        /// <summary>
        /// Optional meters used to shift decoded timestamps by ClockShiftH. It is null with the
        /// two-argument constructor, and then no shift is ever applied.
        /// </summary>
        private readonly List<TK16ClientEnergyMeter> _meterList;
        /// <summary>
        /// Byte counters for this session. The object is also the lock that guards them in
        /// GetSessionStat, OnSendTask and OnReceivedTask.
        /// </summary>
        private readonly Tk16LSessionStatistics _sessionStat;

        /// <summary>
        /// Возвращает статистику сеанса обмена данными модуля
        /// </summary>
        public void GetSessionStat(out Tk16LSessionStatistics stat)
        {
            // Copies under the lock, so the caller gets a consistent snapshot that later send and
            // receive events do not change.
            lock (_sessionStat)
                stat = _sessionStat.Copy();
        }

        #endregion

        public int DbObjectId { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="TkManager">Интерфейс менеджера ТК</param>
        /// <param name="DataFeedBack">Интерфейс системы обратной связи с модулем</param>
        /// <param name="meterList"> </param>
        public TK16ClientEnergy(I_TK16Manager TkManager, I_ModuleDataReceive DataFeedBack, List<TK16ClientEnergyMeter> meterList)
            : this(TkManager, DataFeedBack)
        {
            // Stored after the chained constructor has already started the worker thread. Until
            // this assignment, FindMeter sees null and applies no clock shift.
            _meterList = meterList;
        }

        /// <summary>
        /// Protocol version from the last Connect result. It starts at 65535, which is at least
        /// 303, so before any connect result SyncDescriptionDirectXml takes the hash path.
        /// </summary>
        ushort _protocolVersion = 65535;
        public TK16ClientEnergy(I_TK16Manager TkManager, I_ModuleDataReceive DataFeedBack)
        {
            // Created before the event handlers below are attached, because both handlers lock on
            // it.
            _sessionStat = new Tk16LSessionStatistics();
            this.TkManager = TkManager;
            this.DataFeedBack = DataFeedBack;
            // Only the concrete TK16ClientModuleManager exposes the send and receive events. With
            // any other I_TK16Manager the statistics stay at zero.
            TK16ClientModuleManager concreteManager = TkManager as TK16ClientModuleManager;
            if (concreteManager != null)
            {
                concreteManager.OnSendTaskEvent += OnSendTask;
                concreteManager.OnReceivedTaskEvent += OnReceivedTask;
            }
            // One encoder and decoder instance serves every request and reply for the lifetime of
            // this object.
            this.TK16L_Energy_client = new Protocols.TK16LEnergy.ClientCommand();
            // All events start unsignalled. In particular ThrStartEvent keeps request methods
            // blocked until RunThr has called ATTACH_MODULE.
            ThreadTerminateEvent = new ManualResetEvent(false);
            GoWorkEvent = new ManualResetEvent(false);
            _waitQualityEvent = new ManualResetEvent(false);
            ThrStartEvent = new ManualResetEvent(false);
            CompletedTasks = new List<DataUnit>();
            ReceivedData = new List<QualityData>();
            // Started last, after the events and both queues exist, because RunThr attaches this
            // object to the manager and callbacks may use them from then on.
            Thr = new Thread(new ThreadStart(RunThr));
            // Background thread, so it does not keep the process alive if Dispose is never called.
            Thr.IsBackground = true;
            Thr.Start();
        }

        /// <summary>
        /// Linear search by exact, case-sensitive serial string. It returns the first match, or
        /// null when there is no list or no match; callers then skip the clock shift.
        /// </summary>
        private TK16ClientEnergyMeter FindMeter(string serial)
        {
            if (_meterList == null)
                return null;
            foreach (TK16ClientEnergyMeter m in _meterList)
                if (m.Serial == serial)
                    return m;
            return null;
        }

        /// <summary>
        /// Handler for the manager's receive event. Every byte count goes into TotalStat, and
        /// tagged tasks of the listed kinds also add to one category. For example, 120 bytes for a
        /// GetDayDrums task add 120 to both TotalStat and DrumsStat.
        /// </summary>
        private void OnReceivedTask(TkClientTask task, Int32 bytesCount)
        {
            lock (_sessionStat)
            {
                _sessionStat.TotalStat.ReceiveBytes += bytesCount;

                // The total is updated before this check, so untagged traffic still counts toward
                // TotalStat.
                if (task == null || task.ClientTag == null) return;

                // Kinds not listed below, such as Connect, GetMonthDrums, GetSecondProfile and
                // GetMeterSessionLog, count only toward the total.
                switch ((enum_InternalTaskType)task.ClientTag)
                {
                    case enum_InternalTaskType.GetTiEvents:
                    case enum_InternalTaskType.GetEvents:
                        _sessionStat.MeterEventsStat.ReceiveBytes += bytesCount;
                        break;
                    case enum_InternalTaskType.GetTiDrums:
                    case enum_InternalTaskType.GetDayDrums:
                        _sessionStat.DrumsStat.ReceiveBytes += bytesCount;
                        break;
                    case enum_InternalTaskType.GetTiProfile:
                    case enum_InternalTaskType.GetMainProfile:
                        _sessionStat.MeterProfileStat.ReceiveBytes += bytesCount;
                        break;
                }
            }
        }

        /// <summary>
        /// Mirror of OnReceivedTask for sent bytes, with the same category mapping and the same
        /// lock.
        /// </summary>
        private void OnSendTask(TkClientTask task, Int32 bytesCount)
        {
            lock (_sessionStat)
            {
                _sessionStat.TotalStat.SentBytes += bytesCount;
                if (task == null || task.ClientTag == null) return;

                switch ((enum_InternalTaskType)task.ClientTag)
                {
                    case enum_InternalTaskType.GetTiEvents:
                    case enum_InternalTaskType.GetEvents:
                        _sessionStat.MeterEventsStat.SentBytes += bytesCount;
                        break;
                    case enum_InternalTaskType.GetTiDrums:
                    case enum_InternalTaskType.GetDayDrums:
                        _sessionStat.DrumsStat.SentBytes += bytesCount;
                        break;
                    case enum_InternalTaskType.GetTiProfile:
                    case enum_InternalTaskType.GetMainProfile:
                        _sessionStat.MeterProfileStat.SentBytes += bytesCount;
                        break;
                }
            }
        }

        /// <summary>
        /// Проиинциализировать соединение
        /// </summary>
        /// <param name="ServerName"></param>
        /// <param name="TkPassword"></param>
        /// <returns></returns>
        public Boolean Connect(String ServerName, String TkPassword)
        {
            // A null or empty server name fails at once, without waiting for the worker or
            // contacting the manager.
            if (String.IsNullOrEmpty(ServerName)) return false;
            // Blocks until RunThr has tried to attach. If attach failed, this call still goes on
            // to the manager.
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            // The tag routes the later result to the Connect branch of RunThr, which stores the
            // protocol version and calls _OnConnected.
            task.ClientTag = enum_InternalTaskType.Connect;
            // Returns only the manager's acceptance. The real outcome, including the protocol
            // version, arrives later through DataFeedBack._OnConnected.
            return TkManager.Connect(task, TkPassword, ServerName, ModuleID);
        }

        /// <summary>
        /// Установить сессионный пароль обмена с ТК
        /// </summary>
        /// <param name="newSessionID"></param>
        /// <returns></returns>
        public Boolean SetSessionId(String newSessionID)
        {
            // Like all manager-level requests, this waits for the worker's attach attempt first.
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.SetSessionID;
            // Completion is reported by _OnSessionIdUpdateComplete with the manager's error code;
            // OnModuleTaskComplete decodes no payload for it.
            return TkManager.SetSessionId(task, newSessionID, ModuleID);
        }

        /// <summary>
        /// Синхронизация описания метода Н, Инфо
        /// </summary>
        /// <param name="ListTI"></param>
        /// <returns></returns>
        public Boolean SyncDescription(List<ENERGY_TI> ListTI)
        {
            // Public entry for the plain block sync. Results come back as a TI_SyncResult list
            // through _OnSyncDesc.
            return this.SyncDescription(ListTI, false);
        }

        /// <summary>
        /// Синхронизация описания
        /// </summary>
        /// <param name="ListTI"></param>
        /// <param name="likeCompressXml">true - передача не XML, а RLE-сжатого XML, аналогично ТК-15</param>
        /// <returns></returns>
        private Boolean SyncDescription(List<ENERGY_TI> ListTI, Boolean likeCompressXml)
        {
            // Waits for the worker before doing any encoding work.
            ThrStartEvent.WaitOne();
            // Holds one block per TI whose encoded init data is non-null. TIs that encode to null
            // are dropped without any report.
            List<SynchronizeDescriptionBlock2> descArray = new List<SynchronizeDescriptionBlock2>();
            Int32 i;
            // This local is a struct, since its fields are assigned without construction. Each Add
            // stores a copy, so reusing it across iterations does not alter earlier entries.
            SynchronizeDescriptionBlock2 descBlock;
            try
            {
                // A null ListTI, or any exception while converting a TI such as a null PROP_
                // chain, makes the whole call return false without sending anything.
                for (i = 0; i < ListTI.Count; i++)
                {
                    // DeviceID is the UTF-8 bytes of the TI's system id. DecodeSyncDescResult
                    // turns each result block's DeviceID back into the TI_ID string.
                    descBlock.DeviceID = Encoding.UTF8.GetBytes(ListTI[i].PROP_.OTHER.SYSTEM_ID_3136);
                    descBlock.InitializeData = TK16L_Energy_client.CommandInitMeterAccountPoint(this.ConvertTIdescToProtocolFormat(ListTI[i]));
                    descBlock.ModuleType = ModuleID;
                    if (descBlock.InitializeData != null)
                        descArray.Add(descBlock);
                }
            }
            catch (Exception)
            {
                return false;
            }

            TkClientTask task = new TkClientTask();
            // Both tags decode through DecodeSyncDescResult. RunThr reports SyncDesc via
            // _OnSyncDesc and SyncDescLikeCompressXml via _OnSyncDescriptionDirectXml.
            task.ClientTag = likeCompressXml ? enum_InternalTaskType.SyncDescLikeCompressXml : enum_InternalTaskType.SyncDesc;
            return TkManager.SyncDescription(task, descArray.ToArray(), ModuleID);
        }

        /// <summary>
        /// Синхронизировать описание как компрессированный XML
        /// </summary>
        /// <param name="Desc"></param>
        /// <returns></returns>
        public Boolean SyncDescriptionDirectXml(ENERGY_STRUCTURE Desc)
        {
            // A null structure is rejected before waiting for the worker.
            if (Desc == null) return false;
            ThrStartEvent.WaitOne();

            // Below protocol version 303 the description goes out as per-TI blocks tagged
            // SyncDescLikeCompressXml instead of through the XML hash exchange.
            if (_protocolVersion < 303)
                return SyncDescription(Desc.LIST_TI, true);

            // First step of a two-step exchange: this task asks the module for its description
            // hash. OnModuleTaskComplete compares the answer with SyncDescHash and, on mismatch,
            // resends the same task object with SyncDescData.
            TkClientTask task = new TkEnergySyncDescTask
            {
                ClientTag = enum_InternalTaskType.GetXmlDescHash,
                DeviceID = new byte[0],
                OutData = TK16L_Energy_client.CommandGetXmlDescHash()
            };

            // CollectXml returns the XML payload and also outputs a byte array. The Base64 text of
            // that array is what gets compared with the string decoded from the module's reply.
            var xmlParser = new EnergyParserXml();
            byte[] outArr;
            ((TkEnergySyncDescTask)task).SyncDescData = xmlParser.CollectXml(Desc, out outArr);
            ((TkEnergySyncDescTask)task).SyncDescHash = Convert.ToBase64String(outArr, 0, outArr.Length);
            // Returns only whether the hash query was queued. The final outcome arrives through
            // _OnSyncDescriptionDirectXml after one or two replies.
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить описание модуля
        /// </summary>
        /// <param name="MaxPortionSize"></param>
        /// <returns></returns>
        public Boolean GetModuleDescription(UInt16 MaxPortionSize)
        {
            // Overload without a progress delegate; the task's delegate field stays null.
            return this.GetModuleDescription(MaxPortionSize, null);
        }

        /// <summary>
        /// Получить хэш описания модуля
        /// </summary>
        private bool GetModuleDescriptionHash()
        {
            // A plain TkClientTask is used here. Because it is not a TkEnergySyncDescTask,
            // OnModuleTaskComplete never resends it and reports the hash through
            // _OnGetModuleDescriptionHash.
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetXmlDescHash;
            // An empty DeviceID is sent, since this request names no TI.
            task.DeviceID = new byte[0];
            task.OutData = TK16L_Energy_client.CommandGetXmlDescHash();
            return TkManager.SendCommand(task, ModuleID);
        }


        /// <summary>
        /// Получить описание модуля
        /// </summary>
        /// <param name="MaxPortionSize"></param>
        /// <returns></returns>
        public Boolean GetModuleDescription(UInt16 MaxPortionSize, GetModuleDescProgressDelegate progressDelegate)
        {
            // The progress delegate travels on the task for the manager to use. The reply is
            // parsed by DecodeModuleDesc and delivered through _OnModuleDesc.
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetModuleDesc;
            task.getModuleDescProgressDlgt = progressDelegate;
            // MaxPortionSize is passed to the manager unchanged; this class does no chunking.
            return TkManager.GetModuleDescription(task, MaxPortionSize, ModuleID);
        }

        /// <summary>
        /// Получить журнал УСПД
        /// </summary>
        /// <param name="StartDt"></param>
        /// <param name="EndDt"></param>
        /// <param name="MaxEvents"></param>
        /// <returns></returns>
        public Boolean GetUspdLogBook(DateTime StartDt, DateTime EndDt, UInt16 MaxEvents)
        {
            // Only the date order is checked, and the check throws synchronously. A MaxEvents of 0
            // is passed on as is.
            if (StartDt > EndDt) throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetUspdLog;
            // The manager fills task.UspdLog, which OnModuleTaskComplete passes through as Data
            // without decoding.
            return TkManager.GetUspdLogBook(task, StartDt, EndDt, MaxEvents, ModuleID);
        }

        /// <summary>
        /// Получить статус источника времени
        /// </summary>
        /// <returns></returns>
        public Boolean GetTimeSourceState()
        {
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetTimeSourceState;
            // The manager fills task.TimeSrcState. RunThr reports ResultCode.Fail with empty
            // fields when that state is null.
            return TkManager.GetTimeSourceState(task, ModuleID);
        }

        /// <summary>
        /// Получить сессионный пароль
        /// </summary>
        /// <returns>Сессионный пароль</returns>
        public Boolean GetSessionId()
        {
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetSessionID;
            // OnModuleTaskComplete accepts this tag without decoding any payload.
            return TkManager.GetSessionId(task, ModuleID);
        }

        /// <summary>
        /// Получить профиль мощности основной
        /// </summary>
        /// <param name="XmlMeter">Точка учета</param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <returns></returns>
        public Boolean GetMainProfileLoad(ENERGY_METER XmlMeter, DateTime StartDT, DateTime EndDT)
        {
            // Validation throws synchronously, before waiting for the worker. A reversed range, a
            // null meter or a meter without a parent TI is rejected; equal start and end dates are
            // allowed.
            if (StartDT > EndDT || XmlMeter == null || XmlMeter.ParentTI == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetMainProfile;
            // The request is addressed by the parent TI's system id. The meter itself is named
            // inside the payload by its factory number.
            task.DeviceID = Encoding.UTF8.GetBytes(XmlMeter.ParentTI.PROP_.OTHER.SYSTEM_ID_3136);
            // The final 65535 is the same constant passed to the other meter-level reads in this
            // class.
            task.OutData = TK16L_Energy_client.CommandReadProfile30Minute(XmlMeter.PROP_.OTHER.METER_FACTORY_NUMBER_3082, StartDT, EndDT, 65535);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить профиль мощности основной
        /// </summary>
        /// <param name="Meter_id"></param>
        /// <param name="TI_id"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <returns></returns>
        public Boolean GetMainProfileLoad(String Meter_id, String TI_id, DateTime StartDT, DateTime EndDT)
        {
            // String overload: the caller supplies the meter serial and TI id directly. They are
            // checked only for null, not for emptiness.
            if (StartDT > EndDT || Meter_id == null || TI_id == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetMainProfile;
            // The TI id string becomes DeviceID, and DecodeProfiles turns those bytes back into
            // TI_id on the reply.
            task.DeviceID = Encoding.UTF8.GetBytes(TI_id);
            task.OutData = TK16L_Energy_client.CommandReadProfile30Minute(Meter_id, StartDT, EndDT,
                                                                          65535);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить полупрофиль мощности
        /// </summary>
        /// <param name="XmlMeter">Точк учета</param>
        /// <param name="ProfilePeriod_sec">Интервал интегрирования в секундах</param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <returns></returns>
        public Boolean GetSecondProfileLoad(ENERGY_METER XmlMeter, UInt16 ProfilePeriod_sec, DateTime StartDT, DateTime EndDT)
        {
            // Same validation as the 30-minute read. The reply goes through DecodeProfiles with
            // Nmin true, which takes the period from the reply itself.
            if (StartDT > EndDT || XmlMeter == null || XmlMeter.ParentTI == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetSecondProfile;
            task.DeviceID = Encoding.UTF8.GetBytes(XmlMeter.ParentTI.PROP_.OTHER.SYSTEM_ID_3136);
            // ProfilePeriod_sec is sent as is; no range check is made here, so 0 reaches the
            // encoder unchanged.
            task.OutData = TK16L_Energy_client.CommandReadProfileNMinute(XmlMeter.PROP_.OTHER.METER_FACTORY_NUMBER_3082, StartDT, EndDT, ProfilePeriod_sec,
                                                                         65535);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить полупрофиль мощности
        /// </summary>
        /// <param name="Meter_id"></param>
        /// <param name="TI_id"></param>
        /// <param name="ProfilePeriod_sec"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <returns></returns>
        public Boolean GetSecondProfileLoad(String Meter_id, String TI_id, UInt16 ProfilePeriod_sec, DateTime StartDT, DateTime EndDT)
        {
            // String overload of the N-minute read, checked only for a reversed range and null
            // ids.
            if (StartDT > EndDT || Meter_id == null || TI_id == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetSecondProfile;
            task.DeviceID = Encoding.UTF8.GetBytes(TI_id);
            // Same encoder and constant as the XML-meter overload, addressed by the given TI id.
            task.OutData = TK16L_Energy_client.CommandReadProfileNMinute(Meter_id, StartDT, EndDT, ProfilePeriod_sec, 65535);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить профиль Тип. Инфо
        /// </summary>
        /// <param name="Ti"></param>
        /// <param name="NminProfile">true - полупрофиль, иначе - основной</param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <param name="UseKT">Использовать ли коэф. трансформации</param>
        /// <param name="UseBypass">Использовать ли обходной выключатель</param>
        /// <returns></returns>
        public Boolean GetTiProfileLoad(ENERGY_TI Ti, Boolean NminProfile, DateTime StartDT, DateTime EndDT, Boolean UseKT, Boolean UseBypass)
        {
            // A TI-level request names no meter. DecodeTiProfiles therefore fills no meter serial,
            // and RunThr forwards the data without any clock shift.
            if (StartDT > EndDT || Ti == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetTiProfile;
            task.DeviceID = Encoding.UTF8.GetBytes(Ti.PROP_.OTHER.SYSTEM_ID_3136);
            // NminProfile picks the N-minute or the main profile inside the encoder; UseKT and
            // UseBypass are sent as flags.
            task.OutData = TK16L_Energy_client.CommandReadTiProfile(NminProfile, StartDT, EndDT, UseKT, UseBypass);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить суточные бары тип. инфо
        /// </summary>
        /// <param name="Ti"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <param name="UseKT">Использовать ли коэф. трансформации</param>
        /// <returns></returns>
        public Boolean GetTiDrums(ENERGY_TI Ti, DateTime StartDT, DateTime EndDT, Boolean UseKT)
        {
            // The reply carries no meter serial, so DecodeTiDrums fills only the container and
            // TI_id. RunThr still sends it through the shared drums branch.
            if (StartDT > EndDT || Ti == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetTiDrums;
            task.DeviceID = Encoding.UTF8.GetBytes(Ti.PROP_.OTHER.SYSTEM_ID_3136);
            // UseKT is the only option sent besides the date range.
            task.OutData = TK16L_Energy_client.CommandReadTiDrums(StartDT, EndDT, UseKT);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить журнал тип. инфо
        /// </summary>
        /// <param name="Ti"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <param name="MaxEventsNumber">Максимальное число возвращаемых событий</param>
        /// <returns></returns>
        public Boolean GetTiLogBook(ENERGY_TI Ti, DateTime StartDT, DateTime EndDT, UInt16 MaxEventsNumber)
        {
            // Events for the TI as a whole. MaxEventsNumber is sent as is, and DecodeTiEvents
            // reads the isLogFull flag back from the reply.
            if (StartDT > EndDT || Ti == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetTiEvents;
            task.DeviceID = Encoding.UTF8.GetBytes(Ti.PROP_.OTHER.SYSTEM_ID_3136);
            task.OutData = TK16L_Energy_client.CommandReadTiEvents(StartDT, EndDT, MaxEventsNumber);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить месячные бары
        /// </summary>
        /// <param name="XmlMeter"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <returns></returns>
        public Boolean GetMonthDrums(ENERGY_METER XmlMeter, DateTime StartDT, DateTime EndDT)
        {
            // Month and day drums use the same CommandReadDrums encoder and differ only in the
            // drum type argument.
            if (StartDT > EndDT || XmlMeter == null || XmlMeter.ParentTI == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetMonthDrums;
            task.DeviceID = Encoding.UTF8.GetBytes(XmlMeter.ParentTI.PROP_.OTHER.SYSTEM_ID_3136);
            // The reply is decoded by DecodeDrums and reaches the callback through _OnDrums.
            task.OutData = TK16L_Energy_client.CommandReadDrums(XmlMeter.PROP_.OTHER.METER_FACTORY_NUMBER_3082, StartDT, EndDT, enum_Energy_Meter_Drum_Type.MonthDrum, 65535);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить месячные бары
        /// </summary>
        /// <param name="Meter_id"></param>
        /// <param name="TI_id"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <returns></returns>
        public Boolean GetMonthDrums(String Meter_id, String TI_id, DateTime StartDT, DateTime EndDT)
        {
            // String overload of the month-drum read, checked only for a reversed range and null
            // ids.
            if (StartDT > EndDT || Meter_id == null || TI_id == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetMonthDrums;
            task.DeviceID = Encoding.UTF8.GetBytes(TI_id);
            task.OutData = TK16L_Energy_client.CommandReadDrums(Meter_id, StartDT, EndDT, enum_Energy_Meter_Drum_Type.MonthDrum, 65535);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить суточные бары
        /// </summary>
        /// <param name="XmlMeter"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <returns></returns>
        public Boolean GetDayDrums(ENERGY_METER XmlMeter, DateTime StartDT, DateTime EndDT)
        {
            // Uses the same decoder as month drums. DecodeDrums relabels the unit GetMonthDrums,
            // and the callback is the same _OnDrums either way.
            if (StartDT > EndDT || XmlMeter == null || XmlMeter.ParentTI == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetDayDrums;
            task.DeviceID = Encoding.UTF8.GetBytes(XmlMeter.ParentTI.PROP_.OTHER.SYSTEM_ID_3136);
            task.OutData = TK16L_Energy_client.CommandReadDrums(XmlMeter.PROP_.OTHER.METER_FACTORY_NUMBER_3082, StartDT, EndDT, enum_Energy_Meter_Drum_Type.DayDrum, 65535);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить суточные бары
        /// </summary>
        /// <param name="Meter_id"></param>
        /// <param name="TI_id"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <returns></returns>
        public Boolean GetDayDrums(String Meter_id, String TI_id, DateTime StartDT, DateTime EndDT)
        {
            // String overload of the day-drum read with the same checks.
            if (StartDT > EndDT || Meter_id == null || TI_id == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetDayDrums;
            task.DeviceID = Encoding.UTF8.GetBytes(TI_id);
            task.OutData = TK16L_Energy_client.CommandReadDrums(Meter_id, StartDT, EndDT, enum_Energy_Meter_Drum_Type.DayDrum, 65535);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить журнал событий
        /// </summary>
        /// <param name="XmlMeter"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <param name="MaxEventsNumber">Максимальное число возвращаемых событий</param>
        /// <returns></returns>
        public Boolean GetLogBook(ENERGY_METER XmlMeter, DateTime StartDT, DateTime EndDT, UInt16 MaxEventsNumber)
        {
            // Meter event log. DecodeEvents reads the meter serial back from the reply and uses it
            // for the clock shift in RunThr.
            if (StartDT > EndDT || XmlMeter == null || XmlMeter.ParentTI == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetEvents;
            task.DeviceID = Encoding.UTF8.GetBytes(XmlMeter.ParentTI.PROP_.OTHER.SYSTEM_ID_3136);
            // MaxEventsNumber caps how many events the request asks for; the reply's isLogFull
            // flag is decoded separately.
            task.OutData = TK16L_Energy_client.CommandReadEvents(XmlMeter.PROP_.OTHER.METER_FACTORY_NUMBER_3082, StartDT, EndDT, MaxEventsNumber);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить журнал событий
        /// </summary>
        /// <param name="Meter_id"></param>
        /// <param name="TI_id"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <param name="MaxEventsNumber">Максимальное число возвращаемых событий</param>
        /// <returns></returns>
        public Boolean GetLogBook(String Meter_id, String TI_id, DateTime StartDT, DateTime EndDT, UInt16 MaxEventsNumber)
        {
            // String overload of the event-log read with the same checks.
            if (StartDT > EndDT || Meter_id == null || TI_id == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetEvents;
            task.DeviceID = Encoding.UTF8.GetBytes(TI_id);
            task.OutData = TK16L_Energy_client.CommandReadEvents(Meter_id, StartDT, EndDT, MaxEventsNumber);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить сессионный журнал
        /// </summary>
        /// <param name="XmlMeter"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <param name="MaxEventsNumber">Максимальное число возвращаемых событий</param>
        /// <returns></returns>
        public Boolean GetMeterSessionLogBook(ENERGY_METER XmlMeter, DateTime StartDT, DateTime EndDT, UInt16 MaxEventsNumber)
        {
            // Encoded as a link-state history request. The reply is decoded as MeterSessionLogData
            // and shifted by the meter's ClockShiftH.
            if (StartDT > EndDT || XmlMeter == null || XmlMeter.ParentTI == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetMeterSessionLog;
            task.DeviceID = Encoding.UTF8.GetBytes(XmlMeter.ParentTI.PROP_.OTHER.SYSTEM_ID_3136);
            task.OutData = TK16L_Energy_client.CommandReadLinkStateHistory(XmlMeter.PROP_.OTHER.METER_FACTORY_NUMBER_3082, StartDT, EndDT, MaxEventsNumber);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Получить журнал сессий
        /// </summary>
        /// <param name="Meter_id"></param>
        /// <param name="TI_id"></param>
        /// <param name="StartDT">Дата начала выборки данных</param>
        /// <param name="EndDT">Дата конца выборки данных</param>
        /// <param name="MaxEventsNumber">Максимальное число возвращаемых событий</param>
        /// <returns></returns>
        public Boolean GetMeterSessionLogBook(String Meter_id, String TI_id, DateTime StartDT, DateTime EndDT, UInt16 MaxEventsNumber)
        {
            // String overload of the session-log read with the same checks.
            if (StartDT > EndDT || Meter_id == null || TI_id == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.GetMeterSessionLog;
            task.DeviceID = Encoding.UTF8.GetBytes(TI_id);
            task.OutData = TK16L_Energy_client.CommandReadLinkStateHistory(Meter_id, StartDT, EndDT, MaxEventsNumber);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Установить время
        /// </summary>
        /// <param name="MaxDeviation_sec">Макс. дельта секунд</param>
        /// <param name="MinDeviation_msec">Мин. дельта милисекунд</param>
        /// <param name="MaxDelay_msec">Макс. период опроса каналов</param>
        /// <param name="SetTimePswd">Пароль</param>
        /// <returns></returns>
        public Boolean SetTime(UInt32 MaxDeviation_sec, UInt32 MinDeviation_msec, UInt16 MaxDelay_msec, String SetTimePswd)
        {
            // All parameters, including the password, go to the manager unchanged. The time and
            // channel delays come back through _OnSetTime, both as 0 when no result is supplied.
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.SetTime;
            return TkManager.SetTime(task, MaxDeviation_sec, MinDeviation_msec, MaxDelay_msec, SetTimePswd, ModuleID);
        }

        /// <summary>
        /// Запустить передачу качества доступа
        /// </summary>
        /// <param name="MeterSerial">Заводской номер прибора учета</param>
        /// <param name="Ti_id">Внешний идентификатор ТИ</param>
        /// <returns></returns>
        public Boolean StartQualityTransfer(String MeterSerial, String Ti_id, Boolean StopDataTransferAfterServerDisconnect)
        {
            // Both ids must be non-null. StopDataTransferAfterServerDisconnect is encoded into the
            // command.
            if (MeterSerial == null || Ti_id == null)
                throw new TMy_Exception("Введенные данные некорректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.StartReadQuality;
            task.DeviceID = Encoding.UTF8.GetBytes(Ti_id);
            task.OutData = TK16L_Energy_client.CommandStartReadQuaility(MeterSerial, StopDataTransferAfterServerDisconnect);
            // The manager's data transfer is switched on before the start command is sent. Its
            // result is ignored, and the method returns only the send result.
            TkManager.StartDataTransfer(ModuleID);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Запустить передачу качества
        /// </summary>
        /// <param name="MeterSerial">Заводской номер прибора учета</param>
        /// <param name="Ti_id">Внешний идентификатор ТИ</param>
        /// <param name="RefreshPreiod_sec">Период обновления данных</param>
        /// <param name="CashOnly">true - передавать только данные из кэша</param>
        /// <returns></returns>
        public Boolean StartQualityTransfer(String MeterSerial, String Ti_id, UInt16 RefreshPreiod_sec, Boolean CashOnly)
        {
            // Variant with a refresh period. Both ids must be non-null here too.
            if (MeterSerial == null || Ti_id == null)
                throw new TMy_Exception("Введенные данные неккоректны");
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.StartReadQuality;
            task.DeviceID = Encoding.UTF8.GetBytes(Ti_id);
            task.OutData = TK16L_Energy_client.CommandStartReadQuaility(MeterSerial, RefreshPreiod_sec);
            // With CashOnly the encoded command is built but not sent: only the manager's data
            // transfer is started, and its result is returned.
            if (CashOnly)
                return TkManager.StartDataTransfer(ModuleID);

            // Without CashOnly the transfer is started and the command is sent, and only the send
            // result is returned.
            TkManager.StartDataTransfer(ModuleID);
            return TkManager.SendCommand(task, ModuleID);
        }

        public Boolean StartQualityTransferCashOnly()
        {
            ThrStartEvent.WaitOne();
            // Arms WaitQualityDataReceived. No start command reaches the module; only the
            // manager's data transfer is switched on.
            _startQualityTransferCashOnlySended = true;
            return TkManager.StartDataTransfer(ModuleID);
        }

        /// <summary>
        /// Остановить передачу качества доступа
        /// </summary>
        /// <param name="MeterSerial"></param>
        /// <param name="Ti_id">Внешний идентификатор ТИ (допустимо null)</param>
        /// <returns></returns>
        public Boolean StopQualityTransfer(String MeterSerial, String Ti_id)
        {
            // Ti_id may be null, in which case DeviceID is empty. MeterSerial is passed to the
            // encoder without a check.
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.StopReadQuality;
            task.DeviceID = Encoding.UTF8.GetBytes(Ti_id ?? "");
            task.OutData = TK16L_Energy_client.CommandStopReadQuality(MeterSerial);
            return TkManager.SendCommand(task, ModuleID);
        }

        /// <summary>
        /// Писать файл на модуль
        /// </summary>
        /// <param name="filepath">Путь к файлу</param>
        /// <param name="data">Данные</param>
        /// <param name="MaxPorsionSize">Максимальная длина порции данных</param>
        /// <returns></returns>
        public Boolean WriteFile(String filepath, byte[] data, UInt16 MaxPorsionSize)
        {
            // Splitting the data into portions of MaxPorsionSize is left to the manager.
            // Completion arrives through _OnWriteFileComplete.
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.WriteFile;
            return TkManager.WriteFile(task, filepath, data, MaxPorsionSize, ModuleID);
        }

        /// <summary>
        /// Блокирует вызывающий поток пока не поступит новая партия данных качества, 
        /// либо пока не пройдет указанный таймаут
        /// </summary>
        /// <param name="timeoutMs">таймаут</param>
        public void WaitQualityDataReceived(int timeoutMs)
        {
            // Returns at once unless StartQualityTransferCashOnly has been called before.
            if (!_startQualityTransferCashOnlySended)
            {
                return;
            }

            // Stays in the loop while batches keep arriving; it returns only after a full
            // timeoutMs passes with no new batch. With batches every 500 ms and timeoutMs 1000 it
            // stays blocked, and it returns about 1.1 s after the last batch (100 ms sleep plus
            // 1000 ms wait).
            while (_waitQualityEvent.WaitOne(timeoutMs, false))
            {
                _waitQualityEvent.Reset();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Добавить команды на счетчик
        /// </summary>
        /// <param name="pointID"></param>
        /// <param name="commands"></param>
        /// <returns></returns>
        public Boolean AddPowerCommands(String pointID, ConsumerPowerManagementStore commands)
        {
            // This and the following consumer methods do not wait on ThrStartEvent. They convert
            // pointID with StringToData instead of Encoding.UTF8.
            var task = new TkClientTask
            {
                ClientTag = enum_InternalTaskType.AddPowerCommand,
                DeviceID = pointID.StringToData(),
                OutData = TK16L_Energy_client.CommandAddPowerCommands(commands)
            };
            // ModuleType returns ModuleID, so this is the same module id the other requests pass.
            return TkManager.SendCommand(task, ModuleType);
        }

        /// <summary>
        /// compress, maxCount and meterList are encoded into the request. In RunThr the reply is
        /// shifted once per listed meter with a numeric serial.
        /// </summary>
        public Boolean ReadConsumerPower(String pointID, Boolean compress, UInt16 maxCount, MeterCommandParams[] meterList)
        {
            var task = new TkClientTask
            {
                ClientTag = enum_InternalTaskType.ReadConsumerPower,
                DeviceID = pointID.StringToData(),
                OutData = TK16L_Energy_client.CommandReadConsumerPower(compress, maxCount, meterList)
            };
            return TkManager.SendCommand(task, ModuleType);
        }

        /// <summary>
        /// Asks the module to poll one meter now; the encoder's second argument is null. The result
        /// comes back as a CommandResult through _OnPollMeterCommand.
        /// </summary>
        public Boolean PollMeter(String pointID, String meterSerial)
        {
            var task = new TkClientTask
            {
                ClientTag = enum_InternalTaskType.PollMeterCommand,
                DeviceID = pointID.StringToData(),
                OutData = TK16L_Energy_client.CommandPollMeterNow(meterSerial, null)
            };
            return TkManager.SendCommand(task, ModuleType);
        }

        /// <summary>
        /// Добавить команды опросу приборов учета по "прямой технологии"
        /// </summary>
        /// <param name="pointID"></param>
        /// <param name="commands"></param>
        /// <returns></returns>
        public Boolean AddMeterDirectCommands(String pointID, ConsumerMeterDirectCommandsStore commands)
        {
            // Queues direct-technology commands on the module. The reply decodes to a
            // CommandResult, and RunThr reports null Data as CommandResult.Fail.
            var task = new TkClientTask
            {
                ClientTag = enum_InternalTaskType.AddMeterDirectCommands,
                DeviceID = pointID.StringToData(),
                OutData = TK16L_Energy_client.CommandAddMeterDirectCommands(commands)
            };
            return TkManager.SendCommand(task, ModuleType);
        }

        /// <summary>
        /// Получить очередь команд "прямой" технологии чтения приборов учета
        /// </summary>
        /// <param name="pointID"></param>
        /// <param name="compress"></param>
        /// <param name="maxCount"></param>
        /// <param name="meterList"></param>
        /// <returns></returns>
        public Boolean ReadDirectCommandsStore(String pointID, Boolean compress, UInt16 maxCount, MeterCommandParams[] meterList)
        {
            // Reads the module's direct-command queue. The overflow flag and command list are
            // shifted per meter in RunThr before _OnReadMeterDirectCommandsStore is called.
            var task = new TkClientTask
            {
                ClientTag = enum_InternalTaskType.ReadMeterDirectCommandsStore,
                DeviceID = pointID.StringToData(),
                OutData = TK16L_Energy_client.CommandReadMeterDirectCommandsStore(compress, maxCount, meterList)
            };
            return TkManager.SendCommand(task, ModuleType);
        }

        /// <summary>
        /// Reads the tariff schedule queue. It is handled in RunThr the same way as the
        /// direct-command queue and reported by _OnReadTariffStore.
        /// </summary>
        public Boolean ReadTariffStore(String pointID, Boolean compress, UInt16 maxCount, Quarerio.Energy.PLC.DM.Protocol.MeterParams[] meterList)
        {
            var task = new TkClientTask
            {
                ClientTag = enum_InternalTaskType.ReadTariffStore,
                DeviceID = pointID.StringToData(),
                OutData = TK16L_Energy_client.CommandReadTariffStore(compress, maxCount, meterList)
            };
            return TkManager.SendCommand(task, ModuleType);
        }

        #region I_TK16ClientModule Members


        /// <summary>
        /// Завершить поток
        /// </summary>
        public void TerminateThread()
        {
            // Taking the CompletedTasks lock orders this Set with the worker's empty-queue reset,
            // so the worker wakes from its 30-second wait instead of missing the signal.
            lock (CompletedTasks)
            {
                GoWorkEvent.Set();
            }

            // Set after waking the worker. The worker only reads it in the loop condition, after
            // finishing the pass it is in.
            ThreadTerminateEvent.Set();
        }

        /// <summary>
        /// Worker loop: wait for work, forward any quality batch, then take all completed results
        /// in one swap and dispatch each one by DataID. Callbacks run on this thread outside the
        /// queue locks, so producers can keep adding while handlers run.
        /// </summary>
        private void RunThr()
        {
            // If attach fails, waiting request methods are still released and this thread exits.
            // Later requests still reach the manager, but no results are delivered.
            if (!TkManager.ATTACH_MODULE(this))
            {
                ThrStartEvent.Set(); //Возвращаем ошибку потоку
                return;
            }

            // Released only after a successful attach, so requests that were waiting go out once
            // the module is registered.
            ThrStartEvent.Set();
            DataUnit ReceivedUnit = null;
            List<DataUnit> ToProcess = new List<DataUnit>();
            do
            {
                // On timeout, continue jumps to the loop condition, so an idle pass does nothing
                // but the terminate check.
                if (!GoWorkEvent.WaitOne(WaitAnyWorkTimeOut_msec, false))
                    continue;
                //Получение данных качества
                QualityData[] arrQuality = null;
                // The batch is swapped out under the lock, so OnModuleDataReceived can append new
                // records while callbacks for this batch run.
                lock (ReceivedData)
                {
                    if (ReceivedData.Count > 0)
                    {
                        arrQuality = ReceivedData.ToArray();
                        ReceivedData.Clear();
                    }
                }
                if (arrQuality != null && arrQuality.Length > 0)
                {
                    foreach (var oQuality in arrQuality)
                    {
                        var meter = this.FindMeter(oQuality.MeterSerial);
                        if (meter != null)
                        {
                            // Each record is shifted by its meter's ClockShiftH. Records whose
                            // serial is unknown are forwarded unshifted.
                            oQuality.ShiftData(meter.ClockShiftH);
                        }
                    }
                    // Quality batches are forwarded before any completed tasks of the same
                    // wake-up.
                    DataFeedBack._OnQualityDataReceived(arrQuality);
                }
                //Получение обратной связи
                lock (CompletedTasks)
                {
                    // The empty checks and the Reset run under the same locks that
                    // OnModuleTaskComplete and OnModuleDataReceived hold while they add and set
                    // GoWorkEvent. A completion or a quality batch therefore cannot slip in
                    // between the check and the reset and be left waiting.
                    if (CompletedTasks.Count == 0)
                    {
                        lock (ReceivedData)
                        {
                            if (ReceivedData.Count == 0)
                                GoWorkEvent.Reset();
                        }
                        // continue skips dispatch and goes to the terminate check. If quality data
                        // arrived meanwhile, GoWorkEvent stays set and the next wait returns at
                        // once.
                        continue;
                    }
                    // Copies every pending result and clears the list in one step under the lock.
                    // Results are then handled in arrival order, and none is dispatched twice.
                    ToProcess = CompletedTasks.GetRange(0, CompletedTasks.Count);
                    CompletedTasks.Clear();
                }
                for (int i = 0; i < ToProcess.Count; i++)
                {
                    ReceivedUnit = ToProcess[i];
                    switch (ReceivedUnit.DataID)
                    {
                        // Stores the reported protocol version, which SyncDescriptionDirectXml
                        // later compares with 303. A null result is reported as version 0 with no
                        // info.
                        case enum_InternalTaskType.Connect:
                            TkClientTask.ConnectSuccessResult connResult = (TkClientTask.ConnectSuccessResult)ReceivedUnit.Data;
                            if (connResult != null)
                            {
                                this._protocolVersion = connResult.protocolVersion;
                                DataFeedBack._OnConnected(ReceivedUnit.ProccessExc, connResult.protocolVersion, connResult.Info);
                            }
                            else DataFeedBack._OnConnected(ReceivedUnit.ProccessExc, 0, null);
                            break;
                        case enum_InternalTaskType.Disconnect:
                            DataFeedBack._OnDisconnected(ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.GetMonthDrums: //месячные бары
                        case enum_InternalTaskType.GetDayDrums:  //Суточные бары
                        case enum_InternalTaskType.GetTiDrums: //Суточные бары тип. учета
                            // Null Data, from transport errors, task exceptions or decode
                            // failures, is forwarded without a shift. The casts expect a DrumsData
                            // for all three tags.
                            if (ReceivedUnit.Data != null)
                            {
                                var meter = this.FindMeter(((DrumsData)ReceivedUnit.Data).MeterSerial);
                                if (meter != null)
                                    ((DrumsData)ReceivedUnit.Data).ShiftData(meter.ClockShiftH);
                            }
                            DataFeedBack._OnDrums((DrumsData)ReceivedUnit.Data, ReceivedUnit.ResultCode, ReceivedUnit.CmdErrCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;

                        case enum_InternalTaskType.GetEvents: //Журнал
                        case enum_InternalTaskType.GetTiEvents: //Журнал тип. учета
                            // Meter and TI event logs share EventLogData and one callback. Only
                            // the meter variant has a serial decoded from the reply.
                            if (ReceivedUnit.Data != null)
                            {
                                var meter = this.FindMeter(((EventLogData)ReceivedUnit.Data).MeterSerial);
                                if (meter != null)
                                    ((EventLogData)ReceivedUnit.Data).ShiftData(meter.ClockShiftH);
                            }
                            DataFeedBack._OnLogBook((EventLogData)ReceivedUnit.Data, ReceivedUnit.ResultCode, ReceivedUnit.CmdErrCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        // Main and N-minute profiles share ProfileLoadData and the same
                        // _OnProfiles callback.
                        case enum_InternalTaskType.GetMainProfile:  //Основной профиль
                        case enum_InternalTaskType.GetSecondProfile:
                            if (ReceivedUnit.Data != null)
                            {
                                var meter = this.FindMeter(((ProfileLoadData)ReceivedUnit.Data).MeterSerial);
                                if (meter != null && ReceivedUnit.Data != null)
                                    ((ProfileLoadData)ReceivedUnit.Data).ShiftData(meter.ClockShiftH);
                            }
                            DataFeedBack._OnProfiles((ProfileLoadData)ReceivedUnit.Data, ReceivedUnit.ResultCode, ReceivedUnit.CmdErrCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        // Only the error code and exception are reported; no payload exists for
                        // this tag.
                        case enum_InternalTaskType.SetSessionID:
                            DataFeedBack._OnSessionIdUpdateComplete(ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.SetTime:
                            TkClientTask.SetDateTimeSuccessResult setTimeResult = (TkClientTask.SetDateTimeSuccessResult)ReceivedUnit.Data;
                            // Without a result both delays are reported as 0, the channel delay as
                            // a UInt16 zero.
                            DataFeedBack._OnSetTime((setTimeResult != null ? setTimeResult.TimeDelay : 0), (setTimeResult != null ? setTimeResult.ChannelDelay : Convert.ToUInt16(0)), ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        // Only SyncDesc reaches this branch. SyncDescLikeCompressXml decodes to
                        // the same list but is reported below without it.
                        case enum_InternalTaskType.SyncDesc:
                            DataFeedBack._OnSyncDesc((List<TI_SyncResult>)ReceivedUnit.Data, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.GetMeterSessionLog:
                            if (ReceivedUnit.Data != null)
                            {
                                var meter = this.FindMeter(((MeterSessionLogData)ReceivedUnit.Data).MeterSerial);
                                if (meter != null)
                                    ((MeterSessionLogData)ReceivedUnit.Data).ShiftData(meter.ClockShiftH);
                            }
                            // Shifted like the other meter data when the serial is found in
                            // _meterList.
                            DataFeedBack._OnMeterSessionLog((MeterSessionLogData)ReceivedUnit.Data, ReceivedUnit.ResultCode, ReceivedUnit.CmdErrCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.GetModuleDesc:
                            // Data is either the parsed structure or, when the module has no
                            // description file, an empty ENERGY_STRUCTURE.
                            DataFeedBack._OnModuleDesc((ENERGY_STRUCTURE)ReceivedUnit.Data, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.StartReadQuality:
                            // The start and stop callbacks receive the command and result codes in
                            // the order CmdErrCode, then ResultCode.
                            DataFeedBack._OnStartReadQuality(ReceivedUnit.CmdErrCode, ReceivedUnit.ResultCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.StopReadQuality:
                            DataFeedBack._OnStopReadQuality(ReceivedUnit.CmdErrCode, ReceivedUnit.ResultCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.GetUspdLog:
                            var uspdBook = (TkClientTask.UspdLogBookResult)ReceivedUnit.Data;
                            // A null log result is reported as ResultCode.Fail with no events and
                            // isNotFull false.
                            if (uspdBook == null) DataFeedBack._OnUspdLogBook(null, false, Quarerio.TK16L.ProtocolModule.ResultCode.Fail, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            else DataFeedBack._OnUspdLogBook(uspdBook.Events, uspdBook.isNotFull, uspdBook.ResCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.GetTimeSourceState:
                            var timeState = (TkClientTask.TimeSourceState)ReceivedUnit.Data;
                            // A null state is reported as ResultCode.Fail with empty source, link
                            // state and time zone fields.
                            if (timeState == null) DataFeedBack._OnTimeSourceState(TimeSyncType.None, null, TimeSyncLinkState.None, 0, null, "", Quarerio.TK16L.ProtocolModule.ResultCode.Fail, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            else DataFeedBack._OnTimeSourceState(timeState.ClockSrcType, timeState.LastSetDtUtc, timeState.SrcLinkState, timeState.LastClockOffset, timeState.TkDataTimeUtc, timeState.TkTimeZone, timeState.ResCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.WriteFile:
                            DataFeedBack._OnWriteFileComplete(ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.GetTiProfile:
                            // Forwarded without a clock shift, since the TI profile reply names no
                            // meter.
                            DataFeedBack._OnTiProfiles((TiProfileLoadData)ReceivedUnit.Data, ReceivedUnit.ResultCode, ReceivedUnit.CmdErrCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.GetXmlDescHash:
                            // Reached only for a successful reply to a plain hash request. Every
                            // other hash reply is relabelled SyncCompressXmlDesc in
                            // OnModuleTaskComplete.
                            DataFeedBack._OnGetModuleDescriptionHash((String)ReceivedUnit.Data, ReceivedUnit.ResultCode, ReceivedUnit.CmdErrCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.SyncCompressXmlDesc:
                        case enum_InternalTaskType.SyncDescLikeCompressXml:
                            // Reports the end of a direct XML sync: a matched hash, a failed hash
                            // query, the reply to the resent SyncCompressXmlDesc command, or the
                            // block fallback.
                            DataFeedBack._OnSyncDescriptionDirectXml(ReceivedUnit.ResultCode, ReceivedUnit.CmdErrCode, ReceivedUnit.ProcessErrCode, ReceivedUnit.ProccessExc);
                            break;
                        case enum_InternalTaskType.AddPowerCommand:
                            // Null Data, from a transport error, a task exception or a decode
                            // failure, is reported as CommandResult.Fail.
                            if (ReceivedUnit.Data == null)
                                DataFeedBack._OnAddPowerCommands(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, CommandResult.Fail);
                            else DataFeedBack._OnAddPowerCommands(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, (CommandResult)ReceivedUnit.Data);
                            break;
                        case enum_InternalTaskType.ReadConsumerPower:
                            {
                                // Without data the overflow flag is reported as false and the list
                                // as null.
                                if (ReceivedUnit.Data == null)
                                    DataFeedBack._OnReadConsumerPower(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, false, null);
                                else
                                {
                                    var powerData = (ConsumerPowerStoreData)ReceivedUnit.Data;

                                    if (_meterList != null)
                                    {
                                        foreach (TK16ClientEnergyMeter m in _meterList)
                                        {
                                            int intSerial;

                                            // Only meters whose serial parses as an Int32 are
                                            // applied, and the parsed number is passed to
                                            // ShiftData. For example "001234" is passed as 1234,
                                            // while "A-17" is skipped.
                                            if (TryParse(m.Serial, out intSerial))
                                            {
                                                powerData.ShiftData(m.ClockShiftH, intSerial);
                                            }
                                        }
                                    }

                                    // The shifted overflow flag and per-meter power list are
                                    // forwarded, not the container object.
                                    DataFeedBack._OnReadConsumerPower(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, powerData.overflow, powerData.meterPowerList);
                                }
                            } break;
                        case enum_InternalTaskType.AddMeterDirectCommands:
                            if (ReceivedUnit.Data == null)
                                DataFeedBack._OnAddMeterDirectCommands(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, CommandResult.Fail);
                            else DataFeedBack._OnAddMeterDirectCommands(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, (CommandResult)ReceivedUnit.Data);
                            break;
                        case enum_InternalTaskType.PollMeterCommand:
                            // Same Fail substitution as for power and direct commands.
                            if (ReceivedUnit.Data == null)
                                DataFeedBack._OnPollMeterCommand(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, CommandResult.Fail);
                            else DataFeedBack._OnPollMeterCommand(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, (CommandResult)ReceivedUnit.Data);
                            break;
                        case enum_InternalTaskType.ReadMeterDirectCommandsStore:
                            {
                                if (ReceivedUnit.Data == null)
                                    DataFeedBack._OnReadMeterDirectCommandsStore(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, false, null);
                                else
                                {
                                    var commandData = (ConsumerMeterDirectCommandStoreData)ReceivedUnit.Data;

                                    if (_meterList != null)
                                    {
                                        foreach (TK16ClientEnergyMeter m in _meterList)
                                        {
                                            int intSerial;

                                            // Same numeric-serial rule as for consumer power: each
                                            // listed meter with a parseable serial shifts its own
                                            // entries.
                                            if (TryParse(m.Serial, out intSerial))
                                            {
                                                commandData.ShiftData(m.ClockShiftH, intSerial);
                                            }
                                        }
                                    }

                                    DataFeedBack._OnReadMeterDirectCommandsStore(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, commandData.overflow, commandData.meterCommandList);
                                }
                            } break;
                        case enum_InternalTaskType.ReadTariffStore:
                            {
                                if (ReceivedUnit.Data == null)
                                    DataFeedBack._OnReadTariffStore(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, false, null);
                                else
                                {
                                    var commandData = (ConsumerMeterTariffStoreData)ReceivedUnit.Data;

                                    if (_meterList != null)
                                    {
                                        foreach (TK16ClientEnergyMeter m in _meterList)
                                        {
                                            int intSerial;

                                            // Same numeric-serial rule, applied to the tariff
                                            // list.
                                            if (TryParse(m.Serial, out intSerial))
                                            {
                                                commandData.ShiftData(m.ClockShiftH, intSerial);
                                            }
                                        }
                                    }

                                    DataFeedBack._OnReadTariffStore(ReceivedUnit.ProccessExc, ReceivedUnit.ProcessErrCode, commandData.overflow, commandData.meterTariffList);
                                }
                            } break;
                    }
                }
                // ToProcess is replaced by a new GetRange copy on each pass that has results;
                // clearing it only drops the references to units already handled.
                ToProcess.Clear();
            } while (!ThreadTerminateEvent.WaitOne(WaitTerminateTimeOut_msec, false));
        }


        /// <summary>
        /// Разорвать соединение с ТК
        /// </summary>
        /// <returns></returns>
        public Boolean Disconnect()
        {
            ThrStartEvent.WaitOne();
            TkClientTask task = new TkClientTask();
            task.ClientTag = enum_InternalTaskType.Disconnect;
            // The disconnect result reaches _OnDisconnected with only the task's exception.
            return TkManager.Disconnect(task, ModuleID);
        }

        /// <summary>
        /// Проверяет состояние соединения
        /// </summary>
        /// <returns></returns>
        public Boolean Connected
        {
            // Reads the manager's state directly; this class does not track connection state
            // itself.
            get { return TkManager.Connected; }
        }

        /// <summary>
        /// Конвертировать описание в формат протокола для инициализации ТТТ
        /// </summary>
        /// <param name="DescTI"></param>
        /// <returns></returns>
        private AccountInitParams ConvertTIdescToProtocolFormat(ENERGY_TI DescTI)
        {
            // Maps a TI description to init params. Only meters with at least one TK link are
            // included, and all channel and timing settings come from the first link, LIST_TK[0].
            AccountInitParams InitParamsStruct = new AccountInitParams();
            InitParamsStruct.BarCode = DescTI.PROP_.OTHER.BARCODE_3136;
            InitParamsStruct.Marking = DescTI.PROP_.OTHER.MARKIROVKA_3136;
            InitParamsStruct.MountingPlace = DescTI.PROP_.OTHER.LINE_NAME_3136;
            InitParamsStruct.TransformKoeff = DescTI.PROP_.COEFF.COEFF;
            InitParamsStruct.AddInfo = new AccountPointAdditionalInfo();
            InitParamsStruct.AddInfo.SectionNumber = DescTI.PROP_.OTHER.SECTION_NUMBER;
            InitParamsStruct.AddInfo.Voltage = DescTI.PROP_.OTHER.VOLTAGE;
            Int32 i;
            for (i = 0; i < DescTI.LIST_METERS.Count; i++)
            {
                // Meters with a null or empty LIST_TK are left out of MetersArray.
                if (DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK != null)
                {
                    if (DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK.Count > 0)
                    {
                        MeterInitParams meterInitParams = new MeterInitParams();
                        meterInitParams.BarCode = DescTI.LIST_METERS[i].PROP_.INFO.BARCODE_3082;
                        // Empty arrays rather than null are used for every AdditionalParams-style
                        // field, apart from the packed common params below.
                        meterInitParams.LinkParams.AdditionalLinkParams = new byte[0];
                        meterInitParams.LinkParams.LineAddressCommonData = DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168;
                        meterInitParams.LinkParams.LineAddressCommonSnapshot = DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_QUAL_COMMON_CHANNEL_3168;
                        meterInitParams.LinkParams.LineAddressReservData = DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_RESERV_CHANNEL_3168;
                        meterInitParams.LinkParams.LineAddressReservSnapshot = DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_QUAL_RESERV_CHANNEL_3168;
                        meterInitParams.LinkParams.LinkParams = DescTI.LIST_METERS[i].PROP_.LINK_PARAM.METER_LINK_PARAMS_3082_PROTOCOL_FORMAT;
                        meterInitParams.LinkParams.MeterAddress = DescTI.LIST_METERS[i].PROP_.LINK_PARAM.METER_LINK_NUMBER_3082;
                        meterInitParams.LinkParams.MeterType = (UInt16)(DescTI.LIST_METERS[i].PROP_.OTHER.METER_TYPE_3082);
                        meterInitParams.LinkParams.Password = DescTI.LIST_METERS[i].PROP_.LINK_PARAM.METER_PASSWORD_3082;
                        meterInitParams.Marking = DescTI.LIST_METERS[i].PROP_.INFO.MARKIROVKA_3082;
                        // Every included meter is declared Online, whatever its description says.
                        meterInitParams.MeterParams.ActiveStatus = MeterActiveStatus.Online;
                        meterInitParams.MeterParams.CoefParams.CoefImpulseKWt = (UInt32)DescTI.LIST_METERS[i].PROP_.COEFF.IMP_WT_3082;
                        meterInitParams.MeterParams.CoefParams.CoefImpulseVR = (UInt32)DescTI.LIST_METERS[i].PROP_.COEFF.IMP_WAR_3082;
                        meterInitParams.MeterParams.CoefParams.CoefScale = (UInt32)DescTI.LIST_METERS[i].PROP_.COEFF.SCALE_FACTOR_3082;
                        meterInitParams.MeterParams.CoefParams.AdditionalParams = new byte[0];
                        meterInitParams.MeterParams.CommonParams.CountLinkRetry = (Byte)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.LINK_RETRY_COUNT_3168;
                        // Any positive DO_TIME_SYNC value enables clock synchronisation. Zero or a
                        // negative value sends no read flags.
                        if (DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.DO_TIME_SYNC_3168 > 0)
                            meterInitParams.MeterParams.CommonParams.DataRead = DataRead.SynchronizeClock;
                        else meterInitParams.MeterParams.CommonParams.DataRead = 0x00;
                        meterInitParams.MeterParams.CommonParams.DelayLastProfileReadSec = (UInt16)(DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.SUBHOUR_READ_DELAY_3168);
                        meterInitParams.MeterParams.CommonParams.DepthStorageDataDays = (UInt16)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.DATA_LIVE_PERIOD_COMMON_3168;
                        meterInitParams.MeterParams.CommonParams.DepthStorageLinkStateDays = (Byte)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.LINK_STATE_LIVE_PERIOD_3168;
                        meterInitParams.MeterParams.CommonParams.MaximumDiffrenceDateTimeMin = (UInt16)(DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.MAX_DT_DELTA_3168);
                        meterInitParams.MeterParams.CommonParams.MinimumDiffrenceDateTimeSec = (UInt16)(DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.MIN_DT_DELTA_3168);
                        meterInitParams.MeterParams.CommonParams.TimeZoneInfo = DescTI.LIST_METERS[i].PROP_.OTHER.TIME_ZONE_3082;
                        // StartFinish is a struct, so one work period built from the meter's in
                        // and out dates is added by value.
                        StartFinish wp;
                        wp.StartWork = DescTI.LIST_METERS[i].PROP_.OTHER.IN_DT_3082;
                        wp.FinishWork = DescTI.LIST_METERS[i].PROP_.OTHER.OUT_DT_3082;
                        meterInitParams.MeterParams.CommonParams.WorkPeriods.Add(wp);
                        // Eight bytes pack two Int32 values little-endian. Bytes 0–3 hold the
                        // commercial read period in minutes and bytes 4–7 the read try count; for
                        // example a period of 90 gives 5A 00 00 00.
                        meterInitParams.MeterParams.CommonParams.AdditionalParams = new Byte[8];
                        Int32 period_param = DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.READ_COMMERCIAL_DATA_PERIOD_MIN;
                        meterInitParams.MeterParams.CommonParams.AdditionalParams[0] = (Byte)(period_param & 0xFF);
                        meterInitParams.MeterParams.CommonParams.AdditionalParams[1] = (Byte)((period_param >> 8) & 0xFF);
                        meterInitParams.MeterParams.CommonParams.AdditionalParams[2] = (Byte)((period_param >> 16) & 0xFF);
                        meterInitParams.MeterParams.CommonParams.AdditionalParams[3] = (Byte)((period_param >> 24) & 0xFF);
                        Int32 trycount_param = DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.READ_COMMERCIAL_DATA_TRY_COUNT;
                        // A try count of 3 gives 03 00 00 00 in bytes 4–7. A negative value keeps
                        // its two's-complement bytes, so -1 gives FF FF FF FF.
                        meterInitParams.MeterParams.CommonParams.AdditionalParams[4] = (Byte)(trycount_param & 0xFF);
                        meterInitParams.MeterParams.CommonParams.AdditionalParams[5] = (Byte)((trycount_param >> 8) & 0xFF);
                        meterInitParams.MeterParams.CommonParams.AdditionalParams[6] = (Byte)((trycount_param >> 16) & 0xFF);
                        meterInitParams.MeterParams.CommonParams.AdditionalParams[7] = (Byte)((trycount_param >> 24) & 0xFF);
                        //Struct Pack BarGraph Params
                        meterInitParams.MeterParams.DrumsParams.ActiveDrums |= PowerType.AI;
                        // Together with the line above, the drums cover all four channels: AI, AO,
                        // RI and RO.
                        meterInitParams.MeterParams.DrumsParams.ActiveDrums |= PowerType.AO;
                        meterInitParams.MeterParams.DrumsParams.ActiveDrums |= PowerType.RI;
                        meterInitParams.MeterParams.DrumsParams.ActiveDrums |= PowerType.RO;
                        meterInitParams.MeterParams.DrumsParams.AdditionalParams = new Byte[0];
                        // Refresh rates above 65535 seconds are clamped to UInt16.MaxValue instead
                        // of being cast down. For example, 70000 becomes 65535 and 3600 passes
                        // unchanged.
                        if (DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.REFRESH_RATE_DRUMS_3168 > UInt16.MaxValue)
                            meterInitParams.MeterParams.DrumsParams.RequestIntervalSec = UInt16.MaxValue;
                        else meterInitParams.MeterParams.DrumsParams.RequestIntervalSec = (UInt16)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.REFRESH_RATE_DRUMS_3168;
                        //Struct Pack EventLog Params
                        meterInitParams.MeterParams.EventsJournalParams.AdditionalParams = new Byte[0];
                        // The same clamping applies to the event-journal refresh rate.
                        if (DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.REFRESH_RATE_JOURNAL_3168 > UInt16.MaxValue)
                            meterInitParams.MeterParams.EventsJournalParams.RequestIntervalSec = UInt16.MaxValue;
                        else meterInitParams.MeterParams.EventsJournalParams.RequestIntervalSec = (UInt16)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.REFRESH_RATE_JOURNAL_3168;
                        //Struct Pack Profile Params
                        meterInitParams.MeterParams.ProfileParams.AdditinalProfileParams = new Byte[0];
                        // The first profile is always the 30-minute one on all four channels, with
                        // storage depth taken from the common data lifetime.
                        MeterProfileConfig profileConfig = new MeterProfileConfig();
                        profileConfig.AdditionalData = new Byte[0];
                        profileConfig.Channels |= PowerType.AI;
                        profileConfig.Channels |= PowerType.AO;
                        profileConfig.Channels |= PowerType.RI;
                        profileConfig.Channels |= PowerType.RO;
                        profileConfig.IntegrationPeriodMin = 30;
                        profileConfig.StorageDepthDays = (UInt16)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.DATA_LIVE_PERIOD_COMMON_3168;
                        meterInitParams.MeterParams.ProfileParams.ProfilesConfig.Add(profileConfig);
                        // A second profile is added only when the meter has variable channels. It
                        // uses their integration period and the variable data lifetime.
                        if (DescTI.LIST_METERS[i].CHANELS_VARIABLE != null)
                        {
                            profileConfig = new MeterProfileConfig();
                            profileConfig.AdditionalData = new Byte[0];
                            profileConfig.Channels |= PowerType.AI;
                            profileConfig.Channels |= PowerType.AO;
                            profileConfig.Channels |= PowerType.RI;
                            profileConfig.Channels |= PowerType.RO;
                            profileConfig.IntegrationPeriodMin = (UInt16)DescTI.LIST_METERS[i].CHANELS_VARIABLE.PROP_.INTEGRATION_PERIOD_3093;
                            profileConfig.StorageDepthDays = (UInt16)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.DATA_LIVE_PERIOD_VARIABLE_3168;
                            meterInitParams.MeterParams.ProfileParams.ProfilesConfig.Add(profileConfig);
                        }
                        meterInitParams.MeterParams.QualityParams.AdditionalParams = new Byte[0];
                        // Quality settings are cast directly to their protocol types; unlike the
                        // refresh rates above, they are not clamped.
                        meterInitParams.MeterParams.QualityParams.RecordsCount = (UInt16)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.QUAL_COUNT_3168;
                        meterInitParams.MeterParams.QualityParams.RefreshRateMsec = (UInt32)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.QUAL_REFRESH_TIME_3168;
                        meterInitParams.MeterParams.QualityParams.RequestAndOutMode = (Protocols.TK16LEnergy.QualityRequestMode)DescTI.LIST_METERS[i].LINK_TO_TK.LIST_TK[0].PROP_.TK.QUAL_MODE_3168;
                        // Mounting place and serial number come from the meter's own properties,
                        // not from the TK link.
                        meterInitParams.MountingPlace = DescTI.LIST_METERS[i].PROP_.INFO.MESTO_USTANOVKI_3082;
                        meterInitParams.SerialNumber = DescTI.LIST_METERS[i].PROP_.OTHER.METER_FACTORY_NUMBER_3082;
                        InitParamsStruct.MetersArray.Add(meterInitParams);
                    }
                }
            }
            return InitParamsStruct;
        }

        /// <summary>
        /// Called by the manager when a task ends. It translates the task into a DataUnit according
        /// to its tag, queues the unit for the worker and returns whether decoding succeeded.
        /// </summary>
        public bool OnModuleTaskComplete(TkClientTask task)
        {
            Boolean ret = false;
            // Tasks tagged with anything else, including a null tag, are not handled here: false
            // is returned and nothing is queued.
            if (!(task.ClientTag is enum_InternalTaskType))
                return ret;
            DataUnit tkCpktns = new DataUnit();
            string xml;
            // Defaults for every tag, set before the switch. Cases and decoders overwrite some of
            // them again.
            tkCpktns.ProcessErrCode = task.ErrCode;
            tkCpktns.DataID = (enum_InternalTaskType)task.ClientTag;
            tkCpktns.ProccessExc = task.TaskExc;
            switch ((enum_InternalTaskType)task.ClientTag)
            {
                case enum_InternalTaskType.Connect:
                    tkCpktns.DataID = enum_InternalTaskType.Connect;
                    tkCpktns.Data = null;
                    tkCpktns.ProccessExc = task.TaskExc;
                    tkCpktns.Data = task.ConnetResult;
                    ret = true;
                    break;
                case enum_InternalTaskType.Disconnect:
                    tkCpktns.DataID = enum_InternalTaskType.Disconnect;
                    tkCpktns.Data = null;
                    tkCpktns.ProccessExc = task.TaskExc;
                    ret = true;
                    break;
                case enum_InternalTaskType.GetMonthDrums:
                case enum_InternalTaskType.GetDayDrums:
                    // Month and day drum replies share one decoder.
                    ret = this.DecodeDrums(task, ref tkCpktns);
                    break;
                case enum_InternalTaskType.GetEvents:
                    ret = this.DecodeEvents(task, ref tkCpktns);
                    break;
                case enum_InternalTaskType.GetMainProfile:
                    ret = this.DecodeProfiles(task, ref tkCpktns, false);
                    break;
                case enum_InternalTaskType.GetSecondProfile:
                    ret = this.DecodeProfiles(task, ref tkCpktns, true);
                    break;
                // Session-id reads are accepted without decoding any payload.
                case enum_InternalTaskType.GetSessionID:
                    ret = true;
                    break;
                case enum_InternalTaskType.StartReadQuality:
                    tkCpktns.DataID = enum_InternalTaskType.StartReadQuality;
                    tkCpktns.ProccessExc = task.TaskExc;
                    // DeviceID is decoded back to the TI id string and kept as Data. The
                    // start-quality callback in RunThr does not pass it on.
                    tkCpktns.Data = Encoding.UTF8.GetString(task.DeviceID, 0, task.DeviceID.Length);
                    // The decoder's Boolean becomes ret directly, so an undecodable start reply is
                    // marked as a decode failure below.
                    ret = TK16L_Energy_client.DecodeStartReadQuaility(task.InData, out tkCpktns.CmdErrCode, out tkCpktns.ResultCode);
                    break;
                case enum_InternalTaskType.StopReadQuality:
                    tkCpktns.DataID = enum_InternalTaskType.StopReadQuality;
                    tkCpktns.ProccessExc = task.TaskExc;
                    ret = TK16L_Energy_client.DecodeStopReadQuality(task.InData, out tkCpktns.CmdErrCode, out tkCpktns.ResultCode);
                    break;
                case enum_InternalTaskType.SetSessionID:
                    tkCpktns.DataID = enum_InternalTaskType.SetSessionID;
                    tkCpktns.Data = null;
                    tkCpktns.ProccessExc = task.TaskExc;
                    tkCpktns.ProcessErrCode = task.ErrCode;
                    ret = true;
                    break;
                case enum_InternalTaskType.SetTime:
                    tkCpktns.ProccessExc = task.TaskExc;
                    tkCpktns.Data = task.DtSetResult;
                    tkCpktns.ProcessErrCode = task.ErrCode;
                    tkCpktns.DataID = enum_InternalTaskType.SetTime;
                    ret = true;
                    break;
                case enum_InternalTaskType.SyncDesc:
                case enum_InternalTaskType.SyncDescLikeCompressXml:
                    // Both description-sync flavours decode the same result blocks, and DataID
                    // keeps the task's own tag.
                    ret = this.DecodeSyncDescResult(task, ref tkCpktns);
                    break;
                case enum_InternalTaskType.GetMeterSessionLog:
                    ret = this.DecodeMeterSessionLog(task, ref tkCpktns);
                    break;
                case enum_InternalTaskType.GetModuleDesc:
                    ret = this.DecodeModuleDesc(task, ref tkCpktns);
                    break;
                case enum_InternalTaskType.GetUspdLog:
                    tkCpktns.ProccessExc = task.TaskExc;
                    tkCpktns.Data = task.UspdLog;
                    tkCpktns.ProcessErrCode = task.ErrCode;
                    tkCpktns.DataID = enum_InternalTaskType.GetUspdLog;
                    ret = true;
                    break;
                case enum_InternalTaskType.GetTimeSourceState:
                    tkCpktns.ProccessExc = task.TaskExc;
                    tkCpktns.Data = task.TimeSrcState;
                    tkCpktns.ProcessErrCode = task.ErrCode;
                    tkCpktns.DataID = enum_InternalTaskType.GetTimeSourceState;
                    ret = true;
                    break;
                case enum_InternalTaskType.WriteFile:
                    tkCpktns.ProcessErrCode = task.ErrCode;
                    tkCpktns.ProccessExc = task.TaskExc;
                    tkCpktns.DataID = enum_InternalTaskType.WriteFile;
                    ret = true;
                    break;
                case enum_InternalTaskType.GetTiProfile:
                    ret = this.DecodeTiProfiles(task, ref tkCpktns);
                    break;
                case enum_InternalTaskType.GetTiDrums:
                    ret = this.DecodeTiDrums(task, ref tkCpktns);
                    break;
                case enum_InternalTaskType.GetTiEvents:
                    ret = this.DecodeTiEvents(task, ref tkCpktns);
                    break;
                case enum_InternalTaskType.SyncCompressXmlDesc:
                    // Reply to the resent XML command. Its codes become the final result of the
                    // direct XML sync.
                    ret = TK16L_Energy_client.DecodeSyncXmlDesc(task.InData, out tkCpktns.CmdErrCode, out tkCpktns.ResultCode);
                    break;
                case enum_InternalTaskType.GetXmlDescHash:
                    // xml receives the decoded hash text, which is compared with the Base64 string
                    // stored on the task.
                    ret = TK16L_Energy_client.DecodeGetXmlDescHash(task.InData, out tkCpktns.CmdErrCode,
                        out tkCpktns.ResultCode, out xml);
                    // The comparison happens only for a fully successful reply. Any failure
                    // relabels the unit SyncCompressXmlDesc, so the caller gets the sync-result
                    // callback carrying these codes.
                    if (ret && tkCpktns.ProccessExc == null && tkCpktns.CmdErrCode == ResultCode.OK &&
                        tkCpktns.ProcessErrCode == ErrorCode.OK && tkCpktns.ResultCode == Protocols.TK16LEnergy.ResultCode.OK)
                    {
                        TkEnergySyncDescTask tk;
                        tk = task as TkEnergySyncDescTask;
                        if (tk != null)
                        {
                            // On mismatch the same task object is retagged and sent again with the
                            // XML. Returning here queues nothing, so the caller hears back only
                            // when the second reply arrives.
                            if (xml != tk.SyncDescHash)
                            {
                                //хэши не совпадают,отправляем новую
                                tk.ClientTag = enum_InternalTaskType.SyncCompressXmlDesc;
                                tk.OutData = TK16L_Energy_client.CommandSyncXmlDesc(tk.SyncDescData);
                                TkManager.SendCommand(tk, ModuleID);
                                return true;
                            }
                            // The hashes match: nothing more is sent, and the sync is reported as
                            // complete.
                            tkCpktns.DataID = enum_InternalTaskType.SyncCompressXmlDesc;
                        }
                    }
                    else
                        tkCpktns.DataID = enum_InternalTaskType.SyncCompressXmlDesc;
                    // Data is the hash string even when the unit has been relabelled; the
                    // sync-result callback does not read it.
                    tkCpktns.Data = xml;
                    break;
                case enum_InternalTaskType.AddPowerCommand:
                    ret = DecodeAddPowerCommand(task, ref tkCpktns); break;
                case enum_InternalTaskType.ReadConsumerPower:
                    ret = DecodReadConsumerPower(task, ref tkCpktns); break;
                case enum_InternalTaskType.AddMeterDirectCommands:
                    ret = DecodeAddMeterDirectCommands(task, ref tkCpktns); break;
                case enum_InternalTaskType.ReadMeterDirectCommandsStore:
                    ret = DecodReadDirectCommandStore(task, ref tkCpktns); break;
                case enum_InternalTaskType.ReadTariffStore:
                    ret = DecodReadTariffStore(task, ref tkCpktns); break;
                case enum_InternalTaskType.PollMeterCommand:
                    ret = DecodePollMeterCommand(task, ref tkCpktns); break;
                // Tags with no case here return false without queuing anything.
                default: return false;
            };
            // Any decode failure is reported with a BadDecodeModule exception that replaces
            // whatever exception the unit held.
            if (!ret)
            {
                tkCpktns.DataDecodeFail = true;
                tkCpktns.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.",
                    enum_ClientExceptionCodes.BadDecodeModule);
            }
            // Adding and signalling under the same lock pairs with the worker's check-and-reset.
            lock (CompletedTasks)
            {
                CompletedTasks.Add(tkCpktns);
                GoWorkEvent.Set();
            }
            // Even when decoding fails the unit has already been queued, so the callback still
            // fires, and the manager is told false.
            return ret;
        }

        /// <summary>
        /// Decodes a batch of pushed quality records into ReceivedData under its lock, then wakes
        /// the worker. Each record is tried separately, so one bad record does not lose the rest of
        /// the batch.
        /// </summary>
        public void OnModuleDataReceived(ModuleData[] Commands)
        {
            lock (ReceivedData)
            {
                if (Commands != null && Commands.Length > 0)
                {
                    // Signals WaitQualityDataReceived as soon as a non-empty batch arrives, even
                    // if every record later fails to decode.
                    if (_waitQualityEvent != null)
                    {
                        _waitQualityEvent.Set();
                    }

                    for (int i = 0; i < Commands.Length; i++)
                    {
                        try
                        {
                            QualityData qlt = new QualityData();
                            ResultCode cmdErrCode;
                            // The TI id comes from the command's DeviceID bytes as UTF-8.
                            qlt.TI_id = Encoding.UTF8.GetString(Commands[i].DeviceID, 0, Commands[i].DeviceID.Length);
                            // Records the decoder rejects are skipped; exceptions are caught and
                            // dropped by the empty catch below.
                            if (!TK16L_Energy_client.DecodeReadQualityCallback2(Commands[i].Data, out cmdErrCode, out qlt.QualityResultCode, out qlt.MeterSerial, out qlt.TkDateTime, out qlt.MeterDateTime, out qlt.QualityParams))
                                continue;
                            ReceivedData.Add(qlt);
                        }
                        catch { }
                    }
                    // Set once per batch, after all records have been appended, and while the lock
                    // is still held.
                    GoWorkEvent.Set();
                }
            }
        }

        /// <summary>
        /// Идентификатор модуля
        /// </summary>
        public UInt16 ModuleType
        {
            // Exposes the fixed module id to the manager and to the consumer methods.
            get { return ModuleID; }
        }

        #endregion

        #region Decode Data
        /// <summary>
        /// Pattern shared by the decoders below. A transport error or task exception returns true
        /// with no Data, so the caller gets the error through the normal callback; missing bytes,
        /// an undecodable payload or an unexpected command code return false.
        /// </summary>
        Boolean DecodeProfiles(TkClientTask task, ref DataUnit unit, Boolean Nmin)
        {
            if (Nmin == true) unit.DataID = enum_InternalTaskType.GetSecondProfile;
            else unit.DataID = enum_InternalTaskType.GetMainProfile;
            unit.ProcessErrCode = task.ErrCode;
            // On this early return the exception field keeps the value OnModuleTaskComplete copied
            // from the task.
            if (unit.ProcessErrCode != ErrorCode.OK) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            if (task.DeviceID == null || task.InData == null)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            ProfileLoadData prof = new ProfileLoadData();
            if (Nmin == true)
            {
                // N-minute replies carry their own period, which is read into ProfilePeriod_sec.
                // The 30-minute decoder below has no period output.
                if (!TK16L_Energy_client.DecodeReadProfileNMinute(task.InData, out unit.CmdErrCode, out prof.MeterSerial,
                    out unit.ResultCode, out prof.RefreshDT, out prof.DataStartDT, out prof.DataEndDT,
                    out prof.ProfilePeriod_sec, out prof.DataByChannels))
                {
                    unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                    unit.Data = null;
                    unit.DataDecodeFail = true;
                    return false;
                }
            }
            else if (!TK16L_Energy_client.DecodeReadProfile30Minute(task.InData, out unit.CmdErrCode, out prof.MeterSerial,
                    out unit.ResultCode, out prof.RefreshDT, out prof.DataStartDT, out prof.DataEndDT, 
                    out prof.DataByChannels))
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            // NotExistActiveMeter and DataBaseError still count as valid replies and reach the
            // callback in CmdErrCode. Any other non-OK code is treated as a broken reply.
            if (unit.CmdErrCode != ResultCode.OK && unit.CmdErrCode != ResultCode.NotExistActiveMeter && unit.CmdErrCode != ResultCode.DataBaseError)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            // TI_id comes from the request's DeviceID, not from the reply payload.
            prof.TI_id = Encoding.UTF8.GetString(task.DeviceID, 0, task.DeviceID.Length);
            unit.Data = prof;
            return true;
        }

        /// <summary>
        /// Same checks as DecodeProfiles, but the TI reply has no meter serial and no refresh time.
        /// </summary>
        Boolean DecodeTiProfiles(TkClientTask task, ref DataUnit unit)
        {
            unit.DataID = enum_InternalTaskType.GetTiProfile;
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            if (task.DeviceID == null || task.InData == null)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            TiProfileLoadData prof = new TiProfileLoadData();
            if (!TK16L_Energy_client.DecodeReadTiProfile(task.InData, out unit.CmdErrCode, 
                out unit.ResultCode, out prof.DataStartDT, out prof.DataEndDT,
                out prof.ProfilePeriod_sec, out prof.DataByChannels))
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            // The same three command codes are accepted as for meter profiles.
            if (unit.CmdErrCode != ResultCode.OK && unit.CmdErrCode != ResultCode.NotExistActiveMeter && unit.CmdErrCode != ResultCode.DataBaseError)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            prof.TI_id = Encoding.UTF8.GetString(task.DeviceID, 0, task.DeviceID.Length);
            unit.Data = prof;
            return true;
        }

        /// <summary>
        /// Turns the manager's per-TI result blocks into TI_SyncResult entries. A block that will
        /// not decode, or that carries another module type, fails the whole list.
        /// </summary>
        Boolean DecodeSyncDescResult(TkClientTask task, ref DataUnit unit)
        {
            // Keeps the task's own tag, SyncDesc or SyncDescLikeCompressXml, so RunThr chooses the
            // right callback.
            unit.DataID = (enum_InternalTaskType)task.ClientTag;
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            // A missing result array without an error is a decode failure. No exception is set
            // here; OnModuleTaskComplete supplies it.
            if (task.DescSyncResult == null) return false;
            List<AccountPointMeterInitResult> AccountPointResult;
            List<TI_SyncResult> lTISyncResult = new List<TI_SyncResult>();
            for (Int32 i = 0; i < task.DescSyncResult.Length; i++)
            {
                AccountPointResult = null;
                // unit.ResultCode is overwritten for each block, so it ends up holding the last
                // block's code.
                if (!TK16L_Energy_client.DecodeInitMeterAccountPoint(task.DescSyncResult[i].AdditionalData, out unit.ResultCode, out AccountPointResult))
                {
                    unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                    unit.Data = null;
                    unit.DataDecodeFail = true;
                    return false;
                }
                // The module type is checked after the payload has been decoded; a mismatch
                // discards the results already collected.
                if (task.DescSyncResult[i].ModuleType != ModuleID)
                {
                    unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                    unit.Data = null;
                    unit.DataDecodeFail = true;
                    return false;
                }
                TI_SyncResult transorm = new TI_SyncResult();
                transorm.TI_ID = Encoding.UTF8.GetString(task.DescSyncResult[i].DeviceID, 0, task.DescSyncResult[i].DeviceID.Length);
                transorm.KernelErrCode = task.DescSyncResult[i].KernelResult;
                transorm.ModuleErrCode = task.DescSyncResult[i].ModuleResult;
                transorm.SyncOperation = task.DescSyncResult[i].Operation;
                // A null meter list gives a TI entry with no meter results.
                if (AccountPointResult != null)
                {
                    for (Int32 j = 0; j < AccountPointResult.Count; j++)
                    {
                        TI_SyncResult.Meter_SyncResult mtr_stat = new TI_SyncResult.Meter_SyncResult();
                        mtr_stat.MeterSerial = AccountPointResult[j].SerialNumber;
                        mtr_stat.MeterActive = AccountPointResult[j].ActiveStatus;
                        transorm.METERS_INITS.Add(mtr_stat);
                    }
                }
                lTISyncResult.Add(transorm);
            }
            unit.Data = lTISyncResult;
            return true;
        }

        /// <summary>
        /// DataID is forced to GetMonthDrums for day drums too; RunThr handles both tags in the
        /// same branch.
        /// </summary>
        Boolean DecodeDrums(TkClientTask task, ref DataUnit unit)
        {
            unit.DataID = enum_InternalTaskType.GetMonthDrums;
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            if (task.DeviceID == null || task.InData == null)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            DrumsData drum = new DrumsData();
            Boolean isNotFull;
            // isNotFull is decoded but not stored in DrumsData.
            if (!TK16L_Energy_client.DecodeReadDrums(task.InData, out unit.CmdErrCode, out drum.MeterSerial,
                out unit.ResultCode, out drum.RefreshDT, out drum.DrumsContainer, out isNotFull))
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            // The same command codes as for profiles are accepted.
            if (unit.CmdErrCode != ResultCode.OK && unit.CmdErrCode != ResultCode.NotExistActiveMeter && unit.CmdErrCode != ResultCode.DataBaseError)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            drum.TI_id = Encoding.UTF8.GetString(task.DeviceID, 0, task.DeviceID.Length);
            unit.Data = drum;
            return true;
        }
        /// <summary>
        /// TI drums reply: only the command and result codes and the container are decoded; there
        /// is no serial or refresh time.
        /// </summary>
        Boolean DecodeTiDrums(TkClientTask task, ref DataUnit unit)
        {
            unit.DataID = enum_InternalTaskType.GetTiDrums;
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            if (task.DeviceID == null || task.InData == null)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            DrumsData drum = new DrumsData();
            if (!TK16L_Energy_client.DecodeReadTiDrums(task.InData, out unit.CmdErrCode,
                out unit.ResultCode, out drum.DrumsContainer))
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            if (unit.CmdErrCode != ResultCode.OK && unit.CmdErrCode != ResultCode.NotExistActiveMeter && unit.CmdErrCode != ResultCode.DataBaseError)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            drum.TI_id = Encoding.UTF8.GetString(task.DeviceID, 0, task.DeviceID.Length);
            unit.Data = drum;
            return true;
        }

        /// <summary>
        /// Meter event log: the serial, refresh time, isLogFull flag and events are decoded. The
        /// serial drives the clock shift in RunThr.
        /// </summary>
        Boolean DecodeEvents(TkClientTask task, ref DataUnit unit)
        {
            unit.DataID = enum_InternalTaskType.GetEvents;
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            if (task.DeviceID == null || task.InData == null)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            EventLogData eventLog = new EventLogData();
            if (!TK16L_Energy_client.DecodeReadEvents(task.InData, out unit.CmdErrCode, out eventLog.MeterSerial,
                out unit.ResultCode, out eventLog.RefreshDT, out eventLog.isLogFull, out eventLog.EventLogContainer))
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            if (unit.CmdErrCode != ResultCode.OK && unit.CmdErrCode != ResultCode.NotExistActiveMeter && unit.CmdErrCode != ResultCode.DataBaseError)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            eventLog.TI_id = Encoding.UTF8.GetString(task.DeviceID, 0, task.DeviceID.Length);
            unit.Data = eventLog;
            return true;
        }

        /// <summary>
        /// TI event log: like DecodeEvents but without a serial or refresh time, so RunThr finds no
        /// meter for it.
        /// </summary>
        Boolean DecodeTiEvents(TkClientTask task, ref DataUnit unit)
        {
            unit.DataID = enum_InternalTaskType.GetTiEvents;
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            if (task.DeviceID == null || task.InData == null)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            EventLogData eventLog = new EventLogData();
            if (!TK16L_Energy_client.DecodeReadTiEvents(task.InData, out unit.CmdErrCode,
                out unit.ResultCode, out eventLog.isLogFull, out eventLog.EventLogContainer))
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            if (unit.CmdErrCode != ResultCode.OK && unit.CmdErrCode != ResultCode.NotExistActiveMeter && unit.CmdErrCode != ResultCode.DataBaseError)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            eventLog.TI_id = Encoding.UTF8.GetString(task.DeviceID, 0, task.DeviceID.Length);
            unit.Data = eventLog;
            return true;
        }

        /// <summary>
        /// Decodes the link-state history reply into MeterSessionLogData, including the meter
        /// serial used for the shift.
        /// </summary>
        Boolean DecodeMeterSessionLog(TkClientTask task, ref DataUnit unit)
        {
            unit.DataID = enum_InternalTaskType.GetMeterSessionLog;
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            if (task.DeviceID == null || task.InData == null)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            MeterSessionLogData sessionLog = new MeterSessionLogData();
            if (!TK16L_Energy_client.DecodeReadLinkStateHistory(task.InData, out unit.CmdErrCode, out sessionLog.MeterSerial,
                out unit.ResultCode, out sessionLog.isLogFull, out sessionLog.SessionLogContainer))
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            if (unit.CmdErrCode != ResultCode.OK && unit.CmdErrCode != ResultCode.NotExistActiveMeter && unit.CmdErrCode != ResultCode.DataBaseError)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            sessionLog.TI_id = Encoding.UTF8.GetString(task.DeviceID, 0, task.DeviceID.Length);
            unit.Data = sessionLog;
            return true;
        }

        /// <summary>
        /// A missing description file on the module is not treated as an error: it produces an
        /// empty ENERGY_STRUCTURE and resets ProcessErrCode to OK.
        /// </summary>
        Boolean DecodeModuleDesc(TkClientTask task, ref DataUnit unit)
        {
            unit.DataID = enum_InternalTaskType.GetModuleDesc;
            unit.ProcessErrCode = task.ErrCode;
            // Any other transport error returns early with Data null and the error kept.
            if (unit.ProcessErrCode != ErrorCode.OK && unit.ProcessErrCode != ErrorCode.ModuleDescriptionFileNotExist) return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            // Only an OK reply must carry data; the missing-file case arrives without it.
            if (task.ErrCode == ErrorCode.OK && task.InData == null)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            ENERGY_STRUCTURE xmlDoc = null;
            // Parser exceptions become a decode failure, with the original exception attached as
            // the inner exception.
            try
            {
                if (task.ErrCode == ErrorCode.OK && task.InData != null)
                {
                    EnergyParserXml parser = new EnergyParserXml();
                    xmlDoc = parser.ParseXml(task.InData);
                }
                else if (task.ErrCode == ErrorCode.ModuleDescriptionFileNotExist)
                {
                    xmlDoc = new ENERGY_STRUCTURE();
                    unit.ProcessErrCode = ErrorCode.OK;
                }
            }
            catch (Exception e)
            {
                unit.ProccessExc = new TK16lClientException("Ошибка разбора команды модуля. Соединение разорвано.", enum_ClientExceptionCodes.BadDecodeModule, e);
                unit.Data = null;
                unit.DataDecodeFail = true;
                return false;
            }
            unit.Data = xmlDoc;
            return true;
        }

        /// <summary>
        /// The error and exception fields were already filled by OnModuleTaskComplete, so the early
        /// returns only leave Data unset.
        /// </summary>
        Boolean DecodeAddPowerCommand(TkClientTask task, ref DataUnit unit)
        {
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK)
                return true;
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }

            CommandResult result;
            // InData goes straight to the protocol decoder. A false result becomes a decode
            // failure in OnModuleTaskComplete.
            if (!TK16L_Energy_client.DecodeAddPowerCommands(task.InData, out result))
                return false;
            unit.Data = result;
            return true;
        }

        /// <summary>
        /// Consumer-power reply. On success Data holds the overflow flag and the per-meter list
        /// that RunThr shifts per meter.
        /// </summary>
        Boolean DecodReadConsumerPower(TkClientTask task, ref DataUnit unit)
        {
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK)
                return true;

            ConsumerPowerStoreData consumerData = new ConsumerPowerStoreData();
            if (!TK16L_Energy_client.DecodeReadConsumerPower(task.InData, out consumerData.overflow, out consumerData.meterPowerList))
                return false;
            unit.Data = consumerData;
            return true;
        }

        /// <summary>
        /// Same shape as DecodeAddPowerCommand, with the exception check first. Both fields were
        /// pre-filled, so the order does not change the result.
        /// </summary>
        Boolean DecodeAddMeterDirectCommands(TkClientTask task, ref DataUnit unit)
        {
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK)
                return true;

            CommandResult result;
            if (!TK16L_Energy_client.DecodeAddMeterDirectCommands(task.InData, out result))
                return false;
            unit.Data = result;
            return true;
        }

        /// <summary>
        /// Decodes the poll-now reply into a CommandResult.
        /// </summary>
        private Boolean DecodePollMeterCommand(TkClientTask task, ref DataUnit unit)
        {
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK)
                return true;

            CommandResult result;
            if (!TK16L_Energy_client.DecodePollMeterNow(task.InData, out result))
                return false;
            unit.Data = result;
            return true;
        }

        /// <summary>
        /// Direct-command queue reply, decoded into its overflow flag and command list.
        /// </summary>
        Boolean DecodReadDirectCommandStore(TkClientTask task, ref DataUnit unit)
        {
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK)
                return true;

            ConsumerMeterDirectCommandStoreData confData = new ConsumerMeterDirectCommandStoreData();
            if (!TK16L_Energy_client.DecodeReadDirectCommandStore(task.InData, out confData.overflow, out confData.meterCommandList))
                return false;
            unit.Data = confData;
            return true;
        }

        /// <summary>
        /// Tariff queue reply, decoded into its overflow flag and tariff list.
        /// </summary>
        Boolean DecodReadTariffStore(TkClientTask task, ref DataUnit unit)
        {
            if (task.TaskExc != null)
            {
                unit.ProccessExc = task.TaskExc;
                unit.Data = null;
                return true;
            }
            unit.ProcessErrCode = task.ErrCode;
            if (unit.ProcessErrCode != ErrorCode.OK)
                return true;

            ConsumerMeterTariffStoreData confData = new ConsumerMeterTariffStoreData();
            if (!TK16L_Energy_client.DecodeReadTariffStore(task.InData, out confData.overflow, out confData.meterTariffList))
                return false;
            unit.Data = confData;
            return true;
        }
        #endregion

        /// <summary>
        /// Stops the worker, closes the events, unhooks the statistics handlers and detaches from
        /// the manager, in that order.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Thr != null)
                {
                    // Wakes the worker and asks it to stop.
                    this.TerminateThread();
                    // Joins in one-second steps, calling Abort after each timeout until the thread
                    // has ended.
                    while (!Thr.Join(1000))
                        Thr.Abort();
                    Thr = null;
                }
                // Exceptions from stopping or closing are swallowed; the unhooking and the detach
                // below still run.
                this.DoClose();
            }
            catch { }
            TK16ClientModuleManager manager = TkManager as TK16ClientModuleManager;
            if (manager != null)
            {
                manager.OnSendTaskEvent -= OnSendTask;
                manager.OnReceivedTaskEvent -= OnReceivedTask;
            }
            // Detaches outside the try block, so an exception from the manager here propagates to
            // the caller.
            TkManager.DEATTACH_MODULE(this);
        }

        /// <summary>
        /// The finalizer runs the same Dispose path.
        /// </summary>
        ~TK16ClientEnergy()
        {
            Dispose();
        }

        /// <summary>
        /// Closes and nulls the four events and empties both queues. DataFeedBack and Thr are
        /// nulled as well.
        /// </summary>
        void DoClose()
        {
            if (ThreadTerminateEvent != null)
            {
                ThreadTerminateEvent.Close();
                ThreadTerminateEvent = null;
            }
            if (GoWorkEvent != null)
            {
                GoWorkEvent.Close();
                GoWorkEvent = null;
            }
            if (_waitQualityEvent != null)
            {
                _waitQualityEvent.Close();
                _waitQualityEvent = null;
            }
            if (ThrStartEvent != null)
            {
                ThrStartEvent.Close();
                ThrStartEvent = null;
            }
            if (CompletedTasks != null)
            {
                CompletedTasks.Clear();
            }
            if (ReceivedData != null)
            {
                ReceivedData.Clear();
            }
            if (DataFeedBack != null)
            {
                DataFeedBack = null;
            }
            if (Thr != null)
            {
                Thr = null;
            }
        }

        /// <summary>
        /// Int32.TryParse with the default integer style and the current culture; it returns false
        /// for null, empty or non-numeric serials.
        /// </summary>
        private bool TryParse(string s, out int intValue)
        {
            return Int32.TryParse(s, out intValue);
        }
    }
}
