/*
 * Defines meter command requests. Each subclass fixes cmdType to one EPlcMeterDirectCommandType
 * value and carries that command's parameters in public fields. ToString gives a Russian
 * description for logs.
 */
using System;
namespace Quarerio.Energy.PLC.PlcMeter.Commands
{
    public abstract class PlcMeterCommandBase
    {
        public abstract EPlcMeterDirectCommandType cmdType { get;  }
    }

    public class PlcMeterCommandSetMeterDt : PlcMeterCommandBase
    {
        public DateTime newMeterDt;

        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetMeterDt; }
        }

        public override string ToString()
        {
            return $"Установка времени {newMeterDt:dd/MM/yyyy HH:mm:ss}";
        }
    }

    public class PlcMeterCommandDirectCmd : PlcMeterCommandBase
    {
        /// <summary>
        /// The default is an empty array, so ToString works before data is assigned and prints a
        /// length of 0 with an empty hex string.
        /// </summary>
        public byte[] outData = new byte[0];

        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.DirectCmd; }
        }
        public override string ToString()
        {
            return $"Команда счетчику [{outData.Length}]:{BitConverter.ToString(outData)}";
        }
    }
  
    public class PlcMeterCommandSetPowerLimit : PlcMeterCommandBase
    {
        public int PowerLimit;
        public ELimitMode PowerMode;
        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetPowerLimit; }
        }

        public override string ToString()
        {
            // Any PowerMode other than On is printed as off.
            return $"Установка лимита мощности {PowerLimit} Вт; Контроль мощности {(PowerMode == ELimitMode.On ? "Вкл." : "Выкл")}";
        }
    }

    public class PlcMeterCommandSetEnergyMonthLimit : PlcMeterCommandBase
    {
        public int EnergyLimit;
        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetEnergyMonthLimit; }
        }

        public override string ToString()
        {
            return $"Установка лимита энергии за месяц {EnergyLimit} Вт";
        }
    }

    public class PlcMeterCommandSetReleMode : PlcMeterCommandBase
    {
        public EReleMode Mode;

        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetReleMode; }
        }
        public override string ToString()
        {
            // Any Mode other than the three tested keeps the default text, which means the relay
            // is on.
            string s = "Включено";
            if (Mode == EReleMode.ByLimits) s = "Управление по лимитам";
            else if (Mode == EReleMode.ReleOFF) s = "Выключено";
            else if (Mode == EReleMode.PressButtonsEmulation) s = "Эмуляция нажатия кнопок";
            return $"Установка режима реле: {s}";
        }
    }

    public class PlcMeterCommandSetDstMode : PlcMeterCommandBase
    {
        public bool DstOn;
        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetDstOnOff; }
        }
        public override string ToString()
        {
            // This only formats the flag. The command type itself comes from cmdType.
            return $"Установка сезонного перехода часов {(DstOn?"Вкл":"Выкл")}";
        }
    }

}
