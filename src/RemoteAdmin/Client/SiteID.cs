using RemoteAdmin.Client;

namespace Quarerio.Common.Server
{
    /// <summary>
    /// Номера модулей контроллера: имена подкаталогов настроек модулей в каталоге инициализации.
    /// </summary>
    public enum SiteID : ushort
    {
        UK = Common.UKModuleType,
        ModuleTMDA = Common.TMDAModuleType,
        TerminalTK16LModbusUniversal = Common.ModbusUniversalModuleType,
        TerminalTK16LEnergy = Common.EnergyModuleType
    }
}
