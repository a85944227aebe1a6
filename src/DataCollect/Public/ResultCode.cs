/*
 * Lists the return codes of a polling session, each with a Russian DataCollect text and a Settings
 * string. Values are implicit and run from OK = 0 to CountTariffHolidaysMoreMax = 54, while Fail
 * is pinned at 255. Inserting a member in the middle therefore renumbers every later code, so new
 * codes belong just before Fail.
 */
using Quarerio.Common.Shared;

namespace DataCollect.Public
{
    /// <summary>
    /// коды возврата функций сеанса опроса
    /// </summary>
    public enum ResultCode
    {
        /// <summary>
        /// Value 0, the only success code; every other member reports a failure or refusal.
        /// </summary>
        [DataCollect(@"OK")]
        [Settings("OK")]
        OK,

        /// <summary>
        /// Value 1; codes 1 to 15 cover the link, the device answer, access, clock drift and
        /// tariff-table limits.
        /// </summary>
        [DataCollect(@"Ошибка канала")]
        [Settings("ChannelError")]
        ChannelError,


        [DataCollect(@"Таймаут ожидания ответа")]
        [Settings("AnswerTimeout")]
        AnswerTimeout,

        [DataCollect(@"Ошибка декодирования ответа")]
        [Settings("DecodeError")]
        DecodeError,

        [DataCollect(@"Ошибка доступа (неверное имя или пароль)")]
        [Settings("AccessDenied")]
        AccessDenied,

        [DataCollect(@"Разбег времени больше максимального")]
        [Settings("DeltaTimeMax")]
        DeltaTimeMax,

        /// <summary>
        /// Its DataCollect text is the same as MeterAnswerError's, so that text alone can't be
        /// mapped back to a single member.
        /// </summary>
        [DataCollect(@"Устройство возвращает ошибку")]
        [Settings("AnswerError")]
        AnswerError,

        [DataCollect(@"Корректировка времени не доступна (только раз в сутки)")]
        [Settings("CorrectTimeDenied")]    
        CorrectTimeDenied,

        [DataCollect(@"Устройство занятно")]
        [Settings("DeviceBusy")]
        DeviceBusy,

        [DataCollect(@"Некорректный ответ")]
        [Settings("AnswerIncorrect")]
        AnswerIncorrect,

        [DataCollect(@"Счетчик не описан")]
        [Settings("MeterNotExist")]
        MeterNotExist,

        [DataCollect(@"Кол-во групп учета больше максимума")]
        [Settings("CountAccountGroupsMoreMax")]
        CountAccountGroupsMoreMax,

        [DataCollect(@"Кол-во графиков тарификации больше максимума")]
        [Settings("CountTariffChartsMoreMax")]
        CountTariffChartsMoreMax,

        [DataCollect(@"Номер тарифа больше максимума")]
        [Settings("NumberTariffMoreMax")]
        NumberTariffMoreMax,

        [DataCollect(@"Неполное покрытие тарифа")]
        [Settings("NotFullTariff")]
        NotFullTariff,

        [DataCollect(@"Кол-во переключений тарифа больше максимума")]
        [Settings("CountSwitchTariffMoreMax")]
        CountSwitchTariffMoreMax,

        /// <summary>
        /// Value 16; this and the next three codes repeat timeout, decode, device-error and access
        /// failures, but for the meter itself rather than the device being polled.
        /// </summary>
        [DataCollect(@"Таймаут ожидания ответа от счетчика")]
        [Settings("MeterAnswerTimeout")]
        MeterAnswerTimeout,

        [DataCollect(@"Ошибка декодирования ответа от счетчика")]
        [Settings("MeterDecodeError")]
        MeterDecodeError,

        [DataCollect(@"Устройство возвращает ошибку")]
        [Settings("MeterAnswerError")]
        MeterAnswerError,

        [DataCollect(@"Ошибка доступа к счетчику (неверное имя или пароль)")]
        [Settings("MeterAccessDenied")]
        MeterAccessDenied,

        /// <summary>
        /// Value 20; codes 20 to 26 cover operation timeouts, unsupported meters, direct-access
        /// waits, encryption, decryption, termination on request and bad arguments.
        /// </summary>
        [DataCollect(@"Таймаут операции")]
        [Settings("TimeoutOperation")]
        TimeoutOperation,

        [DataCollect(@"Счетчик не поддерживается")]
        [Settings("MeterNotSupport")]
        MeterNotSupport,

        [DataCollect(@"Таймаут ожидания активности прямого доступа")]
        [Settings("TimeoutWaitDirect")]
        TimeoutWaitDirect,

        [DataCollect(@"Ошибка криптования")]
        [Settings("EncryptFail")]
        EncryptFail,

        [DataCollect(@"Ошибка декриптования")]
        [Settings("DecryptFail")]
        DecryptFail,

        [DataCollect(@"Внештатное завершение операции по требованию")]
        [Settings("Terminated")]
        Terminated,

        [DataCollect(@"Некорректные входные аргументы")]
        [Settings("ArgumentIncorrect")]
        ArgumentIncorrect,

        /// <summary>
        /// Value 27; codes 27 to 34 belong to modem exchanges and dialling, ending with
        /// ModemDialNoAnswer = 34.
        /// </summary>
        [DataCollect(@"Таймаут ожидания ответа от модема")]
        [Settings("ModemAnswerTimeout")]
        ModemAnswerTimeout,

        [DataCollect(@"Модем возвращает ошибку")]
        [Settings("ModemAnswerError")]
        ModemAnswerError,

        [DataCollect(@"Некорректный ответ от модема")]
        [Settings("ModemAnswerIncorrect")]
        ModemAnswerIncorrect,

        [DataCollect(@"Нет несущей при дозвоне по модему")]
        [Settings("ModemDialNoCarrier")]
        ModemDialNoCarrier,

        [DataCollect(@"Абонент занят при дозвоне по модему")]
        [Settings("ModemDialBusy")]
        ModemDialBusy,

        [DataCollect(@"Таймаут ожидания завершения дозвона по модему")]
        [Settings("ModemDialTimeout")]
        ModemDialTimeout,

        [DataCollect(@"Нет сигнала в линии при дозвоне по модему")]
        [Settings("ModemDialNoDialtone")]
        ModemDialNoDialtone,

        [DataCollect(@"Нет ответа при дозвоне по модему")]
        [Settings("ModemDialNoAnswer")]
        ModemDialNoAnswer,

        /// <summary>
        /// Value 35; codes 35 to 43 cover direct-access setup, the update file, tariff seasons,
        /// device version, meter removal, the link identifier, the profile period, the serial
        /// number and the meter clock.
        /// </summary>
        [DataCollect(@"Не проинициализирован прямой доступ")]
        [Settings("DirectAccessNotInit")]
        DirectAccessNotInit,

        [DataCollect(@"Ошибка доступа к файлу образа ПО")]
        [Settings("AccessDeniedUpdateFile")]
        AccessDeniedUpdateFile,

        [DataCollect(@"Кол-во сезонов тарифного расписания больше максимума")]
        [Settings("CountSeasonsMoreMax")]
        CountSeasonsMoreMax,

        [DataCollect(@"Версия устройства меньше требуемой")]
        [Settings("OldVersion")]
        OldVersion,

        [DataCollect(@"Ошибка удаления счетчика")]
        [Settings("DeleteMeterFail")]
        DeleteMeterFail,

        [DataCollect(@"Некорректный идентификатор канала связи")]
        [Settings("ChannelLinkIDIncorrect")]
        ChannelLinkIDIncorrect,

        [DataCollect(@"Период профиля не равен 30 минут")]
        [Settings("MeterProfilePeriodNotHalfHour")]
        MeterProfilePeriodNotHalfHour,

        [DataCollect(@"Введенный серийный номер не совпадает со считанным")]
        [Settings("MeterSerialNotEqualReal")]
        MeterSerialNotEqualReal,

        /// <summary>
        /// The Settings string here is "MeterSetClockFail", not the member name, so any match on
        /// that string has to use the string as written.
        /// </summary>
        [DataCollect(@"Ошибка синхронизациии времени в счетчике")]
        [Settings("MeterSetClockFail")]
        MeterSyncClockFail,

        /// <summary>
        /// Value 44; this code and the next cover a modem connection or data channel that is
        /// already closed.
        /// </summary>
        [DataCollect(@"Модемное соединение закрыто")]
        [Settings("ModemNotConnected")]
        ModemNotConnected,

        [DataCollect(@"Канал связи закрыт")]
        [Settings("DataChannelClosed")]
        DataChannelClosed,

        [DataCollect(@"Таймаут ожидания завершения запроса")]
           [Settings("RequestTimeout")]
        RequestTimeout,


        /// <summary>
        /// Value 47; codes 47 to 54 report actions that are already done or unsupported,
        /// unsupported devices, and tariff-schedule or task-list limits.
        /// </summary>
        [DataCollect(@"Действие уже выполнено")]
        [Settings("ActionAlreadyCompleted")]
        ActionAlreadyCompleted,

        [DataCollect(@"Действие не поддерживается")]
        [Settings("ActionNotSupported")]
        ActionNotSupported,

        [DataCollect(@"Устройство не поддерживается")]
        [Settings("DeviceNotSupport")]
        DeviceNotSupport,

        [DataCollect(@"Некорректный специальный день тарифного расписания")]
        [Settings("IncorrectTariffSpecialDay")]
        IncorrectTariffSpecialDay,

        [DataCollect(@"Список задач заполнен")]
        [Settings("TaskListIsFull")]
        TaskListIsFull,

        [DataCollect(@"Длительность пиковой тарифной зоны больше максимума")]
        [Settings("PeakPeriodMoreMax")]
        PeakPeriodMoreMax,

        [DataCollect(@"Кол-во пиковых периодов больше максимума")]
        [Settings("CountPeakModeMax")]
        CountPeakModeMax,

        [DataCollect(@"Кол-во выходных дней больше максимума")]
        [Settings("CountTariffHolidaysMoreMax")]
        CountTariffHolidaysMoreMax,

        /// <summary>
        /// Fixed at 255 so that it keeps its number when members are added before it.
        /// </summary>
        [DataCollect(@"Неопределенная ошибка")]
        [Settings("Fail")]
        Fail = 255
    }

}
