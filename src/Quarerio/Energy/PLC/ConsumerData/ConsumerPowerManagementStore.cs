/*
 * Holds a meter's queued power-management commands: a power limit, a monthly energy limit and a
 * relay mode. As with tariff commands, each variant overrides CmdType, GetInfo and Clone, with
 * Clone creating its own type, calling CloneTo and copying the fields it declares. The store's
 * Clone calls each command's virtual Clone, so every copied entry keeps its concrete type and
 * parameters.
 */
using System.Collections.Generic;
using Quarerio.Energy.Common;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.ConsumerData
{
    public class ConsumerPowerManagementStore
    {
        public int MeterSerial;

        public List<ConsumerPowerManagementCommand> CommandsStore = new List<ConsumerPowerManagementCommand>();

        /// <summary>
        /// A null CommandsStore is kept null in the copy; otherwise the copy's fresh list from the
        /// field initializer gets one clone per command in the same order.
        /// </summary>
        public ConsumerPowerManagementStore Clone()
        {
            ConsumerPowerManagementStore target = new ConsumerPowerManagementStore();
            target.MeterSerial = this.MeterSerial;
            if (CommandsStore == null)
                target.CommandsStore = null;
            else
            {
                foreach (ConsumerPowerManagementCommand Command in CommandsStore)
               {
                   // Virtual dispatch picks the subclass Clone, so for example a relay command
                   // stays a relay command with the same ReleMode.
                   target.CommandsStore.Add(Command.Clone());
               }
            }
            return target;
        }
    }


    public class ConsumerPowerManagementCommand : ConsumerMeterCommand
    {
        /// <summary>
        /// Only SetPowerLimit and SetReleMode have Russian labels; other kinds print the enum
        /// member name, then the added time, Id and Segment.
        /// </summary>
        public override string ToString()
        {
            string info = "";
            if (this.CmdType == EConsumerPowerManagementCommandType.SetPowerLimit)
                info += "Установка лимита мощности";
            else if (this.CmdType == EConsumerPowerManagementCommandType.SetReleMode)
                info += "Измение режима реле";
            else
                info += this.CmdType.ToString();
            info += string.Format(" Добавлена: {0:dd/MM/yyyy HH:mm:ss} Id: {1} Segment: {2}",
                this.CmdDt, this.ServerId, this.Tag);
            return info;
        }

        /// <summary>
        /// Base value is Unknown; subclasses override it to set both the kind and the ToString
        /// label.
        /// </summary>
        public virtual EConsumerPowerManagementCommandType CmdType
        {
            get { return EConsumerPowerManagementCommandType.Unknown; }
        }

        public virtual ConsumerPowerManagementCommand Clone()
        {
            ConsumerPowerManagementCommand target = new ConsumerPowerManagementCommand();
            CloneTo(target);
            return target;
        }
    }


    public class ConsumerPowerManagementCommandSetPowerLimit : ConsumerPowerManagementCommand
    {
        public override EConsumerPowerManagementCommandType CmdType
        {
            get
            {
                return EConsumerPowerManagementCommandType.SetPowerLimit;
            }
        }

        public int PowerLimit;

        /// <summary>
        /// Both limit commands default to disconnecting the consumer when the limit is exceeded.
        /// </summary>
        public ELimitExceedMode LimitMode = ELimitExceedMode.DisableConsumer;

        public override string GetInfo()
        {
            return string.Format("Лимит мощности={0}; Режим лимита={1}",
                PowerLimit, SettingsAttribute.EnumToStr(this.LimitMode));
        }

        public override ConsumerPowerManagementCommand Clone()
        {
            ConsumerPowerManagementCommandSetPowerLimit target = new ConsumerPowerManagementCommandSetPowerLimit();
            CloneTo(target);
            target.PowerLimit = this.PowerLimit;
            target.LimitMode = this.LimitMode;
            return target;
        }

    }

    public class ConsumerPowerManagementCommandSetEnergyMonthLimit : ConsumerPowerManagementCommand
    {
        public override EConsumerPowerManagementCommandType CmdType
        {
            get
            {
                return EConsumerPowerManagementCommandType.SetEnergyMonthLimit;
            }
        }

        public int MonthEnergyLimit;

        public List<int> MonthEnergyTariffLimits = new List<int>();

        public ELimitExceedMode LimitMode = ELimitExceedMode.DisableConsumer;

        /// <summary>
        /// Text shows only the total limit and the mode; the per-tariff limits list is left out.
        /// </summary>
        public override string GetInfo()
        {
            return string.Format("Лимит энергии={0}; Режим лимита={1}",
               MonthEnergyLimit, SettingsAttribute.EnumToStr(this.LimitMode));
        }

        public override ConsumerPowerManagementCommand Clone()
        {
            ConsumerPowerManagementCommandSetEnergyMonthLimit target = new ConsumerPowerManagementCommandSetEnergyMonthLimit();
            CloneTo(target);
            target.MonthEnergyLimit = this.MonthEnergyLimit;
            // Limits are ints, so copying into the copy's own list keeps the two lists
            // independent.
            foreach (int tarifflimit in this.MonthEnergyTariffLimits)
            {
                target.MonthEnergyTariffLimits.Add(tarifflimit);
            }            
            target.LimitMode = this.LimitMode;
            return target;
        }

    }

    public class ConsumerPowerManagementCommandSetReleMode : ConsumerPowerManagementCommand
    {
        public override EConsumerPowerManagementCommandType CmdType
        {
            get
            {
                return EConsumerPowerManagementCommandType.SetReleMode;
            }
        }

        /// <summary>
        /// New relay commands default to ReleOn.
        /// </summary>
        public EMeterReleMode ReleMode = EMeterReleMode.ReleOn;

        public override string GetInfo()
        {
            return string.Format("Состояние абонента={0}",
               SettingsAttribute.EnumToStr(this.ReleMode));
        }

        public override ConsumerPowerManagementCommand Clone()
        {
            ConsumerPowerManagementCommandSetReleMode target = new ConsumerPowerManagementCommandSetReleMode();
            CloneTo(target);
            target.ReleMode = this.ReleMode;
            return target;
        }
    }
}
