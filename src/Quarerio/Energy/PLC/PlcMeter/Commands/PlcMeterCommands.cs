/*
 * Enums for meter limit modes and direct command kinds.
 */
using Quarerio.Energy.PLC.M225;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;

namespace Quarerio.Energy.PLC.PlcMeter.Commands
{
    /// <summary>
    /// No member is 0, so default(ELimitMode) is neither On nor Off.
    /// </summary>
    public enum ELimitMode
    {
        On = 1,
        Off = 2
    }

    /// <summary>
    /// Values run from 1 to 13, with 10 unused.
    /// </summary>
    public enum EPlcMeterDirectCommandType
    {
        SetMeterDt = 1,
        SetPowerLimit = 2,
        SetEnergyMonthLimit = 3,
        SetReleMode = 4,
        SetDstOnOff = 5,
        SetTariffTable = 6,
        SetTariffsCount = 7,
        SetHolyDays = 8,
        SetTariffsEnergyLimits = 9,
        DirectCmd = 11,
        SetTariffTable16 = 12,
        SetHolyDaysOfMonth = 13
    }
}
