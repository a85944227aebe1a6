// Part of the stand-in for a TK-16L controller (see Program.cs): a device module whose
// controller-side implementation is in the tree and runs without its hardware (RadioPort,
// ModbusUniversal). The stand-in hosts it as the kernel does, through the kernel interfaces of
// Quarerio.Public.TK_16L: Init with the stand-in as kernel and server callback, DoWork on a
// thread, and the description sync and device transactions handed to the module's
// ITK16_L_KDSM_Server_Protocol_Support. The stand-in has no serial lines: a port subscription is
// taken, and its handler is called as the kernel calls it for a line that is not connected (no
// port, connected false); data pushed by the module is dropped (no client takes pushed data).
// The module keeps its settings file in modules/<moduleType>/ (its initialization folder) and
// its logs in archive/<moduleType>/; the settings file is copied to modules/<moduleType>.xml,
// the file a description read serves, whenever it changes, and copied back in when that one is
// the newer (set by a user or a test).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.SerialPorts;
using Quarerio.Public.TK_16L;

namespace StandInController
{
    public class HostedModule : IStandInModule, ITK16_L_Kernel_Serial_Ports_Functions, ITK16_L_KDSM_Server_Protocol_Callback
    {
        private const string ServerName = "StandIn";
        private const int WorkPeriod = 100;

        private readonly State _state;
        private readonly TK16_L_Kernel_Device_Support_Module _module;
        private readonly string _settingsFileName;
        private readonly WatchDog _watchdog = new WatchDog();
        private readonly object _lock = new object();
        private ITK16_L_KDSM_Server_Protocol_Support _protocol;
        private readonly List<KeyValuePair<ITK16_L_KDSM_Serial_Port_Thread_Support, object>> _subscriptions =
            new List<KeyValuePair<ITK16_L_KDSM_Serial_Port_Thread_Support, object>>();

        public HostedModule(State state, TK16_L_Kernel_Device_Support_Module module, string settingsFileName)
        {
            _state = state;
            _module = module;
            _settingsFileName = settingsFileName;
        }

        public ushort ModuleType
        {
            get { return _module.ModuleType(); }
        }

        private string InitFolder
        {
            get { return _state.PathOf(Path.Combine("modules", ModuleType.ToString())); }
        }

        private string ModuleSettingsPath
        {
            get { return Path.Combine(InitFolder, _settingsFileName); }
        }

        private string DescriptionPath
        {
            get { return _state.PathOf(Path.Combine("modules", ModuleType + ".xml")); }
        }

        public void Start()
        {
            Directory.CreateDirectory(InitFolder);
            CopySettings();
            _module.Init(this, out _protocol, this, InitFolder, _state.PathOf(Path.Combine("archive", ModuleType.ToString())), _watchdog);
            CopySettings();
            Thread thread = new Thread(Work);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Work()
        {
            while (true)
            {
                try
                {
                    lock (_lock)
                    {
                        CopySettings();
                        _module.DoWork(_watchdog);
                    }
                    WorkPorts();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Module {0}: {1}", ModuleType, ex.Message);
                }
                Thread.Sleep(WorkPeriod);
            }
        }

        /// <summary>
        /// Calls each port subscription's handler as for a line that is not connected.
        /// </summary>
        private void WorkPorts()
        {
            KeyValuePair<ITK16_L_KDSM_Serial_Port_Thread_Support, object>[] subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.ToArray();
            foreach (KeyValuePair<ITK16_L_KDSM_Serial_Port_Thread_Support, object> subscription in subscriptions)
            {
                bool unSubscribe;
                subscription.Key.Work(null, subscription.Value, false, _watchdog, out unSubscribe);
                if (unSubscribe)
                    UnSubscribe_From_Serial_Port_Access(subscription.Key, subscription.Value);
            }
        }

        private bool Subscribe(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id)
        {
            lock (_subscriptions)
                _subscriptions.Add(new KeyValuePair<ITK16_L_KDSM_Serial_Port_Thread_Support, object>(handler, id));
            return true;
        }

        /// <summary>
        /// Copies the newer of the module's settings file and modules/<moduleType>.xml over the
        /// other. File.Copy keeps the write time, so the two are then equal (a time set again with
        /// File.SetLastWriteTimeUtc is cut to the microsecond under Mono, and the two files were
        /// copied over each other on every turn).
        /// </summary>
        private void CopySettings()
        {
            bool inside = File.Exists(ModuleSettingsPath);
            bool outside = File.Exists(DescriptionPath);
            if (outside && (!inside || File.GetLastWriteTimeUtc(DescriptionPath) > File.GetLastWriteTimeUtc(ModuleSettingsPath)))
            {
                File.Copy(DescriptionPath, ModuleSettingsPath, true);
            }
            else if (inside && (!outside || File.GetLastWriteTimeUtc(ModuleSettingsPath) > File.GetLastWriteTimeUtc(DescriptionPath)))
            {
                File.Copy(ModuleSettingsPath, DescriptionPath, true);
            }
        }

        #region IStandInModule

        public SynchronizeDescriptionBlockResult2[] SynchronizeDescription(SynchronizeDescriptionBlock2[] blocks, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.OK;
            blocks = blocks ?? new SynchronizeDescriptionBlock2[0];
            SynchronizeDescription[] descript = new SynchronizeDescription[blocks.Length];
            for (int i = 0; i < blocks.Length; i++)
            {
                descript[i].DeviceID = blocks[i].DeviceID;
                descript[i].InitializeData = blocks[i].InitializeData;
            }
            SynchronizeDescriptionResult[] results;
            lock (_lock)
            {
                _protocol.OnSynchronizeDescription(ServerName, descript, out results, _watchdog);
                CopySettings();
            }
            if (results == null)
            {
                errorCode = ErrorCode.Fail;
                return null;
            }
            SynchronizeDescriptionBlockResult2[] answer = new SynchronizeDescriptionBlockResult2[results.Length];
            for (int i = 0; i < results.Length; i++)
            {
                answer[i].ModuleType = ModuleType;
                answer[i].DeviceID = results[i].DeviceID;
                answer[i].Operation = results[i].Operation;
                answer[i].KernelResult = ErrorCode.OK;
                answer[i].ModuleResult = results[i].Result;
                answer[i].AdditionalData = results[i].AdditionalData;
            }
            return answer;
        }

        public byte[] DeviceTransaction(byte[] deviceID, byte[] command, out ErrorCode errorCode)
        {
            byte[] answer;
            _protocol.OnDeviceTransaction(ServerName, deviceID, command, out errorCode, out answer, _watchdog);
            return answer;
        }

        #endregion

        #region ITK16_L_Kernel_Serial_Ports_Functions

        public bool Subscribe_Local_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id, int WatchDogRefreshPeriod, eTK16L_Serial_Line_Type line, int number, int Bound, int DataBits, StopBits stopB, Parity port_parity)
        {
            return Subscribe(handler, id);
        }

        public bool Subscribe_Remote_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id, int WatchDogRefreshPeriod, string IP_address, int tcp_Port, byte line_number, int Bound, int DataBits, StopBits stopB, Parity port_parity)
        {
            return Subscribe(handler, id);
        }

        public bool UnSubscribe_From_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id)
        {
            lock (_subscriptions)
                return _subscriptions.RemoveAll(s => s.Key == handler && Equals(s.Value, id)) > 0;
        }

        public ISynchronizeSerialPort Access_Local_Serial_Port_Interface(eTK16L_Serial_Line_Type line, int number)
        {
            return null;
        }

        public bool Subscribe_Remote_Serial_Port_Access2(ITK16_L_KDSM_Serial_Port_Thread_Support handler, object id, int WatchDogRefreshPeriod, eTK16L_Serial_Line_Type line, string IP_address, int tcp_Port, byte line_number, int Bound, int DataBits, StopBits stopB, Parity port_parity)
        {
            return Subscribe(handler, id);
        }

        #endregion

        #region ITK16_L_KDSM_Server_Protocol_Callback

        public void CommandFromDevice(Priority priority, BufferMode bufferMode, ModuleCommands[] commands)
        {
        }

        public void CommandFromDevice(string serverName, Priority priority, BufferMode bufferMode, ModuleCommands[] commands)
        {
        }

        public void CommandFromDevice(string serverName, ushort moduleType, Priority priority, BufferMode bufferMode, ModuleCommands[] commands)
        {
        }

        public void GetServers(out string[] serversName)
        {
            serversName = new[] { ServerName };
        }

        public void GetTimeForCorrect(out DateTime? timeForCorrect)
        {
            timeForCorrect = null;
        }

        public bool StartModuleWatchDog(out ITK16_L_WatchDog wd, string WdName, uint RefreshPeriod)
        {
            wd = new WatchDog();
            return true;
        }

        public void CorrectTimeMeter(string pointName, int meterType, string meterNumber, double shiftTime)
        {
        }

        public void CorrectTimeMeter2(string pointName, int meterType, string meterNumber, double shiftTime, DateTime eventDt)
        {
        }

        public void SetMeterLinkState(string pointName, int meterType, string meterNumber, bool meterOnLine)
        {
        }

        public void Parameterize()
        {
        }

        public string GetModuleCachArchive(ushort ModuleType)
        {
            return _state.PathOf(Path.Combine("archive", ModuleType.ToString()));
        }

        public string GetSettingsArchive()
        {
            return _state.PathOf("archive");
        }

        #endregion

        /// <summary>
        /// The stand-in watches no module: its watchdog only takes the calls.
        /// </summary>
        private class WatchDog : ITK16_L_WatchDog
        {
            public void ToggleWatchDog()
            {
            }

            public void SetCurrentAction(string message)
            {
            }

            public void StopWatchdog()
            {
            }
        }
    }
}
