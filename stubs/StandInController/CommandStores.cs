// Part of the stand-in for a TK-16L controller (see Program.cs): the meter command stores that the
// Energy and PLC modules share (load management, tariff schedules, direct commands). A read takes
// a meter's commands of the asked period (and of the asked command ids, when any are given); an
// added command is appended to its meter's store in the data file with the next command id.
using System;
using System.Collections.Generic;
using System.Linq;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;

namespace StandInController
{
    public static class CommandStores
    {
        public static List<T> Select<T>(IEnumerable<T> commands, DateTime startDT, DateTime endDT, int[] commandIDs) where T : ConsumerMeterCommand
        {
            if (commands == null)
                return new List<T>();
            return commands.Where(c => c.CmdDt >= startDT && c.CmdDt <= endDT
                && (commandIDs == null || commandIDs.Length == 0 || commandIDs.Contains(c.ServerId))).ToList();
        }

        /// <summary>
        /// Keeps at most maxCount commands over all the meters (0 = no limit); overflow tells
        /// that some were left out.
        /// </summary>
        public static void Limit<T>(List<List<T>> lists, ushort maxCount, out bool overflow)
        {
            overflow = false;
            if (maxCount == 0)
                return;
            int left = maxCount;
            foreach (List<T> list in lists)
            {
                if (list.Count > left)
                {
                    list.RemoveRange(left, list.Count - left);
                    overflow = true;
                }
                left -= list.Count;
            }
        }

        public static ConsumerPowerManagementStore[] ReadPower(List<ConsumerPowerManagementStore> stores, MeterCommandParams[] meters, ushort maxCount, out bool overflow)
        {
            var result = (meters ?? new MeterCommandParams[0]).Select(m => new ConsumerPowerManagementStore
            {
                MeterSerial = m.MeterID,
                CommandsStore = Select(stores.Where(s => s.MeterSerial == m.MeterID).SelectMany(s => s.CommandsStore), m.StartDT, m.EndDT, m.CommandIDList)
            }).ToArray();
            Limit(result.Select(s => s.CommandsStore).ToList(), maxCount, out overflow);
            return result;
        }

        public static ConsumerMeterTariffStore[] ReadTariff(List<ConsumerMeterTariffStore> stores, MeterParams[] meters, ushort maxCount, out bool overflow)
        {
            var result = (meters ?? new MeterParams[0]).Select(m => new ConsumerMeterTariffStore
            {
                MeterSerial = m.MeterID,
                CommandsStore = Select(stores.Where(s => s.MeterSerial == m.MeterID).SelectMany(s => s.CommandsStore), m.StartDT, m.EndDT, null)
            }).ToArray();
            Limit(result.Select(s => s.CommandsStore).ToList(), maxCount, out overflow);
            return result;
        }

        public static ConsumerMeterDirectCommandsStore[] ReadDirect(List<ConsumerMeterDirectCommandsStore> stores, MeterCommandParams[] meters, ushort maxCount, out bool overflow)
        {
            var result = (meters ?? new MeterCommandParams[0]).Select(m => new ConsumerMeterDirectCommandsStore
            {
                MeterSerial = m.MeterID,
                CommandsStore = Select(stores.Where(s => s.MeterSerial == m.MeterID).SelectMany(s => s.CommandsStore), m.StartDT, m.EndDT, m.CommandIDList)
            }).ToArray();
            Limit(result.Select(s => s.CommandsStore).ToList(), maxCount, out overflow);
            return result;
        }

        public static void AddPower(List<ConsumerPowerManagementStore> stores, ConsumerPowerManagementStore commands)
        {
            ConsumerPowerManagementStore store = stores.FirstOrDefault(s => s.MeterSerial == commands.MeterSerial);
            if (store == null)
            {
                store = new ConsumerPowerManagementStore { MeterSerial = commands.MeterSerial };
                stores.Add(store);
            }
            Append(store.CommandsStore, commands.CommandsStore);
        }

        public static void AddDirect(List<ConsumerMeterDirectCommandsStore> stores, ConsumerMeterDirectCommandsStore commands)
        {
            ConsumerMeterDirectCommandsStore store = stores.FirstOrDefault(s => s.MeterSerial == commands.MeterSerial);
            if (store == null)
            {
                store = new ConsumerMeterDirectCommandsStore { MeterSerial = commands.MeterSerial };
                stores.Add(store);
            }
            Append(store.CommandsStore, commands.CommandsStore);
        }

        private static void Append<T>(List<T> store, List<T> commands) where T : ConsumerMeterCommand
        {
            if (commands == null)
                return;
            int serverId = store.Count == 0 ? 0 : store.Max(c => c.ServerId);
            foreach (T command in commands)
            {
                command.ServerId = ++serverId;
                if (command.CmdDt == DateTime.MinValue)
                    command.CmdDt = DateTime.Now;
                store.Add(command);
            }
        }
    }
}
