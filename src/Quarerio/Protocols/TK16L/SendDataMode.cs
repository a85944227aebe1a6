using System;
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16L
{
    #region TK16L COMMUNICATION PROTOCOL
    /// <summary>
    /// Режим формирования данных для сервера:
    /// после синхронизации времени счетчика с ЛВС - ответ содержит время, полученное перед операцией синхронизации
    /// или
    /// после передачи данных счетчику - ответ содержит подверждение времени полученное от счетчика
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum SendDataMode
    {
        /// <summary>
        /// AfterDateTimeSync replies with the time read before syncing; AfterConfirm replies with
        /// the time the meter confirmed.
        /// </summary>
        AfterDateTimeSync,
        AfterConfirm
    }

    #endregion
}
