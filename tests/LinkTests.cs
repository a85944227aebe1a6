using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ClientTK16L.Modules.TMDA;
using Quarerio.Common.Shared;
using Quarerio.Energy.TkClient;
using Quarerio.TK_16L.RK;
using Radiokanal.Client;
using StandInController;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The links other than TCP against their stand-ins on 127.0.0.1 and a pseudo-terminal: a
    /// controller with a phone number through the GSM modem (GSMTransfer), the radio modem
    /// (RK_Modem_Support) with a virtual port and a ControllerModem item, ConfigTMDA through the
    /// IP485 port (Remote_IP485_Port).
    /// </summary>
    public class LinkTests : IDisposable
    {
        /// <summary>
        /// The same module type goes to the attached TestModule and to Connect, and the test waits
        /// on that module for the connect task.
        /// </summary>
        private const ushort TMDA = 403;

        private readonly string _stateFolder;
        private readonly TK16LService _controller;

        public LinkTests()
        {
            // A fresh folder per test instance, so no state left by another test is read; Dispose
            // deletes it.
            _stateFolder = Path.Combine(Path.GetTempPath(), "links-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_stateFolder);
            // Port 0 lets the OS pick a free port; the tests read _controller.Port after Start.
            _controller = new TK16LService(IPAddress.Loopback, 0, new State(_stateFolder));
            _controller.Start();
        }

        public void Dispose()
        {
            // the modem is static: the next controller with an IP address must not find it
            ControllerParams.GSMTranster = null;
            // PhoneController sets this static setting, so it is cleared for the tests that
            // follow.
            Config.Params.ModemPort = string.Empty;
            // The controller stops before its state folder is deleted, because its State was
            // created over that folder.
            _controller.Stop();
            Directory.Delete(_stateFolder, true);
        }

        [Fact]
        public void A_controller_with_a_phone_number_connects_through_the_GSM_modem()
        {
            GsmModemService modem = StartModem();
            ControllerParams controller = PhoneController();
            try
            {
                Assert.True(controller.Connect(false));
                Assert.True(controller.Connected);
                // For a phone-number controller the line info is the number it was dialled on.
                Assert.Equal("+79001234567", controller.LineInfoTK16L);
            }
            finally
            {
                controller.Dispose();
                modem.Stop();
            }
        }

        [Fact]
        public void GoToDialUp_gets_the_controllers_OK_to_GO_DIALUP180()
        {
            GsmModemService modem = StartModem();
            ControllerParams controller = PhoneController();
            try
            {
                string errMsg;
                Assert.True(controller.GoToDialUp(out errMsg), errMsg);
            }
            finally
            {
                controller.Dispose();
                modem.Stop();
            }
        }

        [Fact]
        public void A_virtual_port_tunnels_a_TK_connect_through_the_radio_modem()
        {
            RadioModemService radio = new RadioModemService(IPAddress.Loopback, 0, 3, 5, _controller.Port, 0);
            radio.Start();
            // The virtual port listens on this port, and the TK connect below goes to it.
            LineParams lineParams = RadioLine(FreePort());
            using (Modem modem = new Modem(RadioModem(radio.Port)))
            using (ConnectionManager virtualPort = new ConnectionManager(lineParams, modem))
            {
                Assert.True(modem.Open(false));
                Assert.True(virtualPort.Open());
                // The client connects to the virtual port on loopback, so its frames go through
                // ConnectionManager and the modem rather than straight to the controller.
                ConnectTK(new SocketTransfer("127.0.0.1", lineParams.TcpPort));
            }
            radio.Stop();
        }

        [Fact]
        public void A_ControllerModem_item_connects_through_the_radio_modem()
        {
            RadioModemService radio = new RadioModemService(IPAddress.Loopback, 0, 3, 5, _controller.Port, 0);
            radio.Start();
            // ControllerModemParams.InitManager: a ModemTransfer on the parent radio modem
            using (Modem modem = new Modem(RadioModem(radio.Port)))
            {
                // TcpPort 0: nothing listens on this path, because ModemTransfer talks to the
                // modem directly.
                ConnectTK(new ModemTransfer(modem, RadioLine(0)));
            }
            radio.Stop();
        }

        [Fact]
        public void ConfigTMDA_reads_and_writes_the_device_settings_through_the_IP485_port()
        {
            ConfigTMDA dialog = NewConfigTMDA();
            ConfigTMDA.EditLinkParams linkParams = TMDALine();
            IP485DeviceService line = new IP485DeviceService(IPAddress.Loopback, TcpPort(dialog, linkParams), ModbusDevice.TMDA(_stateFolder), ModbusDevice.PIKA16(_stateFolder));
            line.Start();
            try
            {
                ConfigTMDA.EditConfig config;
                Assert.Equal("OK", ReadConfig(dialog, linkParams, out config));
                Assert.Equal(48, config.BaseAddress);
                Assert.Equal(500, config.TimeSetTS);
                Assert.Equal(1000, config.KoeffKalibrTIT);

                // The config passed to WriteConfig carries the line it is written over.
                config.LinkParams = linkParams;
                config.BaseAddress = 49;
                config.TimeSetTS = 300;
                // Reflection writes the out result back into this array, in the second slot.
                object[] write = { config, null };
                Invoke(dialog, "WriteConfig", write);
                Assert.Equal("OK", write[1].ToString());

                // A second read checks that the device stored the values, not only that the write
                // answered OK.
                Assert.Equal("OK", ReadConfig(dialog, linkParams, out config));
                Assert.Equal(49, config.BaseAddress);
                Assert.Equal(300, config.TimeSetTS);
            }
            finally
            {
                line.Stop();
                dialog.Dispose();
            }
        }

        [Fact]
        public void The_IP485_port_carries_the_line_settings_so_another_parity_gets_no_answer()
        {
            ConfigTMDA dialog = NewConfigTMDA();
            ConfigTMDA.EditLinkParams linkParams = TMDALine();
            // None differs from the parity TMDALine keeps, so the device is expected to stay
            // silent.
            linkParams.Parity = ConfigTMDA.LinkParity.None;
            IP485DeviceService line = new IP485DeviceService(IPAddress.Loopback, TcpPort(dialog, linkParams), ModbusDevice.TMDA(_stateFolder));
            line.Start();
            try
            {
                ConfigTMDA.EditConfig config;
                Assert.Equal("NotAnswer", ReadConfig(dialog, linkParams, out config));
            }
            finally
            {
                line.Stop();
                dialog.Dispose();
            }
        }

        #region Helpers

        private static Radiokanal.Client.ModemParams RadioModem(int tcpPort)
        {
            return new Radiokanal.Client.ModemParams
            {
                ModemType = RK_Modem_Support.eRK_Modem_Type.IP,
                NetNumber = 3,
                IpAddress = "127.0.0.1",
                TcpPort = tcpPort,
                RsSwitchTime = 0,
                MaxCommandSize = 200,
                AnswerTimeout = 3000,
            };
        }

        private static LineParams RadioLine(int tcpPort)
        {
            return new LineParams
            {
                TcpPort = tcpPort,
                NumberTK = 5,
                PathToTK = new byte[0],
                ProtocolType = Radiokanal.Protocol.ProtocolType.TK16L,
            };
        }

        /// <summary>
        /// A TK connect of the client transport over the given link
        /// </summary>
        private static void ConnectTK(ITransfer transfer)
        {
            // Disposing the manager closes the link before the next test.
            using (TK16ClientModuleManager manager = new TK16ClientModuleManager(transfer, 15000))
            {
                TestModule module = new TestModule(TMDA);
                manager.ATTACH_MODULE(module);
                TkClientTask task = new TkClientTask();
                Assert.True(manager.Connect(task, "16l", "Config16L", TMDA));
                Assert.Same(task, module.Wait());
                Assert.Null(task.TaskExc);
                Assert.True(manager.Connected);
            }
        }

        /// <summary>
        /// The dialog as ConfigTMDA.ShowConfig makes it for the controller at 127.0.0.1
        /// </summary>
        private static ConfigTMDA NewConfigTMDA()
        {
            ConfigTMDA dialog = new ConfigTMDA();
            Invoke(dialog, "Init", new object[] { "127.0.0.1" });
            return dialog;
        }

        /// <summary>
        /// Line 4 of a controller with the TMDA at its default address, speed and parity
        /// </summary>
        private static ConfigTMDA.EditLinkParams TMDALine()
        {
            // The defaults of a new EditConfig give the device's own address, speed and parity;
            // only the device type and line are set.
            ConfigTMDA.EditLinkParams linkParams = new ConfigTMDA.EditConfig().LinkParams;
            linkParams.DeviceType = DeviceType.TK16L;
            linkParams.LineNumber = ConfigTMDA.LineNumber.Line4;
            return linkParams;
        }

        private static int TcpPort(ConfigTMDA dialog, ConfigTMDA.EditLinkParams linkParams)
        {
            // The boxed result is unboxed as ushort, its exact type, and only then widened to int.
            // Unboxing straight to int would throw.
            return (ushort)Invoke(dialog, "GetTcpPort", new object[] { linkParams.LineType, linkParams.LineNumber, linkParams.DeviceType });
        }

        private static string ReadConfig(ConfigTMDA dialog, ConfigTMDA.EditLinkParams linkParams, out ConfigTMDA.EditConfig config)
        {
            // Invoke writes out parameters back into this array: slot 1 gets the result, slot 2
            // the config.
            object[] read = { linkParams, null, null };
            Invoke(dialog, "ReadConfig", read);
            config = (ConfigTMDA.EditConfig)read[2];
            return read[1].ToString();
        }

        /// <summary>
        /// A method of the dialog that its buttons call
        /// </summary>
        private static object Invoke(object target, string method, object[] args)
        {
            // Only non-public instance methods are found. A wrong or public name makes GetMethod
            // return null, so the call throws NullReferenceException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        private GsmModemService StartModem()
        {
            // The pseudo-terminal path has to be the same one PhoneController puts in ModemPort.
            GsmModemService modem = new GsmModemService(Path.Combine(_stateFolder, "ttyGSM"), IPAddress.Loopback, _controller.Port);
            modem.Start();
            return modem;
        }

        /// <summary>
        /// A controller whose address is a phone number, with the modem port in the settings
        /// </summary>
        private ControllerParams PhoneController()
        {
            Config.Params.ModemPort = Path.Combine(_stateFolder, "ttyGSM");
            // An address that is a phone number sends the connect through the GSM modem instead of
            // TCP.
            return new ControllerParams { IPAddress = "+79001234567" };
        }

        private static int FreePort()
        {
            // Binding port 0 makes the OS choose a port. The listener is stopped so that the port
            // is free for the caller.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The client module side: collects the completed tasks.
        /// </summary>
        private class TestModule : I_TK16ClientModule
        {
            /// <summary>
            /// The collection is blocking so that Wait can sleep until a completion from another
            /// thread is added.
            /// </summary>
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
            }

            public TkClientTask Wait()
            {
                TkClientTask task;
                // The wait gives up after 30 s with a message instead of hanging the run.
                Assert.True(_completed.TryTake(out task, 30000), "no task completed");
                return task;
            }
        }

        #endregion
    }
}
