using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ClientTK16L.Modules.Energy;
using ClientTK16L.Modules.PLC;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.TkClient;
using Quarerio.TK_16L.Kernel;
using Xunit;
using EnergyResultCode = Quarerio.Protocols.TK16LEnergy.ResultCode;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// Jobs of the Energy meter panels: poll now, commands into their stores, profile,
    /// registers, the meter's and the controller's journals, read through
    /// ControllerBase.ClientEnergy with the handler each panel sets, from the stand-in controller
    /// (point TI1, meter 12345678 of its sample state).
    /// </summary>
    [Collection("Jobs")]
    public class JobsEnergyTests
    {
        private const string Point = "TI1";
        private const string Serial = "12345678";
        private readonly ControllerParams _controller;
        private readonly DateTime _start;
        private readonly DateTime _end;

        public JobsEnergyTests(JobsStandIn standIn)
        {
            _controller = standIn.Controller;
            // the panels' date pickers, as Common.SetDateRange widens them to whole days
            _start = new DateTime(2026, 12, 1, 12, 0, 0);
            _end = new DateTime(2026, 12, 3, 12, 0, 0);
            Common.SetDateRange(ref _start, ref _end);
        }

        /// <summary>The store MeterEnergyControl builds from its command grid (a private method).</summary>
        private static T PanelCommands<T>(string method, MeterEnergyParams meter)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            using (MeterEnergyControl panel = new MeterEnergyControl())
            {
                typeof(MeterEnergyControl).GetField("_meterEnergyParams", flags).SetValue(panel, meter);
                return (T)typeof(MeterEnergyControl).GetMethod(method, flags).Invoke(panel, null);
            }
        }

        private MeterCommandParams[] CommandMeters()
        {
            return new[] { new MeterCommandParams { MeterID = int.Parse(Serial), StartDT = _start, EndDT = DateTime.Now.AddDays(1) } };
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

        // The tariff store panel "Считать"
        [Fact]
        public void Tariff_store_is_read()
        {
            var store = new Answer<ConsumerMeterTariffStore[]>();
            _controller.OnReadTariffStoreHnd = (exc, err, overflow, list) => store.Done(exc, err, list);
            var meters = new[] { new MeterParams { MeterID = int.Parse(Serial), StartDT = _start, EndDT = _end } };
            Assert.True(_controller.ClientEnergy.ReadTariffStore(Point, true, 0, meters));
            var command = Assert.IsType<ConsumerMeterTariffCommandSetTariffsCount>(Assert.Single(store.Wait().Single().CommandsStore));
            Assert.Equal(2, command.TariffsCount);
        }

        // ProfileEnergyControl "Считать", main profile, one request for one day
        [Fact]
        public void Load_profile_of_a_day_is_read()
        {
            var answer = new Answer<ProfileLoadData>();
            _controller.OnProfileEnergyHnd = (data, res, cmd, err, exc) => answer.Done(exc, err, data);
            DateTime start = _start, end = _start;
            Common.SetDateRange(ref start, ref end);
            Assert.True(_controller.ClientEnergy.GetMainProfileLoad(Serial, Point, start, end));
            ProfileLoadData profile = answer.Wait();
            Assert.Equal(Serial, profile.MeterSerial);
            Assert.Equal(48, Assert.Single(profile.DataByChannels).CountValues);
        }

        // DrumsEnergyControl "Считать", month and day registers
        [Fact]
        public void Month_and_day_registers_are_read()
        {
            foreach (bool month in new[] { true, false })
            {
                var answer = new Answer<DrumsData>();
                _controller.OnDrumsHnd = (data, res, cmd, err, exc) => answer.Done(exc, err, data);
                Assert.True(month ? _controller.ClientEnergy.GetMonthDrums(Serial, Point, _start, _end)
                                  : _controller.ClientEnergy.GetDayDrums(Serial, Point, _start, _end));
                List<double> values = answer.Wait().DrumsContainer.Drums_Array.Select(d => d.DataByChannels.Single().Drum_value).ToList();
                Assert.Equal(new[] { 1000.0, 1024.0 }, values);
            }
        }

        // JournalMeterControl "Считать"
        [Fact]
        public void Meter_event_journal_is_read()
        {
            var answer = new Answer<EventLogData>();
            _controller.OnJournalMeterHnd = (data, res, cmd, err, exc) => answer.Done(exc, err, data);
            Assert.True(_controller.ClientEnergy.GetLogBook(Serial, Point, _start, _end, ushort.MaxValue));
            Assert.Equal(2, answer.Wait().EventLogContainer.Event_array.Count);
        }

        // JournalWorkControl "Считать": the meter's session journal
        [Fact]
        public void Meter_work_journal_is_read()
        {
            var answer = new Answer<MeterSessionLogData>();
            _controller.OnJournalWorkHnd = (data, res, cmd, err, exc) => answer.Done(exc, err, data);
            Assert.True(_controller.ClientEnergy.GetMeterSessionLogBook(Serial, Point, _start, _end, ushort.MaxValue));
            Assert.Equal(new DateTime(2026, 12, 1, 7, 0, 0), Assert.Single(answer.Wait().SessionLogContainer).evt_dt);
        }

        // JournalUspdControl "Считать": the controller's own event journal
        [Fact]
        public void Controller_event_journal_is_read()
        {
            var answer = new Answer<List<EventJournal>>();
            _controller.OnJournalUspdHnd = (events, notFull, res, err, exc) => answer.Done(exc, err, events);
            Assert.True(_controller.ClientEnergy.GetUspdLogBook(_start, _end, ushort.MaxValue));
            Assert.Equal(new[] { EventJournalType.ProgramReset, EventJournalType.CorrectTimeDevice }, answer.Wait().Select(e => e.EventType).ToArray());
        }
    }
}
