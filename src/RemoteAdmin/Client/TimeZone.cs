using System;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Kernel;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Часовой пояс контроллера: строка описания пояса (формат TimeOperations.TimeZoneInfoToStr)
    /// и её текст для пользователя.
    /// </summary>
    public class TimeZone
    {
        private string _name = string.Empty;
        private string _timeZone = string.Empty;

        /// <summary>
        /// Установить пояс.
        /// </summary>
        /// <param name="name">Название пояса для показа; пусто - название из строки пояса.</param>
        /// <param name="timeZone">Строка описания пояса.</param>
        public void Init(string name, string timeZone)
        {
            _name = name ?? string.Empty;
            _timeZone = timeZone ?? string.Empty;
        }

        /// <summary>
        /// Текст пояса: название, смещение от UTC и правило перехода на летнее время.
        /// Строка, которую не удалось разобрать, возвращается как есть.
        /// </summary>
        public string TimeZoneInfo
        {
            get
            {
                API.TIME_ZONE_INFORMATION tzi;
                if (!TimeOperations.StrToTimeZoneInfo(_timeZone, out tzi))
                    return _timeZone;

                string name = _name.Length > 0 ? _name : tzi.StandardName;
                string info = string.Format("{0} (UTC{1})", name, OffsetToStr(tzi.Bias + tzi.StandardBias));
                if (tzi.DaylightBias != 0)
                    info += string.Format(", летнее время {0} (UTC{1}) с {2:00}.{3} по {4:00}.{5}",
                        tzi.DaylightName, OffsetToStr(tzi.Bias + tzi.DaylightBias),
                        tzi.DaylightDate.Month, tzi.DaylightDate.Day, tzi.StandardDate.Month, tzi.StandardDate.Day);
                return info;
            }
        }

        private static string OffsetToStr(int bias)
        {
            // Bias - минуты от местного времени до UTC, смещение пояса - с обратным знаком.
            int offset = -bias;
            return string.Format("{0}{1:00}:{2:00}", offset < 0 ? "-" : "+", Math.Abs(offset) / 60, Math.Abs(offset) % 60);
        }
    }
}
