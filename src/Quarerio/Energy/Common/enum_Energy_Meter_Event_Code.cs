using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Код события журнала счетчика
    /// </summary>
    [ExcludeObfuscation]
    public enum enum_Energy_Meter_Event_Code
    {
        [Settings("Неизвестное событие")]
        UnknownEvent = 0,
        [Settings("Пропадание питания")]
        PowerFail = 1,
        [Settings("Восстановление питания")]
        PowerRestore = 2,
        [Settings("Пропадание напряжения фазы A")]
        VoltageLossL1 = 3,
        [Settings("Пропадание напряжения фазы B")]
        VoltageLossL2 = 4,
        [Settings("Пропадание напряжения фазы C")]
        VoltageLossL3 = 5,
        [Settings("Восстановление напряжения фазы A")]
        VoltageRestoreL1 = 6,
        [Settings("Восстановление напряжения фазы B")]
        VoltageRestoreL2 = 7,
        [Settings("Восстановление напряжения фазы C")]
        VoltageRestoreL3 = 8,
        [Settings("Вскрытие корпуса")]
        CoverOpening = 9,
        [Settings("Закрытие корпуса")]
        CoverClosing = 10,
        [Settings("Вскрытие клеммной крышки")]
        TerminalCoverOpen = 11,
        [Settings("Закрытие клеммной крышки")]
        TerminalCoverClosed = 12,
        [Settings("Параметрирование")]
        MeterParametrization = 13,
        [Settings("Изменение тарифного расписания")]
        ChangeTariffTable = 14,
        [Settings("Изменение числа тарифов")]
        ChangeTariffCount = 15,
        [Settings("Изменение лимита мощности")]
        ChangePowerLimit = 16,
        [Settings("Изменение лимитов")]
        ChangeLimits = 17,
        [Settings("Изменение режима реле")]
        ChangeReleMode = 18,
        [Settings("Изменение параметров индикации")]
        ChangeLcdParams = 19,
        [Settings("Сброс данных")]
        ResetData = 20,
        [Settings("Синхронизация времени")]
        SyncTime = 21,
        [Settings("Начало коррекции времени")]
        ClockSyncStart = 22,
        [Settings("Окончание коррекции времени")]
        ClockSyncEnd = 23,
        [Settings("Начало превышения лимита мощности")]
        ExceedPowerLimitStart = 24,
        [Settings("Окончание превышения лимита мощности")]
        ExceedPowerLimitEnd = 25,
        [Settings("Начало воздействия магнитного поля")]
        AffectDCFieldStart = 26,
        [Settings("Окончание воздействия магнитного поля")]
        AffectDCFieldEnd = 27,
    }
}
