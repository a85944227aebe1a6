using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The jobs of the panels under a controller (time, network, GSM modem, modules), through each
    /// button's handler against the stand-in controller on 127.0.0.1.
    /// </summary>
    public class JobsControllerItemsTests : IDisposable
    {
        private readonly ControllerStandIn _standIn = new ControllerStandIn();

        public void Dispose()
        {
            _standIn.Dispose();
        }

        private static string Text(Control panel, string field)
        {
            return ControllerStandIn.Field<Control>(panel, field).Text;
        }

        private static DateTime ShownTime(Control panel, string field)
        {
            return DateTime.ParseExact(Text(panel, field), "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        // P19: the controller's UTC time, its zone and sync state
        [Fact]
        public void Reading_the_time_shows_the_controllers_clock()
        {
            TimeControl panel = ControllerStandIn.Show<TimeControl>(_standIn.Child<TimeParams>(ItemType.Time));
            ControllerStandIn.Raise(panel, "btnReadTime_Click");

            Assert.True(ControllerStandIn.WaitFor(() => Text(panel, "tbxDateTimeUTC").Length > 0));
            Assert.InRange(ShownTime(panel, "tbxDateTimeUTC"), DateTime.UtcNow.AddSeconds(-10), DateTime.UtcNow.AddSeconds(10));
            Assert.NotEqual(string.Empty, Text(panel, "tbxTimeZone"));
            Assert.NotEqual(string.Empty, Text(panel, "tbxTimeSyncType"));
        }

        // P20: the SetTime dialog's limits (a loose channel delay, the suite runs on a busy machine)
        // and password, then the controller clock follows the PC's
        [Fact]
        public void Setting_the_time_brings_the_controller_clock_to_the_PC()
        {
            File.WriteAllText(Path.Combine(_standIn.StateFolder, "kernel", "clock-offset"), "100");
            XmlAppParams saved = Settings.AppParams;
            uint maxDelta = saved.SetTimeMaxDeltaDT;
            ushort minDelta = saved.SetTimeMinDeltaDT;
            ushort maxDelay = saved.SetTimeMaxDelayChannel;
            string password = saved.SetTimePassword;
            _standIn.Dialog = form =>
            {
                ControllerStandIn.Field<NumericUpDown>(form, "numMaxDeltaDT").Value = 1000;
                ControllerStandIn.Field<NumericUpDown>(form, "numMinDeltaDT").Value = 0;
                ControllerStandIn.Field<NumericUpDown>(form, "numMaxDelayChannel").Value = 2000;
                ControllerStandIn.Field<TextBox>(form, "tbxPassword").Text = Config.Params.Password;
                ControllerStandIn.Raise(form, "btnOK_Click");
            };
            TimeControl panel = ControllerStandIn.Show<TimeControl>(_standIn.Child<TimeParams>(ItemType.Time));
            try
            {
                ControllerStandIn.Raise(panel, "btnSetTime_Click");
                Assert.True(ControllerStandIn.WaitFor(() => _standIn.Logged("Установка времени - OK")), string.Join(Environment.NewLine, _standIn.Log));
            }
            finally
            {
                saved.SetTimeMaxDeltaDT = maxDelta;
                saved.SetTimeMinDeltaDT = minDelta;
                saved.SetTimeMaxDelayChannel = maxDelay;
                saved.SetTimePassword = password;
            }
            double offset = double.Parse(File.ReadAllText(Path.Combine(_standIn.StateFolder, "kernel", "clock-offset")), CultureInfo.InvariantCulture);
            Assert.InRange(offset, -5, 5);
        }

        // P21: getrtc.exe runs on the controller, then the time is read
        [Fact]
        public void Reading_the_RTC_runs_getrtc_then_reads_the_time()
        {
            TimeControl panel = ControllerStandIn.Show<TimeControl>(_standIn.Child<TimeParams>(ItemType.Time));
            ControllerStandIn.Raise(panel, "btnReadTimeRtc_Click");
            Assert.True(ControllerStandIn.WaitFor(() => Text(panel, "tbxDateTimeUTC").Length > 0));
        }

        // P22: the controller name and one entry per network interface
        [Fact]
        public void Reading_network_settings_lists_the_interfaces()
        {
            NetworkControl panel = ControllerStandIn.Show<NetworkControl>(_standIn.Child<NetworkParams>(ItemType.Network));
            ControllerStandIn.Raise(panel, "btnReadNetwork_Click");

            Assert.NotEqual(string.Empty, Text(panel, "tbxControllerName"));
            Assert.NotEmpty(ControllerStandIn.Field<ListBox>(panel, "lbxListInterfaces").Items);
        }

        // P23: a static address written with a restart becomes the controller's address in the tree
        [Fact]
        public void Writing_a_static_address_with_a_restart_moves_the_controller_to_it()
        {
            NetworkParams networkParams = _standIn.Child<NetworkParams>(ItemType.Network);
            NetworkControl panel = ControllerStandIn.Show<NetworkControl>(networkParams);
            ControllerStandIn.Raise(panel, "btnReadNetwork_Click");
            networkParams.NetworkSettings[0].EnableDHCP = false;
            networkParams.NetworkSettings[0].IpAddress = "127.0.0.7";
            _standIn.Dialog = form =>
            {
                ControllerStandIn.Field<CheckBox>(form, "chbxShutdown").Checked = true;
                ControllerStandIn.Raise(form, "btnOK_Click");
            };
            ControllerStandIn.Raise(panel, "btnWriteNetwork_Click");

            Assert.Equal("127.0.0.7", _standIn.Controller.IPAddress);
            Assert.True(_standIn.Logged("Установка сетевых настроек - OK"));
        }

        // P24: an edited address is stored in the selected interface, the MAC following it in
        // "MAC from IP" mode
        [Fact]
        public void An_edited_interface_address_is_stored_with_its_MAC()
        {
            NetworkParams networkParams = _standIn.Child<NetworkParams>(ItemType.Network);
            NetworkControl panel = ControllerStandIn.Show<NetworkControl>(networkParams);
            ControllerStandIn.Raise(panel, "btnReadNetwork_Click");
            ControllerStandIn.Field<RadioButton>(panel, "rbtnMACFromIP").Checked = true;
            ControllerStandIn.Field<TextBox>(panel, "tbxIpAddress").Text = "10.1.2.3";
            ControllerStandIn.Raise(panel, "tbxIpAddress_Validated");

            Assert.Equal("10.1.2.3", networkParams.NetworkSettings[0].IpAddress);
            Assert.EndsWith("0A010203", networkParams.NetworkSettings[0].MACAddress);
        }

        // P25: the modem and VPN connection state from the controller's registry
        [Fact]
        public void Reading_the_modem_state_fills_the_state_grid()
        {
            ModemControl panel = ControllerStandIn.Show<ModemControl>(_standIn.Child<ModemParams>(ItemType.Modem));
            ControllerStandIn.Raise(panel, "btnReadState_Click");
            Assert.NotNull(ControllerStandIn.Field<System.Windows.Forms.PropertyGrid>(panel, "propsStateModem").SelectedObject);
        }

        // P26: after the warning is confirmed, the level the controller measures on the event
        [Fact]
        public void Reading_the_signal_level_fills_the_level_grid()
        {
            ModemControl panel = ControllerStandIn.Show<ModemControl>(_standIn.Child<ModemParams>(ItemType.Modem));
            ControllerStandIn.Raise(panel, "btnReadLevel_Click");
            Assert.NotNull(ControllerStandIn.Field<System.Windows.Forms.PropertyGrid>(panel, "propsSignalLevel").SelectedObject);
        }

        // P27: one Modules child per module DLL in the controller's startup folder
        [Fact]
        public void Reading_modules_adds_one_item_per_installed_module()
        {
            ModulesControl panel = ControllerStandIn.Show<ModulesControl>(_standIn.Child<ModulesParams>(ItemType.Modules));
            ControllerStandIn.Raise(panel, "btnRead_Click");

            Item modules = _standIn.ControllerItem.Items.First(i => i.ItemType == ItemType.Modules);
            Assert.Equal(new[] { ItemType.Energy, ItemType.UK, ItemType.RadioPort, ItemType.TMDA, ItemType.Modbus, ItemType.PIKA16, ItemType.PLC, ItemType.Discovery }.OrderBy(t => t),
                modules.Items.Select(i => i.ItemType).OrderBy(t => t));
        }
    }
}
