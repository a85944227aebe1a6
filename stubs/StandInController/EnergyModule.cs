// Part of the stand-in for a TK-16L controller (see Program.cs): the Energy module (0x0C0A).
// Its configuration is the XML description modules/3082.xml: the hash request answers
// Base64(MD5) of it, a compressed-XML upload replaces it. The reads (profiles, registers, event
// and session journals, power/tariff/command stores) are answered from the data file
// (StandInData.EnergyMeters and the Energy*Stores); the power and direct meter commands are added
// to the stores there. All through the project's own Quarerio.Protocols.TK16LEnergy.ServerCommand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Protocols.TK16L;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Public;
using ResultCode = Quarerio.Protocols.TK16LEnergy.ResultCode;
using ServerCommand = Quarerio.Protocols.TK16LEnergy.ServerCommand;
using MeterParams = Quarerio.Energy.PLC.DM.Protocol.MeterParams;

namespace StandInController
{
    public class EnergyModule : IStandInModule
    {
        public const ushort Type = 0x0C0A;

        private readonly State _state;
        private readonly ServerCommand _serverCommand = new ServerCommand();

        public EnergyModule(State state)
        {
            _state = state;
        }

        public ushort ModuleType
        {
            get { return Type; }
        }

        private string DescriptionPath
        {
            get { return _state.PathOf(Path.Combine("modules", Type + ".xml")); }
        }

        /// <summary>
        /// The binary init blocks of protocol versions below 303 are not taken: the stand-in
        /// announces a later version, so the client sends its XML.
        /// </summary>
        public SynchronizeDescriptionBlockResult2[] SynchronizeDescription(SynchronizeDescriptionBlock2[] blocks, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.ModuleUnknownCommand;
            return null;
        }

        public byte[] DeviceTransaction(byte[] deviceID, byte[] command, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.OK;
            if (command == null || command.Length < 2)
            {
                errorCode = ErrorCode.ModuleCommandDecodeError;
                return null;
            }
            // the Energy requests start with their code, low byte first
            AccountCommand code = (AccountCommand)(command[0] | (command[1] << 8));
            lock (_serverCommand)
            {
                byte[] answer = Answer(code, command);
                if (answer == null)
                    errorCode = ErrorCode.ModuleCommandDecodeError;
                return answer;
            }
        }

        private byte[] Answer(AccountCommand code, byte[] command)
        {
            ServerCommand sc = _serverCommand;
            switch (code)
            {
                case AccountCommand.GetXmlDescHash:
                    {
                        if (!sc.DecodeGetXmlDescHash(command))
                            return null;
                        string hash = string.Empty;
                        if (File.Exists(DescriptionPath))
                            using (MD5 md5 = MD5.Create())
                                hash = Convert.ToBase64String(md5.ComputeHash(File.ReadAllBytes(DescriptionPath)));
                        return sc.CommandGetXmlDescHash(ResultCode.OK, ResultCode.OK, hash);
                    }
                case AccountCommand.SyncCompressXmlData:
                    {
                        byte[] xml;
                        if (!sc.DecodeSyncXmlDesc(command, out xml) || xml == null)
                            return sc.CommandSyncXmlDesc(ResultCode.OK, ResultCode.EncorrectFormatCommand);
                        Directory.CreateDirectory(Path.GetDirectoryName(DescriptionPath));
                        File.WriteAllBytes(DescriptionPath, xml);
                        return sc.CommandSyncXmlDesc(ResultCode.OK, ResultCode.OK);
                    }
                case AccountCommand.ReadProfile30Minute:
                    {
                        string serial;
                        DateTime? startDT;
                        DateTime? endDT;
                        ushort channelMask;
                        if (!sc.DecodeReadProfile30Minute(command, out serial, out startDT, out endDT, out channelMask))
                            return null;
                        EnergyMeterData meter = StandInData.Load(_state).FindEnergyMeter(serial);
                        if (meter == null)
                            return sc.ComandReadProfile30Minute(ResultCode.OK, serial, ResultCode.NotExistActiveMeter, null, null, null, null, null);
                        List<ProfileChannelValues> channels = ProfileSlice(meter, 1800, ref startDT, ref endDT);
                        return sc.ComandReadProfile30Minute(ResultCode.OK, serial, ResultCode.OK, DateTime.Now, startDT, endDT, channels, null);
                    }
                case AccountCommand.ReadProfile:
                    {
                        string serial;
                        ushort period;
                        DateTime? startDT;
                        DateTime? endDT;
                        ushort channelMask;
                        if (!sc.DecodeReadProfile(command, out serial, out period, out startDT, out endDT, out channelMask))
                            return null;
                        EnergyMeterData meter = StandInData.Load(_state).FindEnergyMeter(serial);
                        if (meter == null)
                            return sc.ComandReadProfile(ResultCode.OK, serial, period, ResultCode.NotExistActiveMeter, null, null, null, null, null);
                        List<ProfileChannelValues> channels = ProfileSlice(meter, period, ref startDT, ref endDT);
                        return sc.ComandReadProfile(ResultCode.OK, serial, period, ResultCode.OK, DateTime.Now, startDT, endDT, channels, null);
                    }
                case AccountCommand.ReadDrums:
                    {
                        string serial;
                        DateTime? startDT;
                        DateTime? endDT;
                        enum_Energy_Meter_Drum_Type drumType;
                        ushort channelMask;
                        if (!sc.DecodeReadDrums(command, out serial, out startDT, out endDT, out drumType, out channelMask))
                            return null;
                        EnergyMeterData meter = StandInData.Load(_state).FindEnergyMeter(serial);
                        if (meter == null)
                            return sc.ComandReadDrums(ResultCode.OK, serial, ResultCode.NotExistActiveMeter, null, drumType, null, false, null);
                        Energy_Meter_Drums_Container drums = new Energy_Meter_Drums_Container
                        {
                            Date_Start = startDT ?? DateTime.MinValue,
                            Date_End = endDT ?? DateTime.MaxValue,
                            DrumType = drumType
                        };
                        drums.Drums_Array = meter.Drums.Where(d => d.DrumType == drumType).SelectMany(d => d.Drums_Array)
                            .Where(d => d.Date_Check >= drums.Date_Start && d.Date_Check <= drums.Date_End).OrderBy(d => d.Date_Check).ToList();
                        bool supportConsumption = drums.Drums_Array.Any(d => d.DataByChannels.Any(c => c.Interval_Consumption != 0));
                        return sc.ComandReadDrums(ResultCode.OK, serial, ResultCode.OK, DateTime.Now, drumType, drums, supportConsumption, null);
                    }
                case AccountCommand.ReadEvents:
                    {
                        string serial;
                        DateTime? startDT;
                        DateTime? endDT;
                        ushort maxEvents;
                        if (!sc.DecodeReadEvents(command, out serial, out startDT, out endDT, out maxEvents))
                            return null;
                        EnergyMeterData meter = StandInData.Load(_state).FindEnergyMeter(serial);
                        if (meter == null)
                            return sc.ComandReadEvents(ResultCode.OK, serial, ResultCode.NotExistActiveMeter, null, false, null, null);
                        Energy_Meter_Profile_Events_State events = new Energy_Meter_Profile_Events_State
                        {
                            date_start = startDT ?? DateTime.MinValue,
                            date_end = endDT ?? DateTime.MaxValue,
                            MeterType = meter.Events.MeterType
                        };
                        events.Event_array = meter.Events.Event_array
                            .Where(e => e.event_datetime >= events.date_start && e.event_datetime <= events.date_end).OrderBy(e => e.event_datetime).ToList();
                        bool isNotFull = maxEvents > 0 && events.Event_array.Count > maxEvents;
                        if (isNotFull)
                            events.Event_array.RemoveRange(maxEvents, events.Event_array.Count - maxEvents);
                        return sc.ComandReadEvents(ResultCode.OK, serial, ResultCode.OK, DateTime.Now, isNotFull, events, null);
                    }
                case AccountCommand.ReadJournal:
                    {
                        string serial;
                        DateTime? startDT;
                        DateTime? endDT;
                        ushort maxBlocks;
                        if (!sc.DecodeReadLinkStateHistory(command, out serial, out startDT, out endDT, out maxBlocks))
                            return null;
                        EnergyMeterData meter = StandInData.Load(_state).FindEnergyMeter(serial);
                        if (meter == null)
                            return sc.CommandReadLinkStateHistory(ResultCode.OK, serial, ResultCode.NotExistActiveMeter, false, null, null);
                        EnergyServerEventLogBook journal = new EnergyServerEventLogBook();
                        journal.AddRange(meter.Sessions.Where(e => (!startDT.HasValue || e.evt_dt >= startDT.Value) && (!endDT.HasValue || e.evt_dt <= endDT.Value))
                            .OrderBy(e => e.evt_dt));
                        bool isNotFull = maxBlocks > 0 && journal.Count > maxBlocks;
                        if (isNotFull)
                            journal.RemoveRange(maxBlocks, journal.Count - maxBlocks);
                        return sc.CommandReadLinkStateHistory(ResultCode.OK, serial, ResultCode.OK, isNotFull, journal, null);
                    }
                case AccountCommand.ReadConsumerPower:
                    {
                        bool compress;
                        ushort maxCount;
                        MeterCommandParams[] meters;
                        if (!sc.DecodeReadConsumerPower(command, out compress, out maxCount, out meters))
                            return null;
                        bool overflow;
                        ConsumerPowerManagementStore[] stores = CommandStores.ReadPower(StandInData.Load(_state).EnergyPowerStores, meters, maxCount, out overflow);
                        return sc.CommandReadConsumerPower(compress, overflow, stores);
                    }
                case AccountCommand.ReadTariffStore:
                    {
                        bool compress;
                        ushort maxCount;
                        MeterParams[] meters;
                        if (!sc.DecodeReadTariffStore(command, out compress, out maxCount, out meters))
                            return null;
                        bool overflow;
                        ConsumerMeterTariffStore[] stores = CommandStores.ReadTariff(StandInData.Load(_state).EnergyTariffStores, meters, maxCount, out overflow);
                        return sc.CommandReadTariffStore(compress, overflow, stores);
                    }
                case AccountCommand.ReadDirectCommandStore:
                    {
                        bool compress;
                        ushort maxCount;
                        MeterCommandParams[] meters;
                        if (!sc.DecodeCommandReadMeterDirectCommandsStore(command, out compress, out maxCount, out meters))
                            return null;
                        bool overflow;
                        ConsumerMeterDirectCommandsStore[] stores = CommandStores.ReadDirect(StandInData.Load(_state).EnergyCommandStores, meters, maxCount, out overflow);
                        return sc.CommandReadMeterDirectCommandsStore(compress, overflow, stores);
                    }
                case AccountCommand.AddPowerCommands:
                    {
                        ConsumerPowerManagementStore commands;
                        if (!sc.DecodeAddPowerCommands(command, out commands) || commands == null)
                            return sc.CommandAddPowerCommands(CommandResult.Fail);
                        StandInData data = StandInData.Load(_state);
                        CommandStores.AddPower(data.EnergyPowerStores, commands);
                        data.Save(_state);
                        return sc.CommandAddPowerCommands(CommandResult.OK);
                    }
                case AccountCommand.AddMeterDirectCommands:
                    {
                        ConsumerMeterDirectCommandsStore commands;
                        if (!sc.DecodeAddMeterDirectCommands(command, out commands) || commands == null)
                            return sc.CommandAddMeterDirectCommands(CommandResult.Fail);
                        StandInData data = StandInData.Load(_state);
                        CommandStores.AddDirect(data.EnergyCommandStores, commands);
                        data.Save(_state);
                        return sc.CommandAddMeterDirectCommands(CommandResult.OK);
                    }
                case AccountCommand.PollMeterNow:
                    {
                        string serial;
                        byte[] pollData;
                        if (!sc.DecodeCommandPollMeterNow(command, out serial, out pollData))
                            return sc.CommandPollMeterNow(CommandResult.Fail);
                        // a meter the stand-in holds data for is polled at once: nothing to wait for
                        bool exists = StandInData.Load(_state).FindEnergyMeter(serial) != null;
                        return sc.CommandPollMeterNow(exists ? CommandResult.OK : CommandResult.MetetNotExist);
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// The values of the meter's profile of the given period that fall between startDT and
        /// endDT; the two are set to the time of the first value and the end of the last one.
        /// </summary>
        private static List<ProfileChannelValues> ProfileSlice(EnergyMeterData meter, ushort period, ref DateTime? startDT, ref DateTime? endDT)
        {
            List<ProfileChannelValues> result = new List<ProfileChannelValues>();
            ProfileData profile = meter.Profiles.FirstOrDefault(p => p.Period == period);
            if (profile == null || period == 0)
                return result;
            int count = profile.Channels.Count == 0 ? 0 : profile.Channels.Max(c => (int)c.CountValues);
            int first = 0;
            int last = count - 1;
            if (startDT.HasValue)
                first = Math.Max(0, (int)Math.Ceiling((startDT.Value - profile.Start).TotalSeconds / period));
            if (endDT.HasValue)
                last = Math.Min(last, (int)Math.Floor((endDT.Value - profile.Start).TotalSeconds / period));
            int take = Math.Max(0, last - first + 1);
            startDT = profile.Start.AddSeconds((double)first * period);
            endDT = profile.Start.AddSeconds((double)(first + take) * period);
            DateTime from = startDT.Value;
            DateTime to = endDT.Value;
            foreach (ProfileChannelValues channel in profile.Channels)
            {
                result.Add(new ProfileChannelValues
                {
                    ChannelType = channel.ChannelType,
                    ValueType = channel.ValueType,
                    CountValues = (ushort)take,
                    ValuesFlags = Slice(channel.ValuesFlags, first, take),
                    ValuesFloat = Slice(channel.ValuesFloat, first, take),
                    ValuesDouble = Slice(channel.ValuesDouble, first, take),
                    ValuesInt64 = Slice(channel.ValuesInt64, first, take),
                    AddValues = channel.AddValues.Where(a => a.DateTime >= from && a.DateTime < to).ToList()
                });
            }
            return result;
        }

        private static List<T> Slice<T>(List<T> values, int first, int take)
        {
            if (values == null || values.Count == 0)
                return new List<T>();
            List<T> result = values.Skip(first).Take(take).ToList();
            // a channel keeps as many values as the others: missing ones are the default value
            while (result.Count < take)
                result.Add(default(T));
            return result;
        }
    }
}
