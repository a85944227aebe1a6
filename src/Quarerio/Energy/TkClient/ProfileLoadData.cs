using System;
using System.Collections.Generic;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Public;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Profile readings for one TI and meter. ShiftData moves only the timestamps below, not the
    /// channel values, and null times stay null.
    /// </summary>
    public class ProfileLoadData
    {
        /// <summary>
        /// Metering Instrument, ID
        /// </summary>
        public string TI_id;

        public string MeterSerial;

        /// <summary>
        /// Дата/время последнего опроса профиля
        /// </summary>
        public DateTime? RefreshDT = null;

        /// <summary>
        /// Сроки выборки профиля: Дата/время начала
        /// </summary>
        public DateTime? DataStartDT = null;

        /// <summary>
        /// Сроки выборки профиля: Дата/время конца
        /// </summary>
        public DateTime? DataEndDT = null;

        /// <summary>
        /// Период опреции по считыванию профиля
        /// </summary>
        public UInt16 ProfilePeriod_sec = 1800;

        /// <summary>
        /// Полезное состояние
        /// </summary>
        public List<ProfileChannelValues> DataByChannels;

        /// <summary>
        /// Смещение данных по времени
        /// </summary>
        /// <param name="offsetH">смещение в часах</param>
        public void ShiftData(int offsetH)
        {
            //смещение в часах
            if (RefreshDT.HasValue)
            {
                // Example: 12:00 with offsetH -3 becomes 09:00. A result outside the DateTime
                // range throws.
                RefreshDT = RefreshDT.Value.AddHours(offsetH);
            }

            //смещение в часах
            if (DataStartDT.HasValue)
            {
                // Start and end move by the same number of hours, so the sample window keeps its
                // length.
                DataStartDT = DataStartDT.Value.AddHours(offsetH);
            }

            //смещение в часах
            if (DataEndDT.HasValue)
            {
                DataEndDT = DataEndDT.Value.AddHours(offsetH);
            }
        }
    }

    /// <summary>
    /// Same as ProfileLoadData, but per TI only, with no refresh time to shift.
    /// </summary>
    public class TiProfileLoadData
    {
        /// <summary>
        /// Metering Instrument, ID
        /// </summary>
        public string TI_id;

        /// <summary>
        /// Сроки выборки профиля: Дата/время начала
        /// </summary>
        public DateTime? DataStartDT = null;

        /// <summary>
        /// Сроки выборки профиля: Дата/время конца
        /// </summary>
        public DateTime? DataEndDT = null;

        /// <summary>
        /// Период опреции по считыванию профиля
        /// </summary>
        public UInt16 ProfilePeriod_sec = 1800;

        /// <summary>
        /// Полезное состояние
        /// </summary>
        public List<TiProfileChannelValues> DataByChannels;

        /// <summary>
        /// Смещение данных по времени
        /// </summary>
        /// <param name="offsetH">смещение в часах</param>
        public void ShiftData(int offsetH)
        {
            //смещение в часах
            if (DataStartDT.HasValue)
            {
                // DataByChannels is left as is; only the window bounds move.
                DataStartDT = DataStartDT.Value.AddHours(offsetH);
            }

            //смещение в часах
            if (DataEndDT.HasValue)
            {
                DataEndDT = DataEndDT.Value.AddHours(offsetH);
            }
        }
    }
}
