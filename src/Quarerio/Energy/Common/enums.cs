using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Исключения
    /// </summary>
    [ExcludeObfuscation]
    public enum ProtocolExceptions
    {
        /// <summary>
        /// Превышена максимальная длина запроса
        /// </summary>
        ExceedMaxDuration = 1,
        /// <summary>
        /// Начальная дата значения не должна быть больше конечной даты
        /// </summary>
        StartDateMoreEnd,
        /// <summary>
        /// Получен ответ с ошибкой
        /// </summary>
        ErrReceivedData,
        /// <summary>
        /// Нет ответа от счетчика
        /// </summary>
        NoAnswerFromDevice,
        /// <summary>
        /// недопустимый ответ от счетчика
        /// </summary>
        NonValidReceivedData,
        /// <summary>
        /// Отрицательный ответ счетчика
        /// </summary>
        NegativeMeterAnswer,
        /// <summary>
        /// Внутренняя ошибка
        /// </summary>
        InternalError
    }

    /// <summary>
    /// каналы профиля нагрузки счетчиков
    /// </summary>
    [ExcludeObfuscation, Settings("Тип профиля нагрузки")]
    public enum enum_Energy_Meter_ChannelType
    {
        #region неизвестный канал
        /// <summary>
        /// Неизвестный тривиальный тип канала
        /// </summary>
        [Settings("???")]
        UnknownChType = 0,
        #endregion

        #region базовые типы каналов
        /// <summary>
        /// A+
        /// </summary>
        [Settings("A+, Вт•ч")]
        ActiveAggImport = 1,

        /// <summary>
        /// A-
        /// </summary>
        [Settings("A-, Вт•ч")]
        ActiveAggExport = 2,

        /// <summary>
        /// A+ фаза 1
        /// </summary>
        [Settings("A+ Фаза 1, Вт•ч")]
        ActiveL1Import = 3,

        /// <summary>
        /// A- фаза 1
        /// </summary>
        [Settings("A- Фаза 1, Вт•ч")]
        ActiveL1Export = 4,

        /// <summary>
        /// A+ фаза 2
        /// </summary>
        [Settings("A+ Фаза 2, Вт•ч")]
        ActiveL2Import = 5,

        /// <summary>
        /// A- фаза 2
        /// </summary>
        [Settings("A- Фаза 2, Вт•ч")]
        ActiveL2Export = 6,

        /// <summary>
        /// A+ фаза 3
        /// </summary>
        [Settings("A+ Фаза 3, Вт•ч")]
        ActiveL3Import = 7,

        /// <summary>
        /// A- фаза 3
        /// </summary>
        [Settings("A3- Фаза 3, Вт•ч")]
        ActiveL3Export = 8,


        /// <summary>
        /// R+
        /// </summary>
        [Settings("R+, вар•ч")]
        ReactiveAggImport = 9,

        /// <summary>
        /// R-
        /// </summary>
        [Settings("R-, вар•ч")]
        ReactiveAggExport = 10,

        /// <summary>
        /// R+ фаза 1
        /// </summary>
        [Settings("R+ Фаза 1, вар•ч")]
        ReactiveL1Import = 11,

        /// <summary>
        /// R- фаза 1
        /// </summary>
        [Settings("R- Фаза 1, вар•ч")]
        ReactiveL1Export = 12,

        /// <summary>
        /// R+ фаза 2
        /// </summary>
        [Settings("R+ Фаза 2, вар•ч")]
        ReactiveL2Import = 13,

        /// <summary>
        /// R- фаза 2
        /// </summary>
        [Settings("R-  Фаза 2, вар•ч")]
        ReactiveL2Export = 14,

        /// <summary>
        /// R+ фаза 3
        /// </summary>
        [Settings("R+ Фаза 3, вар•ч")]
        ReactiveL3Import = 15,

        /// <summary>
        /// R- фаза 3
        /// </summary>
        [Settings("R- Фаза 3, вар•ч")]
        ReactiveL3Export = 16,

        /// <summary>
        /// S+
        /// </summary>
        [Settings("S+, ВА•ч")]
        TotalAggImport = 17,

        /// <summary>
        /// S-
        /// </summary>
        [Settings("S-, ВА•ч")]
        TotalAggExport = 18,

        /// <summary>
        /// S+ фаза 1
        /// </summary>
        [Settings("S+ Фаза 1, ВА•ч")]
        TotalL1Import = 19,

        /// <summary>
        /// S- фаза 1
        /// </summary>
        [Settings("S- Фаза 1, ВА•ч")]
        TotalL1Export = 20,

        /// <summary>
        /// S+ фаза 2
        /// </summary>
        [Settings("S+ Фаза 2, ВА•ч")]
        TotalL2Import = 21,

        /// <summary>
        /// S- фаза 2
        /// </summary>
        [Settings("S- Фаза 2, ВА•ч")]
        TotalL2Export = 22,

        /// <summary>
        /// S+ фаза 3
        /// </summary>
        [Settings("S+ Фаза 3, ВА•ч")]
        TotalL3Import = 23,

        /// <summary>
        /// S- фаза 3
        /// </summary>
        [Settings("S- Фаза 3, ВА•ч")]
        TotalL3Export = 24,

        /// <summary>
        /// A средняя
        /// </summary>
        [Settings("A Средн, ВА•ч")]
        AverageActive = 25,

        /// <summary>
        /// R средняя
        /// </summary>
        [Settings("R Средн, ВА•ч")]
        AverageReactive = 26,

        /// <summary>
        /// A сумма
        /// </summary>
        [Settings("A Сумм, Вт•ч")]
        ActiveAggSum = 27,

        /// <summary>
        /// R сумма
        /// </summary>
        [Settings("R Сумм, вар•ч")]
        ReactiveAggSum = 28,
        #endregion

        #region тарифные группы
        /// <summary>
        /// A+ тариф 1
        /// </summary>
        [Settings("T1 A+, Вт•ч")]
        ActiveAggImportT1 = 51,

        /// <summary>
        /// A- тариф 1
        /// </summary>
        [Settings("T1 A-, Вт•ч")]
        ActiveAggExportT1 = 52,

        /// <summary>
        /// R+ тариф 1
        /// </summary>
        [Settings("T1 R+, вар•ч")]
        ReactiveAggImportT1 = 53,

        /// <summary>
        /// R- тариф 1
        /// </summary>
        [Settings("T1 R-, вар•ч")]
        ReactiveAggExportT1 = 54,


        /// <summary>
        /// A+ тариф 2
        /// </summary>
        [Settings("T2 A+, Вт•ч")]
        ActiveAggImportT2 = 61,

        /// <summary>
        /// A- тариф 2
        /// </summary>
        [Settings("T2 A-, Вт•ч")]
        ActiveAggExportT2 = 62,

        /// <summary>
        /// R+ тариф 2
        /// </summary>
        [Settings("T2 R+, вар•ч")]
        ReactiveAggImportT2 = 63,

        /// <summary>
        /// R- тариф 2
        /// </summary>
        [Settings("T2 R-, вар•ч")]
        ReactiveAggExportT2 = 64,

        /// <summary>
        /// A+ тариф 3
        /// </summary>
        [Settings("T3 A+, Вт•ч")]
        ActiveAggImportT3 = 71,
        /// <summary>
        /// A- тариф 3
        /// </summary>
        [Settings("T3 A-, Вт•ч")]
        ActiveAggExportT3 = 72,

        /// <summary>
        /// R+ тариф 3
        /// </summary>
        [Settings("T3 R+, вар•ч")]
        ReactiveAggImportT3 = 73,
        /// <summary>
        /// R- тариф 3
        /// </summary>
        [Settings("T3 R-, вар•ч")]
        ReactiveAggExportT3 = 74,

        /// <summary>
        /// A+ тариф 4
        /// </summary>
        [Settings("T4 A+, Вт•ч")]
        ActiveAggImportT4 = 81,
        /// <summary>
        /// A- тариф 4
        /// </summary>
        [Settings("T4 A-, Вт•ч")]
        ActiveAggExportT4 = 82,

        /// <summary>
        /// R+ тариф 4
        /// </summary>
        [Settings("T4 R+, вар•ч")]
        ReactiveAggImportT4 = 83,
        /// <summary>
        /// R- тариф 4
        /// </summary>
        [Settings("T4 R-, вар•ч")]
        ReactiveAggExportT4 = 84,
        #endregion
        #region специфичные для порта
        /// <summary>
        /// специфичный для счетчика канал
        /// </summary>
        [Settings("Специфичный канал")]
        MeterSpecific = 85
        #endregion
    };
}
