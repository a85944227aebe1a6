/*
 * Keeps the device entries in Settings.AppParams.DevicesParams and their running device objects in
 * step with incoming requests. Init builds and starts a Device or DeviceRemote for every saved
 * entry; InitDevice, DeinitDevice and SynchronizeDevice add, rebuild or remove entries; the
 * command methods find a device by DeviceID and queue a command object on it. Adding or removing
 * entries and most command changes restart a shared save timer. DoWork, called repeatedly, saves
 * the settings once that timer has run 3000 ms without a restart, then hands control to
 * ProcessRemote.DoWork. The public operations catch and log their exceptions, so callers see
 * failure only through out codes or a null return.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Quarerio.Public;
using Quarerio.Public.TK_16L;
using Quarerio.Common.Shared;
using Quarerio.Protocol.Common;
using Quarerio.Protocol.Common.Client;


namespace Quarerio.DM.ModbusUniversal
{
    public class ProcessCommand
    {
		#region Constants
        
        /// <summary>
        /// Quiet period in milliseconds before pending changes are written. With ten commands added
        /// 500 ms apart, the timer restarts each time, so one save happens about 3000 ms after the
        /// last add rather than ten saves.
        /// </summary>
        private const int _saveTimeout = 3000;
		
		#endregion Constants
        
        #region Variables

        private readonly ProcessRemote _processRemote;

        /// <summary>
        /// Save timer used as a debounce: running means changes are waiting to be saved. Every
        /// access is under a lock on this object, so a restart cannot interleave with the
        /// check-and-stop in IsSaveSettings.
        /// </summary>
        private readonly Stopwatch _saveWatchdog = new Stopwatch();

        #endregion Variables

        #region Constructors

        public ProcessCommand()
        {
            // ProcessRemote receives a back-reference to this instance. Its ClientsModule is
            // passed to every DeviceRemote, so it has to exist before Init or InitDevice run;
            // creating it here guarantees that.
            _processRemote = new ProcessRemote(this);
        }

        #endregion Constructors
        
        #region Public

        public ProcessRemote ProcessRemote
        {
            get { return _processRemote; }    
        }

        public void Init(ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.LogWarning("ProcessCommand.Init", watchdog);

                // créer les devices locales
                for (int i = 0; i < Settings.AppParams.DevicesParams.Count; i++)
                {
                    // The entry comes from the saved settings. The device object built below is
                    // stored back into it, so later lookups by DeviceID reach the running device.
                    DeviceParams devicesParams = Settings.AppParams.DevicesParams[i];
                    
                    // The device type is chosen by RemoteAddress.UseRemoteAddress: true builds a
                    // DeviceRemote that shares the remote clients module; false builds a local
                    // Device on the module's protocol.
                    devicesParams.Device = devicesParams.RemoteAddress.UseRemoteAddress ? 
                        new DeviceRemote(devicesParams, ModuleTK16L.This.Protocol, _processRemote.ClientsModule) : 
                        new Device(devicesParams, ModuleTK16L.This.Protocol);

                    // инициализировать команды
                    for (int j = 0; j < DataUtils.Count(devicesParams.Commands); j++)
                    {
                        // Commands restored from settings are initialized against their owning
                        // entry before the device is started.
                        devicesParams.Commands[j].Init(devicesParams);
                    }

                    // запустить Device
                    devicesParams.Device.Start(watchdog);
                }

                Common.LogWarning("ProcessCommand.Init - OK", watchdog);
            }
            catch (Exception ex)
            {
                // An exception ends the loop. Entries after the failing one are neither created
                // nor started, while those already started keep running.
                Common.LogException("ProcessCommand.Init", ex, watchdog);
            }
        }

        public void DoWork(ITK16_L_WatchDog watchdog)
        {
            try
            {
                // The save check runs before the remote work on each tick, so the settings file is
                // written on the thread that calls DoWork.
                if (IsSaveSettings())
                {
                    SaveSettings(watchdog);
                }

                _processRemote.DoWork(watchdog);
            }
            catch (Exception ex)
            {
                BelrilixDiagnose.WriteException("ProcessCommand.DoWork", ex);
            }
        }		

		/// <summary>
		/// Idempotent per DeviceID. If an entry with the same ID and identical line and remote
		/// addresses exists, it is left as is and OK is returned. If the addresses differ, the old
		/// entry is force-removed and stopped, then a fresh entry and device are built; nothing
		/// from the old entry is carried over. resultCode becomes ChannelError when Start returns
		/// false or an exception occurs.
		/// </summary>
		public void InitDevice(
			string deviceID, 
			LineAddress lineAddress, 
			RemoteAddress remoteAddress,
			out InitResultCode resultCode,			
			ITK16_L_WatchDog watchdog)
		{
            resultCode = InitResultCode.OK;

            try
            {
                Common.LogWarning(string.Format("ProcessCommand.InitDevice, DeviceID={0}, LineAddress=({1}), RemoteAddress=({2})",
                    deviceID,
                    LogHelper.LineAddressToStr(lineAddress),
                    LogHelper.RemoteAddressToStr(remoteAddress)), watchdog);

                DeviceParams deviceParams;

                // проверить, если уже есть подобное Device
                if (GetDeviceParams(deviceID, out deviceParams))
                {
                    // Compares the ID, the line address fields and the remote address fields. A
                    // change in any of them means rebuilding the device.
                    if (EqualDeviceParams(deviceID, lineAddress, remoteAddress, deviceParams))
                    {
                        BelrilixDiagnose.WriteLine("ProcessCommand.InitDevice - OK, Exist device with same params");
                        // resultCode is still the OK set at entry, so an unchanged device counts
                        // as a successful init.
                        return;
                    }
                    else
                    {
                        // удалить предыдущее Device (т.к. может измениться его тип LineType, может перейти из IsRemote в Local и наоборот)
                        DeinitDevice(deviceID, true, watchdog);
                    }
                }

                // сформировать описание устройства
                deviceParams = new DeviceParams();
                // A new entry holds only the ID and addresses, with no commands set here.
                deviceParams.DeviceID = deviceID;
                deviceParams.LineAddress = lineAddress;
                deviceParams.RemoteAddress = remoteAddress;
                // Same choice between a remote and a local device as in Init, made from the new
                // remote address.
                deviceParams.Device = remoteAddress.UseRemoteAddress ?
                    new DeviceRemote(deviceParams, ModuleTK16L.This.Protocol, _processRemote.ClientsModule) :
                    new Device(deviceParams, ModuleTK16L.This.Protocol);

                // добавить в список
                AddDevice(deviceParams, watchdog);

                // запустить работу с устройством
                if (!deviceParams.Device.Start(watchdog))
                {
                    // The entry was added to the list before Start, so it remains in the settings
                    // and the save timer runs even though the start failed. Only the result code
                    // reports the failure.
                    resultCode = InitResultCode.ChannelError;
                    Common.LogError(string.Format("ProcessCommand.InitDevice - Fail, Error start device, DeviceParams=({0})",
                        LogHelper.DeviceParamsToStr(deviceParams)), watchdog);
                    return;
                }

                Common.LogWarning(string.Format("ProcessCommand.InitDevice - OK, ResultCode={0}",
                    DataUtils.EnumToStr(resultCode)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.InitDevice", ex, watchdog);
                // Also reached when an exception occurs after AddDevice, which replaces any OK set
                // earlier.
                resultCode = InitResultCode.ChannelError;
            }
		}
		
		/// <summary>
		/// Stops a device and usually removes its entry. With force true the entry is always
		/// removed. With force false only local entries are removed; a remote entry stays in the
		/// settings while its device is stopped. InitDevice passes true and SynchronizeDevice
		/// passes false. An unknown ID is logged and nothing else happens.
		/// </summary>
		public void DeinitDevice(string deviceID, bool force, ITK16_L_WatchDog watchdog)
		{
            try
            {
                Common.LogWarning(string.Format("ProcessCommand.DeinitDevice, DeviceID={0}, Force={1}",
                    deviceID, force), watchdog);

                DeviceParams deviceParams;
                if (!GetDeviceParams(deviceID, out deviceParams))
                {
                    Common.LogError("ProcessCommand.DeinitDevice - Fail, Not exist device", watchdog);
                    return;
                }

                // удалить параметры устройства из списка (кроме при изменении типа линии)
                if (watchdog != null)
                {
                    // The watchdog is optional here; null skips the toggle.
                    watchdog.ToggleWatchDog();
                }
                // force=false with a remote entry skips this removal, so the entry survives for
                // later runs.
                if (force || !deviceParams.RemoteAddress.UseRemoteAddress)
                {
                    RemoveDevice(deviceParams, watchdog);
                }

                // остановить работу с устройством
                // вызовется обработчик события All_Closed,
                // но т.к. список Device не содержит Device, то доп. ничего делаться не будет
                deviceParams.Device.Stop(watchdog);

                Common.LogWarning("ProcessCommand.DeinitDevice - OK", watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.DeinitDevice", ex, watchdog);
            }
        }
		
		/// <summary>
		/// Reconciles the device set with the given list. Each listed device goes through
		/// InitDevice, then each existing entry whose ID is absent from the list is deinitialized
		/// with force false. One result per DeviceID is appended. Example: list {A,B} and settings
		/// {A,C} give A unchanged and OK, B created with its init result, and C marked
		/// DeInitialization OK and stopped. A remote C keeps its entry and shows up as an extra
		/// device again on the next call.
		/// </summary>
		public void SynchronizeDevice(List<DeviceParams> devicesParams, List<DeviceParamsResult> devicesParamsResult, ITK16_L_WatchDog watchdog)
		{
            try
            {
                Common.Log("ProcessCommand.SynchronizeDevice", watchdog);

                // перебрать присланные параметры устройств и выполнить их инициализацию
                for (int i = 0; i < devicesParams.Count; i++)
                {
                    if (watchdog != null)
                    {
                        watchdog.ToggleWatchDog();
                    }
                    
                    InitResultCode initResultCode;

                    InitDevice(devicesParams[i].DeviceID, 
                        devicesParams[i].LineAddress, 
                        devicesParams[i].RemoteAddress,
                        out initResultCode,
                        watchdog);

                    DeviceParamsResult deviceParamsResult;

                    // An ID already present in the results is neither added again nor updated, so
                    // the first recorded outcome for that ID is the one kept.
                    if (!GetDeviceParamsResult(devicesParams[i].DeviceID, devicesParamsResult, out deviceParamsResult))
                    {
                        deviceParamsResult.DeviceID = devicesParams[i].DeviceID;
                        deviceParamsResult.Operation = SychronizeDescriptionOperation2.Initialization;
                        deviceParamsResult.InitResult = initResultCode;
                        devicesParamsResult.Add(deviceParamsResult);
                    }
                }

                // перебрать все устройства, которых не должно быть и выполнить их деинициализацию
                List<DeviceParams> otherDevices;

                // This runs after the init loop, so entries that InitDevice just added are in
                // devicesParams and are not treated as extra devices.
                GetOtherDevices(devicesParams, out otherDevices);

                if (otherDevices != null)
                {
                    for (int i = 0; i < otherDevices.Count; i++)
                    {
                        if (watchdog != null)
                        {
                            watchdog.ToggleWatchDog();
                        }
                        
                        DeviceParamsResult deviceParamsResult;

                        if (!GetDeviceParamsResult(otherDevices[i].DeviceID, devicesParamsResult, out deviceParamsResult))
                        {
                            deviceParamsResult.DeviceID = otherDevices[i].DeviceID;
                            deviceParamsResult.Operation = SychronizeDescriptionOperation2.DeInitialization;
                            // The outcome is recorded as OK before DeinitDevice runs, because
                            // DeinitDevice reports no result back.
                            deviceParamsResult.InitResult = InitResultCode.OK;
                            devicesParamsResult.Add(deviceParamsResult);
                        }

                        // force false: a remote device is stopped but its entry stays in the
                        // settings.
                        DeinitDevice(otherDevices[i].DeviceID, false, watchdog);
                    }
                }

                Common.Log("ProcessCommand.SynchronizeDevice - OK", watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.SynchronizeDevice", ex, watchdog);
            }
        }
		
		/// <summary>
		/// Returns one element per settings entry, in list order. Each element receives its
		/// DeviceID text and an InitCRC that is always 0. Returns null if an exception occurs.
		/// </summary>
		public ModuleInitialized[] GetInitializedDevice(ITK16_L_WatchDog watchdog)
		{
            try
            {
                Common.Log("ProcessCommand.GetInitializedDevice", watchdog);

                ModuleInitialized[] moduleInitializeds = new ModuleInitialized[Settings.AppParams.DevicesParams.Count];

                for (int i = 0; i < Settings.AppParams.DevicesParams.Count; i++)
                {
                    // The write position is reset for each entry, so each DeviceID is written from
                    // the start of its own element.
                    int index = 0;
                    DataUtils.StringToData(Settings.AppParams.DevicesParams[i].DeviceID, ref moduleInitializeds[i].DeviceID, ref index);
                    moduleInitializeds[i].InitCRC = 0;
                }

                Common.Log("ProcessCommand.GetInitializedDevice - OK", watchdog);

                return moduleInitializeds;
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.GetInitializedDevice", ex, watchdog);
                return null;
            }
        }
		
		/// <summary>
		/// Queues a CommandAddModbusCommand on the device and does not wait for it. OK means the
		/// command was queued, not that it was carried out. Fail is returned for an unknown ID or
		/// an exception.
		/// </summary>
		public void AddModbusCommand(string deviceID, CmndParams cmndParams, out ErrorCode resultCode, ITK16_L_WatchDog watchdog)
		{
            resultCode = ErrorCode.Fail;

            try
            {
                Common.LogWarning(string.Format("ProcessCommand.AddModbusCommand, DeviceID={0}, CmndParams=({1})",
                    deviceID,
                    LogHelper.CmndParamsToStr(cmndParams)), watchdog);

                // получить параметры устройства
                DeviceParams deviceParams;

                if (!GetDeviceParams(deviceID, out deviceParams) || deviceParams == null)
                {
                    Common.LogError(string.Format("ProcessCommand.AddModbusCommand, Device not exist, DeviceID={0}",
                      deviceID), watchdog);
                    return;
                }

                // добавить команду в список
                CommandAddModbusCommand commandAddModbusCommand = new CommandAddModbusCommand();
                commandAddModbusCommand.CmndParams = cmndParams;
                deviceParams.Device.AddCommand(commandAddModbusCommand, watchdog);

                // отложить засечку записи файла
                RestartSaveWatchdog();

                // OK is set after the save timer restart, so a successful queue always leads to a
                // later save.
                resultCode = ErrorCode.OK;

                Common.LogWarning(string.Format("ProcessCommand.AddModbusCommand - OK, ResultCode={0}",
                    DataUtils.EnumToStr(resultCode)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.AddModbusCommand", ex, watchdog);
            }
        }

        /// <summary>
        /// The only synchronous read. The command is queued and the call blocks until it completes
        /// or WaitFor gives up. On timeout, unknown device or exception, both outputs stay null, so
        /// a null dateTime signals failure. The save timer is not restarted.
        /// </summary>
        public void PollState(string deviceID, out DateTime? dateTime, out StateModbus[] stateModbus, ITK16_L_WatchDog watchdog)
        {
            // сбросить результаты
            dateTime = null;
            stateModbus = null;

            try
            {
                Common.Log(string.Format("ProcessCommand.PollState, DeviceID={0}",
                    deviceID), watchdog);

                // получить параметры устройства
                DeviceParams deviceParams;

                if (!GetDeviceParams(deviceID, out deviceParams) || deviceParams == null)
                {
                    Common.LogError(string.Format("ProcessCommand.PollState - Fail, Device not exist, DeviceID={0}",
                      deviceID), watchdog);
                    return;
                }

                // добавить команду в список
                CommandPollState commandPollState = new CommandPollState();
                // Set before the command is queued, because once it is in the device's list it may
                // be processed at any time.
                commandPollState.WaitComplete = true;
                deviceParams.Device.AddCommand(commandPollState, watchdog);

                // ожидать завершения команды
                if (!commandPollState.WaitFor())
                {
                    Common.LogError("ProcessCommand.PollState - Fail, Timeout wait complete command", watchdog);
                    return;
                }

                // вернуть результат
                dateTime = commandPollState.DateTime;
                stateModbus= commandPollState.StateModbus;

                Common.Log(string.Format("ProcessCommand.PollState - OK, DateTime={0}, StateModbus=({1})",
                    dateTime,
                    Common.StateModbusListToStr(stateModbus)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.PollState", ex, watchdog);
            }
        }

		/// <summary>
		/// Fire-and-forget: queues a clear request and returns OK without waiting. Fail only for an
		/// unknown ID or an exception.
		/// </summary>
		public void ClearCommands(string deviceID, out ResultDelete resultDelete, ITK16_L_WatchDog watchdog)
		{
            resultDelete = ResultDelete.Fail;

            try
            {
                Common.LogWarning(string.Format("ProcessCommand.ClearCommands, DeviceID={0}",
                    deviceID), watchdog);

                // получить параметры устройства
                DeviceParams deviceParams;

                if (!GetDeviceParams(deviceID, out deviceParams) || deviceParams == null)
                {
                    Common.LogError(string.Format("ProcessCommand.ClearCommands, Device not exist, DeviceID={0}",
                      deviceID), watchdog);
                    return;
                }

                // добавить команду в список
                CommandClearCommands commandClearCommands = new CommandClearCommands();
                deviceParams.Device.AddCommand(commandClearCommands, watchdog);

                // Reports that the clear request was queued, not that any commands were removed.
                resultDelete = ResultDelete.OK;

                // отложить засечку записи файла
                RestartSaveWatchdog();

                Common.LogWarning(string.Format("ProcessCommand.ClearCommands - OK, ResultDelete={0}",
                    SettingsAttribute.EnumToStr(resultDelete)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.ClearCommands", ex, watchdog);
            }
        }

        /// <summary>
        /// Waits for the device to process the deletion. The returned ResultDelete comes from the
        /// command itself. On timeout it stays Fail and the save timer is not restarted.
        /// </summary>
        public void DeleteCommand(string deviceID, ushort cmndID, out ResultDelete resultDelete, ITK16_L_WatchDog watchdog)
        {
            resultDelete = ResultDelete.Fail;

            try
            {
                Common.LogWarning(string.Format("ProcessCommand.DeleteCommand, DeviceID={0}, CmndID={1}",
                    deviceID, cmndID), watchdog);

                // получить параметры устройства
                DeviceParams deviceParams;

                if (!GetDeviceParams(deviceID, out deviceParams) || deviceParams == null)
                {
                    Common.LogError(string.Format("ProcessCommand.DeleteCommand, Device not exist, DeviceID={0}",
                      deviceID), watchdog);
                    resultDelete = ResultDelete.Fail;
                    return;
                }

                // добавить команду в список
                CommandDeleteCommand commandDeleteCommand = new CommandDeleteCommand();
                commandDeleteCommand.CmndID = cmndID;
                // Set before queuing so that WaitFor below has a completion to wait on.
                commandDeleteCommand.WaitComplete = true;
                deviceParams.Device.AddCommand(commandDeleteCommand, watchdog);

                // ожидать завершения команды
                if (!commandDeleteCommand.WaitFor())
                {
                    Common.LogError("ProcessCommand.DeleteCommand - Fail, Timeout wait complete command", watchdog);
                    return;
                }

                // вернуть результат
                resultDelete = commandDeleteCommand.ResultDelete;

                // отложить засечку записи файла
                RestartSaveWatchdog();

                Common.LogWarning(string.Format("ProcessCommand.DeleteCommand - OK, ResultDelete={0}",
                    SettingsAttribute.EnumToStr(resultDelete)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.DeleteCommand", ex, watchdog);
            }
        }
		
		/// <summary>
		/// Queues the check parameters as given, passing the array reference to the command, and
		/// returns OK without waiting for execution.
		/// </summary>
		public void AddCheckValue(string deviceID, CheckValueParams2[] checkParams, out ErrorCode resultCode, ITK16_L_WatchDog watchdog)
		{
            resultCode = ErrorCode.Fail;

            try
            {
                Common.LogWarning(string.Format("ProcessCommand.AddCheckValue, DeviceID={0}, CheckParams=({1})",
                    deviceID,
                    Common.CheckValueParams2ListToStr(checkParams)), watchdog);

                // получить параметры устройства
                DeviceParams deviceParams;

                if (!GetDeviceParams(deviceID, out deviceParams) || deviceParams == null)
                {
                    resultCode = ErrorCode.Fail;
                    Common.LogError(string.Format("ProcessCommand.AddCheckValue, Device not exist, DeviceID={0}",
                      deviceID), watchdog);
                    return;
                }

                // добавить команду в список
                CommandAddCheckValue commandAddCheckValue = new CommandAddCheckValue();
                commandAddCheckValue.CheckParamsList = checkParams;
                deviceParams.Device.AddCommand(commandAddCheckValue, watchdog);

                resultCode = ErrorCode.OK;

                // отложить засечку записи файла
                RestartSaveWatchdog();

                Common.LogWarning(string.Format("ProcessCommand.AddCheckValue - OK, ResultCode={0}",
                    DataUtils.EnumToStr(resultCode)), watchdog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.AddCheckValue", ex, watchdog);
            }
        }
		
		#endregion Public
        
        #region Internal
        
        /// <summary>
        /// Each call resets the elapsed time to zero and starts the timer, so the save follows 3000
        /// ms after the last of a series of changes. It is public so that other code can defer
        /// saving in the same way.
        /// </summary>
        public void RestartSaveWatchdog()
        {
            lock (_saveWatchdog)
            {
                _saveWatchdog.Restart();
            }
        }
		
        #endregion Internal
        
        #region Private
        
        /// <summary>
        /// Linear search with exact string comparison. The first entry with a matching ID wins, so
        /// any later duplicate is never found. On false, deviceParams is null.
        /// </summary>
        public bool GetDeviceParams(string deviceID, out DeviceParams deviceParams)
        {
            deviceParams = null;

            for (int i = 0; i < Settings.AppParams.DevicesParams.Count; i++)
            {
                if (Settings.AppParams.DevicesParams[i].DeviceID == deviceID)
                {
                    deviceParams = Settings.AppParams.DevicesParams[i];
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Writes the whole settings, including every device entry. A failure is only logged.
        /// IsSaveSettings has already stopped the timer, so the next attempt waits for another
        /// change.
        /// </summary>
        public void SaveSettings(ITK16_L_WatchDog watchDog)
        {
            try
            {
                Common.Log("ProcessCommand.SaveSettings", watchDog);

                Settings.Save();

                Common.LogWarning(string.Format("ProcessCommand.SaveSettings - OK, DevicesParams=({0})",
                    DeviceParamsListToStr(Settings.AppParams.DevicesParams)), watchDog);
            }
            catch (Exception ex)
            {
                Common.LogException("ProcessCommand.SaveSettings", ex, watchDog);
            }
        }

        /// <summary>
        /// Removes the entry from the settings list and schedules a save. It does not stop the
        /// device; DeinitDevice does that afterwards. Exceptions are not caught here and reach the
        /// caller's handler.
        /// </summary>
        public void RemoveDevice(DeviceParams deviceParams, ITK16_L_WatchDog watchDog)
        {
            Common.Log(string.Format("ProcessCommand.RemoveDevice, DeviceID={0}",
                    deviceParams.DeviceID), watchDog);

            Settings.AppParams.DevicesParams.Remove(deviceParams);
            RestartSaveWatchdog();

            Common.Log("ProcessCommand.RemoveDevice - OK", watchDog);
        }

        /// <summary>
        /// Returns true at most once per burst of changes: only while the timer is running and 3000
        /// ms or more have elapsed. It then stops the timer. Example: restart at t=0 gives false at
        /// 2900, true at 3100, and false at 3200 until the next restart.
        /// </summary>
        private bool IsSaveSettings()
        {
            lock (_saveWatchdog)
            {
                if (_saveWatchdog.IsRunning && _saveWatchdog.ElapsedMilliseconds >= _saveTimeout)
                {
                    _saveWatchdog.Stop();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends without a duplicate check. InitDevice removes any entry with the same ID before
        /// calling this.
        /// </summary>
        private void AddDevice(DeviceParams deviceParams, ITK16_L_WatchDog watchDog)
        {
            Common.Log(string.Format("ProcessCommand.AddDevice, DeviceID={0}",
                    deviceParams.DeviceID), watchDog);

            Settings.AppParams.DevicesParams.Add(deviceParams);
            RestartSaveWatchdog();
            
            Common.Log("ProcessCommand.AddDevice - OK", watchDog);
        }

        /// <summary>
        /// Returns every settings entry whose DeviceID appears nowhere in devices. A null devices
        /// returns all entries. The result list is never null, only possibly empty.
        /// </summary>
        private void GetOtherDevices(List<DeviceParams> devices, out List<DeviceParams> otherDevices)
        {
            otherDevices = new List<DeviceParams>();

            for (int i = 0; i < Settings.AppParams.DevicesParams.Count; i++)
            {
                bool isFind = false;

                if (devices != null)
                {
                    for (int j = 0; j < devices.Count; j++)
                    {
                        if (devices[j].DeviceID == Settings.AppParams.DevicesParams[i].DeviceID)
                        {
                            isFind = true;
                            break;
                        }
                    }
                }

                if (!isFind)
                {
                    otherDevices.Add(Settings.AppParams.DevicesParams[i]);
                }                
            }
        }

        /// <summary>
        /// Compares the ID, six LineAddress fields and three RemoteAddress fields, plus Route
        /// through Equals. Any other field that changes does not cause InitDevice to rebuild the
        /// device.
        /// </summary>
        private bool EqualDeviceParams(string deviceID, LineAddress lineAddress, RemoteAddress remoteAddress, DeviceParams deviceParams)
        {
            // DeviceID
            if (deviceParams.DeviceID != deviceID)
            {
                return false;
            }

            // LineType
            if (deviceParams.LineAddress.LineType != lineAddress.LineType)
            {
                return false;
            }

            // Rs485Number
            if (deviceParams.LineAddress.Rs485Number != lineAddress.Rs485Number)
            {
                return false;
            }

            // IPAddress
            if (deviceParams.LineAddress.IPAddress != lineAddress.IPAddress)
            {
                return false;
            }

            // TcpPort
            if (deviceParams.LineAddress.TcpPort != lineAddress.TcpPort)
            {
                return false;
            }

            // IP485LineNumber
            if (deviceParams.LineAddress.IP485LineNumber != lineAddress.IP485LineNumber)
            {
                return false;
            }

            // RS232Number
            if (deviceParams.LineAddress.RS232Number != lineAddress.RS232Number)
            {
                return false;
            }

            // UseRemoteAddress
            if (deviceParams.RemoteAddress.UseRemoteAddress != remoteAddress.UseRemoteAddress)
            {
                return false;
            }

            // IpAddress
            if (deviceParams.RemoteAddress.IpAddress != remoteAddress.IpAddress)
            {
                return false;
            }

            // TcpPort
            if (deviceParams.RemoteAddress.TcpPort != remoteAddress.TcpPort)
            {
                return false;
            }

            // Route
            if (!deviceParams.RemoteAddress.Route.Equals(remoteAddress.Route))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the first result with the same DeviceID. When none is found, or the list is null,
        /// it returns false with a fresh DeviceParamsResult for the caller to fill and add.
        /// </summary>
        private bool GetDeviceParamsResult(string deviceID, List<DeviceParamsResult> devicesParamsResult, out DeviceParamsResult deviceParamsResult)
        {
            deviceParamsResult = new DeviceParamsResult();

            if (devicesParamsResult != null)
            {
                for (int i = 0; i < devicesParamsResult.Count; i++)
                {
                    if (devicesParamsResult[i].DeviceID == deviceID)
                    {
                        deviceParamsResult = devicesParamsResult[i];
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a log summary, for example "[2] DeviceID=A, Commands.Count=3; DeviceID=B,
        /// Commands.Count=0". A null list gives an empty string.
        /// </summary>
        private string DeviceParamsListToStr(List<DeviceParams> devicesParams)
        {
            if (devicesParams == null)
            {
                return String.Empty;
            }

            string result = String.Format("[{0}] ", devicesParams.Count);

            for (int i = 0; i < devicesParams.Count; i++)
            {
                if (i > 0)
                {
                    result += "; ";
                }

                result += String.Format("DeviceID={0}, Commands.Count={1}", 
                    devicesParams[i].DeviceID, 
                    DataUtils.Count(devicesParams[i].Commands));
            }

            return result;
        }

        #endregion Private
    }
}
