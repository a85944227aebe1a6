// Part of the stand-in for a TK-16L controller (see Program.cs): the PLC module (0x0C14).
// Its configuration is the XML description modules/3092.xml: the description sync's init block
// (compressed XML with its CRC) replaces it, the config hash is compared with its MD5. The reads
// (meter state, consumer power, registers, tariff store, work store, profile store, events,
// command store) are answered from the data file (StandInData.Plc), the topology from the file
// plc-topology.xml; the power and direct meter commands are added to the stores in the data file.
// All through the project's own Quarerio.Energy.PLC.DM.Protocol.ServerCommand.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.PlcMeter.Commands;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using ServerCommand = Quarerio.Energy.PLC.DM.Protocol.ServerCommand;

namespace StandInController
{
    public class PLCModule : IStandInModule
    {
        public const ushort Type = 0x0C14;
        public const string TopologyFileName = "plc-topology.xml";

        private readonly State _state;
        private readonly ServerCommand _serverCommand = new ServerCommand();

        public PLCModule(State state)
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

        public SynchronizeDescriptionBlockResult2[] SynchronizeDescription(SynchronizeDescriptionBlock2[] blocks, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.OK;
            List<SynchronizeDescriptionBlockResult2> results = new List<SynchronizeDescriptionBlockResult2>();
            lock (_serverCommand)
            {
                foreach (SynchronizeDescriptionBlock2 block in blocks ?? new SynchronizeDescriptionBlock2[0])
                {
                    byte[] xml;
                    bool decoded = _serverCommand.DecodeInit(block.InitializeData, out xml) && xml != null;
                    if (decoded)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(DescriptionPath));
                        File.WriteAllBytes(DescriptionPath, xml);
                    }
                    results.Add(new SynchronizeDescriptionBlockResult2
                    {
                        ModuleType = Type,
                        DeviceID = block.DeviceID,
                        Operation = SychronizeDescriptionOperation2.Initialization,
                        KernelResult = ErrorCode.OK,
                        ModuleResult = decoded ? ErrorCode.OK : ErrorCode.ModuleCommandDecodeError,
                        AdditionalData = _serverCommand.CommandInit(decoded ? InitResult.OK : InitResult.Fail)
                    });
                }
            }
            return results.ToArray();
        }

        public byte[] DeviceTransaction(byte[] deviceID, byte[] command, out ErrorCode errorCode)
        {
            errorCode = ErrorCode.OK;
            lock (_serverCommand)
            {
                CommandClient code;
                byte[] answer = null;
                if (_serverCommand.DecodeCommand(command, out code))
                    answer = Answer(code, deviceID, command);
                if (answer == null)
                    errorCode = ErrorCode.ModuleCommandDecodeError;
                return answer;
            }
        }

        private byte[] Answer(CommandClient code, byte[] deviceID, byte[] command)
        {
            ServerCommand sc = _serverCommand;
            bool compress;
            ushort maxCount;
            bool overflow;
            switch (code)
            {
                case CommandClient.ReadMeterState:
                    {
                        MeterParams[] meters;
                        if (!sc.DecodeReadMeterState(command, out compress, out meters))
                            return null;
                        PlcData plc = StandInData.Load(_state).Plc;
                        ConsumerMeterCurrentState[] states = meters.Select(m => plc.MeterStates.FirstOrDefault(s => s.MeterSerial == m.MeterID))
                            .Where(s => s != null).ToArray();
                        // the state's lists go with a count that a missing list would lack
                        foreach (ConsumerMeterCurrentState state in states)
                        {
                            state.CurrTariffsValues = state.CurrTariffsValues ?? new PlcMeterValue[0];
                            state.QualityParams = state.QualityParams ?? new InstantaneousParameter[0];
                        }
                        return sc.CommandReadMeterState(compress, states);
                    }
                case CommandClient.ReadConsumerPower:
                    {
                        MeterCommandParams[] meters;
                        if (!sc.DecodeReadConsumerPower(command, out compress, out maxCount, out meters))
                            return null;
                        ConsumerPowerManagementStore[] stores = CommandStores.ReadPower(StandInData.Load(_state).Plc.PowerStores, meters, maxCount, out overflow);
                        return sc.CommandReadConsumerPower(compress, overflow, stores);
                    }
                case CommandClient.AddCommands:
                    {
                        ConsumerPowerManagementStore commands;
                        if (!sc.DecodeAddCommands(command, out commands) || commands == null)
                            return sc.CommandAddCommands(CommandResult.Fail);
                        StandInData data = StandInData.Load(_state);
                        CommandStores.AddPower(data.Plc.PowerStores, commands);
                        data.Save(_state);
                        return sc.CommandAddCommands(CommandResult.OK);
                    }
                case CommandClient.ReadDrums:
                case CommandClient.ReadAllDrums:
                    {
                        MeterParams[] meters;
                        bool decoded = code == CommandClient.ReadDrums
                            ? sc.DecodeReadDrums(command, out compress, out maxCount, out meters)
                            : sc.DecodeReadAllDrums(command, out compress, out maxCount, out meters);
                        if (!decoded)
                            return null;
                        PlcData plc = StandInData.Load(_state).Plc;
                        ConsumerMeterDrumsContainer[] drums = meters.Select(m => new ConsumerMeterDrumsContainer
                        {
                            MeterSerial = m.MeterID,
                            DrumsArray = plc.Drums.Where(d => d.MeterSerial == m.MeterID).SelectMany(d => d.DrumsArray)
                                .Where(d => d.DateCheck >= m.StartDT && d.DateCheck <= m.EndDT).OrderBy(d => d.DateCheck).ToList()
                        }).ToArray();
                        CommandStores.Limit(drums.Select(d => d.DrumsArray).ToList(), maxCount, out overflow);
                        return code == CommandClient.ReadDrums
                            ? sc.CommandReadDrums(compress, overflow, drums)
                            : sc.CommandReadAllDrums(compress, overflow, drums);
                    }
                case CommandClient.ReadTariffStore:
                    {
                        MeterParams[] meters;
                        if (!sc.DecodeReadTariffStore(command, out compress, out maxCount, out meters))
                            return null;
                        ConsumerMeterTariffStore[] stores = CommandStores.ReadTariff(StandInData.Load(_state).Plc.TariffStores, meters, maxCount, out overflow);
                        return sc.CommandReadTariffStore(compress, overflow, stores);
                    }
                case CommandClient.CheckConfigHash:
                    {
                        byte[] hash;
                        if (!sc.DecodeCheckConfigHash(command, out hash))
                            return null;
                        bool equal = false;
                        if (File.Exists(DescriptionPath))
                            using (MD5 md5 = MD5.Create())
                                equal = hash != null && md5.ComputeHash(File.ReadAllBytes(DescriptionPath)).SequenceEqual(hash);
                        return sc.CommandCheckConfigHash(equal);
                    }
                case CommandClient.ReadWorkStore:
                    {
                        DateTime startDT;
                        DateTime endDT;
                        if (!sc.DecodeReadWorkStore(command, out compress, out maxCount, out startDT, out endDT))
                            return null;
                        int id;
                        int.TryParse(DeviceName(deviceID), NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
                        M225JournalWork journal = new M225JournalWork { M225ID = id };
                        journal.EventsList = StandInData.Load(_state).Plc.WorkStores.Where(w => w.M225ID == id).SelectMany(w => w.EventsList)
                            .Where(e => e.EvtDt >= startDT && e.EvtDt <= endDT).OrderBy(e => e.EvtDt).ToList();
                        CommandStores.Limit(new List<List<M225JournalWorkItem>> { journal.EventsList }, maxCount, out overflow);
                        return sc.CommandReadWorkStore(compress, overflow, journal);
                    }
                case CommandClient.ReadTopology:
                    {
                        if (!sc.DecodeReadTopology(command))
                            return null;
                        string path = _state.PathOf(TopologyFileName);
                        return sc.CommandReadTopology(File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
                    }
                case CommandClient.ReadProfileStore:
                    {
                        MeterProfileStoreParams[] meters;
                        if (!sc.DecodeReadProfileStore(command, out compress, out meters))
                            return null;
                        PlcData plc = StandInData.Load(_state).Plc;
                        ConsumerMeterProfile[] profiles = meters.Select(m =>
                        {
                            ConsumerMeterProfile stored = plc.Profiles.FirstOrDefault(p => p.MeterSerial == m.MeterID);
                            return new ConsumerMeterProfile
                            {
                                MeterSerial = m.MeterID,
                                PeriodIntegration_s = stored != null ? stored.PeriodIntegration_s : 0,
                                ArrayDayValues = stored == null ? new List<ConsumerMeterProfileDay>()
                                    : stored.ArrayDayValues.Where(d => d.ProfileDay >= m.StartDT.Date && d.ProfileDay <= m.EndDT).OrderBy(d => d.ProfileDay).ToList()
                            };
                        }).ToArray();
                        return sc.CommandReadProfileStore(compress, profiles);
                    }
                case CommandClient.ReadConsumerEvent:
                    {
                        MeterParams[] meters;
                        if (!sc.DecodeReadConsumerEvent(command, out compress, out maxCount, out meters))
                            return null;
                        PlcData plc = StandInData.Load(_state).Plc;
                        ConsumerMeterEventBook[] books = meters.Select(m => new ConsumerMeterEventBook
                        {
                            MeterSerial = m.MeterID,
                            Event_array = plc.Events.Where(b => b.MeterSerial == m.MeterID).SelectMany(b => b.Event_array)
                                .Where(e => e.eventDt >= m.StartDT && e.eventDt <= m.EndDT).OrderBy(e => e.eventDt).ToList()
                        }).ToArray();
                        CommandStores.Limit(books.Select(b => b.Event_array).ToList(), maxCount, out overflow);
                        return sc.CommandReadConsumerEvent(compress, overflow, books);
                    }
                case CommandClient.ReadCommandStore:
                    {
                        MeterCommandParams[] meters;
                        if (!sc.DecodeReadCommandStore(command, out compress, out maxCount, out meters))
                            return null;
                        ConsumerMeterDirectCommandsStore[] stores = CommandStores.ReadDirect(StandInData.Load(_state).Plc.CommandStores, meters, maxCount, out overflow);
                        return sc.CommandReadCommandStore(compress, overflow, stores);
                    }
                case CommandClient.AddMeterCommands:
                    {
                        ConsumerMeterDirectCommandsStore commands;
                        if (!sc.DecodeAddMeterCommands(command, out commands) || commands == null)
                            return sc.CommandAddMeterCommands(CommandResult.Fail);
                        StandInData data = StandInData.Load(_state);
                        CommandStores.AddDirect(data.Plc.CommandStores, commands);
                        data.Save(_state);
                        return sc.CommandAddMeterCommands(CommandResult.OK);
                    }
                default:
                    return null;
            }
        }

        private static string DeviceName(byte[] deviceID)
        {
            return deviceID == null ? string.Empty : System.Text.Encoding.UTF8.GetString(deviceID);
        }
    }
}
