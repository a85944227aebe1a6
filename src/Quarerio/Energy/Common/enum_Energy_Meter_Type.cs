using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Тип прибора учета. The Settings texts are the names Manage_Energy_Meter.MeterTypeToString
    /// gives.
    /// </summary>
    [ExcludeObfuscation]
    public enum enum_Energy_Meter_Type
    {
        [Settings("АВВ")]
        ABB = 0,
        [Settings("АВВ А1800")]
        ABB_A1800 = 1,
        [Settings("АВВ ЕВРО")]
        ABB_Euro = 2,
        [Settings("СЕ 6850")]
        CE6850M = 3,
        [Settings("EPQS")]
        EPQS = 4,
        [Settings("Landis+Gyr")]
        Landis_Gyr = 5,
        [Settings("Меркурий")]
        Mercury = 6,
        [Settings("НЭС")]
        NES_04 = 7,
        [Settings("СЭТ4ТМ")]
        SET_4TM = 8,
        [Settings("SL7000")]
        SL7000 = 9,
        [Settings("CTC5606")]
        STS5606 = 10,
        [Settings("АВВ Альфа Плюс")]
        ABB_Alfa_Plus = 11,
        [Settings("РиМ")]
        RiM = 12,
        [Settings("Милур")]
        Milur = 13,
        [Settings("Протон")]
        Proton = 14,
        [Settings("Миртек")]
        Mirtek = 15,
        [Settings("Мир C04,C05,C07")]
        Mir = 16,
        [Settings("Мир C01,C02,C03")]
        MirC010203 = 17,
        [Settings("МАТРИЦА")]
        Matrix = 18,
        [Settings("МАТРИЦА ЭКСТРА")]
        Matrix7E = 19,
        [Settings("БИНОМ IEC104")]
        TeamRBinomIec104 = 20,
        [Settings("БИНОМ MODBUS")]
        TeamRBinomModbus = 21,
        [Settings("Фобос")]
        Fobos = 22,
    }
}
