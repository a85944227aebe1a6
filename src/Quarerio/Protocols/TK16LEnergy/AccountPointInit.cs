using System;
using System.Collections.Generic;

using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Класс с данными о новой конфигурации точки учёта
    /// </summary>
    public class AccountPointInit
    {
        /// <summary>
        /// Идентификатор точки учёта
        /// </summary>
        public byte[] AccountPointID;
        /// <summary>
        /// Данные о новой конфигурации точки учёта
        /// </summary>
        public AccountInitParams InitParams;
    }
    /// <summary>
    /// Класс с параметрами инициализации точки учёта
    /// </summary>
    public class AccountInitParams
    {
        /// <summary>
        /// Наименование места присоединения ТУ
        /// </summary>
        public string MountingPlace;
        /// <summary>
        /// Маркировка ТУ
        /// </summary>
        public string Marking;
        /// <summary>
        /// Штрих-код
        /// </summary>
        public string BarCode;
        /// <summary>
        /// Дополнительные данные по ТУ
        /// </summary>
        public AccountPointAdditionalInfo AddInfo;
        /// <summary>
        /// Данные о коэффициентах трансформации
        /// </summary>
        public TransformKoeff TransformKoeff = new TransformKoeff();
        /// <summary>
        /// Соответствие номеров счётчиков в ТУ и их данных
        /// </summary>
        public List<MeterInitParams> MetersArray = new List<MeterInitParams>();
    }
    /// <summary>
    /// Данные инициализации для счётчика ТУ
    /// </summary>
    public class MeterInitParams
    {
        /// <summary>
        /// Заводской номер
        /// </summary>
        public string SerialNumber;
        /// <summary>
        /// Наименование места присоединения ТУ
        /// </summary>
        public string MountingPlace;
        /// <summary>
        /// Маркировка ТУ
        /// </summary>
        public string Marking;
        /// <summary>
        /// Штрих-код
        /// </summary>
        public string BarCode;
        /// <summary>
        /// Данные установки параметров линка
        /// </summary>
        public MeterLinkParams LinkParams = new MeterLinkParams();
        /// <summary>
        /// Данные об установке параметров
        /// </summary>
        public MeterParams MeterParams = new MeterParams();
    }
    /// <summary>
    /// Параметры линка счётчика
    /// </summary>
    public class MeterLinkParams
    {
        /// <summary>
        /// Тип модели счётчика
        /// </summary>
        public UInt16 MeterType = 0;
        /// <summary>
        /// Сетевой адрес счётчика
        /// </summary>
        public string MeterAddress;
        /// <summary>
        /// Пароль счётчика
        /// </summary>
        public string Password;
        /// <summary>
        /// Линия доступа к данным общего пользования
        /// </summary>
        public LineAddress LineAddressCommonData = new LineAddress();
        /// <summary>
        /// Линия доступа к данным резервного пользования
        /// </summary>
        public LineAddress LineAddressReservData = new LineAddress();
        /// <summary>
        /// Линия доступа к снимку данных общего пользования
        /// </summary>
        public LineAddress LineAddressCommonSnapshot = new LineAddress();
        /// <summary>
        /// Линия доступа к снимку данных резервного пользования
        /// </summary>
        public LineAddress LineAddressReservSnapshot = new LineAddress();
        /// <summary>
        /// Параметры линка счётчика
        /// </summary>
        public LinkParams LinkParams = new LinkParams();
        /// <summary>
        /// Дополнительные данные линка свяни
        /// </summary>
        public byte[] AdditionalLinkParams = new byte[] { };
    }
    /// <summary>
    /// Параметры проифлей нагрузки
    /// </summary>
    public class MeterParams
    {
        /// <summary>
        /// Признак работы счётчика
        /// </summary>
        public MeterActiveStatus ActiveStatus;
        /// <summary>
        /// Зона данных о профилях мощности
        /// </summary>
        public MeterProfileParams ProfileParams = new MeterProfileParams();
        /// <summary>
        /// Параметры чтения журнала событий
        /// </summary>
        public MeterEventsJournalParams EventsJournalParams = new MeterEventsJournalParams();
        /// <summary>
        /// Зона данных о барабанах
        /// </summary>
        public MeterDrumsParams DrumsParams = new MeterDrumsParams();
        /// <summary>
        /// Зона данных о ПКЭ
        /// </summary>
        public MeterQualityParams QualityParams = new MeterQualityParams();
        /// <summary>
        /// Параметры наличия коэффициентов в счётчике
        /// </summary>
        public MeterCoefParams CoefParams = new MeterCoefParams();
        /// <summary>
        /// Базовые параметры считывания
        /// </summary>
        public MeterCommonParams CommonParams = new MeterCommonParams();
    }
    /// <summary>
    /// Параметры профилей нагрузки
    /// </summary>
    public class MeterProfileParams
    {
        /// <summary>
        /// Параметры конфигурации профилей нагрузки
        /// </summary>
        public List<MeterProfileConfig> ProfilesConfig = new List<MeterProfileConfig>();
        /// <summary>
        /// Дополнительные параметры
        /// </summary>
        public byte[] AdditinalProfileParams = new byte[] { };
    }
    /// <summary>
    /// Параметры конфигурации профиля нагрузки
    /// </summary>
    public class MeterProfileConfig
    {
        /// <summary>
        /// Интервал интегрирования
        /// </summary>
        public UInt16 IntegrationPeriodMin;
        /// <summary>
        /// Глубина хранения данных в дняю
        /// </summary>
        public UInt16 StorageDepthDays;
        /// <summary>
        /// Типы измерений, записываемые в профиль
        /// </summary>
        public PowerType Channels;
        /// <summary>
        /// Дополнительные данные
        /// </summary>
        public byte[] AdditionalData = new byte[] { };
    }
    /// <summary>
    /// Параметры журнала событий
    /// </summary>
    public class MeterEventsJournalParams
    {
        /// <summary>
        /// Рекомендуемый интервал принудительного считывания журнала событий при резкой неравномерности нагрузки в секундах
        /// </summary>
        public UInt16 RequestIntervalSec;
        /// <summary>
        /// Дополнительные параметры
        /// </summary>
        public byte[] AdditionalParams = new byte[] { };
    }
    /// <summary>
    /// Параметры базы данных барабанов
    /// </summary>
    public class MeterDrumsParams
    {
        /// <summary>
        /// Перечень барабанов данных показаний
        /// </summary>
        public PowerType ActiveDrums;
        /// <summary>
        /// Рекомендуемый интервал принудительного считывания
        /// </summary>
        public UInt16 RequestIntervalSec;
        /// <summary>
        /// Дополнительные параметры
        /// </summary>
        public byte[] AdditionalParams = new byte[] { };
    }
    /// <summary>
    /// Данные о ПКЭ
    /// </summary>
    public class MeterQualityParams
    {
        /// <summary>
        /// Режим опроса и выгрузки ПКЭ
        /// </summary>
        public QualityRequestMode RequestAndOutMode;
        /// <summary>
        /// Период обновления в СОПКЕ данных ПКЭ в мс
        /// </summary>
        public UInt32 RefreshRateMsec;
        /// <summary>
        /// Глубина хранения в базе данных ПКЭ
        /// </summary>
        public UInt16 RecordsCount;
        /// <summary>
        /// Дополнительные параметры
        /// </summary>
        public byte[] AdditionalParams;
    }
    /// <summary>
    /// Параметры характеризующие наличие и работу коэффициентов счётчика
    /// </summary>
    public class MeterCoefParams
    {
        /// <summary>
        /// Масштабный коэффициент
        /// </summary>
        public UInt32 CoefScale;
        /// <summary>
        /// Постоянная (либо ее обратная величина) счетчика электроэнергии в [имп./ кВт.ч]
        /// </summary>
        public UInt32 CoefImpulseKWt;
        /// <summary>
        /// Постоянная (либо ее обратная величина) счетчика электроэнергии  в [имп./ВАр.ч]
        /// </summary>
        public UInt32 CoefImpulseVR;
        /// <summary>
        /// Дополнительные параметры
        /// </summary>
        public byte[] AdditionalParams;
    }
    /// <summary>
    /// Базовые параметры считывания
    /// </summary>
    public class MeterCommonParams
    {
        /// <summary>
        /// Тип считываемых данных
        /// </summary>
        public DataRead DataRead;
        /// <summary>
        /// Глубина хранения данных в базе на сервере в днях
        /// </summary>
        public UInt16 DepthStorageDataDays;
        /// <summary>
        /// Глубина хранения статусов состояния связи
        /// </summary>
        public byte DepthStorageLinkStateDays;
        /// <summary>
        /// Максимальное количество неудачных попыток связи
        /// </summary>
        public byte CountLinkRetry;
        /// <summary>
        /// Максимально возможная разность времени счетчика и сервера в минутах
        /// </summary>
        public UInt16 MaximumDiffrenceDateTimeMin;
        /// <summary>
        /// Минимально возможная разность времени счетчика и сервера в секундах
        /// </summary>
        public UInt16 MinimumDiffrenceDateTimeSec;
        /// <summary>
        /// Задержка от текущего времени сервера для окончания опроса
        /// </summary>
        public UInt16 DelayLastProfileReadSec;
        /// <summary>
        /// Часовой пояс по локальному времени счетчика
        /// </summary>
        public string TimeZoneInfo;
        /// <summary>
        /// Дополнительные параметры
        /// </summary>
        public byte[] AdditionalParams;
        /// <summary>
        /// Период работы
        /// </summary>
        public List<StartFinish> WorkPeriods = new List<StartFinish>();
    }
}
