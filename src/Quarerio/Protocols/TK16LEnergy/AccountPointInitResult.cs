using System;
using System.Collections.Generic;

using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Класс с данными о результатах установки конфигурации ТУ
    /// </summary>
    public class AccountPointInitResult
    {
        /// <summary>
        /// Идентификатор точки учёта
        /// </summary>
        public byte[] AccountPointID;
        /// <summary>
        /// Данные об инициализации счётчиков ТУ
        /// </summary>
        public List<AccountPointMeterInitResult> MetersInitResult = new List<AccountPointMeterInitResult>();
    }
    /// <summary>
    /// Данные ответа результатов установки конфигурации для счётчика ТУ
    /// </summary>
    public class AccountPointMeterInitResult
    {
        /// <summary>
        /// Серийный номер
        /// </summary>
        public string SerialNumber;
        /// <summary>
        /// Результат установки конфигурации
        /// </summary>
        public InitResult OperationResult;
        /// <summary>
        /// Дополнительные данные установки конфигурации
        /// </summary>
        public string OperationResultParams;
        /// <summary>
        /// Признак обновлёных параметров счётчика
        /// </summary>
        public InitUpdatedParam ParamsUpdatedSet;
        /// <summary>
        /// Признак работы счётчика
        /// </summary>
        public MeterActiveStatus ActiveStatus;
        /// <summary>
        /// Код состояния обработки
        /// </summary>
        public byte OkServerAndMetersParams;
        /// <summary>
        /// Код состояния связи последнего сеанса
        /// </summary>
        public byte LastLinkState;
        /// <summary>
        /// Код ошибки последнего сеанса
        /// </summary>
        public byte LastSessionErrorCode;
        /// <summary>
        /// Код выполняемой операции
        /// </summary>
        public byte CurrentOperation;
        /// <summary>
        /// Момент времени последней регистрации счётчика в БД
        /// </summary>
        public DateTime? RegisterDateTime;
        /// <summary>
        /// Момент времени начала первого записанного профиля в базе данных
        /// </summary>
        public DateTime? ProfileStartDateTime;
        /// <summary>
        /// Момент времени начала последнего записанного профиля в базе данных
        /// </summary>
        public DateTime? ProfileFinishDateTime;
    }
}
