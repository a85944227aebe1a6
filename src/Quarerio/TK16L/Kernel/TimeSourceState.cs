using System;
using Quarerio.Common.Shared;

namespace Quarerio.TK16L.Kernel
{
    /// <summary>
    /// Состояние источника точного времени контроллера: что и когда было установлено последним.
    /// </summary>
    public static class TimeSourceState
    {
        /// <summary>
        /// Тип источника времени
        /// </summary>
        public static TimeSyncType SyncTimeType = TimeSyncType.None;

        /// <summary>
        /// Состояние связи с источником времени
        /// </summary>
        public static TimeSyncLinkState TimeSourceLinkState = TimeSyncLinkState.None;

        /// <summary>
        /// Время последней установки, UTC
        /// </summary>
        public static DateTime LastSetDt = DateTime.MinValue;

        /// <summary>
        /// Последнее отклонение системных часов от источника, мс (положительное - часы спешат)
        /// </summary>
        public static long LastDeviation;
    }
}
