using System.Collections.Generic;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.ConsumerData
{
    /// <summary>
    /// Прямые команды одного счетчика
    /// </summary>
    [ExcludeObfuscation]
    public class ConsumerMeterDirectCommandsStore
    {
        public int MeterSerial;
        public List<ConsumerMeterDirectCommand> CommandsStore = new List<ConsumerMeterDirectCommand>();
    }
}
