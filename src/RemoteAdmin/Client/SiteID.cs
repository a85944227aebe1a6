namespace Quarerio.Common.Server
{
    /// <summary>
    /// Номера модулей контроллера: имена подкаталогов настроек модулей в каталоге инициализации.
    /// </summary>
    public enum SiteID : ushort
    {
        UK = RemoteAdmin.Client.Common.UKModuleType,
        ModuleTMDA = RemoteAdmin.Client.Common.TMDAModuleType,
        TerminalTK16LModbusUniversal = RemoteAdmin.Client.Common.ModbusUniversalModuleType,
        TerminalTK16LEnergy = RemoteAdmin.Client.Common.EnergyModuleType
    }
}
