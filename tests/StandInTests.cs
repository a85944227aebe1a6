using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Quarerio.Common.Shared;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using StandInController;
using Xunit;
using TMDA = Quarerio.DM.TMDA;
using PLCClientCommand = Quarerio.Energy.PLC.DM.Protocol.ClientCommand;
using EnergyClientCommand = Quarerio.Protocols.TK16LEnergy.ClientCommand;
using EnergyResultCode = Quarerio.Protocols.TK16LEnergy.ResultCode;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The stand-in controller keeps what a module client writes: the next read of the module's
    /// configuration returns it (stand-in services in-process on 127.0.0.1, temporary state folder).
    /// </summary>
    public class StandInTests : IDisposable
    {
        private readonly string _stateFolder;
        private readonly TK16LService _service;
        private readonly TK16ClientModuleManager _manager;

        public StandInTests()
        {
            _stateFolder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_stateFolder);
            State state = new State(_stateFolder);
            _service = new TK16LService(IPAddress.Loopback, 0, state);
            _service.AddModule(new EnergyModule(state));
            _service.AddModule(new PLCModule(state));
            _service.AddModule(new TMDAModule(state));
            _service.Start();
            _manager = new TK16ClientModuleManager(new SocketTransfer("127.0.0.1", _service.Port), 5000);
        }

        public void Dispose()
        {
            _manager.Dispose();
            _service.Stop();
            Directory.Delete(_stateFolder, true);
        }

        [Fact]
        public void TMDA_config_written_by_the_client_is_read_back_and_replaces_the_old_one()
        {
            TMDAReceiver receiver = new TMDAReceiver();
            TMDA.TkClientModule.TKClientTMDA client = new TMDA.TkClientModule.TKClientTMDA(_manager, receiver);
            _manager.ATTACH_MODULE(client);
            Assert.True(client.Connect("Config16L", "16l"));
            receiver.Wait();

            Assert.True(client.WriteConfig(new[] { Device("A1", 17), Device("A2", 18) }));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            Assert.True(client.WriteConfig(new[] { Device("B1", 33) }));
            Assert.Equal(ErrorCode.OK, receiver.Wait());

            Assert.True(client.ReadConfig(1000));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            TMDA.DeviceParams read = Assert.Single(receiver.Devices);
            Assert.Equal("B1", read.DeviceID);
            Assert.Equal(33, read.BaseAddress);
            Assert.Equal(5, read.PeriodPollTS);
            Assert.Equal(new byte[] { 1, 2 }, read.ParamsTS.Select(p => p.Number).ToArray());
        }

        [Fact]
        public void PLC_config_written_by_the_client_is_read_back_and_its_hash_matches()
        {
            RecordingModule module = new RecordingModule(PLCModule.Type);
            _manager.ATTACH_MODULE(module);
            Connect(module);
            byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><PLC_DESC><M225 Id=\"7\" /></PLC_DESC>");
            PLCClientCommand command = new PLCClientCommand();

            SynchronizeDescriptionBlock2[] blocks = { new SynchronizeDescriptionBlock2 { ModuleType = PLCModule.Type, InitializeData = command.CommandInit(xml, 0, xml.Length) } };
            TkClientTask write = new TkClientTask();
            Assert.True(_manager.SyncDescription(write, blocks, PLCModule.Type));
            module.Wait();
            Assert.Equal(ErrorCode.OK, write.ErrCode);
            Assert.Equal(ErrorCode.OK, write.DescSyncResult[0].ModuleResult);

            Assert.Equal(xml, ReadDescription(module, PLCModule.Type));

            TkClientTask check = new TkClientTask { OutData = command.CommandCheckConfigHash(MD5.Create().ComputeHash(xml)) };
            Assert.True(_manager.SendCommand(check, PLCModule.Type));
            module.Wait();
            bool equal;
            Assert.True(command.DecodeCheckConfigHash(check.InData, out equal));
            Assert.True(equal);
        }

        [Fact]
        public void Energy_xml_uploaded_by_the_client_is_read_back_with_its_hash()
        {
            RecordingModule module = new RecordingModule(EnergyModule.Type);
            _manager.ATTACH_MODULE(module);
            Connect(module);
            byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><ENERGY_STRUCTURE><LIST_TI /></ENERGY_STRUCTURE>");
            EnergyClientCommand command = new EnergyClientCommand();

            TkClientTask upload = new TkClientTask { DeviceID = new byte[0], OutData = command.CommandSyncXmlDesc(xml) };
            Assert.True(_manager.SendCommand(upload, EnergyModule.Type));
            module.Wait();
            EnergyResultCode cmndCode;
            EnergyResultCode resultCode;
            Assert.True(command.DecodeSyncXmlDesc(upload.InData, out cmndCode, out resultCode));
            Assert.Equal(EnergyResultCode.OK, resultCode);

            Assert.Equal(xml, ReadDescription(module, EnergyModule.Type));

            TkClientTask hash = new TkClientTask { DeviceID = new byte[0], OutData = command.CommandGetXmlDescHash() };
            Assert.True(_manager.SendCommand(hash, EnergyModule.Type));
            module.Wait();
            string read;
            Assert.True(command.DecodeGetXmlDescHash(hash.InData, out cmndCode, out resultCode, out read));
            Assert.Equal(Convert.ToBase64String(MD5.Create().ComputeHash(xml)), read);
        }

        #region Helpers

        private static TMDA.DeviceParams Device(string id, byte baseAddress)
        {
            return new TMDA.DeviceParams
            {
                DeviceID = id,
                BaseAddress = baseAddress,
                PeriodPollTS = 5,
                PeriodPollTIR = 60,
                ParamsTS = new[] { new TMDA.Protocol.ParamsTS { Number = 1 }, new TMDA.Protocol.ParamsTS { Number = 2 } },
                ParamsTIR = new TMDA.Protocol.ParamsTIR[0],
                ParamsTIT = new TMDA.Protocol.ParamsTIT[0]
            };
        }

        private void Connect(RecordingModule module)
        {
            TkClientTask task = new TkClientTask();
            Assert.True(_manager.Connect(task, "16l", "Config16L", module.ModuleType));
            module.Wait();
            Assert.Null(task.TaskExc);
        }

        private byte[] ReadDescription(RecordingModule module, ushort moduleType)
        {
            TkClientTask task = new TkClientTask();
            Assert.True(_manager.GetModuleDescription(task, 1000, moduleType));
            module.Wait();
            Assert.Equal(ErrorCode.OK, task.ErrCode);
            return task.InData;
        }

        private class RecordingModule : I_TK16ClientModule
        {
            private readonly BlockingCollection<TkClientTask> _completed = new BlockingCollection<TkClientTask>();

            public RecordingModule(ushort moduleType)
            {
                ModuleType = moduleType;
            }

            public ushort ModuleType { get; private set; }

            public bool OnModuleTaskComplete(TkClientTask task)
            {
                _completed.Add(task);
                return true;
            }

            public void OnModuleDataReceived(ModuleData[] commands)
            {
            }

            public void Wait()
            {
                TkClientTask task;
                Assert.True(_completed.TryTake(out task, 15000), "no task completed");
            }
        }

        private class TMDAReceiver : TMDA.TkClientModule.ITMDADataReceive
        {
            private readonly BlockingCollection<ErrorCode> _results = new BlockingCollection<ErrorCode>();
            public TMDA.DeviceParams[] Devices;

            public ErrorCode Wait()
            {
                ErrorCode errorCode;
                Assert.True(_results.TryTake(out errorCode, 15000), "no answer");
                return errorCode;
            }

            public void OnConnected(TMy_Exception except, ushort protocolVersion, string info) { _results.Add(except == null ? ErrorCode.OK : ErrorCode.Fail); }
            public void OnDisconnected(TMy_Exception except) { }
            public void OnPollStateTMDA(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, TMDA.Protocol.StateTMDA stateTMDA) { _results.Add(errorCode); }
            public void OnReadConfigTMDA(TMy_Exception exc, ErrorCode errorCode, TMDA.DeviceParams[] devicesParams) { Devices = devicesParams; _results.Add(errorCode); }
            public void OnWriteConfigTMDA(TMy_Exception exc, ErrorCode errorCode, int countTMDA) { _results.Add(errorCode); }
            public void OnUpdateSessionIDTMDA(TMy_Exception exc, ErrorCode errorCode) { _results.Add(errorCode); }
        }

        #endregion
    }
}
