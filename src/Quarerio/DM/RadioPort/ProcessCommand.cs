/*
 * Keeps the registry of radio-port devices in Settings.AppParams.DevicesParams and gives each
 * registered device its own RadioPort. Every RadioPort is built with the same ProcessProtocol and
 * ListThreadRP. Client requests become command objects queued on a device's RadioPort. Init starts
 * the ports for devices already saved in settings, and SynchronizeDevice brings the registry in
 * line with a requested list. Every read or change of the shared list locks on the list object
 * itself, and every add or remove is persisted with Settings.Save. Only PollStateRP waits for a
 * command's result; the other command methods queue the command and return.
 */
namespace Quarerio.DM.RadioPort
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Quarerio.Common.Shared;
    using Quarerio.Public;
    using Quarerio.Public.TK_16L;

    public class ProcessCommand : IDisposable
    {
        private bool _debug;

        /// <summary>
        /// The one protocol handler handed to every RadioPort this class creates.
        /// </summary>
        private ProcessProtocol _processProtocol;

        /// <summary>
        /// A single thread list owned by this instance and shared by all RadioPorts it creates, so
        /// it must outlive them.
        /// </summary>
        private ListThreadRP _listThread = new ListThreadRP();

        public ProcessCommand(ProcessProtocol processProtocol)
        {
            _processProtocol = processProtocol;
        }

        /// <summary>
        /// Disposes only the shared thread list; each RadioPort is disposed on its own by
        /// DeinitDevice.
        /// </summary>
        public void Dispose()
        {
            _listThread.Dispose();
        }

        public bool Debug
        {
            get
            {
                return _debug;
            }
            set
            {
                _debug = value;
            }
        }

        /// <summary>
        /// Passing null to GetOtherDevices returns every saved device. moduleInit is true so
        /// InitDevice skips the duplicate check. Without that, each device would find itself in the
        /// list, compare equal, get no port and only a Reinit request. AddDevice then sees the same
        /// instance already listed and neither adds nor saves. resultInit is overwritten for each
        /// device and is not examined afterwards.
        /// </summary>
        public void Init(ITK16_L_WatchDog watchdog)
        {
            Common.Log("ProcessCommand.Init", watchdog);

            List<DeviceParams> otherDevices = null;
            GetOtherDevices(null, out otherDevices);

            InitResult resultInit = InitResult.OK;

            if (otherDevices != null)
            {
                for (int i = 0; i < otherDevices.Count; i++)
                {
                    InitDevice(otherDevices[i], true, out resultInit, watchdog);
                }
            }

            Common.Log("ProcessCommand.Init - OK", watchdog);
        }

        /// <summary>
        /// Returns false only when an exception is caught; resultInit is set to OK and never
        /// changed here. With moduleInit false, an existing entry with the same DeviceID is handled
        /// first. If IsEqual finds matching settings, a Reinit is queued on the existing port and
        /// the new object is dropped. Otherwise the old device is deinitialized (removed, saved,
        /// port disposed) and the new one takes its place.
        /// </summary>
        public bool InitDevice(DeviceParams deviceParams, bool moduleInit, out InitResult resultInit, ITK16_L_WatchDog watchdog)
        {
            resultInit = InitResult.OK;

            try
            {
                Common.Log(String.Format("ProcessCommand.InitDevice, DeviceParams=({0}), moduleInit={1}", Common.DeviceParamsToStr(deviceParams), moduleInit), 
                    watchdog);

                if (!moduleInit)
                {
                    DeviceParams deviceParams2 = null;
                    if (GetDevice(deviceParams.DeviceID, out deviceParams2)) 
                    {
                        if (IsEqual(deviceParams, deviceParams2))
                        {
                            // Повторной Init не надо делать, он упадет или сделает Reinit

                            CommandRP command = new CommandRP(CommandClient.Reinit);
                            // A stored device that has no RadioPort gets no Reinit, yet the call
                            // still reports success.
                            if (deviceParams2.ProcessData.RadioPort != null)
                            {
                                deviceParams2.ProcessData.RadioPort.AddCommand(command, watchdog);
                            }

                            Common.Log(String.Format("ProcessCommand.InitDevice - OK, Exist device with same params, DeviceID={0}", deviceParams2.DeviceID), watchdog);

                            return true;
                        }
                        else
                        {
                            // Removes and disposes the old entry before the new object is
                            // registered, so two entries with this DeviceID are never listed at
                            // once.
                            DeinitDevice(deviceParams2.DeviceID, watchdog);
                        }
                    }
                }

                // The port is attached to the incoming object before AddDevice publishes it. Any
                // thread that then finds the device through GetDevice sees a port, though the port
                // may not have started yet.
                deviceParams.ProcessData.RadioPort = new RadioPort(deviceParams, _processProtocol, _listThread);
                AddDevice(deviceParams);

                deviceParams.ProcessData.RadioPort.Start(watchdog);

                Common.Log(String.Format("ProcessCommand.InitDevice - OK, ResultInit={0}", (int)resultInit),
                    watchdog);

                return true;
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.InitDevice", e, watchdog);
                return false;
            }
        }

        /// <summary>
        /// Unregisters and saves first, then disposes the port, so later lookups stop finding the
        /// device while it shuts down. Returns false when the DeviceID is not registered or an
        /// exception is caught.
        /// </summary>
        public bool DeinitDevice(string deviceID, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(String.Format("ProcessCommand.DeinitDevice, DeviceID={0}", deviceID), watchdog);

                DeviceParams deviceParams = null;
                if (!GetDevice(deviceID, out deviceParams))
                {
                    Common.LogError(String.Format("ProcessCommand.DeinitDevice - Fail, Device not exist, DeviceID={0}", deviceID), watchdog);
                    return false;
                }

                RemoveDevice(deviceParams);

                if (deviceParams.ProcessData.RadioPort != null)
                {
                    deviceParams.ProcessData.RadioPort.Dispose();
                }

                Common.Log("ProcessCommand.DeinitDevice - OK", watchdog);

                return true;
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.DeinitDevice", e, watchdog);
                return false;
            }
        }

        /// <summary>
        /// Returns true when at least one InitDevice or DeinitDevice call succeeded, and false for
        /// two empty lists or when everything failed. A null result list is created and handed back
        /// through ref. A null devicesParams is replaced only locally. Result entries already
        /// present for a DeviceID are left as the caller supplied them.
        /// </summary>
        public bool SynchronizeDevice(List<DeviceParams> devicesParams, ref List<DeviceParamsResult> devicesParamsResult, 
            ITK16_L_WatchDog watchdog)
        {
            bool result = false;

            if (devicesParamsResult == null)
            {
                devicesParamsResult = new List<DeviceParamsResult>();
            }

            if (devicesParams == null)
            {
                devicesParams = new List<DeviceParams>();
            }

            for (int iDevice = 0; iDevice < devicesParams.Count; iDevice++)
            {
                if (watchdog != null)
                {
                    watchdog.ToggleWatchDog();
                }

                InitResult resultInit = InitResult.OK;
                // Since resultInit stays OK, the Fail code below in practice follows initOk alone.
                bool initOk = InitDevice(devicesParams[iDevice], false, out resultInit, watchdog);
                if (initOk)
                {
                    result = true;
                }

                DeviceParamsResult deviceParamsResult = new DeviceParamsResult();
                if (!GetDeviceParamsResult(devicesParams[iDevice].DeviceID, devicesParamsResult, out deviceParamsResult))
                {
                    deviceParamsResult.DeviceID = devicesParams[iDevice].DeviceID;
                    deviceParamsResult.Operation = SychronizeDescriptionOperation2.Initialization;

                    deviceParamsResult.ErrorCode = ErrorCode.OK;
                    if (!initOk || resultInit != InitResult.OK)
                    {
                        deviceParamsResult.ErrorCode = ErrorCode.Fail;
                    }

                    devicesParamsResult.Add(deviceParamsResult);
                }
            }

            // At this point every requested device is registered. What remains after excluding
            // requested IDs is removed. Example: settings hold A and B and the request is B and C.
            // B is kept or replaced, C is added, and A is deinitialized.
            List<DeviceParams> otherDevices = null;
            GetOtherDevices(devicesParams, out otherDevices);

            if (otherDevices != null)
            {
                for (int iDevice = 0; iDevice < otherDevices.Count; iDevice++)
                {
                    if (watchdog != null)
                    {
                        watchdog.ToggleWatchDog();
                    }

                    // A deinitialization entry is recorded with OK before DeinitDevice runs; the
                    // outcome of that call only affects the return value.
                    DeviceParamsResult deviceParamsResult = new DeviceParamsResult();
                    if (!GetDeviceParamsResult(otherDevices[iDevice].DeviceID, devicesParamsResult, out deviceParamsResult))
                    {
                        deviceParamsResult.DeviceID = otherDevices[iDevice].DeviceID;
                        deviceParamsResult.Operation = SychronizeDescriptionOperation2.DeInitialization;

                        deviceParamsResult.ErrorCode = ErrorCode.OK;
                        devicesParamsResult.Add(deviceParamsResult);
                    }

                    if (DeinitDevice(otherDevices[iDevice].DeviceID, watchdog))
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Takes a snapshot under the lock, sized to the current device count. Each element's
        /// DeviceID field is filled in place by DataUtils.StringToData, and InitCRC is always set
        /// to zero.
        /// </summary>
        public ModuleInitialized[] GetInitializedDevice(ITK16_L_WatchDog watchdog)
        {
            lock (Settings.AppParams.DevicesParams)
            {
                ModuleInitialized[] initializedDevice = new ModuleInitialized[Settings.AppParams.DevicesParams.Count];

                for (int iDevice = 0; iDevice < Settings.AppParams.DevicesParams.Count; iDevice++)
                {
                    // Reset for each device so every ID is written from offset zero of its own
                    // field.
                    int index = 0;

                    DataUtils.StringToData(Settings.AppParams.DevicesParams[iDevice].DeviceID, ref initializedDevice[iDevice].DeviceID, ref index);
                    initializedDevice[iDevice].InitCRC = 0x00;
                }

                return initializedDevice;
            }
        }

        /// <summary>
        /// Same pattern as PollTIR, PollTIT, SwitchTU, StateRP and PollTS. The method looks the
        /// device up, builds the command, queues it when the device has a port, and logs. An
        /// unknown device or an exception is only logged. Nothing is returned, so the caller cannot
        /// tell whether the command was queued.
        /// </summary>
        public void MaskTS(string deviceID, EnabledTS[] enabledTS, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(String.Format("ProcessCommand.MaskTS, DeviceID={0}, EnabledTS=({1})", deviceID, Common.EnabledTSToStr(enabledTS)), watchdog);

                DeviceParams deviceParams = null;
                if (!GetDevice(deviceID, out deviceParams))
                {
                    Common.LogError(String.Format("ProcessCommand.MaskTS - Fail, Device not exist, DeviceID={0}", deviceID), watchdog);
                    return;
                }

                CommandMaskTS command = new CommandMaskTS();
                command.EnabledTS = enabledTS;
                // A device without a port gets no command, but "OK" is still logged.
                if (deviceParams.ProcessData.RadioPort != null)
                {
                    deviceParams.ProcessData.RadioPort.AddCommand(command, watchdog);
                }

                Common.Log("ProcessCommand.MaskTS - OK", watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.MaskTS", e, watchdog);
            }
        }

        /// <summary>
        /// Queues a poll for the single TIR item chosen by number; the byte is passed to the
        /// command unchanged.
        /// </summary>
        public void PollTIR(string deviceID, byte number, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(String.Format("ProcessCommand.PollTIR, DeviceID={0}, Number={1}", deviceID, number), 
                    watchdog);

                DeviceParams deviceParams = null;
                if (!GetDevice(deviceID, out deviceParams))
                {
                    Common.LogError(String.Format("ProcessCommand.PollTIR - Fail, Device not exist, DeviceID={0}", deviceID), watchdog);
                    return;
                }

                CommandPollTIR command = new CommandPollTIR();
                command.Number = number;
                if (deviceParams.ProcessData.RadioPort != null)
                {
                    deviceParams.ProcessData.RadioPort.AddCommand(command, watchdog);
                }

                Common.Log("ProcessCommand.PollTIR - OK", watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.PollTIR", e, watchdog);
            }
        }

        /// <summary>
        /// Same flow as PollTIR, but for the TIT item chosen by number.
        /// </summary>
        public void PollTIT(string deviceID, byte number, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(String.Format("ProcessCommand.PollTIT, DeviceID={0}, Number={1}", deviceID, number),
                    watchdog);

                DeviceParams deviceParams = null;
                if (!GetDevice(deviceID, out deviceParams))
                {
                    Common.LogError(String.Format("ProcessCommand.PollTIT - Fail, Device not exist, DeviceID={0}", deviceID), watchdog);
                    return;
                }

                CommandPollTIT command = new CommandPollTIT();
                command.Number = number;
                if (deviceParams.ProcessData.RadioPort != null)
                {
                    deviceParams.ProcessData.RadioPort.AddCommand(command, watchdog);
                }

                Common.Log("ProcessCommand.PollTIT - OK", watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.PollTIT", e, watchdog);
            }
        }

        /// <summary>
        /// All switching parameters are copied onto the command as given. The hold times are
        /// ushort, so 0 to 65535, and are not checked here.
        /// </summary>
        public void SwitchTU(string deviceID, byte number, FlagSwitchTU flagControlTU, ushort holdTimeOn, ushort holdTimeOff, 
            ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(String.Format("ProcessCommand.SwitchTU, DeviceID={0}, Number={1}, FlagControlTU={2}, HoldTimeOn={3}, HoldTimeOff={4}",
                    deviceID, number, SettingsAttribute.EnumToStr(flagControlTU), holdTimeOn, holdTimeOff), watchdog);

                DeviceParams deviceParams = null;
                if (!GetDevice(deviceID, out deviceParams))
                {
                    Common.LogError(String.Format("ProcessCommand.SwitchTU - Fail, Device not exist, DeviceID={0}", deviceID), watchdog);
                    return;
                }

                CommandSwitchTU command = new CommandSwitchTU();
                command.Number = number;
                command.FlagSwitchTU = flagControlTU;
                command.HoldTimeOn = holdTimeOn;
                command.HoldTimeOff = holdTimeOff;

                if (deviceParams.ProcessData.RadioPort != null)
                {
                    deviceParams.ProcessData.RadioPort.AddCommand(command, watchdog);
                }

                Common.Log("ProcessCommand.SwitchTU - OK", watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.SwitchTU", e, watchdog);
            }
        }

        /// <summary>
        /// Queues a parameterless StateRP request. Unlike PollStateRP, it does not wait for any
        /// reply.
        /// </summary>
        public void StateRP(string deviceID, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(String.Format("ProcessCommand.StateRP, DeviceID={0}", deviceID), watchdog);

                DeviceParams deviceParams = null;
                if (!GetDevice(deviceID, out deviceParams))
                {
                    Common.LogError(String.Format("ProcessCommand.StateRP - Fail, Device not exist, DeviceID={0}", deviceID), watchdog);
                    return;
                }

                CommandRP command = new CommandRP(CommandClient.StateRP);
                if (deviceParams.ProcessData.RadioPort != null)
                {
                    deviceParams.ProcessData.RadioPort.AddCommand(command, watchdog);
                }

                Common.Log("ProcessCommand.StateRP - OK", watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.StateRP", e, watchdog);
            }
        }

        /// <summary>
        /// Queues a PollTS request for the whole device, using the same fire-and-forget flow.
        /// </summary>
        public void PollTS(string deviceID, ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log(String.Format("ProcessCommand.PollTS, DeviceID={0}", deviceID), watchdog);

                DeviceParams deviceParams = null;
                if (!GetDevice(deviceID, out deviceParams))
                {
                    Common.LogError(String.Format("ProcessCommand.PollTS - Fail, Device not exist, DeviceID={0}", deviceID), watchdog);
                    return;
                }

                CommandRP command = new CommandRP(CommandClient.PollTS);
                if (deviceParams.ProcessData.RadioPort != null)
                {
                    deviceParams.ProcessData.RadioPort.AddCommand(command, watchdog);
                }

                Common.Log("ProcessCommand.PollTS - OK", watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.PollTS", e, watchdog);
            }
        }

        /// <summary>
        /// The only command that waits. The outputs are given defaults (null and a new StateRP)
        /// before the try, so callers get those when the device is unknown or an exception is
        /// caught.
        /// </summary>
        public void PollStateRP(string deviceID, out DateTime? dateTime, out StateRP stateRP, 
            ITK16_L_WatchDog watchdog)
        {
            dateTime = null;
            stateRP = new StateRP();

            try
            {
                Common.Log(String.Format("ProcessCommand.PollStateRP, DeviceID={0}", deviceID), watchdog);

                DeviceParams deviceParams = null;
                if (!GetDevice(deviceID, out deviceParams))
                {
                    Common.LogError(String.Format("ProcessCommand.PollStateRP - Fail, Device not exist, DeviceID={0}", deviceID), watchdog);
                    return;
                }

                CommandPollStateRP command = new CommandPollStateRP();
                if (deviceParams.ProcessData.RadioPort != null)
                {
                    deviceParams.ProcessData.RadioPort.AddCommand(command, watchdog);
                }
                // DateTime and StateRP are read from the command only after WaitFor returns.
                command.WaitFor();

                dateTime = command.DateTime;
                stateRP = command.StateRP;

                Common.Log(String.Format("ProcessCommand.PollStateRP - OK, DateTime={0}, StateRP=({1})", 
                    dateTime, Common.StateRPToStr(stateRP)), watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.PollStateRP", e, watchdog);
            }
        }

        /// <summary>
        /// Two devices are equal when the ID, address, port and both poll periods match. The TS,
        /// TIR, TU and TIT arrays must also match: DataUtils.Length is compared first, then each
        /// element with EqualStruct. Checking length first keeps the loop inside the shorter array.
        /// For example, two TS entries against three gives false with no indexing. ProcessData, and
        /// with it the RadioPort, takes no part in the comparison.
        /// </summary>
        private bool IsEqual(DeviceParams deviceParams1, DeviceParams deviceParams2)
        {
            if (deviceParams1.DeviceID != deviceParams2.DeviceID) { return false; }
            if (deviceParams1.IpAddress != deviceParams2.IpAddress) { return false; }
            if (deviceParams1.TcpPort != deviceParams2.TcpPort) { return false; }
            if (deviceParams1.PeriodPollTS != deviceParams2.PeriodPollTS) { return false; }
            if (deviceParams1.PeriodPollTIR != deviceParams2.PeriodPollTIR) { return false; }

            if (DataUtils.Length(deviceParams1.ParamsTS) != DataUtils.Length(deviceParams2.ParamsTS)) { return false; }
            int count = DataUtils.Length(deviceParams1.ParamsTS);
            for (int i = 0; i < count; i++)
            {
                if (!DataUtils.EqualStruct(deviceParams1.ParamsTS[i], deviceParams2.ParamsTS[i]))
                {
                    return false;
                }
            }

            if (DataUtils.Length(deviceParams1.ParamsTIR) != DataUtils.Length(deviceParams2.ParamsTIR)) { return false; }
            count = DataUtils.Length(deviceParams1.ParamsTIR);
            for (int i = 0; i < count; i++)
            {
                if (!DataUtils.EqualStruct(deviceParams1.ParamsTIR[i], deviceParams2.ParamsTIR[i]))
                {
                    return false;
                }
            }

            if (DataUtils.Length(deviceParams1.ParamsTU) != DataUtils.Length(deviceParams2.ParamsTU)) { return false; }
            count = DataUtils.Length(deviceParams1.ParamsTU);
            for (int i = 0; i < count; i++)
            {
                if (!DataUtils.EqualStruct(deviceParams1.ParamsTU[i], deviceParams2.ParamsTU[i]))
                {
                    return false;
                }
            }

            if (DataUtils.Length(deviceParams1.ParamsTIT) != DataUtils.Length(deviceParams2.ParamsTIT)) { return false; }
            count = DataUtils.Length(deviceParams1.ParamsTIT);
            for (int i = 0; i < count; i++)
            {
                if (!DataUtils.EqualStruct(deviceParams1.ParamsTIT[i], deviceParams2.ParamsTIT[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the saved devices whose DeviceID does not appear in devices; for null, it
        /// returns all of them. The new list holds the same DeviceParams objects as the settings.
        /// It is built under the lock, but callers walk it after the lock is released.
        /// </summary>
        private void GetOtherDevices(List<DeviceParams> devices, out List<DeviceParams> otherDevices)
        {
            lock (Settings.AppParams.DevicesParams)
            {
                otherDevices = new List<DeviceParams>();

                for (int iDevice = 0; iDevice < Settings.AppParams.DevicesParams.Count; iDevice++)
                {
                    bool exist = false;
                    if (devices != null)
                    {
                        for (int i = 0; i < devices.Count; i++)
                        {
                            if (devices[i].DeviceID == Settings.AppParams.DevicesParams[iDevice].DeviceID)
                            {
                                exist = true;
                                break;
                            }
                        }
                    }

                    if (!exist)
                    {
                        otherDevices.Add(Settings.AppParams.DevicesParams[iDevice]);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first result with this DeviceID. When there is none, the out value is a fresh
        /// default for the caller to fill in and add.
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
        /// Linear search for the first entry with this DeviceID. deviceParams is null when the
        /// method returns false.
        /// </summary>
        private bool GetDevice(string deviceID, out DeviceParams deviceParams)
        {
            lock (Settings.AppParams.DevicesParams)
            {
                deviceParams = null;

                for (int iDevice = 0; iDevice < Settings.AppParams.DevicesParams.Count; iDevice++)
                {
                    if (Settings.AppParams.DevicesParams[iDevice].DeviceID == deviceID)
                    {
                        deviceParams = Settings.AppParams.DevicesParams[iDevice];

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// An empty list returns early, so no needless Settings.Save is made.
        /// </summary>
        private void ClearDevices()
        {
            lock (Settings.AppParams.DevicesParams)
            {
                if (Settings.AppParams.DevicesParams.Count <= 0)
                {
                    return;
                }

                Settings.AppParams.DevicesParams.Clear();
                Settings.Save();
            }
        }

        private bool ExistDevice(DeviceParams deviceParams)
        {
            lock (Settings.AppParams.DevicesParams)
            {
                return Settings.AppParams.DevicesParams.IndexOf(deviceParams) >= 0;
            }
        }

        /// <summary>
        /// Saves even when the object was not in the list.
        /// </summary>
        private void RemoveDevice(DeviceParams deviceParams)
        {
            lock (Settings.AppParams.DevicesParams)
            {
                Settings.AppParams.DevicesParams.Remove(deviceParams);
                Settings.Save();
            }
        }

        /// <summary>
        /// Skips objects the list already Contains, saving only when something was actually added.
        /// </summary>
        private void AddDevice(DeviceParams deviceParams)
        {
            lock (Settings.AppParams.DevicesParams)
            {
                if (Settings.AppParams.DevicesParams.Contains(deviceParams))
                {
                    return;
                }

                Settings.AppParams.DevicesParams.Add(deviceParams);
                Settings.Save();
            }
        }
    }
}
