using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.DM.ModbusUniversal;
using Quarerio.Public;
using Quarerio.Public.TK_16L;

namespace Quarerio.Protocol.Common.Client
{
    /// <summary>
    /// Работа с удаленными устройствами (RemoteAddress.UseRemoteAddress): модули обмена
    /// (ClientModule) по маршрутам, пересылка инициализации и команд модулю ModbusUniversal
    /// удаленного контроллера. Невыполненные действия хранятся в настройках устройства
    /// (RemoteAction, RemoteCommands) и повторяются в DoWork.
    /// </summary>
    public class ProcessRemote
    {
        /// <summary>Порт модуля на удаленном контроллере (ключ конечного модуля обмена)</summary>
        private const ushort _tkTcpPort = 4660;
        /// <summary>Имя, под которым модуль подключается к удаленному контроллеру</summary>
        private const string _serverName = "ModbusUniversal";
        private const string _password = "";

        private readonly ProcessCommand _processCommand;
        /// <summary>
        /// Always accessed under a lock on the dictionary itself. Code using ClientsModule directly
        /// must lock it too.
        /// </summary>
        private readonly Dictionary<string, ClientModule> _clientsModule = new Dictionary<string, ClientModule>();
        private readonly ClientCommand _clientCommand = new ClientCommand();

        public ProcessRemote(ProcessCommand processCommand)
        {
            _processCommand = processCommand;
        }

        /// <summary>
        /// Модули обмена, по ключу маршрута и порта (см. DeviceHelper.GetClientModule)
        /// </summary>
        public Dictionary<string, ClientModule> ClientsModule
        {
            get { return _clientsModule; }
        }

        /// <summary>
        /// Является ли устройство удаленным
        /// </summary>
        public bool IsRemoteDevice(string deviceID)
        {
            DeviceParams deviceParams;
            return _processCommand.GetDeviceParams(deviceID, out deviceParams) && deviceParams.RemoteAddress.UseRemoteAddress;
        }

        /// <summary>
        /// Запоминает инициализацию удаленных устройств по результатам синхронизации;
        /// пересылка выполняется в DoWork.
        /// </summary>
        public void RemoteSynchronizeDevice(SynchronizeDescriptionResult[] descriptResult, ITK16_L_WatchDog watchdog)
        {
            bool changed = false;
            for (int i = 0; i < DataUtils.Length(descriptResult); i++)
            {
                DeviceParams deviceParams;
                // Failed results, unknown devices and local devices are skipped.
                if (descriptResult[i].Result != ErrorCode.OK ||
                    !_processCommand.GetDeviceParams(DataUtils.DataToString(descriptResult[i].DeviceID), out deviceParams) ||
                    !deviceParams.RemoteAddress.UseRemoteAddress)
                {
                    continue;
                }
                if (descriptResult[i].Operation == SychronizeDescriptionOperation2.Initialization)
                {
                    // Init data is built now from LineAddress and sent later in DoWork.
                    deviceParams.RemoteAction = GetRemoteInit(deviceParams);
                }
                else
                {
                    // Устройство остается в списке, пока удаленный контроллер не получит список без него
                    deviceParams.RemoteAction = new RemoteActionParams();
                    deviceParams.RemoteAction.RemoteAction = RemoteAction.Deinit;
                }
                changed = true;
                Quarerio.DM.ModbusUniversal.Common.Log(string.Format("ProcessRemote.RemoteSynchronizeDevice, DeviceID={0}", deviceParams.DeviceID), watchdog);
            }
            if (changed)
            {
                // Saved once for the whole batch, not per device.
                _processCommand.RestartSaveWatchdog();
            }
        }

        /// <summary>
        /// Пересылает команду удаленному устройству. Если связи нет, а команду надо сохранить
        /// (store), она запоминается и пересылается позже в DoWork.
        /// </summary>
        public void SendRemoteCommand(string deviceID, byte[] cmnd, bool store, out ErrorCode errorCode, out byte[] answer, ITK16_L_WatchDog watchdog)
        {
            errorCode = ErrorCode.ModuleChannelRouteUnknown;
            answer = null;

            DeviceParams deviceParams;
            if (!_processCommand.GetDeviceParams(deviceID, out deviceParams) || !deviceParams.RemoteAddress.UseRemoteAddress)
            {
                Quarerio.DM.ModbusUniversal.Common.LogError(string.Format("ProcessRemote.SendRemoteCommand - Fail, Not remote device, DeviceID={0}", deviceID), watchdog);
                return;
            }

            ClientModule clientModule = GetClientModule(deviceParams);
            // If SendCommand returns false, errorCode keeps the value it set, and the store path
            // below may override it.
            if (clientModule != null && Connect(clientModule, watchdog) &&
                clientModule.SendCommand(DataUtils.StringToData(deviceID), cmnd, out errorCode, out answer, watchdog))
            {
                return;
            }

            if (clientModule == null)
            {
                errorCode = ErrorCode.ModuleChannelRouteUnavailable;
            }
            // Storing reports OK with a null answer, so the caller sees success while the command
            // is only queued.
            if (store)
            {
                // Команда будет переслана при восстановлении связи
                deviceParams.RemoteCommands.Add(cmnd);
                _processCommand.RestartSaveWatchdog();
                errorCode = ErrorCode.OK;
                answer = null;
            }
            Quarerio.DM.ModbusUniversal.Common.LogWarning(string.Format("ProcessRemote.SendRemoteCommand, DeviceID={0}, Store={1}, ErrorCode={2}", deviceID, store, (int)errorCode), watchdog);
        }

        /// <summary>
        /// Освобождает неиспользуемые модули обмена, пересылает отложенную инициализацию и команды.
        /// </summary>
        public void DoWork(ITK16_L_WatchDog watchdog)
        {
            List<DeviceParams> remoteDevices = new List<DeviceParams>();
            // Devices removed by RemoveDevice during this pass stay in this snapshot list.
            for (int i = 0; i < Settings.AppParams.DevicesParams.Count; i++)
            {
                if (Settings.AppParams.DevicesParams[i].RemoteAddress.UseRemoteAddress)
                {
                    remoteDevices.Add(Settings.AppParams.DevicesParams[i]);
                }
            }

            // Инициализация: модулю удаленного контроллера передается весь список его устройств
            List<ClientModule> done = new List<ClientModule>();
            for (int i = 0; i < remoteDevices.Count; i++)
            {
                if (remoteDevices[i].RemoteAction.RemoteAction == RemoteAction.None)
                {
                    continue;
                }
                ClientModule clientModule = GetClientModule(remoteDevices[i]);
                if (clientModule == null && remoteDevices[i].RemoteAction.RemoteAction == RemoteAction.Deinit)
                {
                    // Маршрута больше нет: передать нечего
                    _processCommand.RemoveDevice(remoteDevices[i], watchdog);
                    continue;
                }
                // An Init device with no module waits for a later pass.
                if (clientModule == null || done.Contains(clientModule))
                {
                    continue;
                }
                done.Add(clientModule);
                WriteRemoteConfig(clientModule, remoteDevices, watchdog);
            }

            // Отложенные команды
            for (int i = 0; i < remoteDevices.Count; i++)
            {
                if (remoteDevices[i].RemoteCommands.Count == 0)
                {
                    continue;
                }
                ClientModule clientModule = GetClientModule(remoteDevices[i]);
                if (clientModule == null || !Connect(clientModule, watchdog))
                {
                    continue;
                }
                while (remoteDevices[i].RemoteCommands.Count > 0)
                {
                    ErrorCode errorCode;
                    byte[] answer;
                    if (!clientModule.SendCommand(DataUtils.StringToData(remoteDevices[i].DeviceID), remoteDevices[i].RemoteCommands[0], out errorCode, out answer, watchdog))
                    {
                        break;
                    }
                    // A command is dropped and saved only after it succeeds, so a restart resends
                    // only unsent commands.
                    remoteDevices[i].RemoteCommands.RemoveAt(0);
                    _processCommand.RestartSaveWatchdog();
                }
            }

            // Runs last, so modules still referenced survive while unreferenced ones are disposed.
            RemoveUnusedClients(watchdog);
        }

        private void WriteRemoteConfig(ClientModule clientModule, List<DeviceParams> remoteDevices, ITK16_L_WatchDog watchdog)
        {
            if (!Connect(clientModule, watchdog))
            {
                return;
            }

            // moduleDevices includes Deinit devices so they can be removed after success. config
            // excludes them, so the remote controller receives the list without them.
            List<DeviceParams> moduleDevices = new List<DeviceParams>();
            List<SynchronizeDescription> config = new List<SynchronizeDescription>();
            for (int i = 0; i < remoteDevices.Count; i++)
            {
                if (GetClientModule(remoteDevices[i]) != clientModule)
                {
                    continue;
                }
                moduleDevices.Add(remoteDevices[i]);
                if (remoteDevices[i].RemoteAction.RemoteAction == RemoteAction.Deinit)
                {
                    continue;
                }
                // Devices with no pending action get fresh init data, so the full list is always
                // sent.
                if (remoteDevices[i].RemoteAction.RemoteAction != RemoteAction.Init)
                {
                    remoteDevices[i].RemoteAction = GetRemoteInit(remoteDevices[i]);
                }
                config.Add(new SynchronizeDescription
                {
                    DeviceID = DataUtils.StringToData(remoteDevices[i].DeviceID),
                    InitializeData = remoteDevices[i].RemoteAction.InitData
                });
            }

            SynchronizeDescriptionResult[] writeResult;
            if (!clientModule.WriteConfig(config.ToArray(), out writeResult, watchdog) || writeResult == null)
            {
                // On failure no action is cleared, and the whole list is retried on the next
                // DoWork.
                return;
            }
            // On success, Deinit devices are removed and the rest are left with no pending action.
            for (int i = 0; i < moduleDevices.Count; i++)
            {
                if (moduleDevices[i].RemoteAction.RemoteAction == RemoteAction.Deinit)
                {
                    _processCommand.RemoveDevice(moduleDevices[i], watchdog);
                    continue;
                }
                moduleDevices[i].RemoteAction = new RemoteActionParams();
            }
            _processCommand.RestartSaveWatchdog();
        }

        /// <summary>
        /// Подключение модуля обмена, корректировка времени и запуск передачи данных
        /// </summary>
        private bool Connect(ClientModule clientModule, ITK16_L_WatchDog watchdog)
        {
            if (!clientModule.ExistTKClient)
            {
                return false;
            }
            if (clientModule.IsConnected && clientModule.IsNeedReconnect)
            {
                clientModule.Disconnect(watchdog);
            }
            if (!clientModule.IsConnected && !clientModule.Connect(_serverName, _password, watchdog))
            {
                return false;
            }
            // The results of SetTime and StartData are not checked. The connection counts as ready
            // either way.
            if (!clientModule.IsSetTime)
            {
                clientModule.SetTime(watchdog);
            }
            if (!clientModule.IsStartData)
            {
                clientModule.StartData(watchdog);
            }
            return true;
        }

        /// <summary>
        /// Конечный модуль обмена устройства (маршрут целиком, порт 4660), созданный DeviceRemote.Start
        /// </summary>
        private ClientModule GetClientModule(DeviceParams deviceParams)
        {
            // Locked because RemoveUnusedClients removes entries from the same dictionary.
            lock (_clientsModule)
            {
                return DeviceHelper.GetClientModule(_clientsModule, deviceParams.RemoteAddress.Route, _tkTcpPort);
            }
        }

        /// <summary>
        /// Инициализация устройства для удаленного контроллера: та же линия, без удаленного адреса
        /// </summary>
        private RemoteActionParams GetRemoteInit(DeviceParams deviceParams)
        {
            RemoteActionParams remoteAction = new RemoteActionParams();
            remoteAction.RemoteAction = RemoteAction.Init;
            // An empty RemoteAddress, so the remote controller serves the device on the same line
            // as its own.
            remoteAction.InitData = _clientCommand.CommandInit(deviceParams.LineAddress, new RemoteAddress());
            return remoteAction;
        }

        private void RemoveUnusedClients(ITK16_L_WatchDog watchdog)
        {
            lock (_clientsModule)
            {
                // Keys are copied because entries are removed inside the loop.
                List<string> keys = new List<string>(_clientsModule.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    ClientModule clientModule = _clientsModule[keys[i]];
                    // Modules with References above zero are kept. The rest are removed and
                    // disposed.
                    if (clientModule.References > 0)
                    {
                        continue;
                    }
                    _clientsModule.Remove(keys[i]);
                    clientModule.Dispose();
                    Quarerio.DM.ModbusUniversal.Common.Log(string.Format("ProcessRemote.RemoveUnusedClients, Key={0}", keys[i]), watchdog);
                }
            }
        }
    }
}
