using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.DM.TkClientModule;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.IO;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.TK_16L.Kernel;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using StandInController;
using Xunit;
using TMDA = Quarerio.DM.TMDA;
using EnergyResultCode = Quarerio.Protocols.TK16LEnergy.ResultCode;
using InitResult = Quarerio.Energy.PLC.DM.Protocol.InitResult;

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
            // One State is shared by the kernel and all three modules, so what a write stores in
            // the temporary folder is what the next read returns.
            State state = new State(_stateFolder);
            // Port 0 lets the system pick a free port; the client connects to the port read back
            // after Start.
            _service = new TK16LService(IPAddress.Loopback, 0, state);
            _service.AddModule(new EnergyModule(state));
            _service.AddModule(new PLCModule(state));
            _service.AddModule(new TMDAModule(state));
            _service.Start();
            _manager = new TK16ClientModuleManager(new SocketTransfer("127.0.0.1", _service.Port), 5000);
        }

        public void Dispose()
        {
            // The client goes first, then the service, and the state folder is removed only after
            // nothing writes to it.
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
            // Takes the connect answer so that each later Wait pairs with the request just sent.
            receiver.Wait();

            Assert.True(client.WriteConfig(new[] { Device("A1", 17), Device("A2", 18) }));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            // A second write with one device must replace the two from the first, not add to them.
            Assert.True(client.WriteConfig(new[] { Device("B1", 33) }));
            Assert.Equal(ErrorCode.OK, receiver.Wait());

            Assert.True(client.ReadConfig(1000));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            TMDA.DeviceParams read = Assert.Single(receiver.Devices);
            Assert.Equal("B1", read.DeviceID);
            Assert.Equal(33, read.BaseAddress);
            // PeriodPollTS and the ParamsTS numbers come from Device, so the whole device record
            // must survive, not only its id and address.
            Assert.Equal(5, read.PeriodPollTS);
            Assert.Equal(new byte[] { 1, 2 }, read.ParamsTS.Select(p => p.Number).ToArray());
        }

        [Fact]
        public void PLC_config_written_by_the_client_is_read_back_and_its_hash_matches()
        {
            PLCReceiver receiver = new PLCReceiver();
            TKClientPLC client = new TKClientPLC(_manager, receiver);
            _manager.ATTACH_MODULE(client);
            Assert.True(client.Connect("Config16L", "16l"));
            receiver.Wait();
            PLC_DESC config = new PLC_DESC();
            PLC_DESC.M225 concentrator = new PLC_DESC.M225 { Id = 7, Desc = "M225" };
            concentrator.MetersList.Add(new PLC_DESC.M225.METER { Serial = 1001, Act = 1 });
            config.M225_LIST.Add(concentrator);

            // WriteConfig counts as OK here only when every InitResult is OK; see PLCReceiver.
            Assert.True(client.WriteConfig(config));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            Assert.True(client.ReadConfig(1000));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            PLC_DESC.M225 read = Assert.Single(receiver.Config.M225_LIST);
            Assert.Equal(7, read.Id);
            Assert.Equal(1001, Assert.Single(read.MetersList).Serial);

            // CheckConfigHash compares the hash of this local config with the controller's copy;
            // the answer arrives in HashEqual, apart from the error code.
            Assert.True(client.CheckConfigHash(config));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            Assert.True(receiver.HashEqual);
        }

        [Fact]
        public void Energy_description_written_by_the_client_is_read_back_and_replaces_the_old_one()
        {
            EnergyReceiver receiver = new EnergyReceiver();
            TK16ClientEnergy client = new TK16ClientEnergy(_manager, receiver);
            Assert.True(client.Connect("Config16L", "16l"));
            receiver.Wait();

            Assert.True(client.SyncDescriptionDirectXml(Energy("TI1", "1111")));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            // The second description replaces the first, so the read below must find only TI2 and
            // its meter 2222.
            Assert.True(client.SyncDescriptionDirectXml(Energy("TI2", "2222")));
            Assert.Equal(ErrorCode.OK, receiver.Wait());

            Assert.True(client.GetModuleDescription(1000));
            Assert.Equal(ErrorCode.OK, receiver.Wait());
            ENERGY_STRUCTURE.ENERGY_TI ti = Assert.Single(receiver.Description.LIST_TI);
            Assert.Equal("TI2", ti.PROP_.OTHER.SYSTEM_ID_3136);
            Assert.Equal("2222", Assert.Single(ti.LIST_METERS).PROP_.OTHER.METER_FACTORY_NUMBER_3082);
            client.TerminateThread();
        }

        #region Helpers

        /// <summary>
        /// One active TI with one active meter; the TI id goes into A_N and SYSTEM_ID_3136, the
        /// serial into A_N and METER_FACTORY_NUMBER_3082, the fields the read-back checks.
        /// </summary>
        private static ENERGY_STRUCTURE Energy(string tiID, string meterSerial)
        {
            ENERGY_STRUCTURE energy = new ENERGY_STRUCTURE();
            ENERGY_STRUCTURE.ENERGY_TI ti = new ENERGY_STRUCTURE.ENERGY_TI { A_N = tiID, ACT = 1 };
            ti.PROP_.OTHER.SYSTEM_ID_3136 = tiID;
            ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER meter = new ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER { A_N = meterSerial, ACT = 1, ParentTI = ti };
            meter.PROP_.OTHER.METER_FACTORY_NUMBER_3082 = meterSerial;
            meter.LINK_TO_TK.LIST_TK.Add(new ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER.METER_LINK_TO_TK.TK { ACT = 1 });
            ti.LIST_METERS.Add(meter);
            energy.LIST_TI.Add(ti);
            return energy;
        }

        /// <summary>
        /// Every device gets the same poll periods and two TS parameters numbered 1 and 2; the TIR
        /// and TIT lists are empty arrays, not null.
        /// </summary>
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

        /// <summary>
        /// Each receiver turns one answer into one ErrorCode in a queue; callbacks the tests never
        /// await add nothing, so waiting on them would time out.
        /// </summary>
        private class PLCReceiver : IPLCReceive
        {
            private readonly BlockingCollection<ErrorCode> _results = new BlockingCollection<ErrorCode>();
            public PLC_DESC Config;
            public bool HashEqual;

            /// <summary>
            /// Takes answers in arrival order and fails the test after 15 s without one.
            /// </summary>
            public ErrorCode Wait()
            {
                ErrorCode errorCode;
                Assert.True(_results.TryTake(out errorCode, 15000), "no answer");
                return errorCode;
            }

            /// <summary>
            /// A connect exception maps to Fail, since OnConnected carries no ErrorCode.
            /// </summary>
            public void OnConnected(TMy_Exception except, ushort protocolVersion, string info) { _results.Add(except == null ? ErrorCode.OK : ErrorCode.Fail); }
            public void OnDisconnected(TMy_Exception except) { }
            /// <summary>
            /// Config is stored before the code is queued, so a test that returned from Wait reads
            /// this answer's Config.
            /// </summary>
            public void OnReadConfig(TMy_Exception exc, ErrorCode errorCode, PLC_DESC config) { Config = config; _results.Add(errorCode); }
            /// <summary>
            /// A null InitResult array or any entry other than OK turns the write into Fail,
            /// whatever errorCode says.
            /// </summary>
            public void OnWriteConfig(TMy_Exception exc, ErrorCode errorCode, InitResult[] initResult) { _results.Add(initResult != null && initResult.All(r => r == InitResult.OK) ? errorCode : ErrorCode.Fail); }
            public void OnCheckConfigHash(TMy_Exception exc, ErrorCode errorCode, bool hashEqual) { HashEqual = hashEqual; _results.Add(errorCode); }
            public void OnUpdateSessionID(TMy_Exception exc, ErrorCode errorCode) { }
            public void OnReadMeterState(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterCurrentState[] meterStateList) { }
            public void OnReadConsumerPower(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList) { }
            public void OnAddCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult) { }
            public void OnReadDrums(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDrumsContainer[] meterDrumsList) { }
            public void OnReadTariffStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList) { }
            public void OnReadWorkStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, M225JournalWork workStore) { }
            public void OnReadTopology(TMy_Exception exc, ErrorCode errorCode, DateTime? dateRead, List<PlcTreeM225> nodeList) { }
            public void OnReadProfileStore(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterProfile[] meterProfileList) { }
            public void OnReadConsumerEvent(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterEventBook[] meterEventList) { }
            public void OnReadCommandStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList) { }
            public void OnAddMeterCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult) { }
        }

        private class EnergyReceiver : I_ModuleDataReceive
        {
            private readonly BlockingCollection<ErrorCode> _results = new BlockingCollection<ErrorCode>();
            public ENERGY_STRUCTURE Description;

            public ErrorCode Wait()
            {
                ErrorCode errorCode;
                Assert.True(_results.TryTake(out errorCode, 15000), "no answer");
                return errorCode;
            }

            public void _OnConnected(TMy_Exception exc, ushort protocolVersion, string Info) { _results.Add(exc == null ? ErrorCode.OK : ErrorCode.Fail); }
            /// <summary>
            /// The sync counts as OK only with no exception and an OK result code; only then is the
            /// process error passed on.
            /// </summary>
            public void _OnSyncDescriptionDirectXml(EnergyResultCode cmndCode, EnergyResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc) { _results.Add(exc == null && resultCode == EnergyResultCode.OK ? ProcessErr : ErrorCode.Fail); }
            /// <summary>
            /// Description is stored before queueing, as Config is in PLCReceiver.
            /// </summary>
            public void _OnModuleDesc(ENERGY_STRUCTURE ModuleDesc, ErrorCode ProcessErr, TMy_Exception exc) { Description = ModuleDesc; _results.Add(exc == null ? ProcessErr : ErrorCode.Fail); }
            public void _OnDisconnected(TMy_Exception exc) { }
            public void _OnProfiles(ProfileLoadData ProfileData, EnergyResultCode ResCode, EnergyResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnDrums(DrumsData DrmData, EnergyResultCode ResCode, EnergyResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnLogBook(EventLogData LogData, EnergyResultCode ResCode, EnergyResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnMeterSessionLog(MeterSessionLogData MeterLogData, EnergyResultCode ResCode, EnergyResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnSyncDesc(List<TI_SyncResult> TiSyncRes, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnSetTime(long TimeDelay, ushort ChannelDelay, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnUspdLogBook(List<EventJournal> Events, bool isNotFull, Quarerio.TK16L.ProtocolModule.ResultCode NullModuleResCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnTimeSourceState(TimeSyncType ClockSrcType, DateTime? LastSetDtUtc, TimeSyncLinkState SrcLinkState, double LastClockOffset, DateTime? TkTimeDataUtc, string TkTimeZone, Quarerio.TK16L.ProtocolModule.ResultCode NullModuleResCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnStartReadQuality(EnergyResultCode cmndCode, EnergyResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnStopReadQuality(EnergyResultCode cmndCode, EnergyResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnQualityDataReceived(QualityData[] QualityData) { }
            public void _OnWriteFileComplete(ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnTiProfiles(TiProfileLoadData ProfileData, EnergyResultCode ResCode, EnergyResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnSessionIdUpdateComplete(ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnGetModuleDescriptionHash(string hash, EnergyResultCode cmndCode, EnergyResultCode resultCode, ErrorCode ProcessErr, TMy_Exception exc) { }
            public void _OnAddPowerCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult) { }
            public void _OnAddMeterDirectCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult) { }
            public void _OnReadConsumerPower(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList) { }
            public void _OnReadMeterDirectCommandsStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterDirectCommandsStore[] meterCommandList) { }
            public void _OnReadTariffStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList) { }
            public void _OnPollMeterCommand(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult) { }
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
            /// <summary>
            /// Unlike the other receivers, poll and session-id answers are queued here too.
            /// </summary>
            public void OnPollStateTMDA(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, TMDA.Protocol.StateTMDA stateTMDA) { _results.Add(errorCode); }
            public void OnReadConfigTMDA(TMy_Exception exc, ErrorCode errorCode, TMDA.DeviceParams[] devicesParams) { Devices = devicesParams; _results.Add(errorCode); }
            public void OnWriteConfigTMDA(TMy_Exception exc, ErrorCode errorCode, int countTMDA) { _results.Add(errorCode); }
            public void OnUpdateSessionIDTMDA(TMy_Exception exc, ErrorCode errorCode) { _results.Add(errorCode); }
        }

        #endregion
    }
}
