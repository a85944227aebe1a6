using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.PLC.M225;
using ClientTK16L.Modules.PLC;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// Jobs of the PLC meter and concentrator panels: meter state, commands, journals, registers,
    /// profile and topology, read through ControllerBase.ClientPLC with the handler each panel
    /// sets, from the stand-in controller (concentrator 1, meter 1001 of its sample state).
    /// </summary>
    [Collection("Jobs")]
    public class JobsPLCTests
    {
        private const string Concentrator = "1";
        private const int Meter = 1001;
        private readonly JobsStandIn _standIn;
        private readonly ControllerParams _controller;
        private readonly DateTime _start;
        private readonly DateTime _end;

        public JobsPLCTests(JobsStandIn standIn)
        {
            _standIn = standIn;
            _controller = standIn.Connected();
            // the panels' date pickers, as Common.SetDateRange widens them to whole days
            _start = new DateTime(2026, 12, 1, 12, 0, 0);
            _end = new DateTime(2026, 12, 3, 12, 0, 0);
            // The date heads below show the result: 12:00 on 1 and 3 December reads "с 01-12-2026
            // по 03-12-2026".
            Common.SetDateRange(ref _start, ref _end);
        }

        /// <summary>A private member of a panel, where its job has no public path.</summary>
        private static object Call(Control panel, string field, object value, string method, params object[] args)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            if (value != null)
                panel.GetType().GetField(field, flags).SetValue(panel, value);
            return method == null ? panel.GetType().GetField(field, flags).GetValue(panel)
                                  : panel.GetType().GetMethod(method, flags).Invoke(panel, args);
        }

        private MeterParams[] Meters()
        {
            return new[] { new MeterParams { MeterID = Meter, StartDT = _start, EndDT = _end } };
        }

        private MeterCommandParams[] CommandMeters()
        {
            return new[] { new MeterCommandParams { MeterID = Meter, StartDT = _start, EndDT = _end } };
        }

        // MeterPLCControl "Прочитать состояние"
        [Fact]
        public void Meter_state_is_read()
        {
            var answer = new Answer<ConsumerMeterCurrentState[]>();
            _controller.OnReadMeterStatePLCHnd = answer.Done;
            // True only says that the request went out. The result comes through the handler that
            // answer.Done set.
            Assert.True(_controller.ClientPLC.ReadMeterState(Concentrator, true, Meters()));
            ConsumerMeterCurrentState state = Assert.Single(answer.Wait());
            Assert.Equal(Meter, state.MeterSerial);
            Assert.Equal(5000, state.PowerCurrState.PowerLimit);
        }

        // MeterPLCControl "Выполнить" (power limit built by the panel from its command grid), then
        // PowerStorePLCControl "Считать": the command stands in the load-management journal
        [Fact]
        public void Load_control_command_is_added_and_read_in_the_power_journal()
        {
            MeterPLCParams meter = new MeterPLCParams();
            meter.DeviceParams.Serial = Meter;
            meter.EditCommandParams.Command = EditCommandPLCParams.TypeCommand.SetPowerLimit;
            meter.EditCommandParams.PowerLimit = 7000;
            meter.EditCommandParams.LifeDateTime = new DateTime(2027, 1, 1);
            ConsumerPowerManagementStore store;
            using (MeterPLCControl panel = new MeterPLCControl())
                store = (ConsumerPowerManagementStore)Call(panel, "_meterPLCParams", meter, "GetCommands");

            var added = new Answer<CommandResult>();
            _controller.OnAddCommandsPLCHnd = added.Done;
            Assert.True(_controller.ClientPLC.AddCommands(Concentrator, store));
            Assert.Equal(CommandResult.OK, added.Wait());

            var journal = new Answer<ConsumerPowerManagementStore[]>();
            // The overflow flag is not needed here and is dropped.
            _controller.OnReadConsumerPowerPLCHnd = (exc, err, overflow, list) => journal.Done(exc, err, list);
            MeterCommandParams[] meters = CommandMeters();
            // The end is moved to tomorrow, so the read covers the command just added.
            meters[0].EndDT = DateTime.Now.AddDays(1);
            Assert.True(_controller.ClientPLC.ReadConsumerPower(Concentrator, true, 0, meters));
            Assert.Contains(journal.Wait().Single().CommandsStore,
                c => c is ConsumerPowerManagementCommandSetPowerLimit && ((ConsumerPowerManagementCommandSetPowerLimit)c).PowerLimit == 7000);
        }

        // MeterPLCControl "Выполнить команду счетчика" (hex text of the panel), then
        // CommandStorePLCControl "Считать": the command stands in the meter's command journal
        [Fact]
        public void Direct_command_is_added_and_read_in_the_command_journal()
        {
            MeterPLCParams meter = new MeterPLCParams();
            meter.DeviceParams.Serial = Meter;
            // The hex text becomes the bytes 0x0A 0x0B checked at the end.
            meter.EditMeterCommandParams.Command = "0A0B";
            meter.EditMeterCommandParams.LifeDateTime = new DateTime(2027, 1, 1);
            ConsumerMeterDirectCommandsStore store;
            using (MeterPLCControl panel = new MeterPLCControl())
                store = (ConsumerMeterDirectCommandsStore)Call(panel, "_meterPLCParams", meter, "GetMeterCommands");

            var added = new Answer<CommandResult>();
            _controller.OnAddMeterCommandsPLCHnd = added.Done;
            Assert.True(_controller.ClientPLC.AddMeterCommands(Concentrator, store));
            Assert.Equal(CommandResult.OK, added.Wait());

            var journal = new Answer<ConsumerMeterDirectCommandsStore[]>();
            _controller.OnReadCommandStorePLCHnd = (exc, err, overflow, list) => journal.Done(exc, err, list);
            MeterCommandParams[] meters = CommandMeters();
            meters[0].EndDT = DateTime.Now.AddDays(1);
            Assert.True(_controller.ClientPLC.ReadCommandStore(Concentrator, true, 0, meters));
            Assert.Contains(journal.Wait().Single().CommandsStore, c => c.outData.SequenceEqual(new byte[] { 0x0A, 0x0B }));
        }

        /// <summary>
        /// The concentrator of the controller's PLC module, as PLCControl "Считать" (≥ 1.30) puts
        /// the configuration read in the tree with FillDevicesPLC.
        /// </summary>
        private Item ConcentratorItem()
        {
            // Reading the configuration this way needs protocol 1.30 or later.
            Assert.True(Common.CheckProtocolVersion(_controller.ProtocolVersion, "1.30"));
            Item plc = _standIn.AddModule(ItemType.PLC, new PLCParams());
            var config = new Answer<Quarerio.Energy.PLC.IO.PLC_DESC>();
            _controller.OnReadConfigPLCHnd = config.Done;
            Assert.True(_controller.ClientPLC.ReadConfig(Common.GetMaxPortionSize(_controller), null));
            PLCControl.FillDevicesPLC(config.Wait(), _controller);
            // The configuration read must give exactly one concentrator under the PLC module.
            return Assert.Single(plc.Items, i => i.ItemType == ItemType.DevicePLC);
        }

        private Item MeterItem(ItemType panel)
        {
            Item meter = Assert.Single(ConcentratorItem().Items, i => i.ItemType == ItemType.MeterPLC);
            Assert.Equal(Meter, ((MeterPLCParams)meter.ItemParams).DeviceParams.Serial);
            return Common.GetChildItem(meter, panel);
        }

        private DataGridView ReadMeterPanel(ItemType panel)
        {
            return JobsStandIn.ReadPanel(JobsStandIn.ShowPanel(MeterItem(panel)), _start, _end);
        }

        private static string[] Column(DataGridView grid, int column)
        {
            // Skips the empty row an editable grid keeps for new input.
            return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();
        }

        private static string Cells(DataGridView grid)
        {
            // All cells, row by row, joined with "|". One row of three cells gives "1|01.12.2026
            // 00:00:00|321.5".
            return string.Join("|", grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => Convert.ToString(c.Value)));
        }

        // MeterPLCControl, offline edit of the meter's parameters: the meter takes the values of
        // the grid and the PLC module is marked changed, for "Сохранить" to write
        [Fact]
        public void Meter_parameters_edited_offline_mark_the_module_changed()
        {
            // The meter item is reached as the parent of its registers item.
            Item meterItem = Common.GetParentItem(MeterItem(ItemType.DrumsPLC), ItemType.MeterPLC);
            Item module = Common.GetParentItem(meterItem, ItemType.PLC);
            Control panel = JobsStandIn.ShowPanel(meterItem);
            // The edit object behind the panel's grid; value null and method null only read the
            // field.
            EditMeterPLCParams edit = (EditMeterPLCParams)Call(panel, "_editMeterPLCParams", null, null);
            edit.Desc = "Счетчик 1001, подъезд 2";
            edit.MeterType = EPLCIIMeterType.M23X;
            // the grid's PropertyValueChanged, as after an edit in it
            Call(panel, "_editMeterPLCParams", null, "PropertyValueChanged", panel.Controls.Find("propsDeviceParams", true).Single(), null);

            PLC_DESC.M225.METER meter = ((MeterPLCParams)meterItem.ItemParams).DeviceParams;
            Assert.Equal("Счетчик 1001, подъезд 2", meter.Desc);
            // The meter keeps its type as an int.
            Assert.Equal((int)EPLCIIMeterType.M23X, meter.mType);
            Assert.True(((IParams)module.ItemParams).IsParamsChange);
        }

        // DevicePLCControl, offline edit in the concentrator's grid: "Описание" typed in the shown
        // PropertyGrid and Enter pressed; the concentrator takes it and the PLC module is marked
        // changed, for "Сохранить" to write
        [Fact]
        public void Concentrator_description_edited_in_its_grid_marks_the_module_changed()
        {
            Item concentrator = ConcentratorItem();
            Control panel = JobsStandIn.ShowPanel(concentrator);
            var grid = (System.Windows.Forms.PropertyGrid)panel.Controls.Find("propsDeviceParams", true).Single();
            // Shown, so the PropertyGrid creates its edit box.
            panel.FindForm().Show();
            GridItem item = grid.SelectedGridItem;
            while (item.Parent != null) item = item.Parent;
            grid.SelectedGridItem = item.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).Single(i => i.Label == "Описание");
            // Declared first, so the lambda can call itself to walk nested controls.
            Func<Control, IEnumerable<Control>> all = null;
            all = c => c.Controls.Cast<Control>().SelectMany(i => new[] { i }.Concat(all(i)));
            TextBox text = all(grid).OfType<TextBox>().Single(t => t.Visible);
            text.Text = "Концентратор 1, подвал";
            // ProcessDialogKey is protected. Enter through it commits the edit, as a key press
            // would.
            typeof(Control).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(text, new object[] { Keys.Enter });
            panel.FindForm().Hide();

            Assert.Equal("Концентратор 1, подвал", ((DevicePLCParams)concentrator.ItemParams).DeviceParams.Desc);
            Assert.True(((IParams)Common.GetParentItem(concentrator, ItemType.PLC).ItemParams).IsParamsChange);
        }

        // DrumsPLCControl "Считать": all registers (ReadAllDrums), and with "auto-reads only"
        // checked (ReadDrums)
        [Fact]
        public void Registers_are_shown()
        {
            Control panel = JobsStandIn.ShowPanel(MeterItem(ItemType.DrumsPLC));
            foreach (bool autoReadOnly in new[] { false, true })
            {
                ((CheckBox)panel.Controls.Find("checkBoxAutoReadOnly", true).Single()).Checked = autoReadOnly;
                // The same row is expected with and without "auto-reads only".
                Assert.Equal("1|01.12.2026 00:00:00|321.5", Cells(JobsStandIn.ReadPanel(panel, _start, _end)));
                _standIn.Connected();
            }
        }

        // PowerStorePLCControl "Считать": the load-management journal
        [Fact]
        public void Power_journal_is_shown()
        {
            DataGridView grid = ReadMeterPanel(ItemType.PowerStorePLC);
            Assert.Contains("Лимит мощности=3000; Режим лимита=Отключить потребителя", Column(grid, 6));
        }

        // TariffStorePLCControl "Считать"
        [Fact]
        public void Tariff_journal_is_shown()
        {
            DataGridView grid = ReadMeterPanel(ItemType.TariffStorePLC);
            Assert.Contains("Кол-во тарифов=1", Column(grid, 5));
        }

        // WorkStorePLCControl "Считать" and its export under the concentrator's heading
        [Fact]
        public void Concentrator_work_journal_is_shown_and_exported()
        {
            Item journal = Common.GetChildItem(ConcentratorItem(), ItemType.WorkStorePLC);
            DataGridView grid = JobsStandIn.ReadPanel(JobsStandIn.ShowPanel(journal), _start, _end);
            Assert.Equal("1|01.12.2026 09:00:00|Обработка|Ошибок нет", Cells(grid));

            IParams journalParams = (IParams)journal.ItemParams;
            string html = JobsStandIn.Export(journalParams, journalParams.Tooltip, grid, _start, _end);
            // The export heading carries the concentrator's name and number and the widened dates.
            Assert.Contains("концентратор Концентратор 1[1] с 01-12-2026 по 03-12-2026", html);
            Assert.Contains("<td>Обработка</td>", html);
        }

        // ProfileStorePLCControl "Считать"
        [Fact]
        public void Load_profile_is_shown()
        {
            DataGridView grid = ReadMeterPanel(ItemType.ProfileStorePLC);
            string[] values = Column(grid, 2);
            Assert.Equal(48, values.Length);
            Assert.Equal("4.7", values[47]);
        }

        // MeterStorePLCControl "Считать" and its export under the meter's heading
        [Fact]
        public void Meter_event_journal_is_shown_and_exported()
        {
            Item journal = MeterItem(ItemType.MeterStorePLC);
            DataGridView grid = JobsStandIn.ReadPanel(JobsStandIn.ShowPanel(journal), _start, _end);
            Assert.Equal(new[] { "Пропадание питания" }, Column(grid, 2));

            IParams journalParams = (IParams)journal.ItemParams;
            string html = JobsStandIn.Export(journalParams, journalParams.Tooltip, grid, _start, _end);
            Assert.Contains("Концентратор 1[1] Меркурий [1001] с 01-12-2026 по 03-12-2026", html);
            Assert.Contains("<td>Пропадание питания</td>", html);
        }

        // CommandStorePLCControl "Считать": the meter's command journal
        [Fact]
        public void Command_journal_is_shown()
        {
            DataGridView grid = ReadMeterPanel(ItemType.CommandStorePLC);
            Assert.Contains("03", Column(grid, 6));
        }

        // P72: TopologyPLCControl "Считать": the concentrator's meters shown in the panel's tree, which
        // the export writes to the html file named in its dialog
        [Fact]
        public void Topology_is_read_into_the_panel_tree_and_exported()
        {
            Item topology = Assert.Single(ConcentratorItem().Items, i => i.ItemType == ItemType.TopologyPLC);
            var answer = new Answer<List<PlcTreeM225>>();
            // The read date is not needed here and is dropped.
            _controller.OnReadTopologyPLCHnd = (exc, err, dateRead, list) => answer.Done(exc, err, list);
            Assert.True(_controller.ClientPLC.ReadTopology());
            PlcTreeM225 concentrator = Assert.Single(answer.Wait());
            Assert.Equal(1, concentrator.Id);
            string file = Path.Combine(Path.GetTempPath(), "p72-" + Guid.NewGuid().ToString("N") + ".html");

            using (TopologyPLCControl panel = new TopologyPLCControl())
            using (new ModalDialogs(dialog =>
                {
                    // The export asks first for a file name, then whether to open the file.
                    if (ModalDialogs.IsMessageBox(dialog))
                        dialog.DialogResult = DialogResult.No; // "Открыть файл?"
                    else
                        ModalDialogs.SaveAs(dialog, file);
                }))
            {
                Call(panel, "_topologyPLCParams", topology.ItemParams, null);
                // Sets _controller, then shows the meters in the panel's tree.
                Call(panel, "_controller", _controller, "ShowTopology", concentrator.MetersList);
                TreeView tree = panel.Controls.Find("tvTopology", true).OfType<TreeView>().Single();
                Assert.Contains(Nodes(tree.Nodes), n => n.Text.Contains(Meter.ToString()));

                // The value is null, so the field is left as it is and only the click handler
                // runs.
                Call(panel, "btnExportHtml", null, "btnExportHtml_Click", null, EventArgs.Empty);
            }
            // Read after the panel is gone, when the export has been written.
            Assert.Contains("<td>" + Meter + "</td>", File.ReadAllText(file));
            File.Delete(file);
        }

        /// <summary>
        /// Every node, each before its children, to any depth.
        /// </summary>
        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in Nodes(node.Nodes))
                    yield return child;
            }
        }
    }
}
