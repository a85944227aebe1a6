using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Quarerio.Energy.IO;
using Quarerio.Protocols.TK16LEnergy;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The controller panel's jobs (ControllerControl) and the connection's error paths, against the
    /// stand-in controller on 127.0.0.1.
    /// </summary>
    public class JobsControllerTests : IDisposable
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

        // P5: "Экспорт в Excel" writes one row per meter of the selected controller's Energy item to
        // the file named in its dialog
        [Fact]
        public void P5_excel_export_writes_a_row_per_meter()
        {
            string file = Path.Combine(Path.GetTempPath(), "p5-" + Guid.NewGuid().ToString("N") + ".xls");
            var energy = new ENERGY_STRUCTURE();
            var ti = new ENERGY_STRUCTURE.ENERGY_TI { A_N = "1", ACT = 1 };
            foreach (string serial in new[] { "5001", "5002" })
            {
                var meter = new ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER { A_N = serial, ACT = 1, ParentTI = ti };
                meter.PROP_.OTHER.METER_FACTORY_NUMBER_3082 = serial;
                var link = new ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER.METER_LINK_TO_TK.TK { ACT = 1 };
                link.PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168 = new LineAddress { LineType = LineType.TCPIP, IP = "127.0.0.1", TcpPort = 4001 };
                meter.LINK_TO_TK.LIST_TK.Add(link);
                ti.LIST_METERS.Add(meter);
            }
            energy.LIST_TI.Add(ti);
            Common.AddItem(Common.GetChildItem(_standIn.ControllerItem, ItemType.Modules), ItemType.Energy,
                new ClientTK16L.Modules.Energy.EnergyParams { InitEnergy = energy });
            _standIn.Dialog = dialog => ModalDialogs.SaveAs(dialog, file);

            using (var main = new MainWindow())
            {
                Config.Params.RootItem.Items.Add(_standIn.ControllerItem);
                main.Form.ShowConfig();
                main.Select(main.Node(ItemType.Controller));
                ControllerStandIn.Raise(main.Info.Controls[0], "buttonExcel_Click");
            }

            ISheet sheet;
            using (var stream = File.OpenRead(file))
                sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            File.Delete(file);
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal("5001", sheet.GetRow(1).GetCell(10).StringCellValue);
            Assert.Equal("5002", sheet.GetRow(2).GetCell(10).StringCellValue);
        }

        // P1: a port change drops the link, a header change re-sorts the tree, seconds are kept as ms
        [Fact]
        public void Edited_connection_parameters_drop_the_link_and_resort_the_tree()
        {
            Common.AddController(Config.Params.RootItem, ItemType.Controller, new ControllerParams { IPAddress = "127.0.0.2", Header = "Б" });
            ControllerControl panel = ControllerStandIn.Show<ControllerControl>(_standIn.Controller);
            Assert.True(_standIn.Controller.Connect(false));

            ControllerStandIn.Field<NumericUpDown>(panel, "numPortTK16L").Value = ControllerStandIn.FreePort();
            ControllerStandIn.Raise(panel, "numPort_Validated");
            ControllerStandIn.Field<NumericUpDown>(panel, "numTimeout").Value = 2.5m;
            ControllerStandIn.Raise(panel, "numTimeout_Validated");
            ControllerStandIn.Field<TextBox>(panel, "tbxHeader").Text = "А";
            ControllerStandIn.Raise(panel, "tbxHeader_Validated");

            Assert.True(ControllerStandIn.WaitFor(() => !_standIn.Controller.Connected));
            Assert.NotEqual(_standIn.Kernel.Port, _standIn.Controller.PortTK16L);
            Assert.Equal(2500, _standIn.Controller.AnswerTimeout);
            Assert.Same(_standIn.ControllerItem, Config.Params.RootItem.Items[0]);
        }

        // P1: a typed address drops the link and is the one the next connection and the saved
        // configuration use
        [Fact]
        public void Edited_address_is_used_by_the_next_connection()
        {
            ControllerControl panel = ControllerStandIn.Show<ControllerControl>(_standIn.Controller);
            Assert.True(_standIn.Controller.Connect(false));
            Config.SaveEnabled = false;

            // the field's own Validated event, raised when Enter moves the focus on
            TextBox address = ControllerStandIn.Field<TextBox>(panel, "tbxIPAddress");
            Action validate = () => typeof(Control).GetMethod("OnValidated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(address, new object[] { EventArgs.Empty });
            address.Text = "127.0.0.3";
            validate();
            Assert.True(ControllerStandIn.WaitFor(() => !_standIn.Controller.Connected));
            Assert.True(Config.SaveEnabled);
            Assert.False(_standIn.Controller.Connect(false));

            address.Text = "127.0.0.1";
            validate();
            Assert.True(_standIn.Controller.Connect(false));
        }

        // P2: versions from the kernel's registration, serial number, name and comment from device.xml
        [Fact]
        public void Reading_device_info_shows_the_kernel_versions_and_the_device_file()
        {
            ControllerControl panel = ControllerStandIn.Show<ControllerControl>(_standIn.Controller);
            ControllerStandIn.Raise(panel, "btnReadDeviceInfo_Click");

            Assert.Equal("APP_2.0.0.0", Text(panel, "tbxOSVersion"));
            Assert.Equal("1.0", Text(panel, "tbxMetrologyVersion"));
            Assert.Equal("00000001", Text(panel, "tbxSerialNumber"));
            Assert.Equal("TK16L", Text(panel, "tbxHeader"));
            Assert.Equal("TK16L", _standIn.Controller.Header);
        }

        // P2: a controller without device.xml fails the read and keeps the stored name and comment
        [Fact]
        public void A_failed_device_file_read_keeps_the_header_and_comment()
        {
            File.Delete(Directory.GetFiles(_standIn.StateFolder, "device.xml", SearchOption.AllDirectories).Single());
            _standIn.Controller.Header = "Подстанция 5";
            _standIn.Controller.Comment = "Ввод 1";
            ControllerControl panel = ControllerStandIn.Show<ControllerControl>(_standIn.Controller);
            Config.SaveEnabled = false;
            ControllerStandIn.Raise(panel, "btnReadDeviceInfo_Click");

            Assert.Equal("Подстанция 5", _standIn.Controller.Header);
            Assert.Equal("Ввод 1", _standIn.Controller.Comment);
            Assert.Equal("Подстанция 5", Text(panel, "tbxHeader"));
            Assert.False(Config.SaveEnabled);
        }

        // P3: what the SetDeviceInfo dialog returns goes to the controller's device.xml
        [Fact]
        public void Writing_device_info_stores_it_in_the_device_file()
        {
            ControllerControl panel = ControllerStandIn.Show<ControllerControl>(_standIn.Controller);
            Assert.True((bool)ControllerStandIn.Call(panel, "WriteDeviceParams", "12345678", "Подстанция 5", "Ввод 1"));

            string file = Directory.GetFiles(_standIn.StateFolder, "device.xml", SearchOption.AllDirectories).Single();
            XElement info = XDocument.Load(file).Root;
            Assert.Equal("12345678", (string)info.Element("SerialNumber"));
            Assert.Equal("Подстанция 5", (string)info.Element("DeviceName"));
            Assert.Equal("Ввод 1", (string)info.Element("DeviceDescription"));
        }

        // Error path: the kernel refuses a wrong password with 7007, which the program names
        [Fact]
        public void A_wrong_password_is_refused_with_its_own_message()
        {
            Config.Params.Password = "wrong";
            Assert.False(_standIn.Controller.Connect(false));
            Assert.Equal("Некорректный пароль", Common.LastErrorMessage);
            Assert.False(_standIn.Controller.Connected);
        }

        // Error path: nothing listens on the controller's port
        [Fact]
        public void A_controller_that_does_not_answer_fails_the_connection()
        {
            _standIn.Controller.PortTK16L = ControllerStandIn.FreePort();
            Assert.False(_standIn.Controller.Connect(false));
            Assert.False(_standIn.Controller.Connected);
            Assert.True(_standIn.Logged("Подключение, IP=127.0.0.1") || _standIn.Logged("подключении, IP=127.0.0.1"));
        }

        // Error path: the time panel reads through the kernel's account module; a controller
        // without it answers ModuleNotExist, which the panel shows instead of a time
        [Fact]
        public void A_read_of_a_module_the_controller_does_not_have_shows_the_error()
        {
            var bare = new StandInController.TK16LService(System.Net.IPAddress.Loopback, 0, new StandInController.State(_standIn.StateFolder));
            bare.Start();
            try
            {
                _standIn.Controller.PortTK16L = bare.Port;
                TimeControl panel = ControllerStandIn.Show<TimeControl>(_standIn.Child<TimeParams>(ItemType.Time));
                ControllerStandIn.Raise(panel, "btnReadTime_Click");
                Assert.True(ControllerStandIn.WaitFor(() => Common.LastErrorMessage.StartsWith("Ошибка чтения времени")));
                Assert.Equal(string.Empty, Text(panel, "tbxDateTimeUTC"));
            }
            finally
            {
                bare.Stop();
            }
        }

        // Error path: a kernel announcing protocol 1.4 is below the 1.5 the program needs
        [Fact]
        public void A_protocol_version_below_1_5_is_refused()
        {
            File.WriteAllText(Path.Combine(_standIn.StateFolder, "kernel", "protocol-version"), "1.4");
            Assert.False(_standIn.Controller.Connect(false));
            Assert.StartsWith("Не поддерживается работа с версией протокола ниже", Common.LastErrorMessage);
            Assert.False(_standIn.Controller.Connected);
        }
    }
}
