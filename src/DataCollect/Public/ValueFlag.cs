namespace DataCollect.Public
{
    /// <summary>
    /// Значения флаг статуса значения
    /// </summary>
    public enum ValueFlag
    {
        /// <summary>
        /// None is 0, so an unset flag reads as unknown rather than OK. The others count up from 1
        /// (OK) to 8 (Inaccurate).
        /// </summary>
        [Quarerio.Common.Shared.Settings("Неизвестно")]
        None = 0, // Неизвестно
        [Quarerio.Common.Shared.Settings("OK")]
        OK, // OK 1
        [Quarerio.Common.Shared.Settings("Есть дополнительные данные")]
        AdditionalData, // Есть дополнительные данные 2
        [Quarerio.Common.Shared.Settings("Отсутствуют значения в счетчике")]
        NoDataInMeter, // Отсутствуют значения в счетчике 3
        [Quarerio.Common.Shared.Settings("Значение еще не зарегистрировано")]
        NotRecordedValue, // Значение еще не зарегистрировано 4
        [Quarerio.Common.Shared.Settings("Значение неполно")]
        NotCompleteValue,  // Значение неполно 5
        [Quarerio.Common.Shared.Settings("Заначение введено вручную")]
        ManualInputValue, // Заначение введено вручную 6
        [Quarerio.Common.Shared.Settings("Перехода лето-зима")]
        DstChangeActive, // Перехода лето-зима 7
        [Quarerio.Common.Shared.Settings("Данные недостоверны")]
        Inaccurate // Данные недостоверны 8
    }
}
