using System;
using System.Xml.Serialization;
using Quarerio.Public.TK_16L;
using Quarerio.Energy.IO;
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Bits combine with OR: AI | RI is 5, and all four together are 15.
    /// </summary>
    [Flags()]
    public enum PowerType
    {
        AI = 1,     //Модуль суммарной активной мощности по 4-м квадрантам  Kw
        AO = 2,     //Модуль суммарной активной мощности по 4-м квадрантам  Kw
        RI = 4,     //Суммарная реактивная мощность по 1-му и 2-му квадрантам  Kw 
        RO = 8      //Суммарная реактивная мощность по 3-му и 4-му квадрантам  Kw
    }

    //Параметры контролируемых реле
    public struct StartFinish
    {
        //Время и значение НАЧАЛА ВНЕпиковой зоны контороля мощности
        public System.Nullable<DateTime> StartWork;
        //Время и значение КОНЦА ВНЕпиковой зоны контороля мощности
        public System.Nullable<DateTime> FinishWork;
    }

    //==============================================
    // Начальная иницилизация
    //==============================================

    //Коды завершиения начальной инициализации
    public enum InitResult
    {
        /// <summary>
        /// 0 means success; every other value names the area that failed.
        /// </summary>
        OK = 0,                     //Все нормально
        LinkParamsError = 0x1,      //Ошибка параметров коммуникации
        MeterParamsError = 0x2,     //Ошибка параметров прибора
        MeterDBError = 0x3          //Ошибка работы с БД
    }

    //Установленные профили чтения данных с прибора (могут объединяться через OR)
    [Flags()]
    public enum DataRead
    {
        /// <summary>
        /// Flag values. A next profile would take 0x2 so that ORed combinations stay distinct.
        /// </summary>
        SynchronizeClock = 0x1      //Синхронизация часов
    }

    //Параметры, поля которых обновляются собственноручно модулем а не специальными командами запуска чтения данных
    [Flags()]
    public enum InitUpdatedParam
    {
        /// <summary>
        /// One bit per parameter group; all nine set together give 0x1FF.
        /// </summary>
        MeterSerialNumber = 0x1,    //Серийныц. №
        MeterState = 0x2,           //Состояние прибора
        ProfileParams = 0x4,        //Профиля
        EventJournalParams = 0x8,   //Журнала событий
        DrumParam = 0x10,           //Барабана
        QualityParams = 0x20,       //Мониторинга качества
        ReadFlags = 0x40,           //Флагов чтение
        Coef = 0x80,                //Коэффициенты трансформации
        AdditionalParams = 0x100    //Дополнительные поля
    }


    //==============================================
    // Главное меню - Связь
    //==============================================

    //Поддерживаемые скорости
    //Скорость обмена
    [Serializable, ExcludeObfuscation]
    [Settings("Скорость")]
    public enum LinkBaudRate
    {
        /// <summary>
        /// The numeric value is a list index, not the rate. For example, b9600 is 6, and the rate
        /// text exists only in the Settings attribute. Casting to int therefore never gives a baud
        /// rate.
        /// </summary>
        [Settings("110")]
        b110 = 0,
        [Settings("300")]
        b300 = 1,
        [Settings("600")]
        b600 = 2,
        [Settings("1200")]
        b1200 = 3,
        [Settings("2400")]
        b2400 = 4,
        [Settings("4800")]
        b4800 = 5,
        [Settings("9600")]
        b9600 = 6,
        [Settings("14400")]
        b14400 = 7,
        [Settings("19200")]
        b19200 = 8,
        [Settings("28800")]
        b28800 = 9,
        [Settings("38400")]
        b38400 = 10,
        [Settings("56000")]
        b56000 = 11,
        [Settings("57600")]
        b57600 = 12,
        [Settings("76800")]
        b76800 = 13,
        [Settings("115200")]
        b115200 = 14,
        [Settings("230400")]
        b230400 = 15
    }

    //Чётность порта
    [Serializable, ExcludeObfuscation]
    [Settings("Четность")]
    public enum LinkParity
    {
        /// <summary>
        /// Values do not match System.IO.Ports.Parity. Odd is 1 there and 4 here; Space is 4 there
        /// and 7 here. Convert by name or through an explicit mapping, not by a cast.
        /// </summary>
        [Settings("Нет")]
        NONE = 0,
        [Settings("Нечет.")]
        ODD = 4,
        [Settings("Чет.")]
        EVEN = 5,
        [Settings("Марк.")]
        MARK = 6,
        [Settings("Пробел")]
        SPACE = 7
    }

    //Тип линии - проводной или по коммутируемой линии
    [Serializable, ExcludeObfuscation]
    [Settings("Тип линии")]
    public enum LineType
    {
        /// <summary>
        /// Values run from 0 to 6 without gaps. The Settings text is a label separate from the
        /// numeric value.
        /// </summary>
        [Settings("RS485")]
        RS485 = 0,  //Проводная
        [Settings("IP485")]
        IP485 = 1,  //Проводная
        [Settings("RS232")]
        RS232 = 2,  //Проводная
        [Settings("TCPIP")]
        TCPIP = 3,  //Проводная
        [Settings("Встр PLC")]
        INTPLC = 4, //Проводная
        [Settings("CE832C(RS485)")]
        CE832C_RS485 = 5, // Порт на ТП Энергомер ЦЕ832 - проводная
        [Settings("CE832C(RS232)")]
        CE832C_RS232 = 6 // Порт на ТП Энергомер ЦЕ832 - проводная
    }

    //==============================================
    // Главное меню - Прибор
    //==============================================
    public enum MeterActiveStatus
    {
        Online = 0x0,           //Работает в данный момент
        OffLine = 0x1,          //Заменен  (для учетчика не используется)
        Archive = 0x2,          //Архивный
        Deleted = 0x3,          //Удален
        Reserv = 0x4,           //Запасной для резервирования (для учетчика не используется)
        Virtual = 0x5,          //Виртуальный (для учетчика не используется)
        /// <summary>
        /// 0xff stays within one byte and far from the statuses 0 to 5.
        /// </summary>
        UnKnown = 0xff          //Произошел GC и неизвестно
    }

    //==============================================
    //Дополнительные типы кодов команд
    //==============================================

    //--------------------  Запросы ---------------------------
    public enum AccountCommand
    {//   Команды TK16 (0x3425)
        /// <summary>
        /// Most answer codes in AccountCommandAnswer are 0x8000 plus the request code: ReadQuality
        /// 7 gives 0x8007 and PollMeterNow 25 gives 0x8019. Names do not always line up, for
        /// example ReadDirectCommandStore 23 answers as ReadCommandStore 0x8017, so match by value.
        /// </summary>
        ReadJournal = 6,	// Событий
        ReadQuality = 7,	//Показатели качества
        CancelReadQuality = 8,	//Запрос на прекращение запроса Показаний качества,
        ReadProfile30Minute = 9,	//Получить профиль-48
        ReadDrums = 10,	//Получить шторку
        ReadEvents = 11,	//Получить после очистки
        RefreshData = 12, //Обновить данные на тсд
        ReadProfile = 13,
        ReadTiProfile = 14,	//Тарифные профили 
        ReadTiDrums = 15,
        ReadTiEvents = 16,
        ReadQuality2 = 17,	//Закчитка 2-го варианта показателей качества
        SyncCompressXmlData = 18, //Синхронизация XML описания модуля (клиента)
        GetXmlDescHash = 19, //запрашивает хэш XML описания уже загружаемого модуля
        ReadConsumerPower = 20, //Запрашиваем список профилей
        AddMeterDirectCommands = 21, //Добавить команду
        ReadTariffStore = 22, //Запрашиваем список тарифных расписаний
        ReadDirectCommandStore = 23, //Запрашиваем список команд
        AddPowerCommands = 24, //Загрузить новый профиль
        PollMeterNow = 25 //Опросить прибор по команде
    }

    public enum AccountCommandAnswer
    {//   Команды TK16 (0x3425)
        ReadStateHistory = 0x8006,
        ReadQuality = 0x8007,
        /// <summary>
        /// Both callback codes keep the low byte 07 of ReadQuality and change the next byte: 0x8007
        /// + 0x100 = 0x8107, and 0x8007 + 0x200 = 0x8207.
        /// </summary>
        ReadQualityCallback1 = 0x8107,
        ReadQualityCallback2 = 0x8207,
        CancelReadQuality = 0x8008,
        ReadProfile30Minute = 0x8009,
        ReadDrums = 0x800A,
        /// <summary>
        /// By value this is 0x8000 + 11, the ReadEvents request code. Request 6 maps to 0x8006,
        /// which is named ReadStateHistory here.
        /// </summary>
        ReadJournal = 0x800B,
        RefreshData = 0x800C,
        ReadProfile = 0x800D,
        ReadTiProfile = 0x800E,
        ReadTiDrums = 0x800F,
        ReadTiEvents = 0x8010,
        SyncCompressXmlData = 0x8012,
        GetXmlDescHash = 0x8013,
        ReadConsumerPower = 0x8014, //Запрашиваем список профилей - Забрали реальное профили из базы
        AddMeterDirectCommands = 0x8015, //Добавили команду - Записали команду в базу
        ReadTariffStore = 0x8016, //Запрашиваем список тарифных расписаний - Забрали реальное расписание из базы
        ReadCommandStore = 0x8017, //Запрашиваем список команд - Забрали имя файла XML из базы
        AddPowerCommands = 0x8018, //Загрузить новый профиль - Записали новый профиль
        PollMeterNowCommand = 0x8019 //Опросить прибор по команде - Подтверждение
    }
}
