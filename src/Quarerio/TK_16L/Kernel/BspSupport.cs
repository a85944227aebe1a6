using System;
using System.Runtime.InteropServices;
using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    /// <summary>
    /// Часовой пояс системы. На Windows CE - вызовы Coredll; на других платформах пояс читается
    /// из TimeZoneInfo.Local, а установка не выполняется.
    /// </summary>
    public static class BspSupport
    {
        private const uint TIME_ZONE_ID_INVALID = 0xFFFFFFFF;

        [DllImport("Coredll.dll", EntryPoint = "GetTimeZoneInformation", SetLastError = true)]
        private static extern uint GetTimeZoneInformationCE(out API.TIME_ZONE_INFORMATION lpTimeZoneInformation);

        [DllImport("Coredll.dll", EntryPoint = "SetTimeZoneInformation", SetLastError = true)]
        private static extern bool SetTimeZoneInformationCE(ref API.TIME_ZONE_INFORMATION lpTimeZoneInformation);

        /// <summary>
        /// Прочитать часовой пояс системы
        /// </summary>
        public static bool GetTimeZone(out API.TIME_ZONE_INFORMATION timeZoneInfo)
        {
            if (API.IsWindowsCE())
            {
                return GetTimeZoneInformationCE(out timeZoneInfo) != TIME_ZONE_ID_INVALID;
            }

            timeZoneInfo = new API.TIME_ZONE_INFORMATION();
            try
            {
                TimeZoneInfo local = TimeZoneInfo.Local;
                DateTime now = DateTime.Now;
                // Bias is minutes to add to local time to get UTC, so UTC+3 gives -180.
                timeZoneInfo.Bias = -(int)local.BaseUtcOffset.TotalMinutes;
                timeZoneInfo.StandardName = local.StandardName;
                timeZoneInfo.DaylightName = local.DaylightName;
                TimeZoneInfo.AdjustmentRule[] rules = local.GetAdjustmentRules();
                for (int i = 0; i < rules.Length; i++)
                {
                    TimeZoneInfo.AdjustmentRule rule = rules[i];
                    if (rule.DateStart > now || rule.DateEnd < now || rule.DaylightDelta == TimeSpan.Zero)
                        continue;
                    timeZoneInfo.DaylightBias = -(int)rule.DaylightDelta.TotalMinutes;
                    SetTransition(ref timeZoneInfo.DaylightDate, rule.DaylightTransitionStart);
                    SetTransition(ref timeZoneInfo.StandardDate, rule.DaylightTransitionEnd);
                    break;
                }
                return true;
            }
            catch (Exception ex)
            {
                BelrilixDiagnose.WriteException("BspSupport.GetTimeZone", ex);
                return false;
            }
        }

        /// <summary>
        /// Установить часовой пояс системы
        /// </summary>
        public static bool SetTimeZone(API.TIME_ZONE_INFORMATION timeZoneInfo)
        {
            if (API.IsWindowsCE())
            {
                return SetTimeZoneInformationCE(ref timeZoneInfo);
            }
            return false;
        }

        /// <summary>
        /// A floating rule becomes month, week of month (5 = last) and weekday, as in
        /// TIME_ZONE_INFORMATION; a fixed-date rule keeps its day with DayOfWeek 0.
        /// </summary>
        private static void SetTransition(ref API.SYSTEMTIME systemTime, TimeZoneInfo.TransitionTime transition)
        {
            systemTime.Year = 0;
            systemTime.Month = (ushort)transition.Month;
            systemTime.Day = (ushort)(transition.IsFixedDateRule ? transition.Day : transition.Week);
            systemTime.DayOfWeek = (ushort)(transition.IsFixedDateRule ? 0 : (int)transition.DayOfWeek);
            systemTime.Hour = (ushort)transition.TimeOfDay.Hour;
            systemTime.Minute = (ushort)transition.TimeOfDay.Minute;
            systemTime.Second = (ushort)transition.TimeOfDay.Second;
            systemTime.MilliSecond = 0;
        }
    }
}
