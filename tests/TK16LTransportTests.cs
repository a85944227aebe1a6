using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using StandInController;
using EResultCode = Quarerio.Protocols.TK16LEnergy.ResultCode;
using PlcCommandResult = Quarerio.Energy.PLC.DM.Protocol.CommandResult;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The TK16L client transport (TK16ClientModuleManager over SocketTransfer) against the kernel
    /// of the stand-in controller on 127.0.0.1.
    /// </summary>
    public class TK16LTransportTests : IDisposable
    {
        private const ushort TMDA = 403;

        private readonly string _stateFolder;
        private readonly TK16LService _service;
        private readonly RecordingTransfer _transfer;
        private readonly TK16ClientModuleManager _manager;
        private readonly TestModule _module = new TestModule(TMDA);

        public TK16LTransportTests()
        {
            _stateFolder = Path.Combine(Path.GetTempPath(), "tk16l-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_stateFolder);
            _service = new TK16LService(IPAddress.Loopback, 0, new State(_stateFolder));
            _service.Start();
            _transfer = new RecordingTransfer(new SocketTransfer("127.0.0.1", _service.Port));
            _manager = new TK16ClientModuleManager(_transfer, 5000);
            _manager.ATTACH_MODULE(_module);
        }

        public void Dispose()
        {
            _manager.Dispose();
            _service.Stop();
            Directory.Delete(_stateFolder, true);
        }

        [Fact]
        public void Requests_are_laid_out_as_the_protocol_says()
        {
            TkClientTask connect = Connect("16l");
            Assert.Null(connect.TaskExc);

            Assert.True(_manager.SetSessionId(new TkClientTask(), "S1", TMDA));
            Assert.Equal(ErrorCode.OK, _module.Wait().ErrCode);
            Assert.True(_manager.GetSessionId(new TkClientTask(), TMDA));
            Assert.Equal("S1", _module.Wait().SessionId);

            SynchronizeDescriptionBlock2[] blocks = { new SynchronizeDescriptionBlock2 { ModuleType = TMDA, DeviceID = new byte[] { 0x41 }, InitializeData = new byte[] { 7, 8 } } };
            Assert.True(_manager.SyncDescription(new TkClientTask(), blocks, TMDA));
            Assert.Equal(ErrorCode.ModuleNotExist, _module.Wait().ErrCode);

            Assert.True(_manager.SendCommand(new TkClientTask { DeviceID = new byte[] { 0x44, 0x31 }, OutData = new byte[] { 6 } }, TMDA));
            Assert.Equal(ErrorCode.ModuleNotExist, _module.Wait().ErrCode);

            Assert.True(_manager.SetTime(new TkClientTask(), 60, 0, 2000, "16l", TMDA));
            TkClientTask setTime = _module.Wait();
            Assert.Null(setTime.TaskExc);
            Assert.Equal(ErrorCode.OK, setTime.ErrCode);
            Assert.NotNull(setTime.DtSetResult);

            byte[][] frames = _transfer.Frames;
            // ServerRegister2: header low byte first, body high byte first
            Assert.Equal(Bytes("0d 00 16 00", "09", Ascii("Config16L"), "03", Ascii("16l"), "00 0a 00 05 01 ff ff 00"), frames[0]);
            // UpdateSessionID, RequestSessionID
            Assert.Equal(Bytes("0a 00 02 00", Ascii("S1")), frames[1]);
            Assert.Equal(Bytes("09 00 00 00"), frames[2]);
            // ModuleSynchronizeDescription2: packet 1, module 403, block {len 3+1+2, module, devLen, dev, init}
            Assert.Equal(Bytes("17 00 0c 00", "00 01 01 93", "00 06 01 93 01 41 07 08"), frames[3]);
            // ModuleDeviceTransaction2: packet 2, module 403, devLen 2 "D1", cmdLen 1, cmd
            Assert.Equal(Bytes("20 00 0a 00", "00 02 01 93 02 44 31 00 01 06"), frames[4]);
            // SetDateTimeStart2: maxSec 60, minMsec 0, maxDelay 2000, password
            Assert.Equal(Bytes("33 00 0e 00", "00 00 00 3c 00 00 00 00 07 d0 03", Ascii("16l")), frames[5]);
            Assert.Equal(Bytes("34 00"), frames[6].Take(2).ToArray());
            Assert.Equal(6, frames.Length - 1);
        }

        [Fact]
        public void Connect_refuses_a_wrong_password_with_code_7007()
        {
            TkClientTask refused = Connect("wrong");
            Assert.Equal(7007, refused.TaskExc.ErrorCode);
            Assert.Null(refused.ConnetResult);
            Assert.False(_manager.Connected);

            TkClientTask accepted = Connect("serverpassword");
            Assert.Null(accepted.TaskExc);
            Assert.Equal(TK16LService.ProtocolVersion, accepted.ConnetResult.protocolVersion);
            Assert.Equal("BSP(APP_StandIn)", accepted.ConnetResult.Info);
            Assert.True(_manager.Connected);
        }

        [Fact]
        public void Module_description_is_read_in_portions()
        {
            byte[] description = Encoding.UTF8.GetBytes("<XmlAppParams>" + new string('x', 3000) + "</XmlAppParams>");
            Directory.CreateDirectory(Path.Combine(_stateFolder, "modules"));
            File.WriteAllBytes(Path.Combine(_stateFolder, "modules", "403.xml"), description);
            Connect("16l");

            List<int> progress = new List<int>();
            TkClientTask task = new TkClientTask { getModuleDescProgressDlgt = (read, total) => progress.Add(read) };
            Assert.True(_manager.GetModuleDescription(task, 2000, TMDA));
            _module.Wait();

            Assert.Null(task.TaskExc);
            Assert.Equal(description, task.InData);
            Assert.Equal(new[] { 2000, description.Length }, progress.ToArray());
            byte[][] frames = _transfer.Frames;
            Assert.Equal(Bytes("30 00 0a 00", "00 01 01 93 00 00 00 00 07 d0"), frames[1]);
            Assert.Equal(Bytes("30 00 0a 00", "00 02 01 93 00 00 07 d0 07 d0"), frames[2]);

            // without the file, a module the kernel does not know is refused
            File.Delete(Path.Combine(_stateFolder, "modules", "403.xml"));
            TkClientTask missing = new TkClientTask();
            Assert.True(_manager.GetModuleDescription(missing, 2000, TMDA));
            _module.Wait();
            Assert.Equal(ErrorCode.ModuleNotExist, missing.ErrCode);
            Assert.Null(missing.InData);
        }

        // a description file read empty is answered OK with size 0: no progress is reported, as
        // the panels' progress handlers divide by the size
        [Fact]
        public void Empty_module_description_reports_no_progress()
        {
            Directory.CreateDirectory(Path.Combine(_stateFolder, "modules"));
            File.WriteAllBytes(Path.Combine(_stateFolder, "modules", "403.xml"), new byte[0]);
            Connect("16l");

            List<int> progress = new List<int>();
            TkClientTask task = new TkClientTask { getModuleDescProgressDlgt = (read, total) => progress.Add(read * 100 / total) };
            Assert.True(_manager.GetModuleDescription(task, 2000, TMDA));
            _module.Wait();

            Assert.Null(task.TaskExc);
            Assert.Empty(task.InData);
            Assert.Empty(progress);
        }

        [Fact]
        public void Device_transaction_reaches_the_module_named_in_the_frame()
        {
            _service.AddModule(new EchoModule(TMDA));
            Connect("16l");

            TkClientTask task = new TkClientTask { DeviceID = new byte[] { 0x31 }, OutData = new byte[] { 1, 2, 3 } };
            Assert.True(_manager.SendCommand(task, TMDA));
            _module.Wait();

            Assert.Null(task.TaskExc);
            Assert.Equal(ErrorCode.OK, task.ErrCode);
            Assert.Equal(new byte[] { 0x31, 3, 2, 1 }, task.InData);
        }

        [Fact]
        public void Asynchronous_command_is_quitted_and_its_data_pushed_to_the_module()
        {
            _service.AddModule(new EchoModule(TMDA));
            Connect("16l");

            TkClientTask task = new TkClientTask { DeviceID = new byte[] { 0x31 }, OutData = new byte[] { 1, 2 } };
            Assert.True(_manager.SendCommandAsync(task, TMDA));
            _module.Wait();
            Assert.Null(task.TaskExc);
            Assert.Equal(ErrorCode.OK, task.ErrCode);

            ModuleData[] pushed = _module.WaitData();
            Assert.Equal(new byte[] { 0x31 }, pushed.Single().DeviceID);
            Assert.Equal(new byte[] { 0x31, 2, 1 }, pushed.Single().Data);
            byte[][] frames = _transfer.Frames;
            Assert.Equal(Bytes("21 00 0a 00", "00 01 01 93 01 31 00 02 01 02"), frames[1]);
            // the push (packet 1 of the kernel) is quitted with OK
            Assert.Equal(Bytes("22 00 03 00", "00 01 00"), frames[2]);
        }

        [Fact]
        public void Idle_link_is_kept_alive()
        {
            Connect("16l");
            DateTime until = DateTime.UtcNow.AddSeconds(20);
            while (_transfer.Frames.Length < 2 && DateTime.UtcNow < until)
                Thread.Sleep(200);

            Assert.Equal(Bytes("0b 00 00 00"), _transfer.Frames[1]);
            Thread.Sleep(500);
            Assert.True(_manager.Connected);
        }

        [Fact]
        public void Link_dropping_mid_task_fails_the_task_and_the_connection()
        {
            EchoModule module = new EchoModule(TMDA) { Hold = new ManualResetEvent(false) };
            _service.AddModule(module);
            Connect("16l");

            TkClientTask task = new TkClientTask { DeviceID = new byte[] { 0x31 }, OutData = new byte[] { 1 } };
            TkClientTask queued = new TkClientTask { DeviceID = new byte[] { 0x31 }, OutData = new byte[] { 2 } };
            Assert.True(_manager.SendCommand(task, TMDA));
            Assert.True(_manager.SendCommand(queued, TMDA));
            Assert.True(module.Entered.WaitOne(5000));
            _service.DropClients();
            module.Hold.Set();

            Assert.Same(task, _module.Wait());
            Assert.IsType<TK16lClientException>(task.TaskExc);
            Assert.Null(task.InData);
            Assert.Same(queued, _module.Wait());
            Assert.IsType<TK16lClientException>(queued.TaskExc);
            Assert.False(_manager.Connected);
        }

        [Fact]
        public void TMDA_client_reads_its_configuration_through_the_manager()
        {
            Quarerio.DM.TMDA.XmlAppParams appParams = new Quarerio.DM.TMDA.XmlAppParams();
            appParams.DevicesParams.Add(new Quarerio.DM.TMDA.DeviceParams { DeviceID = "TMDA-1", BaseAddress = 5 });
            Directory.CreateDirectory(Path.Combine(_stateFolder, "modules"));
            using (FileStream file = File.Create(Path.Combine(_stateFolder, "modules", "403.xml")))
                new System.Xml.Serialization.XmlSerializer(typeof(Quarerio.DM.TMDA.XmlAppParams)).Serialize(file, appParams);
            _manager.DEATTACH_MODULE(_module);
            TmdaReceiver receiver = new TmdaReceiver();
            Quarerio.DM.TMDA.TkClientModule.TKClientTMDA tmda = new Quarerio.DM.TMDA.TkClientModule.TKClientTMDA(_manager, receiver);

            Assert.True(tmda.Connect("Config16L", "16l"));
            Assert.True(receiver.Done.WaitOne(15000));
            Assert.Null(receiver.Exception);
            Assert.True(tmda.ReadConfig(100));
            Assert.True(receiver.Done.WaitOne(15000));

            Assert.Null(receiver.Exception);
            Assert.Equal(ErrorCode.OK, receiver.ErrorCode);
            Quarerio.DM.TMDA.DeviceParams device = receiver.Devices.Single();
            Assert.Equal("TMDA-1", device.DeviceID);
            Assert.Equal(5, device.BaseAddress);
        }

        [Fact]
        public void Energy_client_gets_7007_for_a_wrong_password_and_an_empty_description_without_its_file()
        {
            _service.AddModule(new EchoModule(0x0C0A));
            EnergyReceiver receiver = new EnergyReceiver();
            using (TK16ClientEnergy energy = new TK16ClientEnergy(_manager, receiver))
            {
                Assert.True(energy.Connect("Config16L", "wrong"));
                Assert.True(receiver.Done.WaitOne(15000));
                Assert.Equal(7007, receiver.Exception.ErrorCode);

                Assert.True(energy.Connect("Config16L", "16l"));
                Assert.True(receiver.Done.WaitOne(15000));
                Assert.Null(receiver.Exception);
                Assert.Equal(TK16LService.ProtocolVersion, receiver.Version);

                // the kernel has the module but no description file (error 26): an empty description
                Assert.True(energy.GetModuleDescription(2000));
                Assert.True(receiver.Done.WaitOne(15000));
                Assert.Null(receiver.Exception);
                Assert.Equal(ErrorCode.OK, receiver.ErrorCode);
                Assert.NotNull(receiver.Description);
            }
        }

        // Quality data the manager pushes while the worker hands the previous batch over is
        // delivered too, without waiting for some later event
        [Fact]
        public void Energy_client_delivers_quality_data_pushed_while_it_hands_over_the_previous_batch()
        {
            EnergyReceiver receiver = new EnergyReceiver();
            BlockingCollection<string> delivered = new BlockingCollection<string>();
            using (TK16ClientEnergy energy = new TK16ClientEnergy(_manager, receiver))
            {
                receiver.Quality = batch =>
                {
                    foreach (QualityData quality in batch)
                        delivered.Add(quality.MeterSerial);
                    if (batch[0].MeterSerial == "1111")
                    {
                        Thread push = new Thread(() => energy.OnModuleDataReceived(Quality("2222")));
                        push.Start();
                        push.Join();
                    }
                };
                energy.OnModuleDataReceived(Quality("1111"));

                string serial;
                Assert.True(delivered.TryTake(out serial, 15000));
                Assert.Equal("1111", serial);
                Assert.True(delivered.TryTake(out serial, 5000), "the second batch was not delivered");
                Assert.Equal("2222", serial);
            }
        }

        #region Helpers

        private TkClientTask Connect(string password)
        {
            TkClientTask task = new TkClientTask();
            Assert.True(_manager.Connect(task, password, "Config16L", TMDA));
            Assert.Same(task, _module.Wait());
            return task;
        }

        private static ModuleData[] Quality(string meterSerial)
        {
            byte[] data = new Quarerio.Protocols.TK16LEnergy.ServerCommand().ComandReadQualityCallback2(EResultCode.OK, EResultCode.OK,
                meterSerial, DateTime.Now, DateTime.Now, new Quarerio.Energy.Common.InstantaneousParameter[0]);
            return new[] { new ModuleData { DeviceID = Encoding.UTF8.GetBytes("TI1"), Data = data } };
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static byte[] Bytes(params object[] parts)
        {
            List<byte> result = new List<byte>();
            foreach (object part in parts)
            {
                if (part is byte[])
                    result.AddRange((byte[])part);
                else
                    result.AddRange(((string)part).Split(' ').Select(h => Convert.ToByte(h, 16)));
            }
            return result.ToArray();
        }

        /// <summary>
        /// The client module side: collects the completed tasks.
        /// </summary>
        private class TestModule : I_TK16ClientModule
        {
            private readonly BlockingCollection<TkClientTask> _completed = new BlockingCollection<TkClientTask>();

            public TestModule(ushort moduleType)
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
                _data.Add(commands);
            }

            private readonly BlockingCollection<ModuleData[]> _data = new BlockingCollection<ModuleData[]>();

            public ModuleData[] WaitData()
            {
                ModuleData[] data;
                Assert.True(_data.TryTake(out data, 15000), "no data pushed");
                return data;
            }

            public TkClientTask Wait()
            {
                TkClientTask task;
                Assert.True(_completed.TryTake(out task, 15000), "no task completed");
                return task;
            }
        }

        /// <summary>
        /// The panel side of the TMDA client.
        /// </summary>
        private class TmdaReceiver : Quarerio.DM.TMDA.TkClientModule.ITMDADataReceive
        {
            public readonly AutoResetEvent Done = new AutoResetEvent(false);
            public Quarerio.Public.Exceptions.TMy_Exception Exception;
            public ErrorCode ErrorCode;
            public Quarerio.DM.TMDA.DeviceParams[] Devices;

            public void OnConnected(Quarerio.Public.Exceptions.TMy_Exception except, ushort protocolVersion, string info)
            {
                Exception = except;
                Done.Set();
            }

            public void OnDisconnected(Quarerio.Public.Exceptions.TMy_Exception except) { }
            public void OnPollStateTMDA(Quarerio.Public.Exceptions.TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, Quarerio.DM.TMDA.Protocol.StateTMDA stateTMDA) { }
            public void OnWriteConfigTMDA(Quarerio.Public.Exceptions.TMy_Exception exc, ErrorCode errorCode, int countTMDA) { }
            public void OnUpdateSessionIDTMDA(Quarerio.Public.Exceptions.TMy_Exception exc, ErrorCode errorCode) { }

            public void OnReadConfigTMDA(Quarerio.Public.Exceptions.TMy_Exception exc, ErrorCode errorCode, Quarerio.DM.TMDA.DeviceParams[] devicesParams)
            {
                Exception = exc;
                ErrorCode = errorCode;
                Devices = devicesParams;
                Done.Set();
            }
        }

        /// <summary>
        /// The controller side of the Energy client: keeps what connect and description reads report.
        /// </summary>
        private class EnergyReceiver : I_ModuleDataReceive
        {
            public readonly AutoResetEvent Done = new AutoResetEvent(false);
            public TMy_Exception Exception;
            public ushort Version;
            public ErrorCode ErrorCode;
            public Quarerio.Energy.IO.ENERGY_STRUCTURE Description;
            public Action<QualityData[]> Quality;

            public void _OnConnected(TMy_Exception exc, ushort protocolVersion, string Info) { Exception = exc; Version = protocolVersion; Done.Set(); }
            public void _OnModuleDesc(Quarerio.Energy.IO.ENERGY_STRUCTURE ModuleDesc, ErrorCode ProcessErr, TMy_Exception exc) { Description = ModuleDesc; ErrorCode = ProcessErr; Exception = exc; Done.Set(); }
            public void _OnDisconnected(TMy_Exception exc) { }
            public void _OnProfiles(ProfileLoadData ProfileData, EResultCode ResCode, EResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnDrums(DrumsData DrmData, EResultCode ResCode, EResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnLogBook(EventLogData LogData, EResultCode ResCode, EResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnMeterSessionLog(MeterSessionLogData MeterLogData, EResultCode ResCode, EResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnSyncDesc(List<TI_SyncResult> TiSyncRes, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnSetTime(long TimeDelay, ushort ChannelDelay, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnUspdLogBook(List<Quarerio.TK_16L.Kernel.EventJournal> Events, bool isNotFull, Quarerio.TK16L.ProtocolModule.ResultCode NullModuleResCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnTimeSourceState(TimeSyncType ClockSrcType, DateTime? LastSetDtUtc, TimeSyncLinkState SrcLinkState, double LastClockOffset, DateTime? TkTimeDataUtc, string TkTimeZone, Quarerio.TK16L.ProtocolModule.ResultCode NullModuleResCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnStartReadQuality(EResultCode cmndCode, EResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnStopReadQuality(EResultCode cmndCode, EResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnQualityDataReceived(QualityData[] QualityData) { if (Quality != null) Quality(QualityData); }
            public void _OnWriteFileComplete(ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnTiProfiles(TiProfileLoadData ProfileData, EResultCode ResCode, EResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnSessionIdUpdateComplete(ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnGetModuleDescriptionHash(string hash, EResultCode cmndCode, EResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnSyncDescriptionDirectXml(EResultCode cmndCode, EResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnAddPowerCommands(TMy_Exception exc, ErrorCode errorCode, PlcCommandResult commandResult) { }
            public void _OnAddMeterDirectCommands(TMy_Exception exc, ErrorCode errorCode, PlcCommandResult commandResult) { }
            public void _OnReadConsumerPower(TMy_Exception exc, ErrorCode errorCode, bool overflow, Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementStore[] meterPowerList) { }
            public void _OnReadMeterDirectCommandsStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDirectCommandsStore[] meterCommandList) { }
            public void _OnReadTariffStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, Quarerio.Energy.PLC.ConsumerData.ConsumerMeterTariffStore[] meterTariffList) { }
            public void _OnPollMeterCommand(TMy_Exception exc, ErrorCode errorCode, PlcCommandResult commandResult) { }
        }

        /// <summary>
        /// A stand-in module that answers the device id and the reversed command.
        /// </summary>
        private class EchoModule : IStandInModule
        {
            public ManualResetEvent Hold;
            public readonly AutoResetEvent Entered = new AutoResetEvent(false);

            public EchoModule(ushort moduleType)
            {
                ModuleType = moduleType;
            }

            public ushort ModuleType { get; private set; }

            public SynchronizeDescriptionBlockResult2[] SynchronizeDescription(SynchronizeDescriptionBlock2[] blocks, out ErrorCode errorCode)
            {
                errorCode = ErrorCode.OK;
                return new SynchronizeDescriptionBlockResult2[0];
            }

            public byte[] DeviceTransaction(byte[] deviceID, byte[] command, out ErrorCode errorCode)
            {
                Entered.Set();
                if (Hold != null)
                    Hold.WaitOne(5000);
                errorCode = ErrorCode.OK;
                return deviceID.Concat(command.Reverse()).ToArray();
            }
        }

        /// <summary>
        /// Passes everything to the socket transfer and keeps each frame written.
        /// </summary>
        private class RecordingTransfer : ITransfer
        {
            private readonly ITransfer _inner;
            private readonly List<byte[]> _frames = new List<byte[]>();

            public RecordingTransfer(ITransfer inner)
            {
                _inner = inner;
            }

            public byte[][] Frames
            {
                get { lock (_frames) return _frames.ToArray(); }
            }

            public void Connect() { _inner.Connect(); }
            public void Disconnect() { _inner.Disconnect(); }
            public bool Connected { get { return _inner.Connected; } }

            public void Write(byte[] data, int offset, int length)
            {
                byte[] frame = new byte[length];
                Buffer.BlockCopy(data, offset, frame, 0, length);
                lock (_frames) _frames.Add(frame);
                _inner.Write(data, offset, length);
            }

            public byte[] Read(int timeout) { return _inner.Read(timeout); }
            public void PurgeBuffer() { _inner.PurgeBuffer(); }
            public CompleteReceiveHandler OnCompleteReceive { get { return _inner.OnCompleteReceive; } set { _inner.OnCompleteReceive = value; } }
            public DisconnectedHandler OnDisconnected { get { return _inner.OnDisconnected; } set { _inner.OnDisconnected = value; } }
            public string LineInfo { get { return _inner.LineInfo; } }
        }

        #endregion
    }
}
