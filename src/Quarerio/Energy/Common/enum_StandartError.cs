using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Перечисление ошибок
    /// Числа в диапазоне 12 000 - 12 999 (серийники в конфигураторах) 
    /// в диапазоне 1000 - 1999 (коммуникации)
    /// в диапазоне 2000 - 2999 (счетчик)
    /// в диапазоне 3000 - 3999 (протокол)
    /// в диапазоне 4000 - 4999 (конвертация)
    /// в диапазоне 8000 - 8999 (прочее)
    /// </summary>
    [ExcludeObfuscation]
    public enum enum_StandartError
    {
        /// <summary>
        /// Успешно
        /// </summary>
        Success = 0,

        #region конфиги
        /// <summary>
        /// Ошибка конфигуратора: Серийные номера не соответствуют
        /// </summary>
        ConfigErrorSerial = 12001,

        /// <summary>
        /// Ошибка конфигуратора: Ошибка конфигурирования даты перехода на сезонное время
        /// </summary>
        ConfigErrorDstChangeRule = 12002,
        /// <summary>
        /// Ошибка конфигуратора: Ошибка конфигурирования профиля потребления
        /// </summary>
        ConfigErrorProfileConfig = 12003,
        #endregion

        #region ошибки, связанные с портом
        /// <summary>
        /// Не удается образовать соединение с: порт/IP
        /// </summary>
        SerialPortCantConnect = 1001,
        /// <summary>
        /// Не удается записать сообщение в сокет
        /// </summary>
        SerialPortCantWriteToSocket = 1002,
        /// <summary>
        /// Не удается прочитать сокет
        /// </summary>
        SerialPortCantReadSocket = 1003,
        /// <summary>
        /// Неправильный формат IP адреса
        /// </summary>
        SerialPortNotIP = 1004,
        /// <summary>
        /// Ошибка закрытия сокета
        /// </summary>
        SerialPortErrClosePort = 1005,
        /// <summary>
        /// Ошибка открытия локального порта
        /// </summary>
        IP485LocalPortCantOpen = 1010,
        /// <summary>
        /// Не удалось изменить скорость связи
        /// </summary>
        IP485CantSwitchSpeed = 1011,
        /// <summary>
        /// Не удалось открыть сокет для чтения данных в режиме 485
        /// </summary>
        IP485CantRead = 1012,
        /// <summary>
        /// Не удалось открыть сокет для записи данных в режиме 485
        /// </summary>
        IP485CantWrite = 1013,
        /// <summary>
        /// Ошибка закрытия сокета в режиме 485
        /// </summary>
        IP485CantClosePort = 1014,
        /// <summary>
        /// Внутренняя ошибкаб связанная с обработкой порта
        /// </summary>
        IP485Internal = 1000,

        #endregion

        #region ошибки, связанные с ответами от счетчика
        /// <summary>
        /// Счетчик не поддерживает указанный типа запроса
        /// </summary>
        MeterNotSupportRequest = 2001,
        /// <summary>
        /// Ошибка в настройках пароля/групп доступа
        /// </summary>
        MeterErrSettings = 2002,
        /// <summary>
        /// Серийный номер счетчика из конфигурации не соответствует запрошенному серийному номеру счетчика
        /// </summary>
        MeterNotCorrectSerialNumber = 2003,
        /// <summary>
        /// Ошибка ответа о получасовых данных
        /// </summary>
        MeterNotHalfHourPeriod = 2004,
        /// <summary>
        /// В конфигурации нет запрошенного регистра
        /// </summary>
        MeterNotRegisterChannel = 2005,
        /// <summary>
        /// В конфигурациии нет параметра необходимого для работы
        /// </summary>
        MeterErrorMeterConfiguration = 2006,
        /// <summary>
        /// Не корректный тип счетчика
        /// </summary>
        MeterErrorNotCorrectMeterType = 2007,
        /// <summary>
        /// CLEM счетчик в режиме SilentTime (через A890 нельзя работать)
        /// </summary>
        MeterSilentTime = 2008,
        /// <summary>
        /// Неизвестный счетчик (в ответе не серийника и типа счетчика в ответе нет такого атрибута)
        /// </summary>
        MeterUnKnownMeter = 2009,
        #endregion

        #region ошибки, связанные непоср. с работой протокола
        /// <summary>
        /// Запрошенный диапазон данных превышает разрешенный
        /// </summary>
        ProtocolExceedMaxDuration = 3001,
        /// <summary>
        /// Дата начала текущего диапазона больше даты конца
        /// </summary>
        ProtocolStartDateMoreEnd = 3002,
        /// <summary>
        /// Полученное сообщение не соответствует отправленному запросу
        /// </summary>
        ProtocolErrReceivedData = 3003,
        /// <summary>
        /// Нет ответа от прибора
        /// </summary>
        ProtocolNoAnswerFromDevice = 3004,
        /// <summary>
        /// Неверные данные, полученные от счетчика
        /// </summary>
        ProtocolNonValidReceivedData = 3005,
        /// <summary>
        /// Ответ нулевой длины, полученный от счетчика
        /// </summary>
        ProtocolNegativeMeterAnswer = 3006,
        /// <summary>
        /// Внутренняя ошибка
        /// </summary>
        ProtocolInternalError = 3007,
        #endregion

        #region ошибки конвертации
        /// <summary>
        /// Прочитанная последовательность байт не является датой-временем
        /// </summary>
        ConvertBytesNotDateTime = 4001,
        /// <summary>
        /// Из полученного массива байт нельзя получить BCD number
        /// </summary>
        ConvertBytesNotBCD = 4002,
        /// <summary>
        /// Из строки невозможно получить массив байт
        /// </summary>
        ConvertBytesStringNotBin = 4003,
        /// <summary>
        /// Значение не является поддерживаемым форматом
        /// </summary>
        ConvertBytesNotValidFormat = 4004,
        #endregion

        /// <summary>
        /// Прервано пользователем
        /// </summary>
        CancelAction = 8000,
    }
}
