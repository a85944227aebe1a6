using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Исключения
    /// </summary>
    [ExcludeObfuscation]
    public enum MeterException
    {
        // Запрос не поддерживатся библиотекой        
        NotSupportRequest = 1,
        // Ошибка в настройках
        ErrSettings,
        // Не верный заводской номер прибора
        NotCorrectSerialNumber,
        // Не получасовый срез
        NotHalfHourPeriod,
        // Не зарегистрированный канал
        NotRegisterChannel,
        // Ошибка конфигурации счетчика
        ErrorMeterConfiguration,
        // Не совпадает тип прибора
        NotCorrectMeterType,
        // Приостановка приема данных в заданный промежуток времени
        SilentTime,
        // Неизвестный тип прибора
        UnKnownMeter,
    }
}
