using System;
using Quarerio.Common.Shared;
using Quarerio.Public.Exceptions;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Ошибка данных счетчика
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_Exceptions : TMy_Exception
    {
        public Energy_Meter_Exceptions(string message, int errorCode)
            : base(message, ExceptionClass.MeterData, errorCode)
        {
        }
    }

    /// <summary>
    /// Ошибка обмена с счетчиком (библиотеки счетчика)
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_Meter_ProtocolException : TMy_Exception
    {
        public Energy_Meter_ProtocolException(string message, int errorCode, Exception innerException)
            : base(message, ExceptionClass.Protocol, errorCode, innerException)
        {
        }
    }

    /// <summary>
    /// Ошибка процедуры опроса счетчика
    /// </summary>
    [ExcludeObfuscation]
    public class Energy_ModulePollProcedureException : TMy_Exception
    {
        public Energy_ModulePollProcedureException(string message, int errorCode)
            : base(message, ExceptionClass.PollProcedure, errorCode)
        {
        }
    }

    /// <summary>
    /// Предупреждения библиотеки счетчика
    /// </summary>
    [ExcludeObfuscation]
    public enum enum_Energy_Meter_WarningCode
    {
        /// <summary>
        /// Same code as enum_StandartError.ProtocolInternalError, so the session journal shows it
        /// as such.
        /// </summary>
        [Settings("Внутренняя ошибка библиотеки")]
        INTERNAL_METER_ERROR = 3007,
        [Settings("Счетчик выключен")]
        METER_TURNED_OFF = 2,
    }

    /// <summary>
    /// Коды ошибок процедуры опроса
    /// </summary>
    [ExcludeObfuscation]
    public enum enum_Energy_ModulePollProcedureErrorCode
    {
        [Settings("Не задан серийный номер")]
        NotSetSerial = 1,
        [Settings("Счетчик не инициализирован")]
        NotInitMeter = 2,
        [Settings("Порт не создан")]
        CreatePort = 3,
        [Settings("Неверные настройки коррекции времени")]
        BadClockCorrectionSettings = 4,
        [Settings("Библиотека счетчика некорректна")]
        BadMeterLibrary = 5,
        [Settings("Неверный серийный номер")]
        BadMeterSerial = 6,
        [Settings("Неверные правила перехода зима-лето")]
        BadDstRules = 7,
        [Settings("Неверная конфигурация профиля")]
        BadProfileConfigForPoll = 8,
        [Settings("Слишком большое отклонение часов")]
        HugeClockDifference = 9,
        [Settings("Коррекция времени не удалась")]
        TimeCorrectionFail = 10,
    }
}
