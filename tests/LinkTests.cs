using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quarerio.Common.Shared;
using Quarerio.Common.SerialPort_IP485;
using Quarerio.Energy.TkClient;
using Quarerio.TK_16L.RK;
using Radiokanal.Client;
using RemoteAdmin.Shared;
using StandInController;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The links other than TCP against their stand-ins on 127.0.0.1 and a pseudo-terminal: the
    /// GSM modem, the radio modem with a virtual port, the IP485 port.
    /// </summary>
    public class LinkTests : IDisposable
    {
        private const ushort TMDA = 403;

        private readonly string _stateFolder;
        private readonly TK16LService _controller;

        public LinkTests()
        {
            _stateFolder = Path.Combine(Path.GetTempPath(), "links-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_stateFolder);
            _controller = new TK16LService(IPAddress.Loopback, 0, new State(_stateFolder));
            _controller.Start();
        }

        public void Dispose()
        {
            _controller.Stop();
            Directory.Delete(_stateFolder, true);
        }

        [Fact]
        public void GSMTransfer_dials_the_modem_and_a_TK_connect_runs_through_the_call()
        {
            GsmModemService modem = StartModem();
            try
            {
                ConnectTK(NewGSMTransfer());
            }
            finally
            {
                modem.Stop();
            }
        }

        [Fact]
        public void GO_DIALUP180_gets_the_controllers_OK_past_the_TK16L_packet_check()
        {
            GsmModemService modem = StartModem();
            try
            {
                // as in ControllerParams.GoToDialUp, where the manager has put its packet check
                // on the transfer
                GSMTransfer transfer = NewGSMTransfer();
                new Quarerio.Protocols.TK16L.ClientSocket(transfer);
                transfer.Connect();
                byte[] command = Encoding.ASCII.GetBytes("GO DIALUP180");
                transfer.Write(command, 0, command.Length);
                byte[] answer = transfer.Read(7000);
                transfer.Disconnect();
                Assert.NotNull(answer);
                Assert.True(Encoding.ASCII.GetString(answer).IndexOf("OK", StringComparison.Ordinal) > 0);
            }
            finally
            {
                modem.Stop();
            }
        }

        [Fact]
        public void A_virtual_port_tunnels_a_TK_connect_through_the_radio_modem()
        {
            RadioModemService radio = new RadioModemService(IPAddress.Loopback, 0, 3, 5, _controller.Port, 0);
            radio.Start();
            LineParams lineParams = RadioLine(FreePort());
            using (Modem modem = new Modem(RadioModem(radio.Port)))
            using (ConnectionManager virtualPort = new ConnectionManager(lineParams, modem))
            {
                Assert.True(modem.Open(false));
                Assert.True(virtualPort.Open());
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
                ConnectTK(new ModemTransfer(modem, RadioLine(0)));
            }
            radio.Stop();
        }

        [Fact]
        public void ConfigTMDA_reads_and_writes_the_device_settings_through_the_IP485_port()
        {
            IP485DeviceService line = new IP485DeviceService(IPAddress.Loopback, 0, ModbusDevice.TMDA(_stateFolder), ModbusDevice.PIKA16(_stateFolder));
            line.Start();
            Remote_IP485_Port port = OpenPort(line.Port, Parity.Even);
            try
            {
                // ConfigTMDA.ReadConfig: presence test (17), then registers 0x100-0x132 (3)
                Assert.True(IsAnswer(SendCommand(port, Modbus(48, 17)), 48, 17));
                byte[] readConfig = Modbus(48, 3, 0x01, 0x00, 0x00, 51);
                byte[] config = SendCommand(port, readConfig);
                Assert.True(IsAnswer(config, 48, 3));
                Assert.Equal(3 + 102 + 2, config.Length);
                Assert.Equal(new byte[] { 48, 0xC3, 40, 40, 0 }, Slice(config, 99, 5));

                // ConfigTMDA.WriteConfig, second block: 3 registers at 0x130 (16), read back
                byte[] answer = SendCommand(port, Modbus(48, 16, 0x01, 0x30, 0x00, 0x03, 6, 49, 0xC3, 20, 30, 1, 0));
                Assert.True(IsAnswer(answer, 48, 16));
                Assert.Equal(new byte[] { 49, 0xC3, 20, 30, 1 }, Slice(SendCommand(port, readConfig), 99, 5));
            }
            finally
            {
                port.Close();
                line.Stop();
            }
        }

        [Fact]
        public void The_IP485_port_carries_the_line_settings_so_another_parity_gets_no_answer()
        {
            IP485DeviceService line = new IP485DeviceService(IPAddress.Loopback, 0, ModbusDevice.TMDA(_stateFolder));
            line.Start();
            Remote_IP485_Port port = OpenPort(line.Port, Parity.None);
            try
            {
                Assert.Empty(SendCommand(port, Modbus(48, 17)));
            }
            finally
            {
                port.Close();
                line.Stop();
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
        /// The port as ConfigTMDA.OpenPort sets it up
        /// </summary>
        private static Remote_IP485_Port OpenPort(int tcpPort, Parity parity)
        {
            Remote_IP485_Port port = new Remote_IP485_Port("127.0.0.1", (ushort)tcpPort, 1, true);
            port.Open();
            port.SetReadPortSettings(9600, 8, StopBits.One, parity, true, true, true);
            port.SetPortTimeouts(50, 0, 3000, 0, UInt32.MaxValue);
            return port;
        }

        /// <summary>
        /// ConfigTMDA.SendCommand: one write, one read
        /// </summary>
        private static byte[] SendCommand(Remote_IP485_Port port, byte[] command)
        {
            byte[] buffer = new byte[300];
            port.Write(command, 0, command.Length);
            int count = port.Read(ref buffer, 0, buffer.Length);
            return Slice(buffer, 0, count);
        }

        /// <summary>
        /// A Modbus RTU frame with its CRC, low byte first
        /// </summary>
        private static byte[] Modbus(params byte[] frame)
        {
            ushort crc = frame.CRC16(0, frame.Length);
            byte[] result = new byte[frame.Length + 2];
            Buffer.BlockCopy(frame, 0, result, 0, frame.Length);
            result[frame.Length] = (byte)crc;
            result[frame.Length + 1] = (byte)(crc >> 8);
            return result;
        }

        /// <summary>
        /// ConfigTMDA.CheckAnswer
        /// </summary>
        private static bool IsAnswer(byte[] answer, byte address, byte function)
        {
            return answer.Length > 4 && answer[0] == address && answer[1] == function &&
                answer.CRC16(0, answer.Length - 2) == (answer[answer.Length - 2] | (answer[answer.Length - 1] << 8));
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(data, offset, result, 0, count);
            return result;
        }

        private GsmModemService StartModem()
        {
            GsmModemService modem = new GsmModemService(Path.Combine(_stateFolder, "ttyGSM"), IPAddress.Loopback, _controller.Port);
            modem.Start();
            return modem;
        }

        /// <summary>
        /// The modem port name as ControllerParams.InitManager hands it on
        /// </summary>
        private GSMTransfer NewGSMTransfer()
        {
            return new GSMTransfer("+79001234567", @"\\.\" + Path.Combine(_stateFolder, "ttyGSM"), 115200);
        }

        private static int FreePort()
        {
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
                Assert.True(_completed.TryTake(out task, 30000), "no task completed");
                return task;
            }
        }

        #endregion
    }
}
