using System;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Public;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;

namespace Quarerio.Energy.TkClient
{
    public class DrumsData
    {
        /// <summary>
        /// Metering Instrument, ID
        /// </summary>
        public string TI_id;

        public string MeterSerial;

        /// <summary>
        /// Дата/время последнего опроса
        /// </summary>
        public DateTime? RefreshDT = null;

        /// <summary>
        /// Полезное состояние
        /// </summary>
        public Energy_Meter_Drums_Container DrumsContainer;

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

            // Without a container or its array, only RefreshDT is shifted.
            if (null == DrumsContainer || null == DrumsContainer.Drums_Array)
            {
                return;
            }

            //смещение в часах
            foreach (var values in DrumsContainer.Drums_Array)
            {
                // Each element is changed in place, so every holder of the same array sees the
                // shifted Date_Check, and a second call shifts it again.
                values.Date_Check = values.Date_Check.AddHours(offsetH);
            }
        }
    }
}
