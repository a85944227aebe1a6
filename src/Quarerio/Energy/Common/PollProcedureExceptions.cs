using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Исключения, возникающие во время работы библиотеки
    /// </summary>
    [ExcludeObfuscation]
    public enum PollProcedureExceptions
    {
        /// <summary>
        /// Numbering starts at 1, so zero is left free and never names an error.
        /// </summary>
        NoSerial = 1,      // Не верно определен серийный номер прибора
        NoMeter,      // Отсутствует прибор
        NoPort,       // Проблема с определением порта
        BadClockCorrectionSettings,  // ошибка настроек коррекции часов
        BadSerial,
        BadDstRule,           // ошибка правила перехода на летнее/зимнее время
        BadProfilePeriod,           // ошибка в периоде профиля
        ExceedMaxClockDiplacement,  // Превышение максимального смещения часов
        BadSetMeterDatetime,  // ошибка в datetime синхронизации часов,
        BadMeterLibrary,      // ошибка библиотеки прибора
    }
}
