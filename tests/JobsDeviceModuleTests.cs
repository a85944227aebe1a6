using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using ClientTK16L.Modules.PIKA16;
using Quarerio.Common.Shared;
using StandInController;
using Xunit;
using RP = Quarerio.DM.RadioPort;
using UK = Quarerio.DM.UK;
using TMDA = Quarerio.DM.TMDA;
using PIKA16 = Quarerio.DM.PIKA16;
using Modbus = Quarerio.DM.ModbusUniversal;
using Discovery = Quarerio.DM.Discovery;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// Jobs of the device-module panels (RadioPort, Modbus, TMDA, PIKA16, UK, Discovery): the
    /// ControllerBase client and handler each panel sets, against the stand-in controller, and
    /// the module's devices the panel puts in the tree.
    /// </summary>
    [Collection("Jobs")]
    public class JobsDeviceModuleTests
    {
        private readonly JobsStandIn _standIn;
        private readonly ControllerParams _controller;

        public JobsDeviceModuleTests(JobsStandIn standIn)
        {
            _standIn = standIn;
            _controller = standIn.Connected();
        }

        /// <summary>The names the tree shows for the module's devices.</summary>
        private static string[] Names(Item module)
        {
            // Kept in tree order, because the tests compare these names as an ordered sequence.
            return module.Items.Select(i => i.Name).ToArray();
        }

        // The hosted RadioPort and ModbusUniversal modules of the stand-in keep their settings in
        // the module's static Settings, whose file is fixed for the whole test process by the
        // first test that touches it: so a write is checked through the module (its answers, and
        // the state of the device written), and a read through the tree it fills.

        // RadioPortControl "Считать" (≥ 1.30): FillDevicesRP rebuilds the tree from the devices read
        [Fact]
        public void RadioPort_config_is_read_into_the_tree()
        {
            Assert.True(Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"));
            // The module item has to be in the tree for FillDevicesRP to fill it, and Names reads
            // its children.
            Item module = _standIn.AddModule(ItemType.RadioPort, new RadioPortParams());
            var read = new Answer<RP.DeviceParams[]>();
            _controller.OnReadConfigRPHnd = read.Done;
            Assert.True(_controller.ClientRP.ReadConfig(Common.GetMaxPortionSize(_controller), null));
            RP.DeviceParams[] devices = read.Wait();
            RadioPortControl.FillDevicesRP(devices, _controller);
            // Without this check, an empty read would pass the comparison below with an empty
            // tree.
            Assert.NotEmpty(devices);
            // For example, a device on port 10007 shows as "РП-422 (<its IP>:10007)".
            Assert.Equal(devices.Select(d => string.Format("РП-422 ({0}:{1})", d.IpAddress, d.TcpPort)), Names(module));
        }

        // RadioPortControl "Сохранить" (config, session id), then DeviceRPControl "Считать" on the
        // device written: the module answers for it
        [Fact]
        public void RadioPort_config_written_is_polled()
        {
            // RP7 is the ID polled below. Its one TS signal gives the module something to answer
            // for.
            RP.DeviceParams device = new RP.DeviceParams
            {
                DeviceID = "RP7", IpAddress = "127.0.0.1", TcpPort = 10007, PeriodPollTS = 5, PeriodPollTIR = 60,
                ParamsTS = new[] { new RP.ParamsTS { Number = 3 } }, ParamsTIR = new RP.ParamsTIR[0], ParamsTU = new RP.ParamsTU[0], ParamsTIT = new RP.ParamsTIT[0]
            };
            var written = new Answer<RP.InitResult[]>();
            _controller.OnWriteConfigRPHnd = written.Done;
            Assert.True(_controller.ClientRP.WriteConfig(new[] { device }));
            // One InitResult comes back for each device written.
            Assert.Equal(RP.InitResult.OK, Assert.Single(written.Wait()));
            var session = new Answer<object>();
            _controller.OnUpdateSessionIDRPHnd = (exc, err) => session.Done(exc, err, null);
            // Follows the config write, in the order the panel's "Сохранить" sends them.
            Assert.True(_controller.ClientRP.UpdateSessionID("ConfigTK16L, test"));
            session.Wait();

            var state = new Answer<RP.StateRP>();
            DateTime? time = null;
            // time is set before Done, so it is already assigned when Wait returns.
            _controller.OnPollStateRPHnd = (exc, err, dt, st) => { time = dt; state.Done(exc, err, st); };
            Assert.True(_controller.ClientRP.PollStateRP("RP7"));
            state.Wait();
            // A poll time for RP7 shows the module answered for the device just written.
            Assert.NotNull(time);
        }

        // ModbusControl "Считать": FillDevicesModbus rebuilds the tree from the module's devices
        [Fact]
        public void Modbus_config_is_read_into_the_tree()
        {
            Item module = _standIn.AddModule(ItemType.Modbus, new ModbusParams());
            var read = new Answer<Modbus.DeviceParams[]>();
            _controller.OnReadConfigModbusHnd = read.Done;
            Assert.True(_controller.ClientModbus.ReadConfig(Common.GetMaxPortionSize(_controller), null));
            Modbus.DeviceParams[] devices = read.Wait();
            ModbusControl.FillDevicesModbus(devices, _controller);
            Assert.NotEmpty(devices);
            Assert.Equal(devices.Select(d => "Modbus (" + d.DeviceID + ")"), Names(module));
        }

        // ModbusControl "Сохранить" (config, one AddCommand per command, session id), then
        // DeviceModbusControl "Считать" (≥ 1.35) on the written device: the states of its command
        [Fact]
        public void Modbus_config_written_with_its_commands_is_polled()
        {
            Modbus.DeviceParams device = new Modbus.DeviceParams { DeviceID = "MB7" };
            // The same command bytes must come back in the poll's command states below.
            device.Commands.Add(new Modbus.CommandParams { CmndID = 1, CmndModbus = new byte[] { 1, 3, 0, 0, 0, 1 }, PollPeriod = 10, AnswerTimeout = 500 });

            var written = new Answer<Modbus.InitResultCode[]>();
            _controller.OnWriteConfigModbusHnd = written.Done;
            Assert.True(_controller.ClientModbus.WriteConfig(new[] { device }));
            Assert.All(written.Wait(), r => Assert.Equal(Modbus.InitResultCode.OK, r));
            var added = new Answer<object>();
            _controller.OnAddCommandModbusHnd = (exc, err) => added.Done(exc, err, null);
            // Goes after WriteConfig and before the session ID, in the panel's order: config, then
            // one AddCommand per command.
            Assert.True(_controller.ClientModbus.AddCommand(device.DeviceID, Modbus.Common.CommandParamsToCmndParams(device.Commands[0])));
            added.Wait();
            var session = new Answer<object>();
            _controller.OnUpdateSessionIDModbusHnd = (exc, err) => session.Done(exc, err, null);
            Assert.True(_controller.ClientModbus.UpdateSessionID("ConfigTK16L, test"));
            session.Wait();

            var state = new Answer<Modbus.StateModbus[]>();
            _controller.OnPollStateModbusHnd = (exc, err, dt, st) => state.Done(exc, err, st);
            Assert.True(_controller.ClientModbus.PollStateModbus("MB7"));
            Assert.All(state.Wait(), st => Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 1 }, st.CmndParams.CmndModbus));
        }

        // DeviceTMDAControl "Считать": the TS/TIT/TIR values of the device
        [Fact]
        public void TMDA_device_state_is_polled()
        {
            var state = new Answer<TMDA.Protocol.StateTMDA>();
            _controller.OnPollStateTMDAHnd = (exc, err, dt, st) => state.Done(exc, err, st);
            Assert.True(_controller.ClientTMDA.PollStateTMDA("TMDA1"));
            TMDA.Protocol.StateTMDA read = state.Wait();
            Assert.True(Assert.Single(read.ValuesTS).Value);
            Assert.Equal(512, Assert.Single(read.ValuesTIT).Value);
            Assert.Equal(42u, Assert.Single(read.ValuesTIR).Value);
        }

        // PIKA16 module (its panel has "Считать"/"Сохранить"): written devices are read back and
        // FillDevicesPIKA16 puts them in the tree
        [Fact]
        public void PIKA16_config_written_is_read_back_into_the_tree()
        {
            Item module = _standIn.AddModule(ItemType.PIKA16, new PIKA16Params());
            var read = new Answer<PIKA16.DeviceParams[]>();
            _controller.OnReadConfigPIKA16Hnd = read.Done;
            Assert.True(_controller.ClientPIKA16.ReadConfig(Common.GetMaxPortionSize(_controller), null));
            // The first device read is edited and written back, so everything but BaseAddress
            // stays as read.
            PIKA16.DeviceParams device = read.Wait()[0];
            device.BaseAddress = 9;

            var written = new Answer<int>();
            _controller.OnWriteConfigPIKA16Hnd = written.Done;
            Assert.True(_controller.ClientPIKA16.WriteConfig(new[] { device }));
            // One device was sent, and 1 is the expected answer.
            Assert.Equal(1, written.Wait());
            var session = new Answer<object>();
            _controller.OnUpdateSessionIDPIKA16Hnd = (exc, err) => session.Done(exc, err, null);
            Assert.True(_controller.ClientPIKA16.UpdateSessionID("ConfigTK16L, test"));
            session.Wait();

            // A new Answer and handler, so the first read's result is not the one waited on.
            read = new Answer<PIKA16.DeviceParams[]>();
            _controller.OnReadConfigPIKA16Hnd = read.Done;
            Assert.True(_controller.ClientPIKA16.ReadConfig(Common.GetMaxPortionSize(_controller), null));
            PIKA16Control.FillDevicesPIKA16(read.Wait(), _controller);
            // Only the written device remains, shown by its BaseAddress: 9 gives "ПИКА16 (9)".
            Assert.Equal(new[] { "ПИКА16 (9)" }, Names(module));
        }

        /// <summary>A method of a dialog that its buttons call.</summary>
        private static object Invoke(object target, string method, params object[] args)
        {
            // GetMethod finds only non-public instance members here and returns null if none
            // matches. Invoke copies out-parameter values back into args, which is why callers
            // read results from their own array afterwards.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        // ConfigPIKA16 (ShowConfig of the controller at 127.0.0.1), "Считать" and "Сохранить" on
        // line 3 of the controller: the PIKA16's registers through the IP485 port of the line
        [Fact]
        public void PIKA16_hardware_settings_are_read_and_written_through_the_IP485_port()
        {
            // The "N" format gives 32 hex digits with no dashes. Each run's PIKA16 device files go
            // to their own folder, which is deleted in the finally block.
            string folder = Path.Combine(Path.GetTempPath(), "pika16-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (ConfigPIKA16 dialog = new ConfigPIKA16())
            {
                Invoke(dialog, "Init", "127.0.0.1");
                ConfigPIKA16.EditLinkParams line = new ConfigPIKA16.EditConfig().LinkParams;
                line.DeviceType = DeviceType.TK16L;
                line.LineNumber = ConfigPIKA16.LineNumber.Line3;
                IP485DeviceService port = new IP485DeviceService(IPAddress.Loopback, (ushort)Invoke(dialog, "GetTcpPort", line.LineType, line.LineNumber, line.DeviceType), ModbusDevice.PIKA16(folder));
                port.Start();
                try
                {
                    // Slot 0 is the line going in; slots 1 and 2 receive the result and the config
                    // through Invoke's out copy-back.
                    object[] read = { line, null, null };
                    Invoke(dialog, "ReadConfig", read);
                    Assert.Equal("OK", read[1].ToString());
                    ConfigPIKA16.EditConfig config = (ConfigPIKA16.EditConfig)read[2];
                    // The device's files start in an empty folder, so these are its starting
                    // values.
                    Assert.Equal(0x20, config.BaseAddress);
                    Assert.Equal(4.0, config.ReceiveDelay);

                    // WriteConfig gets only the config, so the line to write to is taken from its
                    // LinkParams.
                    config.LinkParams = line;
                    config.ReceiveDelay = 2.5;
                    object[] write = { config, null };
                    Invoke(dialog, "WriteConfig", write);
                    Assert.Equal("OK", write[1].ToString());
                    // A fresh array, so the check cannot see the first read's outputs.
                    read = new object[] { line, null, null };
                    Invoke(dialog, "ReadConfig", read);
                    Assert.Equal(2.5, ((ConfigPIKA16.EditConfig)read[2]).ReceiveDelay);
                }
                finally
                {
                    // The service is stopped before its folder is removed.
                    port.Stop();
                    Directory.Delete(folder, true);
                }
            }
        }

        // DevicePIKA16Control "Считать"
        [Fact]
        public void PIKA16_device_state_is_polled()
        {
            var state = new Answer<PIKA16.Protocol.StatePIKA16>();
            _controller.OnPollStatePIKA16Hnd = (exc, err, dt, st) => state.Done(exc, err, st);
            Assert.True(_controller.ClientPIKA16.PollStatePIKA16("PIKA1"));
            Assert.True(Assert.Single(state.Wait().ValuesTS).Value);
        }

        // UKControl: "Сохранить" the signals, "Считать" them back, and the state of the board
        [Fact]
        public void UK_config_written_is_read_back_and_its_state_polled()
        {
            var read = new Answer<UK.DeviceParams>();
            _controller.OnReadConfigUKHnd = read.Done;
            Assert.True(_controller.ClientUK.ReadConfig(Common.GetMaxPortionSize(_controller)));
            UK.DeviceParams device = read.Wait();
            // Replaces the whole signal list with one TS numbered 5.
            device.ParamsTS = new[] { new UK.ParamsTS { Number = 5 } };

            var written = new Answer<UK.InitResultCode>();
            _controller.OnWriteConfigUKHnd = written.Done;
            Assert.True(_controller.ClientUK.WriteConfig(device));
            Assert.Equal(UK.InitResultCode.OK, written.Wait());
            read = new Answer<UK.DeviceParams>();
            _controller.OnReadConfigUKHnd = read.Done;
            Assert.True(_controller.ClientUK.ReadConfig(Common.GetMaxPortionSize(_controller)));
            // A single entry shows the write replaced the list rather than adding to it.
            Assert.Equal(5, Assert.Single(read.Wait().ParamsTS).Number);

            var state = new Answer<UK.StateUK>();
            _controller.OnPollStateUKHnd = (exc, err, dt, st) => state.Done(exc, err, st);
            Assert.True(_controller.ClientUK.PollStateUK());
            // The board's state gives two TS values, not one per signal written above.
            Assert.Equal(2, state.Wait().ValuesTS.Length);
        }

        // DiscoveryControl "Сохранить" then "Считать": the server port shown in its grid
        [Fact]
        public void Discovery_config_written_is_read_back()
        {
            var read = new Answer<Discovery.DeviceParams>();
            _controller.OnReadConfigDiscoveryHnd = read.Done;
            Assert.True(_controller.ClientDiscovery.ReadConfig(Common.GetMaxPortionSize(_controller)));
            Discovery.DeviceParams device = read.Wait();
            // Only the server port changes; the rest is written back as read.
            device.ServerParams.TcpPort = 4949;

            var written = new Answer<Discovery.Protocol.InitResult>();
            _controller.OnWriteConfigDiscoveryHnd = written.Done;
            Assert.True(_controller.ClientDiscovery.WriteConfig(device));
            Assert.Equal(Discovery.Protocol.InitResult.OK, written.Wait());
            var session = new Answer<object>();
            // Discovery's session answer comes through OnUpdateSessionIDHnd, which has no module
            // suffix, unlike the other modules.
            _controller.OnUpdateSessionIDHnd = (exc, err) => session.Done(exc, err, null);
            Assert.True(_controller.ClientDiscovery.UpdateSessionID("ConfigTK16L, test"));
            session.Wait();

            read = new Answer<Discovery.DeviceParams>();
            _controller.OnReadConfigDiscoveryHnd = read.Done;
            Assert.True(_controller.ClientDiscovery.ReadConfig(Common.GetMaxPortionSize(_controller)));
            Assert.Equal(4949, read.Wait().ServerParams.TcpPort);
        }
    }
}
