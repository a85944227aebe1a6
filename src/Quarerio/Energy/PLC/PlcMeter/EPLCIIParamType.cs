/*
 * Gives each parameter type a fixed number: 1 through 17 follow in order, and the last two are
 * numbered separately.
 */
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.Common;

namespace Quarerio.Energy.PLC.PlcMeter {
    public enum EPLCIIParamType {
        Current = 1,   // текущие показания, повторяет всю логику конфигурации
        Day = 2,
        Month = 3,
        CurrUIP = 4,
        CurrMeterDt = 5,
        PowerLimit = 6,
        EnergyMonthLimit = 7,
        EnergyMonthTariffsLimitsRest = 8,
        Frequency = 9,
        SetMeterDtByConcentratorClock = 10,
        ReadReleMode = 11,
        ReadHolyDays = 12,
        CurrU = 13,
        CurrI = 14,
        CurrP = 15,
        CurrQ = 16,
        CurrS = 17,
        /// <summary>
        /// The numbering jumps from 17 to 37, so values 18 to 36 have no member here.
        /// </summary>
        DynamicCmdEventBook = 37,
        DynamicCmdLowCycle = 38,
    }
}
