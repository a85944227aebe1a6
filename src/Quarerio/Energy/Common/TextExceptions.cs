using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// These are const fields, so each text is copied into every assembly that uses it at build
    /// time. After editing a text, rebuild those assemblies, or they keep showing the old text.
    /// Leading and trailing spaces are part of the values.
    /// </summary>
    [ExcludeObfuscation]
    public static class TextExceptions
    {
        /// <summary>
        /// Входной массив не даты
        /// </summary>
        public const string NotDateTime = " Ошибка! Входной массив не формата даты ";

        /// <summary>
        /// Неверный формат BCD-числа
        /// </summary>
        public const string NotBCD = "Число не формата BCD ";

        /// <summary>
        /// Превышение ограничения на размер запрашиваемых данных
        /// </summary>
        public const string ExceedMaxDate = "Запрошены данные за слишком большой период ";

        /// <summary>
        /// Нет ответа от устройства
        /// </summary>
        public const string NoAnswer = " Нет ответа от устройства! ";

        /// <summary>
        /// Не преобразуется массив байт
        /// </summary>
        public const string NotConvertBytes = " Невозможно преобразовать принятые байты к типам ";

        /// <summary>
        /// Входной массив/строка не в двоичном виде
        /// </summary>
        public const string StringNotBin = " Входные данные не в двоичном формате! ";

        /// <summary>
        /// Неверный серийный номер
        /// </summary>
        public const string NotCorrectSerialNumber = " Введен неверный серийный номер! ";

        /// <summary>
        /// Даты начала и конца опроса неправильные
        /// </summary>
        public const string StartDateMoreEnd = " Введенная начальная дата больше конечной или текущей счетчика! ";

        /// <summary>
        /// Н/Д
        /// </summary>
        public const string NoData = " Н/Д ";

        /// <summary>
        /// Ошибка в настройках
        /// </summary>
        public const string ErrSettings = " Введены ошибочные настройки! ";

        /// <summary>
        /// Неверные полученные данные
        /// </summary>
        public const string ErrReceivedData = " Приняты неверные данные! ";

        /// <summary>
        /// Отрицательный ответ на устройства
        /// </summary>
        public const string NegativeMeterAnswer = " Отрицательный ответ счетчика на запрос данных ";
        /// <summary>
        /// Отрицательный ответ на устройства
        /// </summary>
        public const string NegativeMeterAnswerInvalidPassword = " Отрицательный ответ счетчика. Возможно неправильный пароль";

        /// <summary>
        /// На такой запрос прибор не отвечает
        /// </summary>
        public const string NotSupportRequest = " Неподдерживаемый запрос данных";
        /// <summary>
        /// Ошибка - получасовка - не равно 30 минут
        /// </summary>
        public const string NotHalfHourPeriod = "  Период интеграци не равен 30 минут! ";

        /// <summary>
        /// Счетчик не мерит запрошенное
        /// </summary>
        public const string NotRegisterChannel = " Запрашиваемый тип канала не регистрируется счетчиком! ";

        public const string ErrMeterConfig = " Ошибка конфигурации счетчика! ";
        public const string CancelOperation = " Отмена действия пользователем ";
        public const string NotValidMeterType = " Тип параметра не соответствует типу счетчика ";
        /// <summary>
        /// The hours in this text are wording only; nothing here enforces that window. Keep the
        /// text in step with whichever check raises it.
        /// </summary>
        public const string MeterSilent = " Работа со счетчиком в текущее время запрещена (обычно с 23:55 до 00:35 или на границе получасовки) ";
        public const string UnKnownMeter = " Счетчик не идентифицирован! ";
        public const string InternalError = " Внутренняя ошибка библиотеки ";
        /// <summary>
        /// This text says the serial number is not set, unlike BadSerial below, which says it is
        /// wrong.
        /// </summary>
        public const string NoSerial = "Не задан серийный номер!";
        public const string NoMeter = "Счетчик не инициализирован!";
        public const string NoPort = "Порт не создан!";
        public const string BadClockCorrectionSettings = "Настройки коррекции времени не верны!";
        public const string BadSerial = "Неверный серийный номер!";
        public const string BadDstRule = "Неверные правила перехода зима-лето!";
        /// <summary>
        /// This states the same 30-minute rule as NotHalfHourPeriod in different words, so a change
        /// to that period needs both texts updated.
        /// </summary>
        public const string BadProfilePeriod = "Период основного профиля не равен 30 мин!";
        /// <summary>
        /// The limit on the clock offset is not held in this class; only the refusal text is.
        /// </summary>
        public const string ExceedMaxClockDiplacement = "Слишком большое отклонение часов счетчика от системного времени. Отказ в работе.";
        /// <summary>
        /// Коррекция времени не удалась
        /// </summary>
        public const string BadSetMeterDateTime = "Коррекция времени не удалась";
        /// <summary>
        /// Не хватает полномочий на уровне чтения
        /// </summary>
        public const string ReadPasswordRequired = "Требуется пароль на чтение";
        /// <summary>
        /// Не хватает полномочий на уровне записи
        /// </summary>
        public const string WritePasswordRequired = "Требуется пароль на запись";
        /// <summary>
        /// Ошибка чтения часов. Часов неудается прочитать корректно
        /// </summary>
        public const string ErrReadMeterClock = "Часы счетчика не удается прочитать корректно";
    }
}
