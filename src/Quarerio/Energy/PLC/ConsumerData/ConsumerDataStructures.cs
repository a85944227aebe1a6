using System;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.ConsumerData {
    /// <summary>
    /// Приоритет команды
    /// </summary>
    [ExcludeObfuscation()]
    public enum ECommandPriority {
        /// <summary>
        /// Settings carries the display text shown to the user, so renaming a member changes no
        /// visible label, but renumbering it changes the stored value; DEFAULT must stay 0 so an
        /// unset priority reads as normal.
        /// </summary>
        [Settings("Нормальный")]
        DEFAULT = 0,
        /// <summary>
        /// HIGHT is the only raised level; a new higher level needs its own larger number rather
        /// than a reused one, so stored values keep their meaning.
        /// </summary>
        [Settings("Высокий")]
        HIGHT = 1,
    }

    /// <summary>
    /// состояние команды
    /// </summary>
    [ExcludeObfuscation()]
    public enum EConsumerMeterCommandStatus { // максимум 255!!! но реальное использование - не больше 64
        /// <summary>
        /// В очереди
        /// </summary>
        [Settings("В очереди")]
        InQuery = 1,
        /// <summary>
        /// В обработке
        /// </summary>
        [Settings("В обработке")]
        InProcess = 2,
        /// <summary>
        /// Выполнена и успешно
        /// </summary>
        [Settings("Успешно")]
        DoneSucceed = 3,
        /// <summary>
        /// Выполнена и неудаечно
        /// </summary>
        [Settings("Неуспешно")]
        DoneUnSucceed = 4,
        /// <summary>
        /// Ошибка при обработке
        /// </summary>
        [Settings("Ошибка")]
        Fail = 5,
        /// <summary>
        /// До истечения срока жизни команду не успели отработать
        /// </summary>
        [Settings("Истекло время жизни")]
        FailLifeTime = 6,
    }

    /// <summary>
    /// Тип команды для счетчика в сообщении ConsumerControllerAlert_Command_Tariff
    /// </summary>
    [ExcludeObfuscation()]
    public enum EConsumerMeterTariffCommandType { // максимум 255!!!
        /// <summary>
        /// неизвестно
        /// </summary>
        [Settings("Неизвестно")]
        Unknown = 0,
        /// <summary>
        /// установка тарифных интревалов
        /// </summary>
        [Settings("Установка тарифных интервалов")]
        SetTariffIntervals = 1,
        /// <summary>
        /// Установка кол-ва тарифов
        /// </summary>
        [Settings("Установка кол-ва тарифов")]
        SetTariffsCount = 2,
        /// <summary>
        /// Установка празд. дней
        /// </summary>
        [Settings("Установка празд. дней")]
        SetHoliDays = 3,
        /// <summary>
        /// Установка праздничных дней месяца
        /// </summary>
        [Settings("Установка празд. дней месяца")]
        SetHoliDaysOfMonth = 4,
    }

    /// <summary>
    /// Тариф (счетчика)
    /// </summary>
    [ExcludeObfuscation()]
    public enum ETariffNum {
        /// <summary>
        /// Тариф 1
        /// </summary>
        [Settings("Т1")]
        T1 = 0,
        /// <summary>
        /// Тариф 2
        /// </summary>
        [Settings("Т2")]
        T2 = 1,
        /// <summary>
        /// Тариф 3
        /// </summary>
        [Settings("Т3")]
        T3 = 2,
        /// <summary>
        /// Тариф 4
        /// </summary>
        [Settings("Т4")]
        T4 = 3,
    }

    /// <summary>
    /// Тарифный месяц
    /// </summary>
    [Flags]
    [ExcludeObfuscation()]
    public enum ETariffMonths {
        /// <summary>
        /// Ни одного месяца
        /// </summary>
        None = 0,
        /// <summary>
        /// Январь
        /// </summary>
        [Settings("Январь")]
        January = 1,
        /// <summary>
        /// Февраль
        /// </summary>
        [Settings("Февраль")]
        February = 2,
        /// <summary>
        /// Март
        /// </summary>
        [Settings("Март")]
        March = 4,
        /// <summary>
        /// Апрель
        /// </summary>
        [Settings("Апрель")]
        April = 8,
        /// <summary>
        /// Май
        /// </summary>
        [Settings("Май")]
        May = 16,
        /// <summary>
        /// Июнь
        /// </summary>
        [Settings("Июнь")]
        June = 32,
        /// <summary>
        /// Июль
        /// </summary>
        [Settings("Июль")]
        July = 64,
        /// <summary>
        /// Август
        /// </summary>
        [Settings("Август")]
        August = 128,
        /// <summary>
        /// Сентябрь
        /// </summary>
        [Settings("Сентябрь")]
        September = 256,
        /// <summary>
        /// Октябрь
        /// </summary>
        [Settings("Октябрь")]
        October = 512,
        /// <summary>
        /// Ноябрь
        /// </summary>
        [Settings("Ноябрь")]
        November = 1024,
        /// <summary>
        /// Декабрь
        /// </summary>
        [Settings("Декабрь")]
        December = 2048,
    }

    /// <summary>
    /// Тип команды для счетчика для упр-я мощностью
    /// </summary>
    public enum EConsumerPowerManagementCommandType { // максимум 255!!!
        /// <summary>
        /// неизвестно
        /// </summary>
        [Settings("Неизвестно")]
        Unknown = 0,
        /// <summary>
        /// установка лимита мощности
        /// </summary>
        [Settings("Установка лимита мощности")]
        SetPowerLimit = 1,
        /// <summary>
        /// Установка лимита энергии
        /// </summary>
        [Settings("Установка лимита энергии")]
        SetEnergyMonthLimit = 2,
        /// <summary>
        /// Включение/отключение абонента
        /// </summary>
        [Settings("Включение/отключение абонента")]
        SetReleMode = 3,
    }

    /// <summary>
    /// Если абонент вылезает за лимиты (мощности или энергии), то ... .
    /// </summary>
    [ExcludeObfuscation()]
    public enum ELimitExceedMode {
        /// <summary>
        /// неизвестно
        /// </summary>
        [Settings("Неизвестно")]
        Unknown = 0,
        /// <summary>
        /// Отключить потребителя
        /// </summary>
        [Settings("Отключить потребителя")]
        DisableConsumer = 1,
        /// <summary>
        /// Игнорировать
        /// </summary>
        [Settings("Игнорировать")]
        DoNothing = 2,
    }

    /// <summary>
    /// Режим реле счетчика
    /// </summary>
    [ExcludeObfuscation()]
    public enum EMeterReleMode {

        /// <summary>
        /// неизвестно
        /// </summary>
        [Settings("Неизвестно")]
        Unknown = 0,
        /// <summary>
        /// Реле включено
        /// </summary>
        [Settings("Включено")]
        ReleOn = 1,
        /// <summary>
        /// Реле отключено
        /// </summary>
        [Settings("Выключено")]
        ReleOff = 2,
    }
}
