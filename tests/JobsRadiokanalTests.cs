using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.TK_16L.RK;
using StandInController;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The radio-modem and virtual-port panels' jobs: a radio modem item (the stand-in radio modem
    /// on 127.0.0.1, net 3) holding a controller item (TK number 5) with its virtual ports, as the
    /// menus "Добавить радиомодем" and "Добавить контроллер" leave them.
    /// </summary>
    public class JobsRadiokanalTests : IDisposable
    {
        private readonly ControllerStandIn _standIn = new ControllerStandIn();
        private readonly RadioModemService _radio;
        private readonly RadioModemParams _modemParams;
        private readonly VirtualPortsParams _portsParams;

        public JobsRadiokanalTests()
        {
            _radio = new RadioModemService(IPAddress.Loopback, 0, 3, 5, _standIn.Kernel.Port, _standIn.Controller.PortRemoteAdmin);
            _radio.Start();
            _modemParams = new RadioModemParams { ModemType = RK_Modem_Support.eRK_Modem_Type.IP, NetNumber = 3, IpAddress = "127.0.0.1", TcpPort = _radio.Port, RsSwitchTime = 0 };
            Item modemItem = Common.AddItem(Config.Params.RootItem, ItemType.RadioModem, _modemParams);
            Item controllerItem = Common.AddController(modemItem, ItemType.ControllerModem, new ControllerModemParams { NumberTK = 5 });
            _portsParams = (VirtualPortsParams)controllerItem.Items.Find(i => i.ItemType == ItemType.VirtualPorts).ItemParams;
        }

        public void Dispose()
        {
            _portsParams.Dispose();
            _modemParams.Dispose();
            _radio.Stop();
            _standIn.Dispose();
        }

        // P28: the panel's entries (the type from its list) become the modem the radio link is
        // built from
        [Fact]
        public void Edited_radio_modem_parameters_build_the_modem()
        {
            RadioModemControl panel = ControllerStandIn.Show<RadioModemControl>(_modemParams);
            ComboBox modemType = ControllerStandIn.Field<ComboBox>(panel, "cbxModemType");
            modemType.SelectedItem = "RS232";
            ControllerStandIn.Raise(panel, "cbxModemType_Validated");
            Assert.Equal(RK_Modem_Support.eRK_Modem_Type.RS232, _modemParams.ModemType);
            Assert.Equal("1200", ControllerStandIn.Field<ComboBox>(panel, "cbxBaudRate").Text);
            modemType.SelectedItem = "IP";
            ControllerStandIn.Raise(panel, "cbxModemType_Validated");
            Assert.Equal(RK_Modem_Support.eRK_Modem_Type.IP, _modemParams.ModemType);
            ControllerStandIn.Field<NumericUpDown>(panel, "numNetNumber").Value = 7;
            ControllerStandIn.Raise(panel, "numNetNumber_Validated");
            ControllerStandIn.Field<NumericUpDown>(panel, "numAnswerTimeout").Value = 2500;
            ControllerStandIn.Raise(panel, "numAnswerTimeout_Validated");

            Radiokanal.Client.ModemParams modem = _modemParams.Modem.ModemParams;
            Assert.Equal(7, modem.NetNumber);
            Assert.Equal(2500, modem.AnswerTimeout);
            Assert.Equal(_radio.Port, modem.TcpPort);
        }

        // P29: a port from the AddVirtualPort dialog is listed, and deleted again
        [Fact]
        public void A_virtual_port_is_added_and_deleted()
        {
            _standIn.Dialog = form =>
            {
                ControllerStandIn.Field<ComboBox>(form, "cbxPortType").SelectedItem = PortType.RemoteAdmin;
                ControllerStandIn.Field<NumericUpDown>(form, "numTcpPort").Value = 40001;
                ControllerStandIn.Raise(form, "btnOK_Click");
            };
            VirtualPortsControl panel = ControllerStandIn.Show<VirtualPortsControl>(_portsParams);
            ControllerStandIn.Raise(panel, "btnAddPort_Click");

            Assert.Equal(PortType.RemoteAdmin, _portsParams.PortsParams[0].PortType);
            Assert.Equal(40001, _portsParams.PortsParams[0].TcpPort);
            ListView ports = ControllerStandIn.Field<ListView>(panel, "lvPorts");
            Assert.Equal(1, ports.Items.Count);

            ports.Items[0].Selected = true;
            ControllerStandIn.Raise(panel, "btnDeletePort_Click");
            Assert.Empty(_portsParams.PortsParams);
            Assert.Equal(0, ports.Items.Count);
        }

        // P30 and P31: a started TK16L port carries the controller's connection through the radio
        // modem; once stopped, nothing listens on it
        [Fact]
        public void Started_virtual_port_carries_a_connection_until_stopped()
        {
            int localPort = ControllerStandIn.FreePort();
            _portsParams.PortsParams.Add(new VirtualPortParams { PortType = PortType.TK16L, TcpPort = (ushort)localPort });
            VirtualPortsControl panel = ControllerStandIn.Show<VirtualPortsControl>(_portsParams);
            ControllerStandIn.Raise(panel, "btnStart_Click");
            Assert.True(_portsParams.Started);

            _standIn.Controller.PortTK16L = localPort;
            Assert.True(_standIn.Controller.Connect(false));
            _standIn.Controller.Disconnect();

            ControllerStandIn.Raise(panel, "btnStop_Click");
            Assert.False(_portsParams.Started);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", localPort));
        }

        // P30: a second connection refused while a session is live leaves the port accepting
        [Fact]
        public void Virtual_port_accepts_again_after_refusing_a_second_connection()
        {
            int localPort = ControllerStandIn.FreePort();
            _portsParams.PortsParams.Add(new VirtualPortParams { PortType = PortType.TK16L, TcpPort = (ushort)localPort });
            ControllerStandIn.Raise(ControllerStandIn.Show<VirtualPortsControl>(_portsParams), "btnStart_Click");
            using (var first = new TcpClient("127.0.0.1", localPort))
            using (var second = new TcpClient("127.0.0.1", localPort))
                Assert.Equal(0, second.GetStream().Read(new byte[1], 0, 1));

            _standIn.Controller.PortTK16L = localPort;
            Assert.True(_standIn.Controller.Connect(false));
            _standIn.Controller.Disconnect();
        }

        // P30: through started TK16L and RemoteAdmin ports the controller item reads its versions
        // and serial and browses \NANDFlash on the first try; each frame is quittanced, not resent
        [Fact]
        public void Started_ports_carry_a_read_and_a_browse_once()
        {
            int portTK16L = ControllerStandIn.FreePort();
            int portRemoteAdmin = ControllerStandIn.FreePort();
            _portsParams.PortsParams.Add(new VirtualPortParams { PortType = PortType.TK16L, TcpPort = (ushort)portTK16L });
            _portsParams.PortsParams.Add(new VirtualPortParams { PortType = PortType.RemoteAdmin, TcpPort = (ushort)portRemoteAdmin });
            ControllerStandIn.Raise(ControllerStandIn.Show<VirtualPortsControl>(_portsParams), "btnStart_Click");
            _standIn.Controller.PortTK16L = portTK16L;
            _standIn.Controller.PortRemoteAdmin = portRemoteAdmin;
            string trace = Path.Combine(Path.GetTempPath(), "radio-trace-" + Guid.NewGuid().ToString("N") + ".txt");
            BelrilixTrace.AddFileListener(trace);
            try
            {
                ControllerControl panel = ControllerStandIn.Show<ControllerControl>(_standIn.Controller);
                ControllerStandIn.Raise(panel, "btnReadDeviceInfo_Click");
                Assert.Equal("APP_2.0.0.0", ControllerStandIn.Field<Control>(panel, "tbxOSVersion").Text);
                Assert.Equal("00000001", ControllerStandIn.Field<Control>(panel, "tbxSerialNumber").Text);
                string xml;
                Assert.True(_standIn.Controller.ProcessProtocol.Browse(@"\NANDFlash", true, 16384, false, false, out xml));
                Assert.Contains("TK16L", xml);
                BelrilixTrace.Flush();
            }
            finally
            {
                BelrilixTrace.RemoveFileListener();
            }
            string text;
            using (var stream = new FileStream(trace, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                text = new StreamReader(stream).ReadToEnd();
            File.Delete(trace);
            Assert.Contains("Modem.ReceiveData - OK", text);
            Assert.DoesNotContain("Packet not quittanced", text);
        }

        // Closing the open modem stops its worker at once: the worker reads its flag while Close
        // waits for it, and is not left to the join timeout and the abort
        [Fact]
        public void Closing_the_open_modem_stops_its_worker_at_once()
        {
            Radiokanal.Client.Modem modem = _modemParams.Modem;
            Assert.True(modem.Open(false));
            Thread.Sleep(200);

            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            modem.Close();
            Assert.True(watch.ElapsedMilliseconds < 1000, "Close took " + watch.ElapsedMilliseconds + " ms");
            Assert.False(modem.IsOpen);
        }

        // Closing the modem before its new worker has begun still stops the worker
        [Fact]
        public void Closing_the_modem_right_after_open_stops_its_worker()
        {
            Radiokanal.Client.Modem modem = _modemParams.Modem;
            // the worker's first trace line is held up, as a busy machine may hold up a new thread
            List<System.Diagnostics.TraceListener> listeners = (List<System.Diagnostics.TraceListener>)typeof(BelrilixTrace).GetField("_listners", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            SlowStartListener slowStart = new SlowStartListener();
            listeners.Add(slowStart);
            try
            {
                Assert.True(modem.Open(false));
                Thread worker = ControllerStandIn.Field<Thread>(modem, "_thread");
                modem.Close();

                Assert.True(worker.Join(3000), "the worker runs on after Close");
            }
            finally
            {
                listeners.Remove(slowStart);
            }
        }

        // A receive handler that throws drops only its own answer: the modem goes on sending
        [Fact]
        public void A_throwing_receive_handler_leaves_the_modem_sending()
        {
            Radiokanal.Client.Modem modem = _modemParams.Modem;
            Radiokanal.Client.LineParams line = new Radiokanal.Client.LineParams { NumberTK = 5, PathToTK = new byte[0], ProtocolType = Radiokanal.Protocol.ProtocolType.TK16L };
            byte[] keepAlive = new Quarerio.Protocols.TK16L.ClientCommand().CommandKeepAlive();
            ManualResetEvent thrown = new ManualResetEvent(false);
            ManualResetEvent received = new ManualResetEvent(false);
            Assert.True(modem.Open(false));
            modem.SetLink(line, data => { thrown.Set(); throw new InvalidOperationException("handler"); });
            modem.Send(line, keepAlive, data => { thrown.Set(); throw new InvalidOperationException("handler"); });
            Assert.True(thrown.WaitOne(10000));

            modem.Send(line, keepAlive, data => received.Set());
            Assert.True(received.WaitOne(10000), "the second keep alive got no answer");
            Assert.True(modem.IsOpen);
        }

        /// <summary>
        /// Holds up the modem worker's first trace line for half a second
        /// </summary>
        private class SlowStartListener : System.Diagnostics.TraceListener
        {
            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                if (message.EndsWith("] Modem.ThreadProcess"))
                    Thread.Sleep(500);
            }
        }
    }
}
