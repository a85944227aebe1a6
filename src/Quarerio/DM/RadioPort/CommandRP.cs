using System;
using System.Threading;
using System.Xml.Serialization;

namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Команда, поставленная в очередь устройства РП. Поток устройства выполняет её и вызывает
    /// Complete; вызвавший может дождаться этого через WaitFor.
    /// </summary>
    public class CommandRP
    {
        /// <summary>Код команды</summary>
        public CommandClient Command;

        private readonly ManualResetEvent _complete = new ManualResetEvent(false);

        public CommandRP(CommandClient command)
        {
            Command = command;
        }

        /// <summary>Команда выполнена</summary>
        public void Complete()
        {
            _complete.Set();
        }

        /// <summary>Ждать выполнения команды</summary>
        public void WaitFor()
        {
            _complete.WaitOne();
        }
    }

    /// <summary>Установить список измерительных каналов ТС</summary>
    public class CommandMaskTS : CommandRP
    {
        public EnabledTS[] EnabledTS;

        public CommandMaskTS() : base(CommandClient.MaskTS)
        {
        }
    }

    /// <summary>Запрос измерения ТИР</summary>
    public class CommandPollTIR : CommandRP
    {
        public byte Number;

        public CommandPollTIR() : base(CommandClient.PollTIR)
        {
        }
    }

    /// <summary>Запрос значения ТИТ</summary>
    public class CommandPollTIT : CommandRP
    {
        public byte Number;

        public CommandPollTIT() : base(CommandClient.PollTIT)
        {
        }
    }

    /// <summary>Управление ТУ; хранится в настройках для восстановления ТУ (DeviceParams.RestoreTU)</summary>
    [Serializable]
    public class CommandSwitchTU : CommandRP
    {
        public byte Number;
        public FlagSwitchTU FlagSwitchTU;
        public ushort HoldTimeOn;
        public ushort HoldTimeOff;

        public CommandSwitchTU() : base(CommandClient.SwitchTU)
        {
        }
    }

    /// <summary>Запрос текущего состояния РП; результат заполняет поток устройства</summary>
    public class CommandPollStateRP : CommandRP
    {
        public DateTime DateTime;
        public StateRP StateRP;

        public CommandPollStateRP() : base(CommandClient.PollStateRP)
        {
        }
    }
}
