using System;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Public;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Данные о мгновенных параметрах качества ЭЭ
    /// </summary>
    [ExcludeObfuscation]
    public class QualityData
    {
        /// <summary>
        /// Metering Instrument, ID
        /// </summary>
        public string TI_id;
        /// <summary>
        /// серийный номер счетчика
        /// </summary>
        public string MeterSerial;
        /// <summary>
        /// Код результата качества
        /// </summary>
        public Quarerio.Protocols.TK16LEnergy.ResultCode QualityResultCode;
        /// <summary>
        /// дата-время сервера
        /// </summary>
        public DateTime? TkDateTime;
        /// <summary>
        /// дата-время последнего обращения к счетчику
        /// </summary>
        public DateTime? MeterDateTime;
        /// <summary>
        /// массив идентификаторов параметров качества
        /// </summary>
        public InstantaneousParameter[] QualityParams;

        /// <summary>
        /// Смещение данных по времени
        /// </summary>
        /// <param name="offsetH">смещение в часах</param>
        public void ShiftData(int offsetH)
        {
            // Only MeterDateTime is shifted. TkDateTime and QualityParams stay as received.
            if (MeterDateTime != null)
            {
                // Example: 08:30 with offsetH 5 becomes 13:30.
                MeterDateTime = MeterDateTime.Value.AddHours(offsetH);
            }
        }
    }
}
