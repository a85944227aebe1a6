// Part of the stand-in for a TK-16L controller (see Program.cs): the device modules with binary
// init blocks that the stand-in answers for itself (TMDA 403, PIKA16 404, UK 37, Discovery 100).
// A description sync decodes each block with the module's own ServerCommand.DecodeInit (for
// Discovery, which has no controller-side codec in the tree, with the layout of its
// ClientCommand.CommandInit) and writes the module's XmlAppParams to modules/<moduleType>.xml,
// the file that a description read serves. The poll state of a device comes from the data file
// (StandInData.TMDA, PIKA16, UK) through the module's own ServerCommand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using TMDA = Quarerio.DM.TMDA;
using PIKA16 = Quarerio.DM.PIKA16;
using UK = Quarerio.DM.UK;
using Discovery = Quarerio.DM.Discovery;

namespace StandInController
{
    /// <summary>
    /// A module whose configuration is its XmlAppParams, rebuilt from the init blocks of each
    /// description sync.
    /// </summary>
    public abstract class SettingsModule<TAppParams> : IStandInModule where TAppParams : class, new()
    {
        protected readonly State State;
        private readonly ushort _moduleType;

        protected SettingsModule(State state, ushort moduleType)
        {
            State = state;
            _moduleType = moduleType;
        }

        public ushort ModuleType
        {
            get { return _moduleType; }
        }

        private string SettingsPath
        {
            get { return State.PathOf(Path.Combine("modules", _moduleType + ".xml")); }
        }

        protected TAppParams LoadSettings()
        {
            if (!File.Exists(SettingsPath))
                return new TAppParams();
            using (FileStream stream = File.OpenRead(SettingsPath))
                return (TAppParams)new XmlSerializer(typeof(TAppParams)).Deserialize(stream);
        }

        protected void SaveSettings(TAppParams appParams)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            using (FileStream stream = File.Create(SettingsPath))
                new XmlSerializer(typeof(TAppParams)).Serialize(stream, appParams);
        }

        /// <summary>
        /// Decodes one device's init block into the settings; answer is the module's answer to it.
        /// </summary>
        protected abstract bool InitDevice(TAppParams appParams, string deviceID, byte[] initializeData, out byte[] answer);

        /// <summary>
        /// Empties the device list of the settings before the blocks of a sync are applied.
        /// </summary>
        protected abstract void ClearDevices(TAppParams appParams);

        public SynchronizeDescriptionBlockResult2[] SynchronizeDescription(SynchronizeDescriptionBlock2[] blocks, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.OK;
            List<SynchronizeDescriptionBlockResult2> results = new List<SynchronizeDescriptionBlockResult2>();
            lock (this)
            {
                TAppParams appParams = LoadSettings();
                ClearDevices(appParams);
                foreach (SynchronizeDescriptionBlock2 block in blocks ?? new SynchronizeDescriptionBlock2[0])
                {
                    byte[] answer;
                    bool decoded = InitDevice(appParams, block.DeviceID.DataToString(), block.InitializeData, out answer);
                    results.Add(new SynchronizeDescriptionBlockResult2
                    {
                        ModuleType = _moduleType,
                        DeviceID = block.DeviceID,
                        Operation = SychronizeDescriptionOperation2.Initialization,
                        KernelResult = ErrorCode.OK,
                        ModuleResult = decoded ? ErrorCode.OK : ErrorCode.ModuleCommandDecodeError,
                        AdditionalData = answer
                    });
                }
                SaveSettings(appParams);
            }
            return results.ToArray();
        }

        public byte[] DeviceTransaction(byte[] deviceID, byte[] command, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.OK;
            lock (this)
            {
                byte[] answer = Poll(deviceID.DataToString(), command);
                if (answer == null)
                    errorCode = ErrorCode.ModuleUnknownCommand;
                return answer;
            }
        }

        /// <summary>
        /// The answer to a device command from the data file; null for a command the stand-in does
        /// not take.
        /// </summary>
        protected abstract byte[] Poll(string deviceID, byte[] command);
    }

    public class TMDAModule : SettingsModule<TMDA.XmlAppParams>
    {
        private readonly TMDA.Protocol.ServerCommand _serverCommand = new TMDA.Protocol.ServerCommand();

        public TMDAModule(State state)
            : base(state, 403)
        {
        }

        protected override void ClearDevices(TMDA.XmlAppParams appParams)
        {
            appParams.DevicesParams.Clear();
        }

        protected override bool InitDevice(TMDA.XmlAppParams appParams, string deviceID, byte[] initializeData, out byte[] answer)
        {
            TMDA.DeviceParams device = new TMDA.DeviceParams { DeviceID = deviceID };
            answer = _serverCommand.CommandInit();
            if (!_serverCommand.DecodeInit(initializeData, out device.LineAddress, out device.BaseAddress, out device.PeriodPollTS,
                out device.PeriodPollTIR, out device.ParamsTS, out device.ParamsTIR, out device.ParamsTIT))
                return false;
            appParams.DevicesParams.Add(device);
            return true;
        }

        protected override byte[] Poll(string deviceID, byte[] command)
        {
            if (!_serverCommand.DecodePollStateTMDA(command))
                return null;
            TMDAState device = StandInData.Load(State).TMDA.FirstOrDefault(d => d.DeviceID == deviceID);
            TMDA.Protocol.StateTMDA state = device != null ? device.State : new TMDA.Protocol.StateTMDA();
            return _serverCommand.CommandPollStateTMDA(DateTime.Now, state);
        }
    }

    public class PIKA16Module : SettingsModule<PIKA16.XmlAppParams>
    {
        private readonly PIKA16.Protocol.ServerCommand _serverCommand = new PIKA16.Protocol.ServerCommand();

        public PIKA16Module(State state)
            : base(state, 404)
        {
        }

        protected override void ClearDevices(PIKA16.XmlAppParams appParams)
        {
            appParams.DevicesParams.Clear();
        }

        protected override bool InitDevice(PIKA16.XmlAppParams appParams, string deviceID, byte[] initializeData, out byte[] answer)
        {
            PIKA16.DeviceParams device = new PIKA16.DeviceParams { DeviceID = deviceID };
            answer = _serverCommand.CommandInit();
            if (!_serverCommand.DecodeInit(initializeData, out device.LineAddress, out device.BaseAddress, out device.PeriodPollTS,
                out device.PeriodPollTIR, out device.ParamsTS, out device.ParamsTIR, out device.ParamsTIT))
                return false;
            appParams.DevicesParams.Add(device);
            return true;
        }

        protected override byte[] Poll(string deviceID, byte[] command)
        {
            if (!_serverCommand.DecodePollStatePIKA16(command))
                return null;
            PIKA16State device = StandInData.Load(State).PIKA16.FirstOrDefault(d => d.DeviceID == deviceID);
            PIKA16.Protocol.StatePIKA16 state = device != null ? device.State : new PIKA16.Protocol.StatePIKA16();
            return _serverCommand.CommandPollStatePIKA16(DateTime.Now, state);
        }
    }

    /// <summary>
    /// The UK's own module (Quarerio.DM.UK.ModuleTK16L) needs the board's driver library, so the
    /// stand-in answers for it.
    /// </summary>
    public class UKModule : SettingsModule<UK.XmlAppParams>
    {
        private readonly UK.ServerCommand _serverCommand = new UK.ServerCommand();

        public UKModule(State state)
            : base(state, 37)
        {
        }

        protected override void ClearDevices(UK.XmlAppParams appParams)
        {
            appParams.DeviceParams = new UK.DeviceParams();
        }

        protected override bool InitDevice(UK.XmlAppParams appParams, string deviceID, byte[] initializeData, out byte[] answer)
        {
            UK.DeviceParams device = new UK.DeviceParams { DeviceID = deviceID };
            if (!_serverCommand.DecodeInit(initializeData, out device.ParamsTS, out device.ParamsTIR, out device.ParamsTU, out device.ParamsTIT))
            {
                answer = _serverCommand.CommandInit(UK.InitResultCode.Fail);
                return false;
            }
            appParams.DeviceParams = device;
            answer = _serverCommand.CommandInit(UK.InitResultCode.OK);
            return true;
        }

        protected override byte[] Poll(string deviceID, byte[] command)
        {
            if (!_serverCommand.DecodePollStateUK(command))
                return null;
            return _serverCommand.CommandPollStateUK(DateTime.Now, StandInData.Load(State).UK);
        }
    }

    /// <summary>
    /// Discovery: the init block has the layout of Discovery.Protocol.ClientCommand.CommandInit
    /// (low byte first), its answer is one InitResult byte.
    /// </summary>
    public class DiscoveryModule : SettingsModule<Discovery.XmlAppParams>
    {
        public DiscoveryModule(State state)
            : base(state, 100)
        {
        }

        protected override void ClearDevices(Discovery.XmlAppParams appParams)
        {
            appParams.DeviceParams = new Discovery.DeviceParams();
        }

        protected override bool InitDevice(Discovery.XmlAppParams appParams, string deviceID, byte[] initializeData, out byte[] answer)
        {
            Discovery.DeviceParams device = new Discovery.DeviceParams { DeviceID = deviceID };
            bool decoded = DecodeInit(initializeData, device);
            if (decoded)
                appParams.DeviceParams = device;
            answer = new[] { (byte)(decoded ? Discovery.Protocol.InitResult.OK : Discovery.Protocol.InitResult.Fail) };
            return decoded;
        }

        private static bool DecodeInit(byte[] data, Discovery.DeviceParams device)
        {
            if (data == null)
                return false;
            int offset = 0;
            byte code;
            byte type;
            ushort count;
            if (!data.DataToByte(ref offset, out code) || code != (byte)Discovery.Protocol.CommandClient.Init)
                return false;
            if (!data.DataToByte(ref offset, out type))
                return false;
            device.DiscoveryType = (Discovery.Protocol.DiscoveryType)type;
            if (!data.DataToUInt16(ref offset, false, out device.ServerParams.TcpPort) || !data.DataToBool(ref offset, out device.ServerParams.SendState))
                return false;
            if (!data.DataToString2(ref offset, out device.ClientParams.IpAddress) || !data.DataToUInt16(ref offset, false, out device.ClientParams.TcpPort)
                || !data.DataToBool(ref offset, out device.ClientParams.SendState))
                return false;
            if (!data.DataToUInt16(ref offset, false, out count))
                return false;
            device.TKStaticList = new Discovery.Protocol.TKStaticParams[count];
            for (int i = 0; i < count; i++)
            {
                if (!data.DataToIpAddress(ref offset, out device.TKStaticList[i].IpAddress)
                    || !data.DataToUInt16(ref offset, false, out device.TKStaticList[i].TcpPort))
                    return false;
            }
            return true;
        }

        protected override byte[] Poll(string deviceID, byte[] command)
        {
            return null;
        }
    }
}
