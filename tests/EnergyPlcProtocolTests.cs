using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Quarerio.Energy.Common;
using Quarerio.Energy.IO;
using Quarerio.Energy.PLC;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.IO;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.PlcMeter.Commands;
using Quarerio.Protocols.TK16LEnergy;
using Xunit;
using PlcClient = Quarerio.Energy.PLC.DM.Protocol.ClientCommand;
using PlcServer = Quarerio.Energy.PLC.DM.Protocol.ServerCommand;
using EnergyClient = Quarerio.Protocols.TK16LEnergy.ClientCommand;
using EnergyServer = Quarerio.Protocols.TK16LEnergy.ServerCommand;
using MeterParams = Quarerio.Energy.PLC.DM.Protocol.MeterParams;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// Client requests against the controller-side decoders and controller answers against the
    /// client decoders, for each kind of read the PLC and Energy panels make.
    /// </summary>
    public class EnergyPlcProtocolTests
    {
        /// <summary>
        /// A fixed one-day window. Every round trip below compares decoded times against these
        /// exact values, so they must come back unchanged.
        /// </summary>
        static readonly DateTime Start = new DateTime(2024, 3, 1, 0, 0, 0);
        static readonly DateTime End = new DateTime(2024, 3, 2, 0, 0, 0);

        /// <summary>
        /// One tariff with one zone, whose interval word and month and day sets are all
        /// non-default, so the XML written from it is not empty.
        /// </summary>
        static TARIFF_DESC Tariffs()
        {
            TARIFF_DESC tariffs = new TARIFF_DESC();
            TARIFF_DESC.TARIFF tariff = new TARIFF_DESC.TARIFF { TariffID = 3 };
            tariff.TariffZonesList.Add(new TARIFF_DESC.TARIFF_ZONE
            {
                TariffZoneNum = 1,
                TariffZoneIntervals = 0x0000FFFF00000000L,
                TariffZoneMonthsSet = ETariffMonths.January | ETariffMonths.December,
                TariffZoneDowSet = ETariffDaysOfWeek.Saturday | ETariffDaysOfWeek.Holiday
            });
            tariffs.TariffsList.Add(tariff);
            return tariffs;
        }

        #region PLC protocol

        /// <summary>
        /// Sets the three times every stored command carries, so a store encodes full commands
        /// rather than default dates. It returns the same instance so it can wrap a constructor
        /// inline.
        /// </summary>
        static T Dated<T>(T command) where T : ConsumerMeterCommand
        {
            command.CmdDt = Start;
            command.LifeTimeDt = End;
            command.DoneDt = End;
            return command;
        }

        /// <summary>
        /// A single meter request, ID 77, over Start..End. AssertMeters checks exactly these values
        /// after decoding.
        /// </summary>
        static MeterParams[] Meters()
        {
            return new[] { new MeterParams { MeterID = 77, StartDT = Start, EndDT = End } };
        }

        /// <summary>
        /// Assert.Single needs exactly one element, so a decoder that drops or repeats the meter
        /// fails here.
        /// </summary>
        static void AssertMeters(MeterParams[] meters)
        {
            MeterParams m = Assert.Single(meters);
            Assert.Equal(77, m.MeterID);
            Assert.Equal(Start, m.StartDT);
            Assert.Equal(End, m.EndDT);
        }

        [Fact]
        public void PlcMeterStateRequestAndAnswer()
        {
            bool compress;
            MeterParams[] meters;
            // The client encodes and the server decodes. Success together with the echoed meter
            // list shows both sides agree on the request layout.
            Assert.True(new PlcServer().DecodeReadMeterState(new PlcClient().CommandReadMeterState(false, Meters()), out compress, out meters));
            AssertMeters(meters);

            // A fully populated state. The negative clock offset checks signed encoding, and the
            // power block and tariff values exercise the sections written for a successful read.
            ConsumerMeterCurrentState state = new ConsumerMeterCurrentState
            {
                MeterSerial = 77, LastReadDt = Start, LastErrCode = EPLCIIErrorCode.OK, MeterClockOffset_s = -3,
                PowerCurrState = new ConsumerPowerManagementCurrentState { PowerLimit = 5000, LimitMode = ELimitExceedMode.DisableConsumer, MeterReleMode = EMeterReleMode.ReleOn },
                CurrTariffsValues = new[] { new PlcMeterValue { AI = 1.5 } },
                CurrAggValues = new PlcMeterValue { AI = 1.5, RO = 2 },
                QualityParams = new InstantaneousParameter[0],
                TariffErrCode = EPLCIIErrorCode.OK, MeterErrDt = End, QualityDt = End
            };
            // The month limits list is filled after construction. One entry is enough to show the
            // list is carried.
            state.PowerCurrState.MonthEnergyTariffLimits.Add(100);
            // The second state holds only an error code. This checks that a failed read placed
            // next to a successful one in the same answer is decoded on its own terms.
            ConsumerMeterCurrentState failed = new ConsumerMeterCurrentState { MeterSerial = 78, LastReadDt = Start, LastErrCode = EPLCIIErrorCode.M225MeterOffline };

            ConsumerMeterCurrentState[] read;
            // The server encodes with its first argument true, and the client must still decode
            // both states in order.
            Assert.True(new PlcClient().DecodeReadMeterState(new PlcServer().CommandReadMeterState(true, new[] { state, failed }), out read));
            Assert.Equal(2, read.Length);
            Assert.Equal(-3, read[0].MeterClockOffset_s);
            Assert.Equal(5000, read[0].PowerCurrState.PowerLimit);
            Assert.Equal(ELimitExceedMode.DisableConsumer, read[0].PowerCurrState.LimitMode);
            Assert.Equal(new List<int> { 100 }, read[0].PowerCurrState.MonthEnergyTariffLimits);
            Assert.Equal(2, read[0].CurrAggValues.RO);
            Assert.Equal(End, read[0].QualityDt);
            // A state read with an error carries only serial, time and error code.
            Assert.Equal(EPLCIIErrorCode.M225MeterOffline, read[1].LastErrCode);
            Assert.Null(read[1].PowerCurrState);
        }

        [Fact]
        public void PlcDrumsRequestAndCompressedAnswer()
        {
            bool compress;
            ushort maxCount;
            MeterParams[] meters;
            // The compression flag and the maximum count must come back exactly as they were sent.
            Assert.True(new PlcServer().DecodeReadDrums(new PlcClient().CommandReadDrums(true, 10, Meters()), out compress, out maxCount, out meters));
            Assert.True(compress);
            Assert.Equal(10, maxCount);
            AssertMeters(meters);

            ConsumerMeterDrumsContainer drums = new ConsumerMeterDrumsContainer { MeterSerial = 77 };
            ConsumerMeterDrum drum = new ConsumerMeterDrum { DateCheck = End };
            drum.DataByChannels.Add(new ConsumerMeterDrumChannel { DrumChType = enum_Energy_Meter_ChannelType.ActiveAggImport, DrumValue = 1234.5 });
            drums.DrumsArray.Add(drum);

            bool overflow;
            ConsumerMeterDrumsContainer[] read;
            // The second flag passed to the server comes back as the client's overflow flag,
            // asserted on the next line.
            Assert.True(new PlcClient().DecodeReadDrums(new PlcServer().CommandReadDrums(true, true, new[] { drums }), out overflow, out read));
            Assert.True(overflow);
            ConsumerMeterDrum d = Assert.Single(Assert.Single(read).DrumsArray);
            Assert.Equal(End, d.DateCheck);
            Assert.Equal(1234.5, Assert.Single(d.DataByChannels).DrumValue);
            Assert.Equal(enum_Energy_Meter_ChannelType.ActiveAggImport, d.DataByChannels[0].DrumChType);
        }

        [Fact]
        public void PlcProfileRequestAndAnswer()
        {
            bool compress;
            MeterProfileStoreParams[] meters;
            // A mask with two set bits and a gap between them, so a mask that is shifted or
            // truncated on the wire would not compare equal to 0x5UL.
            MeterProfileStoreParams[] request = { new MeterProfileStoreParams { MeterID = 77, StartDT = Start, EndDT = End, MaskChannels = 0x5 } };
            Assert.True(new PlcServer().DecodeReadProfileStore(new PlcClient().CommandReadProfileStore(false, request), out compress, out meters));
            Assert.Equal(0x5UL, Assert.Single(meters).MaskChannels);

            ConsumerMeterProfile profile = new ConsumerMeterProfile { MeterSerial = 77, PeriodIntegration_s = 1800 };
            ConsumerMeterProfileDay day = new ConsumerMeterProfileDay { ProfileDay = Start };
            // A 1800 s integration period gives 86400 / 1800 = 48 slots per day, so index 47 is
            // the last slot. The decoded length of 48 is checked below.
            ConsumerMeterProfileChannel channel = new ConsumerMeterProfileChannel(1800) { ChannelType = enum_Energy_Meter_ChannelType.ActiveAggImport };
            // The value and flag are set in the final slot so that a decoder cutting off the end
            // of the day fails.
            channel.DayValuesDouble[47] = 0.25;
            channel.DayFlags[47] = ConsumerMeterProfileChannel.ProfileFlags.NotCompleteValue;
            day.ChannelsValues.Add(channel);
            profile.ArrayDayValues.Add(day);

            ConsumerMeterProfile[] read;
            Assert.True(new PlcClient().DecodeReadProfileStore(new PlcServer().CommandReadProfileStore(true, new[] { profile }), out read));
            ConsumerMeterProfileChannel c = Assert.Single(Assert.Single(Assert.Single(read).ArrayDayValues).ChannelsValues);
            Assert.Equal(48, c.DayValuesDouble.Length);
            Assert.Equal(0.25, c.DayValuesDouble[47]);
            Assert.Equal(ConsumerMeterProfileChannel.ProfileFlags.NotCompleteValue, c.DayFlags[47]);
        }

        [Fact]
        public void PlcEventsRequestAndAnswer()
        {
            bool compress;
            ushort maxCount;
            MeterParams[] meters;
            Assert.True(new PlcServer().DecodeReadConsumerEvent(new PlcClient().CommandReadConsumerEvent(false, 50, Meters()), out compress, out maxCount, out meters));
            AssertMeters(meters);

            ConsumerMeterEventBook book = new ConsumerMeterEventBook { MeterSerial = 77 };
            // The meter-specific code travels next to the common event code and is checked
            // separately.
            book.Event_array.Add(new ConsumerMeterEventRecord { eventDt = Start, eventCode = enum_Energy_Meter_Event_Code.CoverOpening, MeterSpecificEventCode = 9 });

            bool overflow;
            ConsumerMeterEventBook[] read;
            Assert.True(new PlcClient().DecodeReadConsumerEvent(new PlcServer().CommandReadConsumerEvent(true, false, new[] { book }), out overflow, out read));
            ConsumerMeterEventRecord e = Assert.Single(Assert.Single(read).Event_array);
            Assert.Equal(enum_Energy_Meter_Event_Code.CoverOpening, e.eventCode);
            Assert.Equal(Start, e.eventDt);
            Assert.Equal(9, e.MeterSpecificEventCode);
        }

        [Fact]
        public void PlcWorkJournalRequestAndAnswer()
        {
            bool compress;
            ushort maxCount;
            DateTime startDT, endDT;
            // The work journal request carries a count and a time window instead of a meter list.
            Assert.True(new PlcServer().DecodeReadWorkStore(new PlcClient().CommandReadWorkStore(false, 20, Start, End), out compress, out maxCount, out startDT, out endDT));
            Assert.Equal(20, maxCount);
            Assert.Equal(Start, startDT);
            Assert.Equal(End, endDT);

            M225JournalWork journal = new M225JournalWork { M225ID = 225 };
            // The Cyrillic string checks that non-ASCII text survives encoding. 2.5f is exact in
            // binary, so exact equality holds.
            journal.EventsList.Add(new M225JournalWorkItem
            {
                EvtDt = Start, EvtCode = EM225JournalWorkItemEventType.SetDateTime, EvtErrCode = EPLCIIErrorCode.M225ErrorOnRead,
                Parameter = 2.5f, StrParameter = "сегмент 3", Time1 = Start, Time2 = End
            });

            bool overflow;
            M225JournalWork read;
            Assert.True(new PlcClient().DecodeReadWorkStore(new PlcServer().CommandReadWorkStore(true, false, journal), out overflow, out read));
            Assert.Equal(225, read.M225ID);
            M225JournalWorkItem item = Assert.Single(read.EventsList);
            Assert.Equal(EM225JournalWorkItemEventType.SetDateTime, item.EvtCode);
            Assert.Equal(EPLCIIErrorCode.M225ErrorOnRead, item.EvtErrCode);
            Assert.Equal(2.5f, item.Parameter);
            Assert.Equal("сегмент 3", item.StrParameter);
            Assert.Equal(End, item.Time2);
        }

        [Fact]
        public void PlcTariffAndCommandStoresRequestAndAnswer()
        {
            bool compress;
            ushort maxCount;
            MeterParams[] meters;
            Assert.True(new PlcServer().DecodeReadTariffStore(new PlcClient().CommandReadTariffStore(false, 5, Meters()), out compress, out maxCount, out meters));
            AssertMeters(meters);

            ConsumerMeterTariffStore tariffStore = new ConsumerMeterTariffStore { MeterSerial = 77 };
            // Two different command subclasses in one store. The decoder must restore each
            // concrete type in its original order, as the IsType checks below require.
            ConsumerMeterTariffCommandSetIntervals intervals = Dated(new ConsumerMeterTariffCommandSetIntervals { TariffsMonths = ETariffMonths.May, TariffsDays = ETariffDaysOfWeek.Monday });
            intervals.TariffIntervalsList.Add(new TariffInterval { StartTime = new TimeSpan(7, 0, 0), EndTime = new TimeSpan(23, 0, 0), TariffNum = ETariffNum.T2 });
            tariffStore.CommandsStore.Add(intervals);
            ConsumerMeterTariffCommandSetHoliDays holidays = Dated(new ConsumerMeterTariffCommandSetHoliDays());
            holidays.HoliDaysList.Add(new TariffSpecialDay { Day = 9, Month = 5, Year = 2024 });
            tariffStore.CommandsStore.Add(holidays);

            bool overflow;
            ConsumerMeterTariffStore[] tariffsRead;
            Assert.True(new PlcClient().DecodeReadTariffStore(new PlcServer().CommandReadTariffStore(true, false, new[] { tariffStore }), out overflow, out tariffsRead));
            List<ConsumerMeterTariffCommand> commands = Assert.Single(tariffsRead).CommandsStore;
            Assert.Equal(2, commands.Count);
            TariffInterval interval = Assert.Single(Assert.IsType<ConsumerMeterTariffCommandSetIntervals>(commands[0]).TariffIntervalsList);
            Assert.Equal(new TimeSpan(7, 0, 0), interval.StartTime);
            Assert.Equal(new TimeSpan(23, 0, 0), interval.EndTime);
            Assert.Equal(ETariffNum.T2, interval.TariffNum);
            TariffSpecialDay holiday = Assert.Single(Assert.IsType<ConsumerMeterTariffCommandSetHoliDays>(commands[1]).HoliDaysList);
            // Comparing boxed values also compares their types, so Day and Month must decode as
            // byte and Year as ushort.
            Assert.Equal(new object[] { (byte)9, (byte)5, (ushort)2024 }, new object[] { holiday.Day, holiday.Month, holiday.Year });

            MeterCommandParams[] commandParams;
            // The command store request adds a list of command IDs to each meter.
            MeterCommandParams[] request = { new MeterCommandParams { MeterID = 77, StartDT = Start, EndDT = End, CommandIDList = new[] { 4, 5 } } };
            Assert.True(new PlcServer().DecodeReadCommandStore(new PlcClient().CommandReadCommandStore(false, 5, request), out compress, out maxCount, out commandParams));
            Assert.Equal(new[] { 4, 5 }, Assert.Single(commandParams).CommandIDList);

            ConsumerMeterDirectCommandsStore commandStore = new ConsumerMeterDirectCommandsStore { MeterSerial = 77 };
            // The outgoing and incoming byte arrays have different lengths, which checks that each
            // is sized on its own.
            commandStore.CommandsStore.Add(Dated(new ConsumerMeterDirectCommand { outData = new byte[] { 1, 2 }, inData = new byte[] { 3 }, ServerId = 4, Status = EConsumerMeterCommandStatus.DoneSucceed }));
            ConsumerMeterDirectCommandsStore[] commandsRead;
            Assert.True(new PlcClient().DecodeReadCommandStore(new PlcServer().CommandReadCommandStore(true, false, new[] { commandStore }), out overflow, out commandsRead));
            ConsumerMeterDirectCommand command = Assert.Single(Assert.Single(commandsRead).CommandsStore);
            Assert.Equal(77, commandsRead[0].MeterSerial);
            Assert.Equal(new byte[] { 1, 2 }, command.outData);
            Assert.Equal(new byte[] { 3 }, command.inData);
            Assert.Equal(EConsumerMeterCommandStatus.DoneSucceed, command.Status);
        }

        [Fact]
        public void PlcTopologyRequestAndAnswer()
        {
            // The topology request carries no parameters, so decoding it only reports success.
            Assert.True(new PlcServer().DecodeReadTopology(new PlcClient().CommandReadTopology()));

            // M225MetersTree is static state. It is cleared before and after so other tests never
            // see this meter.
            M225MetersTree.Clear();
            // The two trailing channel types are expected back in this order.
            M225MetersTree.SetMeterInfoBuffer(225, 0x1A2B, null, EPLCIIMeterType.M20X, 0, null, EPlcMeterStatus.MeterOffline, 1500, null,
                enum_Energy_Meter_ChannelType.ActiveAggImport, enum_Energy_Meter_ChannelType.ActiveAggExport);
            M225MetersTree.PurgeBuffer(225);

            byte[] topology;
            // The server wraps the collected XML and the client unwraps it into bytes that
            // ParseXml reads from offset 0.
            Assert.True(new PlcClient().DecodeReadTopology(new PlcServer().CommandReadTopology(M225MetersTree.CollectXml()), out topology));
            List<PlcTreeM225> devices;
            DateTime? treeDt;
            Assert.True(M225MetersTree.ParseXml(topology, 0, topology.Length, out devices, out treeDt));
            PlcTreeM225Meter meter = Assert.Single(Assert.Single(devices).MetersList);
            Assert.Equal(225, devices[0].Id);
            Assert.Equal(0x1A2B, meter.Serial);
            Assert.Equal(EPlcMeterStatus.MeterOffline, meter.Status);
            Assert.Equal(new List<enum_Energy_Meter_ChannelType> { enum_Energy_Meter_ChannelType.ActiveAggImport, enum_Energy_Meter_ChannelType.ActiveAggExport }, meter.Channels);
            M225MetersTree.Clear();
        }

        [Fact]
        public void PlcTopologyHexWithDigitsOnlyIsReadAsHex()
        {
            M225MetersTree.Clear();
            // Serial 0x10 and parent 0x20 are hex values made only of decimal digits. Reading them
            // as decimal would give 10 and 20 instead of 16 and 32.
            M225MetersTree.SetMeterInfoBuffer(225, 0x10, null, EPLCIIMeterType.M20X, 0x20, null, EPlcMeterStatus.MeterOffline, 1500, null);
            M225MetersTree.PurgeBuffer(225);
            byte[] topology = M225MetersTree.CollectXml();
            List<PlcTreeM225> devices;
            DateTime? treeDt;
            Assert.True(M225MetersTree.ParseXml(topology, 0, topology.Length, out devices, out treeDt));
            PlcTreeM225Meter meter = Assert.Single(Assert.Single(devices).MetersList);
            Assert.Equal(new[] { 0x10, 0x20 }, new[] { meter.Serial, meter.ParentId });
            M225MetersTree.Clear();
        }

        [Fact]
        public void PlcAnswerWithAnotherCodeIsRejected()
        {
            ConsumerMeterCurrentState[] states;
            byte[] drumsAnswer = new PlcServer().CommandReadDrums(false, false, new ConsumerMeterDrumsContainer[0]);
            // A drums answer fed to the state decoder must return false instead of being
            // misparsed.
            Assert.False(new PlcClient().DecodeReadMeterState(drumsAnswer, out states));
        }

        #endregion

        #region Energy (TK16LEnergy) protocol

        [Fact]
        public void EnergyProfileRequestAndAnswer()
        {
            string serial;
            DateTime? startDT, endDT;
            ushort mask;
            // The serial is a string with a leading zero, and comparing it as a string shows the
            // zero is kept.
            Assert.True(new EnergyServer().DecodeReadProfile30Minute(new EnergyClient().CommandReadProfile30Minute("0123", Start, End, 0x3), out serial, out startDT, out endDT, out mask));
            Assert.Equal("0123", serial);
            Assert.Equal(Start, startDT);
            Assert.Equal(End, endDT);
            Assert.Equal(0x3, mask);

            // CountValues matches the two flags and two values added below. The second pair checks
            // a zero value that carries a non-OK flag.
            ProfileChannelValues channel = new ProfileChannelValues { ChannelType = enum_Energy_Meter_ChannelType.ActiveAggImport, ValueType = enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double, CountValues = 2 };
            channel.ValuesFlags.Add(Energy_Meter_Profile_Channel.ProfileFlags.OK);
            channel.ValuesFlags.Add(Energy_Meter_Profile_Channel.ProfileFlags.NoDataInMeter);
            channel.ValuesDouble.Add(1.25);
            channel.ValuesDouble.Add(0);
            byte[] answer = new EnergyServer().ComandReadProfile30Minute(ResultCode.OK, "0123", ResultCode.OK, End, Start, End, new List<ProfileChannelValues> { channel }, null);

            ResultCode cmndCode, resultCode;
            DateTime? refreshDT;
            List<ProfileChannelValues> channels;
            Assert.True(new EnergyClient().DecodeReadProfile30Minute(answer, out cmndCode, out serial, out resultCode, out refreshDT, out startDT, out endDT, out channels));
            Assert.Equal(ResultCode.OK, resultCode);
            Assert.Equal(End, refreshDT);
            ProfileChannelValues c = Assert.Single(channels);
            Assert.Equal(new List<double> { 1.25, 0 }, c.ValuesDouble);
            Assert.Equal(Energy_Meter_Profile_Channel.ProfileFlags.NoDataInMeter, c.ValuesFlags[1]);
        }

        [Fact]
        public void EnergyDrumsRequestAndAnswer()
        {
            string serial;
            DateTime? startDT, endDT;
            enum_Energy_Meter_Drum_Type drumType;
            ushort mask;
            Assert.True(new EnergyServer().DecodeReadDrums(new EnergyClient().CommandReadDrums("0123", Start, End, enum_Energy_Meter_Drum_Type.DayDrum, 0x1), out serial, out startDT, out endDT, out drumType, out mask));
            Assert.Equal(enum_Energy_Meter_Drum_Type.DayDrum, drumType);

            Energy_Meter_Drums_Container drums = new Energy_Meter_Drums_Container { DrumType = enum_Energy_Meter_Drum_Type.DayDrum };
            Energy_Meter_Drum drum = new Energy_Meter_Drum { Date_Check = Start };
            drum.DataByChannels.Add(new Energy_Meter_Drum_Channel { Drum_ChannelType = enum_Energy_Meter_ChannelType.ActiveAggImport, Drum_value = 100.5, Interval_Consumption = 2 });
            drums.Drums_Array.Add(drum);
            // A second slice with no channels, dated End. It widens the container's period to
            // Start..End.
            Energy_Meter_Drum later = new Energy_Meter_Drum { Date_Check = End };
            drums.Drums_Array.Add(later);
            byte[] answer = new EnergyServer().ComandReadDrums(ResultCode.OK, "0123", ResultCode.OK, End, enum_Energy_Meter_Drum_Type.DayDrum, drums, true, null);

            ResultCode cmndCode, resultCode;
            DateTime? refreshDT;
            Energy_Meter_Drums_Container read;
            bool supportConsumption;
            Assert.True(new EnergyClient().DecodeReadDrums(answer, out cmndCode, out serial, out resultCode, out refreshDT, out read, out supportConsumption));
            Assert.Equal(2, read.Drums_Array.Count);
            Assert.Equal(100.5, read.Drums_Array[0].DataByChannels[0].Drum_value);
            Assert.Equal(2, read.Drums_Array[0].DataByChannels[0].Interval_Consumption);
            // The container's period is taken from the slices it holds.
            Assert.Equal(Start, read.Date_Start);
            Assert.Equal(End, read.Date_End);
        }

        [Fact]
        public void EnergyEventsAndSessionJournalRequestAndAnswer()
        {
            string serial;
            DateTime? startDT, endDT;
            ushort maxEvents;
            Assert.True(new EnergyServer().DecodeReadEvents(new EnergyClient().CommandReadEvents("0123", Start, End, 100), out serial, out startDT, out endDT, out maxEvents));
            Assert.Equal(100, maxEvents);

            Energy_Meter_Profile_Events_State events = new Energy_Meter_Profile_Events_State();
            events.Event_array.Add(new Event_struct { event_datetime = Start, Event_code = enum_Energy_Meter_Event_Code.PowerFail, MeterSpecificEventCode = 7 });
            byte[] answer = new EnergyServer().ComandReadEvents(ResultCode.OK, "0123", ResultCode.OK, End, false, events, null);

            ResultCode cmndCode, resultCode;
            DateTime? refreshDT;
            bool isNotFull;
            Energy_Meter_Profile_Events_State read;
            Assert.True(new EnergyClient().DecodeReadEvents(answer, out cmndCode, out serial, out resultCode, out refreshDT, out isNotFull, out read));
            Event_struct e = Assert.Single(read.Event_array);
            Assert.Equal(enum_Energy_Meter_Event_Code.PowerFail, e.Event_code);
            Assert.Equal(Start, e.event_datetime);

            // The meter session journal (chr 6) is filled by the poll procedure's log book.
            EnergyServerEventLogBook journal = new EnergyServerEventLogBook();
            // The exception's message becomes the record's string parameter and End becomes its
            // second time, both checked below.
            journal.GetDayDrumsEventRecord(new InvalidOperationException("нет ответа"), Start, End);
            // The second record is a configuration error whose subcode is checked below.
            journal.AddErrorConfigEventRecord(enum_StandartError.ConfigErrorSerial, "12345");
            ushort maxBlocks;
            Assert.True(new EnergyServer().DecodeReadLinkStateHistory(new EnergyClient().CommandReadLinkStateHistory("0123", Start, End, 10), out serial, out startDT, out endDT, out maxBlocks));
            // The answer is built straight from the journal, and both records are expected back in
            // order.
            answer = new EnergyServer().CommandReadLinkStateHistory(ResultCode.OK, "0123", ResultCode.OK, false, journal, null);
            EnergyServerEventLogBook journalRead;
            Assert.True(new EnergyClient().DecodeReadLinkStateHistory(answer, out cmndCode, out serial, out resultCode, out isNotFull, out journalRead));
            Assert.Equal(2, journalRead.Count);
            Assert.Equal(enum_MeterSessionEventCodes.GetDayDrums, journalRead[0].evt_code);
            Assert.Equal("нет ответа", journalRead[0].strParameter);
            Assert.Equal(End, journalRead[0].time2);
            Assert.Equal(enum_StandartError.ConfigErrorSerial, journalRead[1].evt_subcode);
        }

        [Fact]
        public void EnergyStoresRequestAndAnswer()
        {
            bool compress;
            ushort maxCount;
            MeterParams[] meters;
            // The Energy protocol reuses the PLC MeterParams request form for its store reads.
            Assert.True(new EnergyServer().DecodeReadTariffStore(new EnergyClient().CommandReadTariffStore(true, 7, Meters()), out compress, out maxCount, out meters));
            Assert.True(compress);
            AssertMeters(meters);

            ConsumerMeterTariffStore store = new ConsumerMeterTariffStore { MeterSerial = 77 };
            store.CommandsStore.Add(Dated(new ConsumerMeterTariffCommandSetTariffsCount { TariffsCount = 3 }));
            bool overflow;
            ConsumerMeterTariffStore[] read;
            Assert.True(new EnergyClient().DecodeReadTariffStore(new EnergyServer().CommandReadTariffStore(true, false, new[] { store }), out overflow, out read));
            Assert.Equal(3, Assert.IsType<ConsumerMeterTariffCommandSetTariffsCount>(Assert.Single(Assert.Single(read).CommandsStore)).TariffsCount);

            ConsumerPowerManagementStore power = new ConsumerPowerManagementStore { MeterSerial = 77 };
            power.CommandsStore.Add(Dated(new ConsumerPowerManagementCommandSetPowerLimit { PowerLimit = 1500 }));
            ConsumerPowerManagementStore powerRead;
            // Power and direct commands only go from client to server, as add requests.
            Assert.True(new EnergyServer().DecodeAddPowerCommands(new EnergyClient().CommandAddPowerCommands(power), out powerRead));
            Assert.Equal(1500, Assert.IsType<ConsumerPowerManagementCommandSetPowerLimit>(Assert.Single(powerRead.CommandsStore)).PowerLimit);

            ConsumerMeterDirectCommandsStore direct = new ConsumerMeterDirectCommandsStore { MeterSerial = 77 };
            direct.CommandsStore.Add(Dated(new ConsumerMeterDirectCommand { outData = new byte[] { 0x27 } }));
            ConsumerMeterDirectCommandsStore directRead;
            Assert.True(new EnergyServer().DecodeAddMeterDirectCommands(new EnergyClient().CommandAddMeterDirectCommands(direct), out directRead));
            Assert.Equal(new byte[] { 0x27 }, Assert.Single(directRead.CommandsStore).outData);
            CommandResult result;
            // The reply to an add carries only a CommandResult.
            Assert.True(new EnergyClient().DecodeAddMeterDirectCommands(new EnergyServer().CommandAddMeterDirectCommands(CommandResult.OK), out result));
            Assert.Equal(CommandResult.OK, result);
        }

        [Fact]
        public void EnergyCompressedXmlSyncCarriesTheDescription()
        {
            ENERGY_STRUCTURE energy = new ENERGY_STRUCTURE { SERVER_NAME = "srv" };
            energy.TARIFF_LIST = Tariffs();
            // The writer is disposed before ToArray so its buffered output has been flushed into
            // the stream.
            MemoryStream xml = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(xml))
                energy.CollectToXml(writer);
            byte[] xmlBytes = xml.ToArray();

            byte[] request = new EnergyClient().CommandSyncXmlDesc(xmlBytes);
            // The XML travels compressed: the request is shorter than a copy of it would be.
            Assert.True(request.Length < xmlBytes.Length);
            byte[] received;
            Assert.True(new EnergyServer().DecodeSyncXmlDesc(request, out received));
            // The decompressed bytes must match the original XML exactly.
            Assert.Equal(xmlBytes, received);

            ResultCode cmndCode, resultCode;
            // The two result codes differ, which shows the client reports the second one as
            // resultCode.
            Assert.True(new EnergyClient().DecodeSyncXmlDesc(new EnergyServer().CommandSyncXmlDesc(ResultCode.OK, ResultCode.DataBaseError), out cmndCode, out resultCode));
            Assert.Equal(ResultCode.DataBaseError, resultCode);
        }

        #endregion
    }
}
