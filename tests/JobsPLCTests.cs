using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;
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
        private readonly ControllerParams _controller;
        private readonly DateTime _start;
        private readonly DateTime _end;

        public JobsPLCTests(JobsStandIn standIn)
        {
            _controller = standIn.Connected();
            // the panels' date pickers, as Common.SetDateRange widens them to whole days
            _start = new DateTime(2026, 12, 1, 12, 0, 0);
            _end = new DateTime(2026, 12, 3, 12, 0, 0);
            Common.SetDateRange(ref _start, ref _end);
        }

        /// <summary>A private method of a panel, where its job has no public path.</summary>
        private static object Call(Control panel, string field, object value, string method, params object[] args)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            panel.GetType().GetField(field, flags).SetValue(panel, value);
            return panel.GetType().GetMethod(method, flags).Invoke(panel, args);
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
            _controller.OnReadConsumerPowerPLCHnd = (exc, err, overflow, list) => journal.Done(exc, err, list);
            MeterCommandParams[] meters = CommandMeters();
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

        // DrumsPLCControl "Считать", and with "только автоопрос" (ReadAllDrums)
        [Fact]
        public void Registers_are_read()
        {
            foreach (bool all in new[] { false, true })
            {
                var answer = new Answer<ConsumerMeterDrumsContainer[]>();
                _controller.OnReadDrumsPLCHnd = (exc, err, overflow, list) => answer.Done(exc, err, list);
                Assert.True(all ? _controller.ClientPLC.ReadAllDrums(Concentrator, true, 0, Meters())
                                : _controller.ClientPLC.ReadDrums(Concentrator, true, 0, Meters()));
                ConsumerMeterDrum drum = Assert.Single(Assert.Single(answer.Wait()).DrumsArray);
                Assert.Equal(321.5, Assert.Single(drum.DataByChannels).DrumValue);
            }
        }

        // TariffStorePLCControl "Считать"
        [Fact]
        public void Tariff_journal_is_read()
        {
            var answer = new Answer<ConsumerMeterTariffStore[]>();
            _controller.OnReadTariffStorePLCHnd = (exc, err, overflow, list) => answer.Done(exc, err, list);
            Assert.True(_controller.ClientPLC.ReadTariffStore(Concentrator, true, 0, Meters()));
            var command = Assert.IsType<ConsumerMeterTariffCommandSetTariffsCount>(Assert.Single(Assert.Single(answer.Wait()).CommandsStore));
            Assert.Equal(1, command.TariffsCount);
        }

        // WorkStorePLCControl "Считать": the concentrator's work journal for the dates
        [Fact]
        public void Concentrator_work_journal_is_read()
        {
            var answer = new Answer<M225JournalWork>();
            _controller.OnReadWorkStorePLCHnd = (exc, err, overflow, journal) => answer.Done(exc, err, journal);
            Assert.True(_controller.ClientPLC.ReadWorkStore(Concentrator, true, 0, _start, _end));
            M225JournalWork read = answer.Wait();
            Assert.Equal(1, read.M225ID);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 0, 0), Assert.Single(read.EventsList).EvtDt);
        }

        // ProfileStorePLCControl "Считать": the half-hour values of each day
        [Fact]
        public void Load_profile_is_read()
        {
            var answer = new Answer<ConsumerMeterProfile[]>();
            _controller.OnReadProfileStorePLCHnd = answer.Done;
            var request = new[] { new MeterProfileStoreParams { MeterID = Meter, StartDT = _start, EndDT = _end, MaskChannels = 0 } };
            Assert.True(_controller.ClientPLC.ReadProfileStore(Concentrator, true, request));
            ConsumerMeterProfile profile = Assert.Single(answer.Wait());
            Assert.Equal(1800, profile.PeriodIntegration_s);
            Assert.Equal(48, Assert.Single(Assert.Single(profile.ArrayDayValues).ChannelsValues).DayValuesDouble.Length);
        }

        // MeterStorePLCControl "Считать"
        [Fact]
        public void Meter_event_journal_is_read()
        {
            var answer = new Answer<ConsumerMeterEventBook[]>();
            _controller.OnReadConsumerEventPLCHnd = (exc, err, overflow, list) => answer.Done(exc, err, list);
            Assert.True(_controller.ClientPLC.ReadConsumerEvent(Concentrator, true, 0, Meters()));
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), Assert.Single(Assert.Single(answer.Wait()).Event_array).eventDt);
        }

        // TopologyPLCControl "Считать": the concentrator's meters shown in the panel's tree
        [Fact]
        public void Topology_is_read_into_the_panel_tree()
        {
            var answer = new Answer<List<PlcTreeM225>>();
            _controller.OnReadTopologyPLCHnd = (exc, err, dateRead, list) => answer.Done(exc, err, list);
            Assert.True(_controller.ClientPLC.ReadTopology());
            PlcTreeM225 concentrator = Assert.Single(answer.Wait());
            Assert.Equal(1, concentrator.Id);

            using (TopologyPLCControl panel = new TopologyPLCControl())
            {
                Call(panel, "_controller", _controller, "ShowTopology", concentrator.MetersList);
                TreeView tree = panel.Controls.Find("tvTopology", true).OfType<TreeView>().Single();
                Assert.Contains(Nodes(tree.Nodes), n => n.Text.Contains(Meter.ToString()));
            }
        }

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
