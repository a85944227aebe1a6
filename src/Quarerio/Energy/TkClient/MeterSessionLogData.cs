using Quarerio.Energy.Common;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// ShiftData changes nothing here for any offsetH, so session log times stay as received.
    /// </summary>
    public class MeterSessionLogData
    {
        /// <summary>
        /// Идентификатор ТИ
        /// </summary>
        public string TI_id;

        public string MeterSerial;

        /// <summary>
        /// Содержимое журнала событий
        /// </summary>
        public EnergyServerEventLogBook SessionLogContainer;

        /// <summary>
        /// Журнал переполнен?
        /// </summary>
        public bool isLogFull = true;

        /// <summary>
        /// Смещение данных по времени
        /// </summary>
        /// <param name="offsetH">смещение в часах</param>
        public void ShiftData(int offsetH)
        {
        }
    }
}
