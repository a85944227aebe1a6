/*
 * Lists status codes for a direct-access command to a meter, each with an explicit hex value from
 * 0x00 to 0x0d and a DataCollect text in Russian. Because values are fixed, reordering members
 * keeps their numbers; a new code needs its own unused value.
 */
namespace DataCollect.Public
{
    /// <summary>
    /// Результат выполнения команды доступа, получаемые прибором при обработке принятого запроса
    /// </summary>
    public enum EUspdDirectMeterAnswerStatus
    {
        /// <summary>
        /// Only this code, 0x00, means success; every other member describes a failure or a refused
        /// action.
        /// </summary>
        [DataCollect(@"Выполнена успешно")]
        DoneSucceed = 0x00,
        [DataCollect(@"Ошибка декодирования ответа")]
        AnswerDecodeError = 0x01,
        [DataCollect(@"Установка не удалась. Ошибка")]
        SetActionFail = 0x02,
        [DataCollect(@"Данные отсутствуют")]
        DataNotExist = 0x03,
        [DataCollect(@"Счетчик возвращает ошибку")]
        AnswerError = 0x04,
        [DataCollect(@"Ошибка выполнения команды")]
        Fail = 0x05,
        [DataCollect(@"Истекло время жизни команды")]
        LifeTimeExpired = 0x06,
        [DataCollect(@"Команда не поддерживается")]
        CommandNotSupport = 0x07,
        [DataCollect(@"Ошибка доступа")]
        AccessError = 0x08,
        [DataCollect(@"Таймаут ответа")]
        TimeOut = 0x09,
        [DataCollect(@"Прибор не зарегистрирован")]
        DeviceNotRegistered = 0x0a,
        [DataCollect(@"Превышено допустимое количество архивов")]
        ExceedMaxArchCount = 0x0b,
        [DataCollect(@"Ошибка создания архива")]
        CreateArchFail = 0x0c,
        [DataCollect(@"Архив уже существует")]
        ArchAlreadyExists = 0x0d
    }
}
