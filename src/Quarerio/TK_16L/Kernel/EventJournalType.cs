using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    /// <summary>
    /// Тип события системного журнала
    /// </summary>
    [ExcludeObfuscation]    // Атрибут исключения поля из обфускации
    public enum EventJournalType
    {
        /// <summary>
        /// -
        /// </summary>
        [Settings("")]
        None = 0,

        /// <summary>
        /// Программный перезапуск
        /// </summary>
        [Settings("Программный перезапуск")]
        ProgramReset = 1,

        /// <summary>
        /// Аппаратный перезапуск
        /// </summary>
        [Settings("Аппаратный перезапуск")]
        DeviceReset = 2,

        /// <summary>
        /// Самодиагностика прошла успешно
        /// </summary>
        [Settings("Самодиагностика прошла успешно")]
        SelfTestOK = 3,

        /// <summary>
        /// Самодиагностика прошла неудачно
        /// </summary>
        [Settings("Самодиагностика прошла неудачно")]
        SelfTestFail = 4,

        /// <summary>
        /// Выключение устройства
        /// </summary>
        [Settings("Выключение устройства")]
        DeviceOff = 5,

         /// <summary>
        /// Включение устройства
        /// </summary>
        [Settings("Включение устройства")]
         DeviceOn = 6,

        /// <summary>
        /// Коррекция времени в контроллере
        /// </summary>
        [Settings("Коррекция времени в контроллере")]
        CorrectTimeDevice = 7,

        /// <summary>
        /// Начало перерыва основного питания
        /// </summary>
        [Settings("Начало перерыва основного питания")]
        BeginPowerOffMain = 8,

        /// <summary>
        /// Окончание перерыва основого питания
        /// </summary>
        [Settings("Окончание перерыва основого питания")]
        EndPowerOffMain = 9,

        /// <summary>
        /// Автоматический переход на резервное питание
        /// </summary>
        [Settings("Автоматический переход на резервное питание")]
        SwitchMainToReserve = 10,

        /// <summary>
        /// Автоматический переход на основное питание
        /// </summary>
        [Settings("Автоматический переход на основное питание")]
        SwitchReserveToMain = 11,

        /// <summary>
        /// Параметризация (при изменении параметров)
        /// </summary>
        [Settings("Параметризация (при изменении параметров)")]
        Parameterize = 12,

        /// <summary>
        /// Коррекция времени в счетчике
        /// </summary>
        [Settings("Коррекция времени в счетчике")]
        CorrectTimeMeter = 13,

        /// <summary>
        /// Доступ запрещен
        /// </summary>
        [Settings("Доступ запрещен")]
        AccessDenied = 14,

        /// <summary>
        /// Коррекция пароля
        /// </summary>
        [Settings("Коррекция пароля")]
        CorrectPassword = 15,

        /// <summary>
        /// Смена времени зимнее/летнее
        /// </summary>
        [Settings("Смена времени зимнее/летнее")]
        ChangeDaylightSavingTime = 16,

        /// <summary>
        /// Смена состояния связи со счетчиком
        /// </summary>
        [Settings("Смена состояния связи со счетчиком")]
        ChangeMeterLinkState = 17,

        /// <summary>
        /// Доступ разрешен
        /// </summary>
        [Settings("Доступ разрешен")]
        AccessAccept = 18,

        /// <summary>
        /// Удаление данных
        /// </summary>
        [Settings("Удаление данных")]
        DeleteData = 19,

        /// <summary>
        /// Изменение параметров времени
        /// </summary>
        [Settings("Изменение параметров времени")]
        ChangeTimeSettings = 20,

        /// <summary>
        /// Установка времени
        /// </summary>
        [Settings("Установка времени")]
        SetWriteTime = 21,

        /// <summary>
        /// Изменение параметров пользователя
        /// </summary>
        [Settings("Изменение параметров пользователя")]
        ChangeUserSettings = 22,

        /// <summary>
        /// Изменение общих параметров
        /// </summary>
        [Settings("Изменение общих параметров")]
        ChangeGenegalSettings = 23,

        /// <summary>
        /// Изменение параметров дискретных входов
        /// </summary>
        [Settings("Изменение параметров дискретных входов")]
        ChangeDiscreteParams = 24,

        /// <summary>
        /// Изменение состояния дискретных входов
        /// </summary>
        [Settings("Изменение состояния дискретных входов")]
        ChangeDiscreteState = 25,

        /// <summary>
        /// Изменение параметров импульсного счетчика
        /// </summary>
        [Settings("Изменение параметров импульсного счетчика")]
        ChangeImpulseMeter = 26,

        /// <summary>
        /// Изменение параметров цифрового счетчика
        /// </summary>
        [Settings("Изменение параметров цифрового счетчика")]
        ChangeDigitalMeter = 27,

        /// <summary>
        /// Ввод или замена счетчика
        /// </summary>
        [Settings("Ввод или замена счетчика")]
        ChangeMeter = 28,

        /// <summary>
        /// Изменение параметров тревоги
        /// </summary>
        [Settings("Изменение параметров тревоги")]
        ChangeAlarmSettings = 29,

        /// <summary>
        /// Срабатывание тревоги
        /// </summary>
        [Settings("Срабатывание тревоги")]
        Alarm = 30,

        /// <summary>
        /// Оповещение о тревоге
        /// </summary>
        [Settings("Оповещение о тревоге")]
        AlarmNotify = 31,

        /// <summary>
        /// Изменение параметров каналов учета
        /// </summary>
        [Settings("Изменение параметров каналов учета")]
        ChangeChannelSettings = 32,

        /// <summary>
        /// Изменение параметров точек учета
        /// </summary>
        [Settings("Изменение параметров точек учета")]
        ChangeAccountPointSettings = 33,

        /// <summary>
        /// Изменение параметров задач
        /// </summary>
        [Settings("Изменение параметров задач")]
        ChangeTaskSettings = 34,

        /// <summary>
        /// Изменение параметров профилей
        /// </summary>
        [Settings("Изменение параметров профилей")]
        ChangeProfileSettings = 35,

        /// <summary>
        /// Изменение параметров тарификации
        /// </summary>
        [Settings("Изменение параметров тарификации")]
        ChangeTariffSettings = 36,

        /// <summary>
        /// Изменение параметров GSM модуля
        /// </summary>
        [Settings("Изменение параметров GSM модуля")]
        ChangeGsmSettings = 37,

        /// <summary>
        /// Аппаратная ошибка
        /// </summary>
        [Settings("Аппаратная ошибка")]
        HardwareFailure = 40,

        /// <summary>
        /// Программная ошибка
        /// </summary>
        [Settings("Программная ошибка")]
        SoftwareFailure = 41,

        /// <summary>
        /// Код ответа счетчика
        /// </summary>
        [Settings("Код ответа счетчика")]
        MeterCauseCode = 42,

        /// <summary>
        /// Исчерпание ресурсов
        /// </summary>
        [Settings("Исчерпание ресурсов")]
        ResourceExhaustion = 43,

        /// <summary>
        /// Ошибка связи со счетчиком
        /// </summary>
        [Settings("Ошибка связи со счетчиком")]
        MeterCommunicationFailure = 44,

        /// <summary>
        /// Ошибка часов счетчика (большой разбег)
        /// </summary>
        [Settings("Ошибка часов счетчика (большой разбег)")]
        MeterClockError = 45,

        /// <summary>
        /// Некорректные данные на счетчике
        /// </summary>
        [Settings("Некорректные данные на счетчике")]
        MeterIncorrectData = 46,

        /// <summary>
        /// Ошибка авторизации
        /// </summary>
        [Settings("Ошибка авторизации")]
        AuthError = 47,

        /// <summary>
        /// Смена состояния связи с сегментом сети
        /// </summary>
        [Settings("Смена состояния связи с сегментом сети")]
        ChangeSegmentLinkState = 48,

        /// <summary>
        /// Завершено выполнение функции
        /// </summary>
        [Settings("Завершено выполнение функции")]
        FunctionDone = 49,

        /// <summary>
        /// Тестирование с помощью Provisioning Tool
        /// </summary>
        [Settings("Тестирование с помощью Provisioning Tool")]
        PTTest = 50,

        /// <summary>
        /// Изменение фазы счетчика
        /// </summary>
        [Settings("Изменение фазы счетчика")]
        DevicePhaseChange = 51,

        /// <summary>
        /// Инверсия фаз счетчика
        /// </summary>
        [Settings("Инверсия фаз счетчика")]
        DevicePhaseInversion = 52,

        /// <summary>
        /// Найдено MEP устройство
        /// </summary>
        [Settings("Найдено MEP устройство")]
        MEPAutoDiscovery = 53,

        /// <summary>
        /// Тревога на MEP устройстве
        /// </summary>
        [Settings("Тревога на MEP устройстве")]
        MEPDeviceAlarm = 54,

        /// <summary>
        /// Временная смена состояния связи со счетчиком
        /// </summary>
        [Settings("Временная смена состояния связи со счетчиком")]
        ChangeMeterLinkStateTemp = 55,

        /// <summary>
        /// Ошибка WAN
        /// </summary>
        [Settings("Ошибка WAN")]
        WANFailure = 56,

        /// <summary>
        /// Переключение WAN
        /// </summary>
        [Settings("Переключение WAN")]
        WANSwitch = 57,

        /// <summary>
        /// Ошибка фазы
        /// </summary>
        [Settings("Ошибка фазы")]
        PhaseInaccuracy = 58,

        /// <summary>
        /// Сбой WAN
        /// </summary>
        [Settings("Сбой WAN")]
        WANException = 59,

        /// <summary>
        /// Некорректные данные со счетчика
        /// </summary>
        [Settings("Некорректные данные со счетчика")]
        DeviceInvalidData = 60,

        /// <summary>
        /// Обрыв фазы
        /// </summary>
        [Settings("Обрыв фазы")]
        PhaseOutage = 61,

        /// <summary>
        /// Ошибка профиля
        /// </summary>
        [Settings("Ошибка профиля")]
        InvalidLPSet = 62,

        /// <summary>
        /// Удалены параметры профиля
        /// </summary>
        [Settings("Удалены параметры профиля")]
        IDRDeleted = 63,

        /// <summary>
        /// Специфичное событие
        /// </summary>
        [Settings("Специфичное событие")]
        SpecificEvent = 70,

        /// <summary>
        /// Перезагрузка по команде
        /// </summary>
        [Settings("Перезагрузка по команде")]
        CommandReset = 80,

        /// <summary>
        /// Ошибка архивов
        /// </summary>
        [Settings("Ошибка архивов")]
        ErrorArchive = 81,

        /// <summary>
        /// Недостаточные для установленной конфигурации архивы
        /// </summary>
        [Settings("Недостаточные для установленной конфигурации архивы")]
        LowArchive = 82,

        /// <summary>
        /// Коррекция времени по GPS
        /// </summary>
        [Settings("Коррекция времени по GPS")]
        CorrectDeviceGPS = 83,

        /// <summary>
        /// Перед коррекцией времени
        /// </summary>
        [Settings("Перед коррекцией времени")]
        CorrectTimeBefore = 84,

        /// <summary>
        /// После коррекции времени
        /// </summary>
        [Settings("После коррекции времени")]
        CorrectTimeAfter = 85,

        /// <summary>
        /// Перед коррекцией времени по GPS
        /// </summary>
        [Settings("Перед коррекцией времени по GPS")]
        CorrectTimeGPSBefore = 86,

        /// <summary>
        /// После коррекции времени по GPS
        /// </summary>
        [Settings("После коррекции времени по GPS")]
        CorrectTimeGPSAfter = 87,

        /// <summary>
        /// Открыта сессия
        /// </summary>
        [Settings("Открыта сессия")]
        SessionOpen = 88,

        /// <summary>
        /// Закрыта сессия
        /// </summary>
        [Settings("Закрыта сессия")]
        SessionClose = 89,

        /// <summary>
        /// Запрет конфигурирования
        /// </summary>
        [Settings("Запрет конфигурирования")]
        ConfigDisable = 90,

        /// <summary>
        /// Разрешение конфигурирования
        /// </summary>
        [Settings("Разрешение конфигурирования")]
        ConfigEnable = 91,

        /// <summary>
        /// Пропало время GPS
        /// </summary>
        [Settings("Пропало время GPS")]
        GPSDown = 92,

        /// <summary>
        /// Восстановлено время GPS
        /// </summary>
        [Settings("Восстановлено время GPS")]
        GPSUp = 93,

        /// <summary>
        /// Пропало время NTP
        /// </summary>
        [Settings("Пропало время NTP")]
        NTPDown = 94,

        /// <summary>
        /// Восстановлено время NTP
        /// </summary>
        [Settings("Восстановлено время NTP")]
        NTPUp = 95,

        /// <summary>
        /// Сброс журнала
        /// </summary>
        [Settings("Сброс журнала")]
        JournalClear = 96,

        /// <summary>
        /// Разряд батареи
        /// </summary>
        [Settings("Разряд батареи")]
        BatteryLow = 97,

        /// <summary>
        /// Батарея в норме
        /// </summary>
        [Settings("Батарея в норме")]
        BatteryNorm = 98,

        /// <summary>
        /// Ошибка конфигурации
        /// </summary>
        [Settings("Ошибка конфигурации")]
        ConfigError = 99,

        /// <summary>
        /// Конфигурации в норме
        /// </summary>
        [Settings("Конфигурации в норме")]
        ConfigNorm = 100,

        /// <summary>
        /// Ошибка вычисления
        /// </summary>
        [Settings("Ошибка вычисления")]
        CalculateError = 101,

        /// <summary>
        /// Вычисления в норме
        /// </summary>
        [Settings("Вычисления в норме")]
        CalculateNorm = 102,

        /// <summary>
        /// Запуск приложения
        /// </summary>
        [Settings("Запуск приложения")]
        NzifUsd2ApplicationStart = 110,

        /// <summary>
        /// Очистка таблицы модемов, начало
        /// </summary>
        [Settings("Очистка таблицы модемов, начало")]
        NzifUsd2ClearModemTableStart = 111,

        /// <summary>
        /// Очистка таблицы модемов, завершено
        /// </summary>
        [Settings("Очистка таблицы модемов, завершено")]
        NzifUsd2ClearModemTableEnd = 112,

        /// <summary>
        /// Подключен новый PLC модем
        /// </summary>
        [Settings("Подключен новый PLC модем")]
        NzifUsd2NewPlcModemAttached = 113,

        /// <summary>
        /// Отказ в подключении PLC модема
        /// </summary>
        [Settings("Отказ в подключении PLC модема")]
        NzifUsd2DenyAttachPlcModem = 114,

        /// <summary>
        /// Исключение RF модема, завершено
        /// </summary>
        [Settings("Исключение RF модема, завершено")]
        NzifUsd2RemoveRfModemDone = 115,

        /// <summary>
        /// Координатор PLC сети, старт
        /// </summary>
        [Settings("Координатор PLC сети, старт")]
        NzifUsd2PlcCoordinatorStart = 116,

        /// <summary>
        /// Координатор PLC сети, ошибка
        /// </summary>
        [Settings("Координатор PLC сети, ошибка")]
        NzifUsd2PlcCoordinatorError = 117,

        /// <summary>
        /// Ошибка инициализации PIM PLC (hal)
        /// </summary>
        [Settings("Ошибка инициализации PIM PLC (hal)")]
        NzifUsd2PimPlcInitError = 118,

        /// <summary>
        /// Принят файл тарифного расписания
        /// </summary>
        [Settings("Принят файл тарифного расписания")]
        NzifUsd2TariffFileReceived = 119,

        /// <summary>
        /// Запись тарифного расписания
        /// </summary>
        [Settings("Запись тарифного расписания")]
        NzifUsd2WriteTariffToMeter = 120,

        /// <summary>
        /// Ошибка GPIO
        /// </summary>
        [Settings("Ошибка GPIO")]
        NzifUsd2GpioError = 121,

        /// <summary>
        /// Принят файл управления нагрузкой
        /// </summary>
        [Settings("Принят файл управления нагрузкой")]
        NzifUsd2PowerLoadFileReceived = 122,

        /// <summary>
        /// Запись файла управления нагрузкой
        /// </summary>
        [Settings("Запись файла управления нагрузкой")]
        NzifUsd2WritePowerLoadFile = 123,

        /// <summary>
        /// Ошибка инициализации GSM
        /// </summary>
        [Settings("Ошибка инициализации GSM")]
        NzifUsd2GsmInitFail = 124,

        /// <summary>
        /// Исчерпано количество попыток регистрации в сети GSM
        /// </summary>
        [Settings("Исчерпано количество попыток регистрации в сети GSM")]
        NzifUsd2GsmExceedRegCount = 125,

        /// <summary>
        /// GSM модуль сменил SIM карту
        /// </summary>
        [Settings("GSM модуль сменил SIM карту")]
        NzifUsd2GsmChangeSim = 126,

        /// <summary>
        /// Указанный PIN SIM некорректен
        /// </summary>
        [Settings("Указанный PIN SIM некорректен")]
        NzifUsd2PinIncorrect = 127,

        /// <summary>
        /// Подключен к серверу опроса
        /// </summary>
        [Settings("Подключен к серверу опроса")]
        NzifUsd2ConnectToServer = 128,

        /// <summary>
        /// Отключен от сервера опроса
        /// </summary>
        [Settings("Отключен от сервера опроса")]
        NzifUsd2DisconnectFromServer = 129,

        /// <summary>
        /// Принят файл обновления ВПО ПУ
        /// </summary>
        [Settings("Принят файл обновления ВПО ПУ")]
        NzifUsd2UpdateVpoPuFileReceived = 130,

        /// <summary>
        /// Запись файла обновления ВПО
        /// </summary>
        [Settings("Запись файла обновления ВПО")]
        NzifUsd2WriteUpdateVpoPuFile = 131,

        /// <summary>
        /// ПРВВ зафиксировало изменение состояния линии
        /// </summary>
        [Settings("ПРВВ зафиксировало изменение состояния линии")]
        NzifUsd2LineChangedByPrvv = 132,

        /// <summary>
        /// Попытка входа пользователя через WEB
        /// </summary>
        [Settings("Попытка входа пользователя через WEB")]
        NzifUsd2TryToEnterWeb = 133,

        /// <summary>
        /// Прозрачный режим включен
        /// </summary>
        [Settings("Прозрачный режим включен")]
        NzifUsd2TransparentModeOn = 134,

        /// <summary>
        /// Прозрачный режим отвключен
        /// </summary>
        [Settings("Прозрачный режим отвключен")]
        NzifUsd2TransparentModeOff = 135,

        /// <summary>
        /// Ошибка инициализации PIM RF (hal)
        /// </summary>
        [Settings("Ошибка инициализации PIM RF (hal)")]
        NzifUsd2InitPimRfError = 136,

        /// <summary>
        /// Координатор RF старт
        /// </summary>
        [Settings("Координатор RF старт")]
        NzifUsd2RfCoordinatorStart = 137,

        /// <summary>
        /// Подключен новый RF модем
        /// </summary>
        [Settings("Подключен новый RF модем")]
        NzifUsd2NewRfModemAttached = 138,

        /// <summary>
        /// Исключение RF модема, начало
        /// </summary>
        [Settings("Исключение RF модема, начало")]
        NzifUsd2RemoveRfModemStart = 139,

        /// <summary>
        /// PLC модемам отправлено сообщение покинуть сеть
        /// </summary>
        [Settings("PLC модемам отправлено сообщение покинуть сеть")]
        NzifUsd2PlcModemRemoveNetMsgSended = 140,

        /// <summary>
        /// PIM PLC изменение в конфигурации
        /// </summary>
        [Settings("PIM PLC изменение в конфигурации")]
        NzifUsd2PimPlcChangedInConfig = 141,

        /// <summary>
        /// Координатор RF сети, ошибка
        /// </summary>
        [Settings("Координатор RF сети, ошибка")]
        NzifUsd2RfCoordinatorError = 142,

        /// <summary>
        /// Ошибка при обмене с прибором учета
        /// </summary>
        [Settings("Ошибка при обмене с прибором учета")]
        NzifUsd2MeterReadError = 143,

        /// <summary>
        /// Удаление ранее накопленных данных при жесткой синхронизации времени прибора учета
        /// </summary>
        [Settings("Удаление ранее накопленных данных при жесткой синхронизации времени прибора учета")]
        NzifUsd2ClearDataAfterHardSetClock = 144,

        /// <summary>
        /// ALARM_RTC_FAULT
        /// </summary>
        [Settings("ALARM_RTC_FAULT")]
        DC450_ALARM_RTC_FAULT = 151,

        /// <summary>
        /// ALARM_OVER_TEMPERATURE
        /// </summary>
        [Settings("ALARM_OVER_TEMPERATURE")]
        DC450_ALARM_OVER_TEMPERATURE = 152,

        /// <summary>
        /// ALARM_UNDER_TEMPERATURE
        /// </summary>
        [Settings("ALARM_UNDER_TEMPERATURE")]
        DC450_ALARM_UNDER_TEMPERATURE = 153,

        /// <summary>
        /// ALARM_POWER_CUT
        /// </summary>
        [Settings("ALARM_POWER_CUT")]
        DC450_ALARM_POWER_CUT = 154,

        /// <summary>
        /// ALARM_MODEM_UNREACHABLE
        /// </summary>
        [Settings("ALARM_MODEM_UNREACHABLE")]
        DC450_ALARM_MODEM_UNREACHABLE = 155,

        /// <summary>
        /// ALARM_NO_SIM
        /// </summary>
        [Settings("ALARM_NO_SIM")]
        DC450_ALARM_NO_SIM = 156,

        /// <summary>
        /// ALARM_PIN_CODE
        /// </summary>
        [Settings("ALARM_PIN_CODE")]
        DC450_ALARM_PIN_CODE = 157,

        /// <summary>
        /// ALARM_ETHERNET_CABLE
        /// </summary>
        [Settings("ALARM_ETHERNET_CABLE")]
        DC450_ALARM_ETHERNET_CABLE = 158,

        /// <summary>
        /// ALARM_LOW_DISK_SPACE
        /// </summary>
        [Settings("ALARM_LOW_DISK_SPACE")]
        DC450_ALARM_LOW_DISK_SPACE = 159,

        /// <summary>
        /// ALARM_LOW_INODES
        /// </summary>
        [Settings("ALARM_LOW_INODES")]
        DC450_ALARM_LOW_INODES = 160,

        /// <summary>
        /// ALARM_GSM_CONNECTION_DOWN
        /// </summary>
        [Settings("ALARM_GSM_CONNECTION_DOWN")]
        DC450_ALARM_GSM_CONNECTION_DOWN = 161,

        /// <summary>
        /// ALARM_ETHERNET_DOWN
        /// </summary>
        [Settings("ALARM_ETHERNET_DOWN")]
        DC450_ALARM_ETHERNET_DOWN = 162,

        /// <summary>
        /// ALARM_PLAN_MAC_NOT_DEFINED
        /// </summary>
        [Settings("ALARM_PLAN_MAC_NOT_DEFINED")]
        DC450_ALARM_PLAN_MAC_NOT_DEFINED = 163,

        /// <summary>
        /// ALARM_PLAN_NO_SYNCHRO
        /// </summary>
        [Settings("ALARM_PLAN_NO_SYNCHRO")]
        DC450_ALARM_PLAN_NO_SYNCHRO = 164,

        /// <summary>
        /// ALARM_UNIT_SIMULATOR_ACTIVE
        /// </summary>
        [Settings("ALARM_UNIT_SIMULATOR_ACTIVE")]
        DC450_ALARM_UNIT_SIMULATOR_ACTIVE = 165,

        /// <summary>
        /// ALARM_LOW_FREE_MEMORY
        /// </summary>
        [Settings("ALARM_LOW_FREE_MEMORY")]
        DC450_ALARM_LOW_FREE_MEMORY = 166,

        /// <summary>
        /// ALARM_LOAD_AVERAGE_EXCEED
        /// </summary>
        [Settings("ALARM_LOAD_AVERAGE_EXCEED")]
        DC450_ALARM_LOAD_AVERAGE_EXCEED = 167,

        /// <summary>
        /// ALARM_WEAK_GSM_SIGNAL
        /// </summary>
        [Settings("ALARM_WEAK_GSM_SIGNAL")]
        DC450_ALARM_WEAK_GSM_SIGNAL = 170,

        /// <summary>
        /// ALARM_PLAN_OUT_OF_ORDER
        /// </summary>
        [Settings("ALARM_PLAN_OUT_OF_ORDER")]
        DC450_ALARM_PLAN_OUT_OF_ORDER = 171,

        /// <summary>
        /// ALARM_LID_OPEN
        /// </summary>
        [Settings("ALARM_LID_OPEN")]
        DC450_ALARM_LID_OPEN = 172,

        /// <summary>
        /// ALARM_LOCAL_ETHERNET_UP
        /// </summary>
        [Settings("ALARM_LOCAL_ETHERNET_UP")]
        DC450_ALARM_LOCAL_ETHERNET_UP = 173,

         /// <summary>
        /// ALARM_RTC_INCORRECT_TIME
        /// </summary>
        [Settings("ALARM_RTC_INCORRECT_TIME")]
         DC450_ALARM_RTC_INCORRECT_TIME = 174,

        /// <summary>
        /// ALARM_DB_FAILURE
        /// </summary>
        [Settings("ALARM_DB_FAILURE")]
         DC450_ALARM_DB_FAILURE = 175,

        /// <summary>
        /// ALARM_INVALID_CONFIGURATION
        /// </summary>
        [Settings("ALARM_INVALID_CONFIGURATION")]
         DC450_ALARM_INVALID_CONFIGURATION = 176,

        /// <summary>
        /// ALARM_ODEP_LOGIN_BLOCKED
        /// </summary>
        [Settings("ALARM_ODEP_LOGIN_BLOCKED")]
         DC450_ALARM_ODEP_LOGIN_BLOCKED = 177,

        /// <summary>
        /// ALARM_NTP_FETCH_FAULT
        /// </summary>
        [Settings("ALARM_NTP_FETCH_FAULT")]
         DC450_ALARM_NTP_FETCH_FAULT = 178,

        /// <summary>
        /// ALARM_TEMP_PLC_COM_ERR
        /// </summary>
        [Settings("ALARM_TEMP_PLC_COM_ERR")]
         DC450_ALARM_TEMP_PLC_COM_ERR = 179,

        /// <summary>
        /// ALARM_HIGH_UNIT_COUNT
        /// </summary>
        [Settings("ALARM_HIGH_UNIT_COUNT")]
         DC450_ALARM_HIGH_UNIT_COUNT = 180,

         /// <summary>
        /// ALARM_MEMORY_ERROR
        /// </summary>
        [Settings("ALARM_MEMORY_ERROR")]
         DC450_ALARM_MEMORY_ERROR = 181,

        /// <summary>
        /// ALARM_PLC_KEY_UNWRAP_ERROR
        /// </summary>
        [Settings("ALARM_PLC_KEY_UNWRAP_ERROR")]
         DC450_ALARM_PLC_KEY_UNWRAP_ERROR = 182,

        /// <summary>
        /// ALARM_NO_WAN_SSL_CONTEXT
        /// </summary>
        [Settings("ALARM_NO_WAN_SSL_CONTEXT")]
         DC450_ALARM_NO_WAN_SSL_CONTEXT = 183,

        /// <summary>
        /// ALARM_NO_LAN_SSL_CONTEXT
        /// </summary>
        [Settings("ALARM_NO_LAN_SSL_CONTEXT")]
         DC450_ALARM_NO_LAN_SSL_CONTEXT = 184,

        /// <summary>
        /// NOTICE_MASTER_TIME
        /// </summary>
        [Settings("NOTICE_MASTER_TIME")]
         DC450_NOTICE_MASTER_TIME = 280,

        /// <summary>
        /// NOTICE_TIME_CHANGED
        /// </summary>
        [Settings("NOTICE_TIME_CHANGED")]
         DC450_NOTICE_TIME_CHANGED = 281,

        /// <summary>
        /// NOTICE_TIME_NOT_CHANGED
        /// </summary>
        [Settings("NOTICE_TIME_NOT_CHANGED")]
         DC450_NOTICE_TIME_NOT_CHANGED = 282,

        /// <summary>
        /// NOTICE_STARTUP
        /// </summary>
        [Settings("NOTICE_STARTUP")]
         DC450_NOTICE_STARTUP = 283,

        /// <summary>
        /// NOTICE_CONFIG_CHANGED
        /// </summary>
        [Settings("NOTICE_CONFIG_CHANGED")]
         DC450_NOTICE_CONFIG_CHANGED = 284,

        /// <summary>
        /// NOTICE_SW_UPDATE
        /// </summary>
        [Settings("NOTICE_SW_UPDATE")]
         DC450_NOTICE_SW_UPDATE = 285,

        /// <summary>
        /// NOTICE_ODEP_CONNECTION_TIMEOUT
        /// </summary>
        [Settings("NOTICE_ODEP_CONNECTION_TIMEOUT")]
         DC450_NOTICE_ODEP_CONNECTION_TIMEOUT = 286,

        /// <summary>
        /// NOTICE_ODEP_CONNECTION_ERROR
        /// </summary>
        [Settings("NOTICE_ODEP_CONNECTION_ERROR")]
         DC450_NOTICE_ODEP_CONNECTION_ERROR = 287,

        /// <summary>
        /// NOTICE_PUSH_CONNECT_ERROR
        /// </summary>
        [Settings("NOTICE_PUSH_CONNECT_ERROR")]
         DC450_NOTICE_PUSH_CONNECT_ERROR = 288,

        /// <summary>
        /// NOTICE_PUSH_SENDING_ERROR
        /// </summary>
        [Settings("NOTICE_PUSH_SENDING_ERROR")]
         DC450_NOTICE_PUSH_SENDING_ERROR = 289,

        /// <summary>
        /// NOTICE_PUSH_COLLECT_ERROR
        /// </summary>
        [Settings("NOTICE_PUSH_COLLECT_ERROR")]
         DC450_NOTICE_PUSH_COLLECT_ERROR = 290,

        /// <summary>
        /// NOTICE_INVALID_ODEP_FRAME
        /// </summary>
        [Settings("NOTICE_INVALID_ODEP_FRAME")]
         DC450_NOTICE_INVALID_ODEP_FRAME = 291,

        /// <summary>
        /// NOTICE_SMS_RECEIVED
        /// </summary>
        [Settings("NOTICE_SMS_RECEIVED")]
         DC450_NOTICE_SMS_RECEIVED = 292,

        /// <summary>
        /// NOTICE_CALL_RECEIVED
        /// </summary>
        [Settings("NOTICE_CALL_RECEIVED")]
         DC450_NOTICE_CALL_RECEIVED = 293,

        /// <summary>
        /// NOTICE_MODEM_CONNECTION_RESET
        /// </summary>
        [Settings("NOTICE_MODEM_CONNECTION_RESET")]
         DC450_NOTICE_MODEM_CONNECTION_RESET = 294,

        /// <summary>
        /// NOTICE_UNIT_REMOVED
        /// </summary>
        [Settings("NOTICE_UNIT_REMOVED")]
         DC450_NOTICE_UNIT_REMOVED = 295,

        /// <summary>
        /// NOTICE_ALL_DATA_REMOVED
        /// </summary>
        [Settings("NOTICE_ALL_DATA_REMOVED")]
         DC450_NOTICE_ALL_DATA_REMOVED = 296,

        /// <summary>
        /// NOTICE_PLAN_NOT_RESPONDING
        /// </summary>
        [Settings("NOTICE_PLAN_NOT_RESPONDING")]
         DC450_NOTICE_PLAN_NOT_RESPONDING = 297,

        /// <summary>
        /// NOTICE_RELEASE_ALL_UNITS
        /// </summary>
        [Settings("NOTICE_RELEASE_ALL_UNITS")]
         DC450_NOTICE_RELEASE_ALL_UNITS = 298,

        /// <summary>
        /// NOTICE_PROCESS_WD_FAIL
        /// </summary>
        [Settings("NOTICE_PROCESS_WD_FAIL")]
         DC450_NOTICE_PROCESS_WD_FAIL = 299,

        /// <summary>
        /// NOTICE_TEMP_READ_FAILURE
        /// </summary>
        [Settings("NOTICE_TEMP_READ_FAILURE")]
         DC450_NOTICE_TEMP_READ_FAILURE = 300,

        /// <summary>
        /// NOTICE_USER_LOGIN
        /// </summary>
        [Settings("NOTICE_USER_LOGIN")]
         DC450_NOTICE_USER_LOGIN = 302,

        /// <summary>
        /// NOTICE_NEW_UNIT
        /// </summary>
        [Settings("NOTICE_NEW_UNIT")]
         DC450_NOTICE_NEW_UNIT = 304,

        /// <summary>
        /// NOTICE_MODULE_CHANGED
        /// </summary>
        [Settings("NOTICE_MODULE_CHANGED")]
         DC450_NOTICE_MODULE_CHANGED = 305,

        /// <summary>
        /// NOTICE_METER_CHANGED
        /// </summary>
        [Settings("NOTICE_METER_CHANGED")]
         DC450_NOTICE_METER_CHANGED = 306,

        /// <summary>
        /// NOTICE_SMS_SEND
        /// </summary>
        [Settings("NOTICE_SMS_SEND")]
         DC450_NOTICE_SMS_SEND = 307,

        /// <summary>
        /// NOTICE_OUT_OF_MEMORY
        /// </summary>
        [Settings("NOTICE_OUT_OF_MEMORY")]
         DC450_NOTICE_OUT_OF_MEMORY = 308,

        /// <summary>
        /// NOTICE_MODEM_SHUTDOWN
        /// </summary>
        [Settings("NOTICE_MODEM_SHUTDOWN")]
         DC450_NOTICE_MODEM_SHUTDOWN = 311,

        /// <summary>
        /// NOTICE_PUSH_REQUEST_EXPIRED
        /// </summary>
        [Settings("NOTICE_PUSH_REQUEST_EXPIRED")]
         DC450_NOTICE_PUSH_REQUEST_EXPIRED = 313,

        /// <summary>
        /// NOTICE_PUSH_WAKEUP
        /// </summary>
        [Settings("NOTICE_PUSH_WAKEUP")]
         DC450_NOTICE_PUSH_WAKEUP = 314,

        /// <summary>
        /// NOTICE_PUSH_WAKEUP_OK
        /// </summary>
        [Settings("NOTICE_PUSH_WAKEUP_OK")]
         DC450_NOTICE_PUSH_WAKEUP_OK = 315,

        /// <summary>
        /// NOTICE_PUSH_WAKEUP_FAILED
        /// </summary>
        [Settings("NOTICE_PUSH_WAKEUP_FAILED")]
         DC450_NOTICE_PUSH_WAKEUP_FAILED = 316,

        /// <summary>
        /// NOTICE_PUSH_CONNECTING
        /// </summary>
        [Settings("NOTICE_PUSH_CONNECTING")]
         DC450_NOTICE_PUSH_CONNECTING = 317,

        /// <summary>
        /// NOTICE_PUSH_CONNECT_OK
        /// </summary>
        [Settings("NOTICE_PUSH_CONNECT_OK")]
         DC450_NOTICE_PUSH_CONNECT_OK = 318,

        /// <summary>
        /// NOTICE_PUSH_SENDING_DONE
        /// </summary>
        [Settings("NOTICE_PUSH_SENDING_DONE")]
         DC450_NOTICE_PUSH_SENDING_DONE = 319,

        /// <summary>
        /// NOTICE_PUSH_RECEIVING_DONE
        /// </summary>
        [Settings("NOTICE_PUSH_RECEIVING_DONE")]
         DC450_NOTICE_PUSH_RECEIVING_DONE = 320,

        /// <summary>
        /// NOTICE_PUSH_RECEIVING_ERROR
        /// </summary>
        [Settings("NOTICE_PUSH_RECEIVING_ERROR")]
         DC450_NOTICE_PUSH_RECEIVING_ERROR = 321,

        /// <summary>
        /// NOTICE_PUSH_CLOSING
        /// </summary>
        [Settings("NOTICE_PUSH_CLOSING")]
         DC450_NOTICE_PUSH_CLOSING = 322,

        /// <summary>
        /// NOTICE_PUSH_CLOSE_ERROR
        /// </summary>
        [Settings("NOTICE_PUSH_CLOSE_ERROR")]
         DC450_NOTICE_PUSH_CLOSE_ERROR = 323,

        /// <summary>
        /// NOTICE_PUSH_CLOSE_OK
        /// </summary>
        [Settings("NOTICE_PUSH_CLOSE_OK")]
         DC450_NOTICE_PUSH_CLOSE_OK = 324,

        /// <summary>
        /// NOTICE_RECOVERY_DONE
        /// </summary>
        [Settings("NOTICE_RECOVERY_DONE")]
         DC450_NOTICE_RECOVERY_DONE = 325,

        /// <summary>
        /// NOTICE_TOO_MANY_FDS
        /// </summary>
        [Settings("NOTICE_TOO_MANY_FDS")]
         DC450_NOTICE_TOO_MANY_FDS = 327,

        /// <summary>
        /// NOTICE_TOO_MANY_PIDS
        /// </summary>
        [Settings("NOTICE_TOO_MANY_PIDS")]
         DC450_NOTICE_TOO_MANY_PIDS = 328,

        /// <summary>
        /// NOTICE_SW_UPDATE_DOWNLOAD_FAIL
        /// </summary>
        [Settings("NOTICE_SW_UPDATE_DOWNLOAD_FAIL")]
         DC450_NOTICE_SW_UPDATE_DOWNLOAD_FAIL = 329,

        /// <summary>
        /// NOTICE_USB_DEV_ADDED
        /// </summary>
        [Settings("NOTICE_USB_DEV_ADDED")]
         DC450_NOTICE_USB_DEV_ADDED = 330,

        /// <summary>
        /// NOTICE_USB_DEV_REMOVED
        /// </summary>
        [Settings("NOTICE_USB_DEV_REMOVED")]
         DC450_NOTICE_USB_DEV_REMOVED = 331,

        /// <summary>
        /// Расхождение времени слишком большое
        /// </summary>
        [Settings("Расхождение времени слишком большое")]
        SiconMeterClockDiffTooBig = 341,

        /// <summary>
        /// Расхождение времени
        /// </summary>
        [Settings("Расхождение времени")]
        SiconMeterClockDiff = 342,

        /// <summary>
        /// Успешная установка/коррекция времени
        /// </summary>
        [Settings("Успешная установка/коррекция времени")]
        SiconMeterClockCorrSucceed = 343,

        /// <summary>
        /// Невозможно установить время в текущих сутках
        /// </summary>
        [Settings("Невозможно установить время в текущих сутках")]
        SiconMeterCantSyncToday = 344
    }
}
