/*
 * Connects the telemechanics server interface to this module's device logic. Server callbacks
 * arrive here with byte payloads. A ServerCommand instance decodes them, and the decoded requests
 * go to a ProcessCommand that this object creates in its constructor and hands itself to. Outgoing
 * data goes the other way: each Send* method encodes its value with the same ServerCommand, wraps
 * it in a one-element ModuleCommands array, and passes it to the private overload, which writes to
 * the module's static server callback unless Debug is set. Init must forward the watchdog before
 * the device logic is used, and Dispose releases the ProcessCommand. Every server handler except
 * OnRequestModulesState catches and logs exceptions, so after a failure its out-parameters keep
 * the defaults assigned at its start.
 */
using Quarerio.Public;
using Quarerio.Public.TK_16L;
using Quarerio.Common.Shared;

/*
 * Класс реализует ITK16_L_KDSM_Server_Protocol_Support
 */
using System;
using System.Collections.Generic;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Implements the server protocol support interface. Each On* method is a server-side entry
    /// point, and the public Send* methods are the outgoing channel used for data reported from
    /// devices.
    /// </summary>
    public class ProcessProtocol : ITK16_L_KDSM_Server_Protocol_Support, IDisposable
    {
        /// <summary>
        /// Created once in the constructor and never replaced. All device-level work (init, sync,
        /// polls, TU, masking) is delegated to it.
        /// </summary>
        ProcessCommand _processCommand;
        /// <summary>
        /// Mirrored into the ProcessCommand by the Debug setter. When true, the private
        /// SendCommandFromDevice drops every outgoing packet.
        /// </summary>
        bool _debug = false;

        /* команды от сервера */
        ServerCommand _serverCommand = new ServerCommand();

        /// <summary>
        /// Passes this instance to the new ProcessCommand, so the two objects reference each other
        /// for their whole lifetime.
        /// </summary>
        public ProcessProtocol()
        {
            _processCommand = new ProcessCommand(this);
        }

        /// <summary>
        /// Disposes only the ProcessCommand. The ServerCommand field is not disposable here and is
        /// left alone.
        /// </summary>
        public void Dispose()
        {
            _processCommand.Dispose();
        }

        /* Инициализация параметров */
        public void Init(ITK16_L_WatchDog watchdog)
        {
            // Forwards the watchdog to ProcessCommand. This object keeps no copy of it; each
            // handler receives its own watchdog argument instead.
            _processCommand.Init(watchdog);
        }

        /* Debug - режим отладки, сервер не подключен */
        public bool Debug
        {
            get
            {
                return _debug;
            }
            set
            {
                // The local flag is set before the ProcessCommand flag, so outgoing sends from
                // this class stop as soon as the value is stored.
                _debug = value;
                // Keeps ProcessCommand in the same debug mode, so both sides agree that no server
                // is connected.
                _processCommand.Debug = value;
            }
        }

        /* команды для класса ProcessCommand */
        public ProcessCommand ProcessCommand
        {
            get
            {
                return _processCommand;
            }
        }

        /// <summary>
        /// Метод вызывается для инициализации устройства
        /// </summary>
        /// <param name="serverName">Имя сервера, вызывающего метод.</param>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="initializationData">Данные инициализации</param>
        /// <param name="result">Результат выполнения метода</param>
        /// <param name="initializationAnswer">Данные, возвращаемые в ответ на инициализацию</param>
        /// <param name="watchdog">Объект действия</param>
        public void OnInitializeDevice(string serverName, byte[] deviceID, byte[] initializationData, out ErrorCode result, out byte[] initializationAnswer, ITK16_L_WatchDog watchdog)
        {
            // Defaults: result OK and no answer. These are what the server receives if an
            // exception is caught below, because the catch does not change them.
            result = ErrorCode.OK;
            initializationAnswer = null;

            try
            {
                Common.Log(string.Format("ProcessProtocol.OnInitializeDevice, ServerName={0}, DeviceID={1}, InitData=({2})", serverName, DataUtils.DataToString(deviceID), BelrilixDiagnose.DataToStr(initializationData)), watchdog);

                /* проверяем на корректность параметры */
                DeviceParams deviceParams = new DeviceParams();
                // The byte device identifier is turned into a string key once. The same conversion
                // is used by every handler, so ProcessCommand always sees one form of the ID.
                deviceParams.DeviceID = DataUtils.DataToString(deviceID);
                // DecodeInit fills every connection, poll-period and channel-parameter field of
                // deviceParams from the init payload. On failure the method reports
                // ModuleCommandDecodeError and returns with a null answer, before any device state
                // is touched.
                if (!_serverCommand.DecodeInit(initializationData, out deviceParams.IpAddress, out deviceParams.TcpPort, out deviceParams.PeriodPollTS, out deviceParams.PeriodPollTIR, out deviceParams.ParamsTS, out deviceParams.ParamsTIR, out deviceParams.ParamsTU, out deviceParams.ParamsTIT))
                {
                    result = ErrorCode.ModuleCommandDecodeError;
                    Common.LogWarning(string.Format("ProcessProtocol.OnInitializeDevice - Fail, Decode error, InitData=({0})", BelrilixDiagnose.DataToStr(initializationData)), watchdog);
                    return;
                }

                /* инициализируем только те параметры, которые связаны с устройством */
                InitResult initResult = InitResult.OK;
                // The false flag is passed to InitDevice unchanged. If InitDevice returns false,
                // the outcome becomes InitResult.Fail whatever it wrote to initResult. The method
                // result stays OK either way, so the init outcome reaches the server only inside
                // the encoded answer.
                if (!_processCommand.InitDevice(deviceParams, false, out initResult, watchdog))
                    initResult = InitResult.Fail;

                /* запоминаем на будущее и готовим ответ */
                initializationAnswer = _serverCommand.CommandInit(initResult);

                // Logs the method result as its byte value, next to a dump of the encoded init
                // answer.
                Common.Log(string.Format("ProcessProtocol.OnInitializeDevice - OK, Result={0}, InitAnswer=({1})", (byte)result, BelrilixDiagnose.DataToStr(initializationAnswer)), watchdog);
            }
            catch(Exception ex)
            {
                Common.LogException("ProcessProtocol.OnInitializeDevice", ex, watchdog);
            }
        }

        /// <summary>
        /// Метод вызывается для деинициализации устройства
        /// </summary>
        /// <param name="serverName">Имя сервера, вызывающего метод.</param>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="result">Результат выполнения метода</param>
        /// <param name="watchdog">Объект действия</param>
        public void OnDenitializeDevice(string serverName, byte[] deviceID, out ErrorCode result, ITK16_L_WatchDog watchdog)
        {
            // This handler never reports an error code. Any exception from DeinitDevice is only
            // logged, and the server still sees OK.
            result = ErrorCode.OK;
            try
            {
                Common.Log(string.Format("ProcessProtocol.OnDenitializeDevice, ServerName={0}, DeviceID={1}", serverName, DataUtils.DataToString(deviceID)), watchdog);

                // String form of the ID, built the same way as in OnInitializeDevice, so that
                // DeinitDevice can find the device registered at init.
                string dID = DataUtils.DataToString(deviceID);

                /* в этом случае сделать можно минимальный набор действий */
                _processCommand.DeinitDevice(dID, watchdog);

                Common.Log(string.Format("ProcessProtocol.OnDenitializeDevice - OK, Result={0}", (byte)result), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.OnDenitializeDevice", ex, watchdog);
            }
        }

        /// <summary>
        /// Метод вызывается для синхронизации описания устройств
        /// </summary>
        /// <param name="serverName">Имя сервера, вызывающего метод.</param>
        /// <param name="descript">Массив устройств для синхронизации описания</param>
        /// <param name="descriptResult">Массив с результатами синхронизации</param>
        /// <param name="watchdog">Объект действия</param>
        public void OnSynchronizeDescription(string serverName, SynchronizeDescription[] descript, out SynchronizeDescriptionResult[] descriptResult, ITK16_L_WatchDog watchdog)
        {
            // Stays null if an exception is thrown before the result array is built.
            descriptResult = null;
            try
            {
                Common.Log(string.Format("ProcessProtocol.OnSynchronizeDescription, ServerName={0}, SynchronizeDescription=({1})", serverName, SynchronizeDescriptionToStr(descript)), watchdog);

                // Holds only the devices whose init data decoded successfully. This is the only
                // list SynchronizeDevice gets to act on.
                List<DeviceParams> deviceParamsList = new List<DeviceParams>();
                // Starts with entries for decode failures. It is passed by ref to
                // SynchronizeDevice, which can add its own per-device outcomes to the same list.
                List<DeviceParamsResult> deviceParamsResultList = new List<DeviceParamsResult>();

                // A null description array is treated as empty. Synchronization still runs with an
                // empty list, and an answer is still built.
                int len = 0;
                if (descript != null)
                {
                    len = descript.Length;
                }
                /* декодируем входные данные */
                for (int i = 0; i < len; i++)
                {
                    /* проверяем на корректность параметры */
                    DeviceParams deviceParams = new DeviceParams();
                    // The ID is converted before decoding, so even a device whose init data fails
                    // to decode can be reported back by its ID.
                    deviceParams.DeviceID = DataUtils.DataToString(descript[i].DeviceID);
                    /* проверяем на корректность параметры */
                    if (!_serverCommand.DecodeInit(descript[i].InitializeData, out deviceParams.IpAddress, out deviceParams.TcpPort, out deviceParams.PeriodPollTS, out deviceParams.PeriodPollTIR, out deviceParams.ParamsTS, out deviceParams.ParamsTIR, out deviceParams.ParamsTU, out deviceParams.ParamsTIT))
                    {
                        // A decode failure is reported as a failed Initialization for that device.
                        // The device is left out of deviceParamsList, so SynchronizeDevice never
                        // sees it.
                        DeviceParamsResult deviceParamsResult = new DeviceParamsResult();
                        deviceParamsResult.DeviceID = deviceParams.DeviceID;
                        deviceParamsResult.Operation = SychronizeDescriptionOperation2.Initialization;
                        deviceParamsResult.ErrorCode = ErrorCode.ModuleCommandDecodeError;
                        deviceParamsResultList.Add(deviceParamsResult);
                        Common.LogWarning(string.Format("ProcessProtocol.OnSynchronizeDescription, Decode error, InitData=({0})", BelrilixDiagnose.DataToStr(descript[i].InitializeData)), watchdog);
                    }
                    else
                    {
                        deviceParamsList.Add(deviceParams);
                    }
                }
                // Runs synchronization for the decoded devices only. After this call,
                // deviceParamsResultList holds every result entry, and the answer array is built
                // from it alone.
                _processCommand.SynchronizeDevice(deviceParamsList, ref deviceParamsResultList, watchdog);

                /* подготовка ответа */
                descriptResult = new SynchronizeDescriptionResult[deviceParamsResultList.Count];
                // One answer entry per result entry, in list order. Decode failures come first,
                // followed by whatever SynchronizeDevice added.
                for (int i = 0; i < deviceParamsResultList.Count; i++)
                {
                    // Converts the string ID back to bytes with the inverse of DataToString, so
                    // the server gets the ID back in byte form.
                    descriptResult[i].DeviceID = DataUtils.StringToData(deviceParamsResultList[i].DeviceID);
                    descriptResult[i].Operation = deviceParamsResultList[i].Operation;
                    descriptResult[i].Result = deviceParamsResultList[i].ErrorCode;
                    descriptResult[i].AdditionalData = null;
                    // Only successful Initialization entries carry AdditionalData. For example, a
                    // device that synchronized with OK under Initialization gets a freshly encoded
                    // InitResult.OK answer. A decode-failure entry, or any entry with a different
                    // operation, keeps null.
                    if ((deviceParamsResultList[i].ErrorCode == ErrorCode.OK) && (descriptResult[i].Operation == SychronizeDescriptionOperation2.Initialization))
                    {
                        descriptResult[i].AdditionalData = _serverCommand.CommandInit(InitResult.OK);/* пересоздаем ответ при инициализации */
                    }
                }

                // Logs the whole answer array in the summary format built by
                // SynchronizeDescriptionResultToStr.
                Common.Log(string.Format("ProcessProtocol.OnSynchronizeDescription - OK, SynchronizeDescriptionResult=({0})", SynchronizeDescriptionResultToStr(descriptResult)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.OnSynchronizeDescription", ex, watchdog);
            }
        }

        /// <summary>
        /// Метод вызывается для получения текущей информации о версии и состоянии модуля
        /// </summary>
        /// <param name="serverName">Имя сервера, вызывающего метод.</param>
        /// <param name="version">[out] Версия модуля</param>
        /// <param name="size">[out] Размер модуля.</param>
        /// <param name="state">[out] Состояние модуля.</param>
        /// <param name="watchdog">Объект действия</param>
        public void OnRequestModulesState(string serverName, out string version, out uint size, out Module_State2 state, ITK16_L_WatchDog watchdog)
        {
            // This handler has no try block. An exception from Common.GetVersion propagates to the
            // server caller instead of being logged here.
            Common.Log(string.Format("ProcessProtocol.OnRequestModulesState, ServerName={0}", serverName), watchdog);

            // The module always reports its version from Common, a size of zero, and the Running
            // state, whatever the device state is.
            version = Common.GetVersion();
            size = 0;
            state = Module_State2.Running;

            Common.Log(string.Format("ProcessProtocol.OnRequestModulesState - OK, Version={0}, Size={1}, State={2}", version, size, (byte)state), watchdog);
        }

        /// <summary>
        /// Метод вызывается для получения списка инициализированых устройств
        /// </summary>
        /// <param name="serverName">Имя сервера, вызывающего метод.</param>
        /// <param name="initialized">[out] Массив элементов, описывающих инициализированные устройства</param>
        /// <param name="watchdog">Объект действия</param>
        public void OnRequestInitializedDevice(string serverName, out ModuleInitialized[] initialized, ITK16_L_WatchDog watchdog)
        {
            // Stays null if GetInitializedDevice throws. ModuleInitializedToStr logs a null array
            // as "[0]".
            initialized = null;
            try
            {
                Common.Log(string.Format("ProcessProtocol.OnRequestInitializedDevice, ServerName={0}", serverName), watchdog);

                // The list of initialized devices comes entirely from ProcessCommand. This class
                // keeps no record of initialized devices.
                initialized = _processCommand.GetInitializedDevice(watchdog);

                Common.Log(string.Format("ProcessProtocol.OnRequestInitializedDevice - OK, ModuleInitialized=({0})", ModuleInitializedToStr(initialized)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.OnRequestInitializedDevice", ex, watchdog);
            }
        }

        /// <summary>
        /// Выполнить синхронную транзакцию с устройством
        /// </summary>
        /// <param name="serverName">Имя сервера, вызывающего метод.</param>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="command">Данные команды</param>
        /// <param name="errorCode">Код ошибки.</param>
        /// <param name="answer">[out] Данные ответа</param>
        /// <param name="watchdog">Объект действия</param>
        public void OnDeviceTransaction(string serverName, byte[] deviceID, byte[] command, out ErrorCode errorCode, out byte[] answer, ITK16_L_WatchDog watchdog)
        {
            // Defaults returned to the server if OnCommand throws before it assigns its
            // out-parameters.
            errorCode = ErrorCode.OK;
            answer = null;

            try
            {
                Common.Log(string.Format("ProcessProtocol.OnDeviceTransaction, ServerName={0}, DeviceID={1}, Command={2}", serverName, DataUtils.DataToString(deviceID), BelrilixDiagnose.DataToStr(command)), watchdog);

                // The synchronous path. Whatever answer OnCommand produces is returned straight to
                // the server as the transaction reply.
                OnCommand(serverName, deviceID, command, out errorCode, out answer, watchdog);
                // A decode error is still returned to the caller as errorCode. The extra warning
                // records the raw command bytes.
                if(errorCode == ErrorCode.ModuleCommandDecodeError)
                {
                    Common.LogWarning(string.Format("ProcessProtocol.OnDeviceTransaction, Decode error, Command=({0})", BelrilixDiagnose.DataToStr(command)), watchdog);
                }
                // errorCode is formatted by enum name here. The other handlers cast it to byte.
                Common.Log(string.Format("ProcessProtocol.OnDeviceTransaction - OK, Result={0}, Answer={1}", errorCode, BelrilixDiagnose.DataToStr(answer)), watchdog);
            }
            catch(Exception ex)
            {
                Common.LogException("ProcessProtocol.OnDeviceTransaction", ex, watchdog);
            }
        }

        /// <summary>
        /// Метод вызывается для прохождения команды до устройства
        /// </summary>
        /// <param name="serverName">Имя сервера, вызывающего метод.</param>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="command">Данные команды</param>
        /// <param name="errorCode">Код ошибки.</param>
        /// <param name="watchdog">Объект действия</param>
        public void OnDeviceCommand(string serverName, byte[] deviceID, byte[] command, out ErrorCode errorCode, ITK16_L_WatchDog watchdog)
        {
            // Returned to the server if an exception is caught below.
            errorCode = ErrorCode.OK;
            try
            {
                Common.Log(string.Format("ProcessProtocol.OnDeviceCommand, ServerName={0}, DeviceID={1}, Command={2}", serverName, DataUtils.DataToString(deviceID), BelrilixDiagnose.DataToStr(command)), watchdog);

                byte[] answer = null;
                // Runs the same dispatcher as OnDeviceTransaction, but this interface has no reply
                // parameter, so the answer is handled separately below.
                OnCommand(serverName, deviceID, command, out errorCode, out answer, watchdog);
                if (errorCode == ErrorCode.ModuleCommandDecodeError)
                {
                    Common.LogWarning(string.Format("ProcessProtocol.OnDeviceCommand, Decode error, Command=({0})", BelrilixDiagnose.DataToStr(command)), watchdog);
                }

                /* посылаем ответ серверу, если таковой есть */
                if ((answer != null) && (answer.Length > 0))
                {
                    // Any non-empty answer is pushed back asynchronously as a separate packet, at
                    // TimeCritical priority with Save buffering. An empty or null answer sends
                    // nothing.
                    SendCommandFromDevice(deviceID, answer, Priority.TimeCritical, BufferMode.Save, watchdog);
                }

                Common.Log(string.Format("ProcessProtocol.OnDeviceCommand - OK, Result={0}", errorCode), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.OnDeviceCommand", ex, watchdog);
            }
        }

        /// <summary>
        /// Регулярный обработчик (модуль)
        /// </summary>
        /// <param name="watchdog">Объект </param>
        public void DoWork(ITK16_L_WatchDog watchdog)
        {
        }

        /// <summary>
        /// Отправка пакетов команд в канал модуля
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства.</param>
        /// <param name="command"> Данные команды</param>
        /// <param name="priority">Приоритет</param>
        /// <param name="bufferMode">Режим буферизации</param>
        public void SendCommandFromDevice(byte[] deviceID, byte[] command, Priority priority, BufferMode bufferMode, ITK16_L_WatchDog watchdog)
        {
            // Sends an already-encoded device command. No ServerCommand encoding is applied.
            try
            {
                Common.Log(string.Format("ProcessProtocol.SendCommandFromDevice, DeviceID={0}, Command={1}, Priority={2}, BufferMode={3}", DataUtils.DataToString(deviceID), BelrilixDiagnose.DataToStr(command), (int)priority, (int)bufferMode), watchdog);

                // The server callback accepts a batch, so each single command is wrapped in a
                // one-element array.
                ModuleCommands[] moduleCommands = new ModuleCommands[1];
                moduleCommands[0].DeviceID = deviceID;
                moduleCommands[0].Command = command;

                // Resolves to the private overload because the argument order differs. That
                // overload performs the debug check and the actual callback.
                SendCommandFromDevice(priority, bufferMode, moduleCommands, watchdog);

                Common.Log(string.Format("ProcessProtocol.SendCommandFromDevice - OK, Cmnd={0}", BelrilixDiagnose.DataToStr(command)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.SendCommandFromDevice", ex, watchdog);
            }
        }

        /// <summary>
        /// Отправка состояния телесигналов в канал модуля
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="dateTime">Признак формирования метки времени</param>
        /// <param name="enabledTS">Состояния телесигналов</param>
        /// <param name="priority">Приоритет</param>
        /// <param name="bufferMode">Режим буферизации</param>
        public void SendStateTS(string deviceID, DateTime? dateTime, EnabledTS[] enabledTS, Priority priority, BufferMode bufferMode, ITK16_L_WatchDog watchdog)
        {
            try
            {
                // Logs the TS states through Common.EnabledTSToStr before they are encoded.
                Common.Log(string.Format("ProcessProtocol.SendStateTS, DeviceID={0}, DateTime={1}, EnabledTS=({2}), Priority={3}, BufferMode={4}", deviceID, dateTime, Common.EnabledTSToStr(enabledTS), (int)priority, (int)bufferMode), watchdog);

                ModuleCommands[] moduleCommands = new ModuleCommands[1];
                // The string ID is converted back to bytes for the wire, the inverse of the
                // conversion used on incoming commands.
                moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
                // Encodes the TS states. The optional dateTime is passed through so the encoder
                // can add a time mark.
                moduleCommands[0].Command = _serverCommand.CommandStateTS(dateTime, enabledTS);

                // Exceptions from encoding or from the callback are caught by this method and
                // logged. The caller is not told that the send failed.
                SendCommandFromDevice(priority, bufferMode, moduleCommands, watchdog);

                Common.Log(string.Format("ProcessProtocol.SendStateTS - OK, Cmnd={0}", BelrilixDiagnose.DataToStr(moduleCommands[0].Command)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.SendStateTS", ex, watchdog);
            }
        }

        /// <summary>
        /// Отправка состояния ТИТ в канал модуля по команде PollTIT (измерения и состояния ТИТ)
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="dateTime">Признак формирования метки времени</param>
        /// <param name="number">Номер ТИТ</param>
        /// <param name="titValue">Значение ТИТ</param>
        /// <param name="qualityTIT">Качество ТИТ</param>
        /// <param name="priority">Приоритет</param>
        /// <param name="bufferMode">Режим буферизации</param>
        public void SendPollTIT(string deviceID, DateTime? dateTime, byte number, ushort titValue, QualityTIT qualityTIT, Priority priority, BufferMode bufferMode, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(string.Format("ProcessProtocol.SendPollTIT, DeviceID={0}, DateTime={1}, Number={2}, TitValue={3}, QualityTIT={4}, Priority={5}, BufferMode={6}", deviceID, dateTime, number, titValue, SettingsAttribute.EnumToStr(qualityTIT), (int)priority, (int)bufferMode), watchdog);

                ModuleCommands[] moduleCommands = new ModuleCommands[1];
                moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
                // Encodes one TIT value together with its channel number and quality.
                moduleCommands[0].Command = _serverCommand.CommandPollTIT(dateTime, number, titValue, qualityTIT);

                // Goes through the same private overload, so nothing is sent while Debug is set.
                SendCommandFromDevice(priority, bufferMode, moduleCommands, watchdog);

                Common.Log(string.Format("ProcessProtocol.SendPollTIT - OK, Cmnd={0}", BelrilixDiagnose.DataToStr(moduleCommands[0].Command)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.SendPollTIT", ex, watchdog);
            }
        }

        /// <summary>
        /// Отправка состояния ТИР в канал модуля по команде PollTIR (измерения и состояния ТИР)
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="dateTime">Признак формирования метки времени</param>
        /// <param name="number">Номер ТИР</param>
        /// <param name="measureTime">Время измерения</param>
        /// <param name="tirValue">Значение ТИР</param>
        /// <param name="qualityTIR">Качество ТИР</param>
        /// <param name="priority">Приоритет</param>
        /// <param name="bufferMode">Режим буферизации</param>
        public void SendPollTIR(string deviceID, DateTime? dateTime, byte number, ushort measureTime, uint tirValue, QualityTIR qualityTIR, Priority priority, BufferMode bufferMode, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(string.Format("ProcessProtocol.SendPollTIR, DeviceID={0}, DateTime={1}, Number={2}, MeasureTime={3}, TirValue={4}, QualityTIR={5}, Priority={6}, BufferMode={7}", deviceID, dateTime, number, measureTime, tirValue, SettingsAttribute.EnumToStr(qualityTIR), (int)priority, (int)bufferMode), watchdog);

                ModuleCommands[] moduleCommands = new ModuleCommands[1];
                moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
                // Encodes one TIR reading: channel number, measure time, counter value and
                // quality.
                moduleCommands[0].Command = _serverCommand.CommandPollTIR(dateTime, number, measureTime, tirValue, qualityTIR);

                SendCommandFromDevice(priority, bufferMode, moduleCommands, watchdog);

                Common.Log(string.Format("ProcessProtocol.SendPollTIR - OK, Cmnd={0}", BelrilixDiagnose.DataToStr(moduleCommands[0].Command)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.SendPollTIR", ex, watchdog);
            }
        }

        /// <summary>
        /// Отправка изменения состояния Устройства в канал модуля
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="dateTime">Признак формирования метки времени</param>
        /// <param name="stateRP">Состояние Устройства</param>
        /// <param name="priority">Приоритет</param>
        /// <param name="bufferMode">Режим буферизации</param>
        public void SendStateRP(string deviceID, DateTime? dateTime, StateDeviceRP stateRP, Priority priority, BufferMode bufferMode, ITK16_L_WatchDog watchdog)
        {
            try
            {
                // Logged at warning level rather than the plain level used by the other Send*
                // methods, so device state changes appear in a warning-level log.
                Common.LogWarning(string.Format("ProcessProtocol.SendStateRP, DeviceID={0}, DateTime={1}, StateRP={2}, Priority={3}, BufferMode={4}", deviceID, dateTime, SettingsAttribute.EnumToStr(stateRP), (int)priority, (int)bufferMode), watchdog);

                ModuleCommands[] moduleCommands = new ModuleCommands[1];
                moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
                // Encodes the device state together with the optional time mark.
                moduleCommands[0].Command = _serverCommand.CommandStateRP(dateTime, stateRP);

                SendCommandFromDevice(priority, bufferMode, moduleCommands, watchdog);

                Common.Log(string.Format("ProcessProtocol.SendStateRP - OK, Cmnd={0}", BelrilixDiagnose.DataToStr(moduleCommands[0].Command)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.SendStateRP", ex, watchdog);
            }
        }

        /// <summary>
        /// Отправка результата выполнения ТУ в канал модуля
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="dateTime">Признак формирования метки времени</param>
        /// <param name="switchTUResult">Результат выполнения ТУ</param>
        /// <param name="priority">Приоритет</param>
        /// <param name="bufferMode">Режим буферизации</param>
        public void SendSwitchTU(string deviceID, DateTime? dateTime, SwitchTUResult switchTUResult, Priority priority, BufferMode bufferMode, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(string.Format("ProcessProtocol.SendSwitchTU, DeviceID={0}, DateTime={1}, SwitchTUResult={2}, Priority={3}, BufferMode={4}", deviceID, dateTime, SettingsAttribute.EnumToStr(switchTUResult), (int)priority, (int)bufferMode), watchdog);

                ModuleCommands[] moduleCommands = new ModuleCommands[1];
                moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
                // Encodes the TU execution result for the device.
                moduleCommands[0].Command = _serverCommand.CommandSwitchTU(dateTime, switchTUResult);

                SendCommandFromDevice(priority, bufferMode, moduleCommands, watchdog);

                Common.Log(string.Format("ProcessProtocol.SendSwitchTU - OK, Cmnd={0}", BelrilixDiagnose.DataToStr(moduleCommands[0].Command)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessProtocol.SendSwitchTU", ex, watchdog);
            }
        }

        /* Отправка пакетов команд в канал */
        void SendCommandFromDevice(Priority priority, BufferMode bufferMode, ModuleCommands[] commands, ITK16_L_WatchDog watchdog)
        {
            // In debug mode the packets are dropped silently, and the Send* callers still log
            // success.
            if (!_debug/* если в режиме отладки то сервер не подключен */)
            {
                // Uses the server callback held by the module's static This instance. Any
                // exception here goes back to the public Send* method that called this overload,
                // which logs it.
                ModuleTK16L.This._serverCallback.CommandFromDevice(priority, bufferMode, commands);
            }
        }

        /* Обработка команд от сервера */
        public void OnCommand(string serverName, byte[] deviceID, byte[] command, out ErrorCode errorCode, out byte[] answer, ITK16_L_WatchDog watchdog)
        {
            // Defaults. Every poll and control command below leaves answer null. Only PollStateRP
            // assigns it.
            errorCode = ErrorCode.OK;
            answer = null;

            /* получаем тип команды */
            byte typeCmnd = 0;
            // Read position for DataToByte, starting at the first byte of the command.
            int iCommand = 0;
            // Null, empty or unreadable input is rejected before dispatch. Example: an empty array
            // gives ModuleCommandDecodeError with a null answer.
            if ((command == null)||(command.Length < 1)||(!DataUtils.DataToByte(command, ref iCommand, out typeCmnd)))
            {
                errorCode = ErrorCode.ModuleCommandDecodeError;
                return;
            }
            // The first byte selects the command type. Each Decode* call below is given the whole
            // command array, not just the bytes after the type byte.
            switch ((CommandClient)typeCmnd)
            {
                case CommandClient.PollTS:/* PollTS – запрос состояния телесигналов. */
                    if (!_serverCommand.DecodePollTS(command))
                    {
                        errorCode = ErrorCode.ModuleCommandDecodeError;
                        return;
                    }
                    // Runs only after the payload has decoded. Any reply to the poll is not
                    // returned here, since answer stays null.
                    _processCommand.PollTS(DataUtils.DataToString(deviceID), watchdog);

                    /* отрицательные варианты ответа нет */
                    break;
                case CommandClient.PollTIR:/* PollTIR – запрос измерений и состояния ТИР. */
                    byte number_PollTir = 0;
                    if (!_serverCommand.DecodePollTIR(command, out number_PollTir))
                    {
                        errorCode = ErrorCode.ModuleCommandDecodeError;
                        return;
                    }
                    // The TIR channel number decoded from the payload is passed on, so the device
                    // logic can select the channel to poll.
                    _processCommand.PollTIR(DataUtils.DataToString(deviceID), number_PollTir, watchdog);

                    /* отрицательные варианты ответа нет */
                    break;
                case CommandClient.PollTIT:/* PollTIT – запрос состояния ТИТ. */
                    byte number_PollTit = 0;
                    if (!_serverCommand.DecodePollTIT(command, out number_PollTit))
                    {
                        errorCode = ErrorCode.ModuleCommandDecodeError;
                        return;
                    }
                    // Same pattern for TIT: decode the channel number, then hand the poll to
                    // ProcessCommand.
                    _processCommand.PollTIT(DataUtils.DataToString(deviceID), number_PollTit, watchdog);

                    /* отрицательные варианты ответа нет */
                    break;
                case CommandClient.SwitchTU:/* SwitchTU – команда ТУ. */
                    byte number_TU = 0;
                    FlagSwitchTU flag_TU = FlagSwitchTU.None;
                    ushort impulsLen_TU = 0;
                    ushort impulsPause_TU = 0;
                    // The TU command carries a channel number, a flag, an impulse length and an
                    // impulse pause. All four must decode, or nothing is executed.
                    if (!_serverCommand.DecodeSwitchTU(command, out number_TU, out flag_TU, out impulsLen_TU, out impulsPause_TU))
                    {
                        errorCode = ErrorCode.ModuleCommandDecodeError;
                        return;
                    }
                    // The TU request is passed on with all four decoded fields. The execution
                    // result is not returned here; SendSwitchTU is the method that sends one.
                    _processCommand.SwitchTU(DataUtils.DataToString(deviceID), number_TU, flag_TU, impulsLen_TU, impulsPause_TU, watchdog);

                    /* отрицательные варианты ответа нет */
                    break;
                case CommandClient.StateRP:/* StateRP – запрос состояния Устройства. */
                    if (!_serverCommand.DecodeStateRP(command))
                    {
                        errorCode = ErrorCode.ModuleCommandDecodeError;
                        return;
                    }
                    // A state request that takes no parameters beyond the type byte, once
                    // DecodeStateRP has accepted the command.
                    _processCommand.StateRP(DataUtils.DataToString(deviceID), watchdog);

                    /* отрицательные варианты ответа нет */
                    break;
                case CommandClient.MaskTS:/* MaskTS – команда маскирования телесигналов. */
                    EnabledTS[] enabledTS = null;
                    if (!_serverCommand.DecodeMaskTS(command, out enabledTS))
                    {
                        errorCode = ErrorCode.ModuleCommandDecodeError;
                        return;
                    }
                    // Passes the decoded enable and disable states of the telesignals to
                    // ProcessCommand.
                    _processCommand.MaskTS(DataUtils.DataToString(deviceID), enabledTS, watchdog);

                    /* отрицательные варианты ответа нет */
                    break;
                case CommandClient.PollStateRP:/* PollStateRP – запрос состояния Устройства (время включения-выключения, зафиксированное Устройством, состояние Устройства). */
                    if (!_serverCommand.DecodePollStateRP(command))
                    {
                        errorCode = ErrorCode.ModuleCommandDecodeError;
                        return;
                    }
                    DateTime? startTime = new DateTime?();
                    StateRP stateRP = new StateRP();
                    // Only this command type yields a synchronous answer. ProcessCommand supplies
                    // the start time, which may be null, and the state, and these are encoded into
                    // the reply.
                    _processCommand.PollStateRP(DataUtils.DataToString(deviceID), out startTime, out stateRP, watchdog);

                    /* подготовка ответа */
                    answer = _serverCommand.CommandPollStateRP(startTime, stateRP);
                    break;

                // An unknown type byte returns OK with a null answer, not a decode error. For
                // example, a value that matches no CommandClient case produces neither a warning
                // nor a reply.
                default: return;
            }
        }


        /// <summary>
        /// Builds a log line that starts with the count in brackets, followed by the entries
        /// separated by "; ". For example, two devices give "[2]DeviceID=…, InitCRC=…; DeviceID=…,
        /// InitCRC=…", and a null array gives "[0]".
        /// </summary>
        string ModuleInitializedToStr(ModuleInitialized[] initialized)
        {
            int len = 0;
            if (initialized != null)
            {
                len = initialized.Length;
            }
            string strn = string.Format("[{0}]", len);

            for (int i = 0; i < len; i++)
            {
                if (i > 0)
                {
                    strn += "; ";
                }
                strn += string.Format("DeviceID={0}, InitCRC={1}", DataUtils.DataToString(initialized[i].DeviceID), initialized[i].InitCRC);
            }
            return strn;
        }

        /// <summary>
        /// Same "[n]" prefix and "; " separators, listing each device ID with a hex-style dump of
        /// its init data. A null array gives "[0]".
        /// </summary>
        string SynchronizeDescriptionToStr(SynchronizeDescription[] descript)
        {
            int len = 0;
            if (descript != null)
            {
                len = descript.Length;
            }
            string strn = string.Format("[{0}]", len);

            for (int i = 0; i < len; i++)
            {
                if (i > 0)
                {
                    strn += "; ";
                }
                strn += string.Format("DeviceID={0}, InitData={1}", DataUtils.DataToString(descript[i].DeviceID), BelrilixDiagnose.DataToStr(descript[i].InitializeData));
            }
            return strn;
        }

        /// <summary>
        /// Same format for synchronization results. Operation and Result are written as byte values
        /// rather than enum names.
        /// </summary>
        string SynchronizeDescriptionResultToStr(SynchronizeDescriptionResult[] descriptResult)
        {
            int len = 0;
            if (descriptResult != null)
            {
                len = descriptResult.Length;
            }
            string strn = string.Format("[{0}]", len);

            for (int i = 0; i < len; i++)
            {
                if (i > 0)
                {
                    strn += "; ";
                }
                // A null AdditionalData, which every non-Initialization or failed entry has, is
                // passed to DataToStr as it is.
                strn += string.Format("DeviceID={0}, Operation={1}, Result={2}, AdditionalData={3}", DataUtils.DataToString(descriptResult[i].DeviceID), (byte)descriptResult[i].Operation, (byte)descriptResult[i].Result, BelrilixDiagnose.DataToStr(descriptResult[i].AdditionalData));
            }
            return strn;
        }
    }
}
