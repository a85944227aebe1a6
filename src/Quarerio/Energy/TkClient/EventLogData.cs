using System;
using Quarerio.Energy.Common;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Event log of one TI and meter. isLogFull starts as true until it is set otherwise.
    /// </summary>
    public class EventLogData
    {
        /// <summary>
        /// Идентификатор ТИ
        /// </summary>
        public string TI_id;

        public string MeterSerial;

        /// <summary>
        /// Дата и время последнего опроса журнала событий
        /// </summary>
        public DateTime? RefreshDT = null;

        /// <summary>
        /// Содержимое журнала событий
        /// </summary>
        public Energy_Meter_Profile_Events_State EventLogContainer;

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
            //смещение в часах
            if (RefreshDT.HasValue)
            {
                RefreshDT = RefreshDT.Value.AddHours(offsetH);
            }

            // Without a container or its event array, only RefreshDT is shifted.
            if (null == EventLogContainer || null == EventLogContainer.Event_array)
            {
                return;
            }

            //смещение в часах
            foreach (var values in EventLogContainer.Event_array)
            {
                // Events are updated in place, so calling ShiftData twice shifts them twice.
                values.event_datetime = values.event_datetime.AddHours(offsetH);
            }
        }
    }
}
