/*
 * Holds per-meter command stores of three kinds (power management, direct commands, tariffs), each
 * with a public overflow flag and an array of stores. Each type's ShiftData moves the CmdDt of
 * every command in the stores that belong to one meter serial by a number of hours. A null array
 * or a null command list is skipped, and stores for other serials are left untouched.
 */
using System;
using Quarerio.Energy.PLC;
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Power-management commands, grouped per meter.
    /// </summary>
    public class ConsumerPowerStoreData
    {

        public Boolean overflow;
        public ConsumerPowerManagementStore[] meterPowerList;

        /// <summary>
        /// Смещение данных по времени
        /// </summary>
        /// <param name="offsetH">смещение в часах</param>
        public void ShiftData(int offsetH,int serial)
        {
           if (this.meterPowerList == null) return;
           foreach (ConsumerPowerManagementStore store in this.meterPowerList)
              {
                  // Only stores whose MeterSerial equals serial are shifted; if several share it,
                  // all are.
                  if (store.MeterSerial != serial) continue;
                  if (store.CommandsStore != null)
                  {
                     foreach (ConsumerPowerManagementCommand cmd in store.CommandsStore)
                      {
                          // Example: CmdDt 10:00 with offsetH=-3 becomes 07:00; the change is made
                          // on the command objects themselves.
                          cmd.CmdDt = cmd.CmdDt.AddHours(offsetH);
                      }
                  }
              }
        }
    }

    /// <summary>
    /// Same shift logic as above, applied to direct meter commands.
    /// </summary>
    public class ConsumerMeterDirectCommandStoreData
    {

        public Boolean overflow;
        public ConsumerMeterDirectCommandsStore[] meterCommandList;

        /// <summary>
        /// Смещение данных по времени
        /// </summary>
        /// <param name="offsetH">смещение в часах</param>
        public void ShiftData(int offsetH, int serial)
        {
            // A null array makes the call do nothing.
            if (this.meterCommandList == null) return;
            foreach (ConsumerMeterDirectCommandsStore store in this.meterCommandList)
            {
                if (store.MeterSerial != serial) continue;
                if (store.CommandsStore != null)
                {
                    foreach (ConsumerMeterDirectCommand cmd in store.CommandsStore)
                    {
                        cmd.CmdDt = cmd.CmdDt.AddHours(offsetH);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same shift logic, applied to tariff commands.
    /// </summary>
    public class ConsumerMeterTariffStoreData
    {

        public Boolean overflow;
        public ConsumerMeterTariffStore[] meterTariffList;

        /// <summary>
        /// Смещение данных по времени
        /// </summary>
        /// <param name="offsetH">смещение в часах</param>
        public void ShiftData(int offsetH, int serial)
        {
            if (this.meterTariffList == null) return;
            foreach (ConsumerMeterTariffStore store in this.meterTariffList)
            {
                if (store.MeterSerial != serial) continue;
                if (store.CommandsStore != null)
                {
                    foreach (ConsumerMeterTariffCommand cmd in store.CommandsStore)
                    {
                        // Adds whole hours, so a date boundary can be crossed, e.g. 23:00 plus 2
                        // gives 01:00 next day.
                        cmd.CmdDt = cmd.CmdDt.AddHours(offsetH);
                    }
                }
            }
        }
    }
}
