/*
 * Error codes for concentrator and meter operations, each carrying a Russian caption in its
 * Settings attribute. Values 0 to 18 are contiguous, and 101 to 104 form a separate group whose
 * captions share one prefix. Numbers 19 to 100 are unassigned, so casting one of them gives an
 * unnamed value.
 */
using System.Runtime.Serialization.Formatters.Binary;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.IO; 
using Quarerio.Energy.PLC.PlcMeter;
using Quarerio.Energy.PLC.PlcMeter.Commands;
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC
{
    [ExcludeObfuscation]
    public enum EPLCIIErrorCode
    {
        /// <summary>
        /// OK is 0, so a default EPLCIIErrorCode means no error.
        /// </summary>
        [Settings("Ошибок нет")]
        OK = 0, 
        [Settings("Нет ответа от концентратора")]
        M225ErrorOnRead = 1, 
        [Settings("Некорректные данные в ответе")]
        M225InvalidCommandData = 2, 
        [Settings("Некорректное содержимое ответа")]
        M225NotFormatCommandData = 3, 
        [Settings("Некорректные аргументы команды")]
        InvalidArguments = 4, 
        /// <summary>
        /// A general error code, kept apart from the specific codes around it.
        /// </summary>
        [Settings("Ошибка")]
        Fail = 5, 
        [Settings("Счетчик не найден")]
        MeterNoFindInM225 = 6,
        [Settings("Неизвестный счетчик")]
        UnknownMeterType = 7,
        [Settings("Некорректный тип счетчика")]
        IncorrectMeterType = 8,
        [Settings("Не указан номер тарфной зоны")]
        NotAllDayHalfHourTimeZoneSet = 9,
        [Settings("Превышено максимальное число тарифных зон")]
        ExceedMaxTariffZonesCount = 10,
        [Settings("Тариф не найден")]
        MeterTariffNotFind = 11,
        [Settings("Тариф не указан")]
        MeterTariffNotSet = 12,
        [Settings("Ошибка приема-передачи команды от концентратора к счетчику")]
        M225TrasmitReceiveError = 13,
        [Settings("Истекло время жизни команды счетчику")]
        M225CmdLifeTimeExpires = 14,
        [Settings("Тайм-аут чтения ответа")]
        M225CmdReadAnswerTimeOut = 15,
        /// <summary>
        /// Only this caption carries a PLCI: prefix.
        /// </summary>
        [Settings("PLCI: Неверный пароль концентратора")]
        M225plcIInvalidPassword = 16,
        [Settings("Нет связи со счетчиком")]
        M225MeterOffline = 17,
        [Settings("Модем занят")]
        M225ModemBusy = 18,
        /// <summary>
        /// The jump from 18 to 101 is explicit. A member added after MatrixDecodeDataError without
        /// a value would get 105.
        /// </summary>
        [Settings("Матрица: Неверные вводные параметры")]
        MatrixInvalidParameters = 101,
        [Settings("Матрица: За отведенный тайм-аут данных не поступило")]
        MatrixWaitDataTimeOutExp = 102,
        [Settings("Матрица: Ошибка при работа с ресурсами")]
        MatrixWsrtException = 103,
        [Settings("Матрица: Ошибка декодирования ответа")]
        MatrixDecodeDataError = 104,
    };   
}
