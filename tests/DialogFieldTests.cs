using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using ClientTK16L.Modules.Energy;
using ClientTK16L.Modules.PIKA16;
using ClientTK16L.Modules.PLC;
using ClientTK16L.Modules.TMDA;
using ConfigTK16L;
using Quarerio.AsuTp.ClientTK16L;
using Quarerio.Common.Shared;
using Xunit;

namespace ClientTK16L.Tests
{
    // The checks each dialog makes on its fields, through the dialog's own OK handler
    public class DialogFieldTests
    {
        /// <summary>
        /// Designer controls and handlers are private instance members, so they are reached by
        /// reflection under their exact field and method names.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// A renamed or missing field makes GetField return null, and the test then fails with a
        /// NullReferenceException rather than an assertion.
        /// </summary>
        private static T Get<T>(Form form, string field)
        {
            return (T) form.GetType().GetField(field, Private).GetValue(form);
        }

        private static void Enter(Form form, string control, string text)
        {
            Get<Control>(form, control).Text = text;
        }

        private static bool PressOK(Form form)
        {
            // This resets the result first, so an OK left by an earlier press is not read as
            // acceptance of the current entries.
            form.DialogResult = DialogResult.None;
            // The form is never shown. The handler is called directly with a null sender, so it
            // must not rely on its sender.
            form.GetType().GetMethod("btnOK_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
            return form.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// The entry keeps the dialog open and the error mark stands beside the control.
        /// </summary>
        private static void Refused(Form form, string control, string text)
        {
            Enter(form, control, text);
            Assert.False(PressOK(form));
            // A non-empty error text shows the provider marked this very control, not just some
            // control on the form.
            Assert.NotEqual(string.Empty, Get<ErrorProvider>(form, "errorProvider").GetError(Get<Control>(form, control)));
        }

        [Fact]
        public void AddressesAndNamesOfNewItemsAreChecked()
        {
            var point = new PointEnergyParams();
            using (var form = new AddPoint(point))
            {
                Refused(form, "tbxID", " ");
                Enter(form, "tbxID", "ТУ-1");
                Assert.True(PressOK(form));
                Assert.Equal("ТУ-1", point.ID);
            }
            using (var form = new AddMeter(new MeterEnergyParams()))
            {
                Refused(form, "tbxSerialNumber", "");
                Enter(form, "tbxSerialNumber", "123");
                // A valid serial number is entered first, so the phone number is the only wrong
                // entry left.
                Refused(form, "tbxPhoneNumber", "8-029");
            }
            using (var form = new AddDeviceRP(new DeviceRPParams()))
                Refused(form, "tbxIPAddress", "127.0.1");
            using (var form = new AddDeviceTMDA(new DeviceTMDAParams()))
                Refused(form, "tbxBaseAddress", "0");
            var pika = new DevicePIKA16Params();
            using (var form = new AddDevicePIKA16(pika))
            {
                // 256 is refused while 12 is accepted and stored as the number 12 in BaseAddress.
                Refused(form, "tbxBaseAddress", "256");
                Enter(form, "tbxBaseAddress", "12");
                Assert.True(PressOK(form));
                Assert.Equal(12, pika.DeviceParams.BaseAddress);
            }
            using (var form = new AddDeviceModbus(new DeviceModbusParams()))
                Refused(form, "tbxDeviceID", "");
            using (var form = new AddDevicePLC(new DevicePLCParams()))
                Refused(form, "tbxId", "-1");
            using (var form = new AddMeterPLC(new MeterPLCParams()))
                Refused(form, "tbxSerial", "12a");
        }

        [Fact]
        public void LinkParametersAreChecked()
        {
            using (var form = new AddControllerModem(new ControllerModemParams()))
                Refused(form, "tbxPathToTK", "1 300");
            using (var form = new AddRadioModem(new RadioModemParams()))
                Refused(form, "tbxIPAddress", "modem");
            using (var form = new AddVirtualPort(new VirtualPortParams { PortType = PortType.Telnet, TcpPort = 1234 }))
            {
                // The dialog was built for Telnet. The line number is checked only after the port
                // type is switched to RS485.
                Get<ComboBox>(form, "cbxPortType").SelectedItem = PortType.RS485;
                Refused(form, "numLineNumber", "0");
            }
            using (var form = new SearchControllers())
            {
                Refused(form, "tbxStartIPAddress", "127.0.0");
                // The start address is made valid first, so the refusal below comes from an end
                // address lower than the start.
                Enter(form, "tbxStartIPAddress", "127.0.0.9");
                Refused(form, "tbxEndIPAddress", "127.0.0.1");
            }
        }

        [Fact]
        public void SettingsDialogsCheckTheirValues()
        {
            using (var form = new SetTime())
            {
                // The maximum is set to 5 before the minimum is raised to 10, so the minimum
                // exceeds the maximum.
                Get<NumericUpDown>(form, "numMaxDeltaDT").Value = 5;
                Refused(form, "numMinDeltaDT", "10");
            }
            using (var form = new Preference())
                Refused(form, "cbxModemSpeed", "быстро");
        }

        // "Применить к счетчикам": nothing checked is refused; the poll settings reach the
        // meters checked
        [Fact]
        public void PollSettingsAreCopiedToTheMetersChecked()
        {
            var source = new Item { ItemType = ItemType.MeterEnergy, ItemParams = new MeterEnergyParams { SerialNumber = "1", ReadDataPeriodMin = 15, ReadDataTryCount = 4 } };
            var target = new Item { ItemType = ItemType.MeterEnergy, ItemParams = new MeterEnergyParams { SerialNumber = "2" } };
            using (var form = new SelectMeterCopyEnergyParams(new List<Item> { source, target }, source))
            {
                Assert.False(PressOK(form));
                // Item 0 is the meter that receives the settings, since the values are read back
                // from target below.
                Get<CheckedListBox>(form, "clbMeters").SetItemChecked(0, true);
                Assert.True(PressOK(form));
            }
            Assert.Equal(15, ((MeterEnergyParams) target.ItemParams).ReadDataPeriodMin);
            Assert.Equal(4, ((MeterEnergyParams) target.ItemParams).ReadDataTryCount);
        }
    }
}
