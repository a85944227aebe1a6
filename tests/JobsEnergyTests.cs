using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClientTK16L.Modules.Energy;
using ClientTK16L.Modules.PLC;
using Quarerio.AsuTp.ClientTK16L;
using Quarerio.Energy.Common;
using Quarerio.Energy.IO;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.TkClient;
using Quarerio.TK_16L.Kernel;
using Xunit;
using EnergyResultCode = Quarerio.Protocols.TK16LEnergy.ResultCode;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// Jobs of the Energy panels: the module's description written and read again, poll now,
    /// commands into their stores, profile, registers, the meter's and the controller's journals,
    /// read through
    /// ControllerBase.ClientEnergy with the handler each panel sets, from the stand-in controller
    /// (point TI1, meter 12345678 of its sample state).
    /// </summary>
    [Collection("Jobs")]
    public class JobsEnergyTests
    {
        private const string Point = "TI1";
        private const string Serial = "12345678";
        private readonly JobsStandIn _standIn;
        private readonly ControllerParams _controller;
        private readonly DateTime _start;
        private readonly DateTime _end;

        public JobsEnergyTests(JobsStandIn standIn)
        {
            _standIn = standIn;
            _controller = standIn.Connected();
            // the panels' date pickers, as Common.SetDateRange widens them to whole days
            _start = new DateTime(2026, 12, 1, 12, 0, 0);
            _end = new DateTime(2026, 12, 3, 12, 0, 0);
            Common.SetDateRange(ref _start, ref _end);
        }

        private static string[] Column(DataGridView grid, string column)
        {
            return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();
        }

        /// <summary>A private member of a panel or dialog, where its job has no public path.</summary>
        private static object Call(Control target, string field, object value, string method)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            if (field != null)
                target.GetType().GetField(field, flags).SetValue(target, value);
            return target.GetType().GetMethod(method, flags).Invoke(target, method.EndsWith("_Click") ? new object[] { null, EventArgs.Empty } : null);
        }

        /// <summary>The store MeterEnergyControl builds from its command grid.</summary>
        private static T PanelCommands<T>(string method, MeterEnergyParams meter)
        {
            using (MeterEnergyControl panel = new MeterEnergyControl())
                return (T)Call(panel, "_meterEnergyParams", meter, method);
        }

        private MeterCommandParams[] CommandMeters()
        {
            return new[] { new MeterCommandParams { MeterID = int.Parse(Serial), StartDT = _start, EndDT = DateTime.Now.AddDays(1) } };
        }

        // MeterEnergyControl "Применить к счетчикам": the dialog refuses no meter checked, then
        // copies the poll settings to the meters checked and marks the Energy module changed
        [Fact]
        public void Poll_settings_are_copied_to_the_meters_checked()
        {
            Item energy = _standIn.AddModule(ItemType.Energy, new EnergyParams());
            Item point, source, target;
            Assert.True(Common.AddPoint(energy, new PointEnergyParams { ID = "TI9" }, false, out point));
            Assert.True(Common.AddMeter(point, new MeterEnergyParams { SerialNumber = "1", ReadDataPeriodMin = 5, ReadDataTryCount = 7 }, false, out source));
            Assert.True(Common.AddMeter(point, new MeterEnergyParams { SerialNumber = "2" }, false, out target));

            using (var dialog = new SelectMeterCopyEnergyParams(point.Items, source))
            {
                Call(dialog, null, null, "btnOK_Click");
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
                ((CheckBox)dialog.Controls.Find("chbxAll", true).Single()).Checked = true;
                Call(dialog, null, null, "btnOK_Click");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            MeterEnergyParams copied = (MeterEnergyParams)target.ItemParams;
            Assert.Equal(5, copied.ReadDataPeriodMin);
            Assert.Equal(7, copied.ReadDataTryCount);
            Assert.True(((IParams)energy.ItemParams).IsParamsChange);
        }

        // MeterEnergyControl "Опросить сейчас"
        [Fact]
        public void Meter_is_polled_now()
        {
            var answer = new Answer<CommandResult>();
            _controller.OnPollMeterNowHnd = answer.Done;
            Assert.True(_controller.ClientEnergy.PollMeter(Point, Serial));
            Assert.Equal(CommandResult.OK, answer.Wait());
        }

        // MeterEnergyControl "Выполнить" (power limit from its command grid), then the power store
        // panel "Считать": the command stands in the meter's load-control store
        [Fact]
        public void Load_control_command_is_added_and_read_in_the_power_store()
        {
            MeterEnergyParams meter = new MeterEnergyParams { SerialNumber = Serial };
            meter.EditCommandParams.Command = EditCommandPLCParams.TypeCommand.SetPowerLimit;
            meter.EditCommandParams.PowerLimit = 6500;
            meter.EditCommandParams.LifeDateTime = new DateTime(2027, 1, 1);
            var added = new Answer<CommandResult>();
            _controller.OnAddPowerCommandsHnd = added.Done;
            Assert.True(_controller.ClientEnergy.AddPowerCommands(Serial, PanelCommands<ConsumerPowerManagementStore>("GetCommands", meter)));
            Assert.Equal(CommandResult.OK, added.Wait());

            var store = new Answer<ConsumerPowerManagementStore[]>();
            _controller.OnReadConsumerPowerHnd = (exc, err, overflow, list) => store.Done(exc, err, list);
            Assert.True(_controller.ClientEnergy.ReadConsumerPower(Point, true, 0, CommandMeters()));
            Assert.Contains(store.Wait().Single().CommandsStore,
                c => c is ConsumerPowerManagementCommandSetPowerLimit && ((ConsumerPowerManagementCommandSetPowerLimit)c).PowerLimit == 6500);
        }

        // MeterEnergyControl "Выполнить команду счетчика" (hex text), then the command store panel
        // "Считать": the command stands in the meter's direct-command store
        [Fact]
        public void Direct_command_is_added_and_read_in_the_command_store()
        {
            MeterEnergyParams meter = new MeterEnergyParams { SerialNumber = Serial };
            meter.EditMeterCommandParams.Command = "0C0D";
            meter.EditMeterCommandParams.LifeDateTime = new DateTime(2027, 1, 1);
            var added = new Answer<CommandResult>();
            _controller.OnAddMeterDirectCommandsHnd = added.Done;
            Assert.True(_controller.ClientEnergy.AddMeterDirectCommands(Serial, PanelCommands<ConsumerMeterDirectCommandsStore>("GetMeterCommands", meter)));
            Assert.Equal(CommandResult.OK, added.Wait());

            var store = new Answer<ConsumerMeterDirectCommandsStore[]>();
            _controller.OnReadMeterDirectCommandsStoreHnd = (exc, err, overflow, list) => store.Done(exc, err, list);
            Assert.True(_controller.ClientEnergy.ReadDirectCommandsStore(Point, true, 0, CommandMeters()));
            Assert.Contains(store.Wait().Single().CommandsStore, c => c.outData.SequenceEqual(new byte[] { 0x0C, 0x0D }));
        }

        /// <summary>
        /// An EnergyControl button as its click runs it; the window messages are pumped until the
        /// panel's Complete enables "Считать" again and has closed the link.
        /// </summary>
        private void Press(Control panel, string handler)
        {
            Call(panel, null, null, handler);
            Assert.True(ControllerStandIn.WaitFor(() => panel.Controls.Find("btnRead", true).Single().Enabled), "no answer");
            ControllerStandIn.WaitFor(() => !(_controller.ClientManager.Connected && _controller.ClientManager.IsAnyWorkInProcess), 1000);
        }

        // P46: EnergyControl "Считать", a meter deleted and one added in the tree (Изменить >
        // Удалить устройство, Добавить устройство), then "Сохранить": the module's description
        // (the stand-in's modules/3082.xml) holds the tree's meters, the write reports OK and a
        // fresh "Считать" shows them
        [Fact]
        public void Description_edited_in_the_tree_is_written_and_read_again()
        {
            string file = Path.Combine(_standIn.StateFolder, "modules", "3082.xml");
            byte[] sample = File.ReadAllBytes(file);
            MethodInfo select = typeof(Main).GetMethod("SelectItem", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Item) }, null);
            Item energy = _standIn.AddModule(ItemType.Energy, new EnergyParams());
            Control panel = JobsStandIn.ShowPanel(energy);
            var log = new List<string>();
            LogEventHandler onLog = line => { lock (log) log.Add(line); };
            Common.LogEvent += onLog;
            try
            {
                using (new ModalDialogs(dialog =>
                    {
                        if (ModalDialogs.IsMessageBox(dialog))
                            dialog.DialogResult = DialogResult.OK;
                        else
                        {
                            ModalDialogs.Control<TextBox>(dialog, "tbxSerialNumber").Text = "87654321";
                            ModalDialogs.Control<TextBox>(dialog, "tbxPhoneNumber").Text = "+79001234567";
                            ModalDialogs.Control<Button>(dialog, "btnOK").PerformClick();
                        }
                    }))
                {
                    Press(panel, "btnRead_Click");
                    Item point = Assert.Single(energy.Items, i => i.ItemType == ItemType.PointEnergy);
                    Item meter = Assert.Single(point.Items, i => i.ItemType == ItemType.MeterEnergy);
                    MeterEnergyParams meterParams = (MeterEnergyParams)meter.ItemParams;
                    // the description's DO_TIME_SYNC, MAX/MIN_DT_DELTA and drums/journal periods (21600 s, 1800 s)
                    Assert.True(meterParams.CorrectTime);
                    Assert.Equal(new[] { 15, 4, 360, 30 }, new[] { meterParams.MaxDeltaDT, meterParams.MinDeltaDT, meterParams.ReadDrumsPeriodMin, meterParams.ReadEventsPeriodMin });
                    select.Invoke(_standIn.MainWindow, new object[] { meter });
                    Call(_standIn.MainWindow, null, null, "menuDeleteDevice_Click");
                    select.Invoke(_standIn.MainWindow, new object[] { point });
                    Call(_standIn.MainWindow, null, null, "menuAddDevice_Click");
                    meterParams = (MeterEnergyParams)Assert.Single(point.Items, i => i.ItemType == ItemType.MeterEnergy).ItemParams;
                    meterParams.ReadDataPeriodMin = 60;
                    // the added meter's main line, as "Основные параметры" sets it
                    meterParams.LineAddressMain = new Quarerio.Protocols.TK16LEnergy.LineAddress { LineType = Quarerio.Protocols.TK16LEnergy.LineType.TCPIP, IP = "127.0.0.1", TcpPort = 10001 };
                    Press(panel, "btnWrite_Click");

                    lock (log)
                        Assert.Contains(log, line => line.Contains("Запись описания модуля энергоучета - OK") && line.Contains("Кол-во точек учета=1"));
                    string written = File.ReadAllText(file);
                    Assert.DoesNotContain("METER_FACTORY_NUMBER_3082=\"" + Serial + "\"", written);
                    Assert.Contains("METER_FACTORY_NUMBER_3082=\"87654321\"", written);
                    Assert.Contains("TK_PHONENUMBER=\"+79001234567\"", written);
                    Assert.Contains("READ_COMMERCIAL_DATA_PERIOD_MIN=\"60\"", written);
                    Assert.Contains("METER_COMMERCIAL_COMMON_CHANNEL_3168=\"4_127.0.0.1_10001_0_\"", written);
                    // no current values are sent, so no line for them
                    Assert.Contains("METER_QUAL_COMMON_CHANNEL_3168=\"\"", written);

                    Press(panel, "btnRead_Click");
                    point = Assert.Single(energy.Items, i => i.ItemType == ItemType.PointEnergy);
                    meterParams = (MeterEnergyParams)Assert.Single(point.Items, i => i.ItemType == ItemType.MeterEnergy).ItemParams;
                    Assert.Equal("87654321", meterParams.SerialNumber);
                    Assert.Equal("+79001234567", meterParams.PhoneNumber);
                    Assert.Equal(60, meterParams.ReadDataPeriodMin);
                    Assert.Equal("4_127.0.0.1_10001_0_", Quarerio.Protocols.TK16LEnergy.LineAddress.Encode(meterParams.LineAddressMain));
                }
            }
            finally
            {
                Common.LogEvent -= onLog;
                File.WriteAllBytes(file, sample);
            }
        }

        /// <summary>
        /// The meter of the controller's Energy module, as EnergyControl "Считать" puts the
        /// description read (GetModuleDescription) in the tree with FillEnergyItems.
        /// </summary>
        private Item MeterItem()
        {
            Item energy = _standIn.AddModule(ItemType.Energy, new EnergyParams());
            var description = new Answer<ENERGY_STRUCTURE>();
            _controller.OnReadInitHnd = (desc, err, exc) => description.Done(exc, err, desc);
            Assert.True(_controller.ClientEnergy.GetModuleDescription(Common.GetMaxPortionSize(_controller)));
            EnergyControl.FillEnergyItems(description.Wait(), _controller);
            Item point = Assert.Single(energy.Items, i => i.ItemType == ItemType.PointEnergy);
            Assert.Equal(Point, ((PointEnergyParams)point.ItemParams).ID);
            Item meter = Assert.Single(point.Items, i => i.ItemType == ItemType.MeterEnergy);
            Assert.Equal(Serial, ((MeterEnergyParams)meter.ItemParams).SerialNumber);
            return meter;
        }

        // EnergyControl "Считать", then Конфигурация > Сохранить (M2): the configuration is
        // written with the meter read
        [Fact]
        public void Energy_read_is_saved_with_the_configuration()
        {
            MeterItem();
            string file = Path.Combine(Path.GetTempPath(), "p46-" + Guid.NewGuid().ToString("N") + ".cfg");
            try
            {
                using (new ModalDialogs(box => box.DialogResult = DialogResult.OK))
                    Assert.True(Config.Save(file));
                Assert.Contains(Serial, File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        private DataGridView ReadMeterPanel(ItemType panel, DateTime start, DateTime end)
        {
            return JobsStandIn.ReadPanel(JobsStandIn.ShowPanel(Common.GetChildItem(MeterItem(), panel)), start, end);
        }

        // ProfileEnergyControl "Считать" (main profile, a request a day)
        [Fact]
        public void Load_profile_is_shown()
        {
            DataGridView grid = ReadMeterPanel(ItemType.ProfileEnergy, _start, _start);
            string[] times = Column(grid, "colDate");
            Assert.Equal(48, times.Length);
            Assert.Equal("01.12.2026 23:30:00", times[47]);
            Assert.Equal("0.5", Column(grid, "colChannel1")[0]);
        }

        // DrumsEnergyControl "Считать": month and day registers
        [Fact]
        public void Registers_are_shown()
        {
            DataGridView grid = ReadMeterPanel(ItemType.DrumsEnergy, _start, _end);
            Assert.Equal(new[] { "1000", "1024", "1000", "1024" }, Column(grid, "colChannel1"));
        }

        // JournalMeterControl "Считать" and its export under the point's and meter's heading
        [Fact]
        public void Meter_event_journal_is_shown_and_exported()
        {
            Item meter = MeterItem();
            Item journal = Common.GetChildItem(meter, ItemType.JournalMeterEnergy);
            DataGridView grid = JobsStandIn.ReadPanel(JobsStandIn.ShowPanel(journal), _start, _end);
            Assert.Equal(new[] { "01.12.2026 05:00:00", "01.12.2026 06:00:00" }, Column(grid, "colData"));

            IParams journalParams = (IParams)journal.ItemParams;
            string html = JobsStandIn.Export(journalParams, journalParams.Tooltip, grid, _start, _end);
            Assert.Contains("[TI1 КТ=1 КН=1]", html);
            Assert.Contains("[12345678 связной ] с 01-12-2026 по 03-12-2026", html);
            Assert.Contains("<td>01.12.2026 06:00:00</td>", html);
        }

        // JournalWorkControl "Считать": the meter's session journal
        [Fact]
        public void Meter_work_journal_is_shown()
        {
            DataGridView grid = ReadMeterPanel(ItemType.JournalWorkEnergy, _start, _end);
            Assert.Equal(new[] { "01.12.2026 07:00:00" }, Column(grid, "colData"));
        }

        // The power, tariff and command store panels of a Mercury meter (SetMeterState adds them
        // when the meter's type is Mercury), "Считать" in each
        [Fact]
        public void Stores_of_a_Mercury_meter_are_shown()
        {
            Item meter = MeterItem();
            MeterEnergyParams meterParams = (MeterEnergyParams)meter.ItemParams;
            meterParams.MeterType = enum_Energy_Meter_Type.Mercury;
            Assert.True(Common.SetMeterState(meter, meterParams));
            var shown = new Dictionary<ItemType, string>
            {
                { ItemType.PowerStore, "Лимит мощности=5000; Режим лимита=Отключить потребителя" },
                { ItemType.TariffStore, "Кол-во тарифов=2" },
                { ItemType.CommandStore, "01 02" }
            };
            foreach (KeyValuePair<ItemType, string> store in shown)
            {
                DataGridView grid = JobsStandIn.ReadPanel(JobsStandIn.ShowPanel(Common.GetChildItem(meter, store.Key)), _start, _end);
                Assert.Contains(store.Value, grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => Convert.ToString(c.Value)));
                _standIn.Connected();
            }
        }

        // JournalUspdControl "Считать" and its export: the controller's own event journal in the
        // grid, and the grid in the file under the journal's heading
        [Fact]
        public void Controller_event_journal_is_shown_and_exported()
        {
            Item journal = Common.GetChildItem(_standIn.ControllerItem, ItemType.JournalUSPD);
            Control panel = JobsStandIn.ShowPanel(journal);
            DataGridView grid = JobsStandIn.ReadPanel(panel, _start, _end);
            Assert.Equal(new[] { "01.12.2026 01:00:00", "01.12.2026 02:00:00" }, Column(grid, "colData"));

            IParams journalParams = (IParams)journal.ItemParams;
            string html = JobsStandIn.Export(journalParams, journalParams.Tooltip, grid, _start, _end);
            Assert.Contains("Экспорт " + journalParams.Tooltip + " с 01-12-2026 по 03-12-2026", html);
            Assert.Contains("01.12.2026 02:00:00", html);
        }
    }
}
