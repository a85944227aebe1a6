/*
 * Holds a tariff count for a direct meter command and reports its type and a Russian description
 * containing that count.
 */
namespace Quarerio.Energy.PLC.PlcMeter.Commands
{
    public class PlcMeterCommandSetTariffsCount : PlcMeterCommandBase
    {
        public int TariffsCount;

        public override EPlcMeterDirectCommandType cmdType
        {
            get { return EPlcMeterDirectCommandType.SetTariffsCount; }
        }
        public override string ToString()
        {
            return "Установка " + TariffsCount + " действующих тарифов";
        }
    }
}
