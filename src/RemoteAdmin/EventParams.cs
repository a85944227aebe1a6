using Quarerio.Common.Shared;
using Quarerio.Public;

namespace RemoteAdmin
{
    /// <summary>
    /// Параметры для объекта Event
    /// </summary>
    public struct EventParams
    {
        /// <summary>
        /// Сам объект синхронизации
        /// </summary>
        public SynchronizeEvent Event;

        /// <summary>
        /// Объект взвешивающий события
        /// </summary>
        public Stopwatch MeasureCreated;
        /// <summary>
        /// Максимальное время занятости объекта
        /// </summary>
        public int HoldTime;
    }
}
