/*
 * Synchronizes the device clock and time zone from an NTP server or from a time source read over a
 * serial port, and keeps the time zone as a text string. TrySetTimeByNTPserver and
 * TrySetTimeByGPSorRch fetch a time and pass it to the SetTime chain. That chain first rejects
 * offsets above MaxAllowClockOffset_msec, then skips offsets below MaxClockOffset_msec unless an
 * hour has passed since the last correction, and finally writes the real-time clock and confirms
 * the write by reading it back. Time zones are parsed from strings by StrToTimeZoneInfo, formatted
 * back by TimeZoneInfoToStr, and applied and saved by SetTimeZone. Each outcome is recorded in
 * TimeSourceState and AppParams, which later calls read.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.SerialPorts;
using GPS = Quarerio.Common.Shared.GPS;

namespace Quarerio.TK16L.Kernel
{
    /// <summary>
    /// Операции с системным временем и часовым поясом
    /// </summary>
    public static class TimeOperations
    {
        /// <summary>
        /// Timeout in milliseconds passed to the Rch011 and GPS time readers for each port.
        /// </summary>
        public const int GPSReceiveTimeOut_msec = 10000;
        /// <summary>
        /// How long TrySetTimeByGPSorRch waits to lock GPS_Sync_port before it moves on to
        /// GPS_port.
        /// </summary>
        public const int PortLockTimeOut_msec = 5000;
        /// <summary>
        /// One hour in milliseconds; once this much time separates now from the last stored
        /// correction, IsForceSetTime makes SetTime write the clock even when the offset is below
        /// maxOffset.
        /// </summary>
        private const int _periodForceSetTime = 3600000;

        /// <summary>
        /// Port that is read only while locked; TrySetTimeByGPSorRch tries it first.
        /// </summary>
        public static ISynchronizeSerialPort GPS_Sync_port;
        /// <summary>
        /// Port read without locking; used when GPS_Sync_port is null, cannot be locked within
        /// PortLockTimeOut_msec, or returns no time.
        /// </summary>
        public static IHost_Serial_Port_Interface GPS_port;

        /// <summary>
        /// NTP host name; when it is null or empty, TrySetTimeByNTPserver reports no sync source
        /// and does nothing else.
        /// </summary>
        public static string NtpServerName = null;
        /// <summary>
        /// Offsets smaller than this are not corrected (MinDeltaFail) unless a forced hourly set is
        /// due.
        /// </summary>
        public static long MaxClockOffset_msec = 2000L;
        /// <summary>
        /// Largest offset that will be corrected; 0 or less turns the check off.
        /// </summary>
        public static long MaxAllowClockOffset_msec = 0L;
        /// <summary>
        /// Daylight saving state seen by the previous ChangeDaylightSavingTimeCheck call; null
        /// until the first call.
        /// </summary>
        private static bool? _isDaylightSavingTime = null;

        /// <summary>
        /// Overload that writes a journal entry on success and skips the maximum-offset check.
        /// </summary>
        public static bool SetTime(DateTime time, string timeZone, long delay, long maxOffset, out long delta, out ErrorCode errorCode)
        {
            return SetTime(time, timeZone, delay, maxOffset, out delta, out errorCode, false);
        }

        /// <summary>
        /// Guard overload. When maxallowclockdiff is positive, it rejects a source time that
        /// differs from the UTC clock by more than that many milliseconds, before anything is
        /// written. Example: clock 12:00:05.000, source 12:00:00.000 and limit 2000 give delta
        /// 5000, so the method returns false with MaxDeltaFail.
        /// </summary>
        public static bool SetTime(DateTime time, string timeZone, long delay, long maxOffset, out long delta, out ErrorCode errorCode, bool FirstTimeExecuteDoNotWriteToJournal, long maxallowclockdiff)
        {
            if (maxallowclockdiff > 0)
            {
                errorCode = ErrorCode.MaxDeltaFail;
                // A positive delta means the local clock is ahead of the source; when the check
                // passes, the inner overload overwrites delta and errorCode.
                delta = (long)(DateTime.UtcNow - time).TotalMilliseconds;
                TimeSourceState.LastDeviation = delta;
                if (Math.Abs(delta) > maxallowclockdiff)
                {
                    BelrilixDiagnose.WriteLine(string.Format("SetDateTime - Fail clock offset= {0} too big {1}", delta, maxallowclockdiff));
                    return false;
                }
            }
            return SetTime(time, timeZone, delay, maxOffset, out delta, out errorCode, FirstTimeExecuteDoNotWriteToJournal);
        }

        /// <summary>
        /// Устанавливает системное время и часы реального времени
        /// </summary>
        public static bool SetTime(DateTime time, string timeZone, long delay, long maxOffset, out long delta, out ErrorCode errorCode, bool FirstTimeExecuteDoNotWriteToJournal)
        {
            // Compares the source time with the UTC clock and then writes the RTC up to three
            // times, reading it back 4 s after each write to confirm the write held. It returns
            // true with errorCode OK only after a confirmed write. The stopwatch measures time
            // spent inside this method, and that time is added to the source time before each
            // comparison and each write.
            IntPtr thread = IntPtr.Zero;
            int oldPriority = -1;
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Reset();
                stopwatch.Start();
                // On Windows CE the thread priority number is lowered to 249 when it is above 249.
                // A return of int.MaxValue counts as a failed read. oldPriority is reset to -1
                // whenever nothing was changed, which tells the finally block to leave the
                // priority alone.
                if (API.IsWindowsCE())
                {
                    thread = API.GetCurrentThread();
                    oldPriority = API.CeGetThreadPriority(thread);
                    if (oldPriority != int.MaxValue && oldPriority > 249)
                    {
                        API.CeSetThreadPriority(thread, 249);
                    }
                    else
                    {
                        oldPriority = -1;
                    }
                }

                errorCode = ErrorCode.OK;
                delta = 0;
                // The requested time is stored before any check, so AppParams and TimeSourceState
                // hold it even when no correction follows.
                Quarerio.TK_16L.Kernel.Settings.AppParams.TimeForCorrect = time;
                TimeSourceState.LastSetDt = time;

                // The offset is the clock minus the source time advanced by the elapsed stopwatch
                // time. Example: source 10:00:00.000, 30 ms elapsed and clock 10:00:01.530 give
                // delta 1500.
                TimeSpan offset = WdtGetSystemTime() - time.AddMilliseconds(stopwatch.ElapsedMilliseconds);
                delta = (long)offset.TotalMilliseconds;
                TimeSourceState.LastDeviation = delta;
                // Small offsets are skipped unless no post-correction time is stored or an hour
                // has passed since it was stored.
                if (Math.Abs(delta) < maxOffset && !IsForceSetTime())
                {
                    errorCode = ErrorCode.MinDeltaFail;
                    return false;
                }

                // Stores the clock value from just before the correction; SaveTimeCorrect(false)
                // later stores the value after it, and IsForceSetTime reads that later value.
                SaveTimeCorrect(true);

                // Every caller in this class passes null here, so the zone changes only when
                // another caller supplies a non-empty string.
                if (timeZone != null && timeZone.Length > 0 && !SetTimeZone(timeZone))
                {
                    errorCode = ErrorCode.SetTimeZoneError;
                    BelrilixDiagnose.WriteError("SetDateTime - Fail SetTimeZone, DateTime={0}, TimeZone={1}", new object[] { time, timeZone });
                    return false;
                }

                // startTime keeps the original source time; each attempt works out the current
                // time from it plus the elapsed stopwatch time.
                DateTime startTime = time;
                DateTime? rtcTime = null;
                bool isSet = false;
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    // Polls every 50 ms until the sub-second part of the derived time reaches 500
                    // ms, so each write starts in the second half of a second.
                    while (startTime.AddMilliseconds(stopwatch.ElapsedMilliseconds).Millisecond < 500)
                    {
                        Thread.Sleep(50);
                    }

                    time = startTime.AddMilliseconds(stopwatch.ElapsedMilliseconds);
                    // The wait leaves the time of day at 500 ms or more, except in the first
                    // half-second of a day, so one second is normally added. Example: a derived
                    // 12:00:00.600 is written as 12:00:01.600.
                    if (!Quarerio.TK_16L.Common.TTK_16L_RealTimeClock.Set_RTC(time.TimeOfDay.TotalMilliseconds >= 500 ? time.AddSeconds(1) : time))
                    {
                        errorCode = ErrorCode.SetDateTimeError;
                        BelrilixDiagnose.WriteError(string.Format("SetDateTime - Fail SetSystemTime, DateTime={0}, TimeZone={1}", time, timeZone));
                        return false;
                    }

                    // Local clock reading taken right after the write; it is compared with the RTC
                    // value read 4 s later.
                    DateTime setMoment = DateTime.Now;
                    Thread.Sleep(4000);
                    if (!Quarerio.TK_16L.Common.TTK_16L_RealTimeClock.Get_RTC(false, out rtcTime))
                    {
                        errorCode = ErrorCode.SetRTCDateTimeError;
                        BelrilixDiagnose.WriteError(string.Format("SetDateTime - Fail GetRTC, DateTime={0}, TimeZone={1}", time, timeZone));
                        return false;
                    }

                    // A read-back that falls in daylight saving time is moved forward one hour
                    // before the comparison.
                    if (rtcTime.Value.IsDaylightSavingTime())
                    {
                        rtcTime = rtcTime.Value.AddHours(1);
                    }

                    double rtcDiff = (rtcTime.Value - setMoment).TotalMilliseconds;
                    // The attempt is accepted only when the RTC reads 2000 to 6000 ms ahead of
                    // setMoment. Otherwise it is logged and retried, and after three failures
                    // SetRTCDateTimeError is returned.
                    if (rtcDiff < 2000 || rtcDiff > 6000)
                    {
                        BelrilixDiagnose.WriteError(string.Format("SetDateTime - Fail SetSystemTime RTC diff=" + rtcDiff + ", DateTime={0}, TimeZone={1}", time, timeZone));
                    }
                    else
                    {
                        isSet = true;
                        break;
                    }
                }

                if (!isSet)
                {
                    errorCode = ErrorCode.SetRTCDateTimeError;
                    BelrilixDiagnose.WriteError(string.Format("SetDateTime RTC- Fail SetSystemTime max attemps, DateTime={0}, TimeZone={1}", time, timeZone));
                    return false;
                }

                // Stores the post-correction clock, which restarts the hour counted by
                // IsForceSetTime.
                SaveTimeCorrect(false);
                errorCode = ErrorCode.OK;
                // The journal records delta in seconds, so 1500 ms is written as 1.5.
                if (!FirstTimeExecuteDoNotWriteToJournal)
                {
                    Quarerio.TK_16L.Kernel.JournalDevice.WriteJournalCorrectTime(delta / 1000d);
                }
                // LastSetDt now holds the moment of success instead of the requested time stored
                // on entry.
                TimeSourceState.LastSetDt = DateTime.UtcNow;
                TimeSourceState.LastDeviation = delta;
                BelrilixDiagnose.WriteWarning(string.Format("SetDateTime - OK, DateTime={0}, TimeZone={1} , delta=" + delta.ToString() + " delay=" + delay.ToString() + " elaps=" + stopwatch.ElapsedMilliseconds.ToString(), time, timeZone));
                return true;
            }
            finally
            {
                // Restores the priority only if it was lowered above; because this is a finally
                // block, that includes early returns and exceptions.
                if (API.IsWindowsCE() && thread != IntPtr.Zero && oldPriority != -1)
                {
                    API.CeSetThreadPriority(thread, oldPriority);
                }
            }
        }

        /// <summary>
        /// Copies the system clock reported by GetSystemTime into AppParams, into the before slot
        /// or the after slot as the flag selects. If the conversion gives null or anything throws,
        /// the stored values stay unchanged.
        /// </summary>
        private static void SaveTimeCorrect(bool before)
        {
            try
            {
                API.SYSTEMTIME systemTime;
                API.GetSystemTime(out systemTime);
                DateTime? current = systemTime.ToDateTime();
                if (current.HasValue)
                {
                    if (before)
                    {
                        Quarerio.TK_16L.Kernel.Settings.AppParams.TimeBeforeCorrect = current;
                    }
                    else
                    {
                        Quarerio.TK_16L.Kernel.Settings.AppParams.TimeAfterCorrect = current;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// True when no post-correction time is stored, or when that time is at least
        /// _periodForceSetTime ms away from now in either direction. A stored time more than an
        /// hour in the future therefore also forces a set.
        /// </summary>
        private static bool IsForceSetTime()
        {
            DateTime? lastCorrect = Quarerio.TK_16L.Kernel.Settings.AppParams.TimeAfterCorrect;
            if (!lastCorrect.HasValue)
            {
                return true;
            }
            TimeSpan passed = DateTime.UtcNow.Subtract(lastCorrect.Value);
            return Math.Abs(passed.TotalMilliseconds) >= _periodForceSetTime;
        }

        /// <summary>
        /// Queries NtpServerName and applies the returned UTC time through SetTime with the
        /// class-wide limits; FirstTimeExecute suppresses the journal entry. The link state becomes
        /// OK once the server has answered and SetTime has returned, even if the correction was
        /// skipped. It becomes Fail otherwise, including when SetTime throws.
        /// </summary>
        public static bool TrySetTimeByNTPserver(bool FirstTimeExecute)
        {
            if (NtpServerName == null || NtpServerName == "")
            {
                TimeSourceState.SyncTimeType = TimeSyncType.None;
                TimeSourceState.TimeSourceLinkState = TimeSyncLinkState.Fail;
                return false;
            }

            DateTime? serverTime = null;
            Debugger.WRITE_INFORMATION_TO_LOG_FILE("TimeInfo", "Local Time before NTP: " + DateTime.Now.ToUniversalTime().ToString("dd/MM/yyyy HH:mm:ss"), true);
            if (NTPClient.GetServerUTCTime(NtpServerName, out serverTime) && serverTime.HasValue)
            {
                try
                {
                    long delta;
                    ErrorCode errorCode;
                    SetTime(serverTime.Value, null, 0, MaxClockOffset_msec, out delta, out errorCode, FirstTimeExecute, MaxAllowClockOffset_msec);
                    TimeSourceState.TimeSourceLinkState = TimeSyncLinkState.OK;
                    // A skipped small offset (MinDeltaFail) or a rejected large one also returns
                    // false here.
                    return errorCode == ErrorCode.OK;
                }
                catch (Exception ex)
                {
                    Debugger.WRITE_INFORMATION_TO_LOG_FILE("TimeInfo", "Exception on set time: " + ex.Message, true);
                }
            }

            TimeSourceState.TimeSourceLinkState = TimeSyncLinkState.Fail;
            return false;
        }

        /// <summary>
        /// Reads a time from the Rch011 receiver when isRch is true and from the GPS receiver
        /// otherwise, then applies it through SetTime with the class limits. The locked shared port
        /// is tried first, with GPS_port as the fallback.
        /// </summary>
        public static bool TrySetTimeByGPSorRch(bool isRch, bool FirstTimeExecuteDoNotWriteToJournal)
        {
            Debugger.WRITE_INFORMATION_TO_LOG_FILE("TimeInfo", "In try set time", true);
            if (GPS_Sync_port == null && GPS_port == null)
            {
                Debugger.WRITE_INFORMATION_TO_LOG_FILE("TimeInfo", "No port", true);
                TimeSourceState.TimeSourceLinkState = TimeSyncLinkState.Fail;
                return false;
            }

            long delta;
            ErrorCode errorCode;
            // If the lock fails or the shared port yields no time, control falls through to
            // GPS_port; a received time returns from inside this block.
            if (GPS_Sync_port != null && GPS_Sync_port.Lock(PortLockTimeOut_msec))
            {
                try
                {
                    DateTime? syncTime = null;
                    if (isRch)
                    {
                        syncTime = Rch011.GetRCHTime(GPSReceiveTimeOut_msec, GPS_Sync_port);
                    }
                    else
                    {
                        syncTime = GPS.Quarerio_GPS.GetGPSTime(GPSReceiveTimeOut_msec, GPS_Sync_port);
                    }
                    if (syncTime.HasValue)
                    {
                        TimeSourceState.TimeSourceLinkState = TimeSyncLinkState.OK;
                        SetTime(syncTime.Value, null, 0, MaxClockOffset_msec, out delta, out errorCode, FirstTimeExecuteDoNotWriteToJournal, MaxAllowClockOffset_msec);
                        return errorCode == ErrorCode.OK;
                    }
                }
                finally
                {
                    // Unlocks after every locked read, including returns and exceptions.
                    GPS_Sync_port.UnLock();
                }
            }

            if (GPS_port != null)
            {
                DateTime? portTime = null;
                if (isRch)
                {
                    portTime = Rch011.GetRCHTime(GPSReceiveTimeOut_msec, GPS_port);
                }
                else
                {
                    portTime = GPS.Quarerio_GPS.GetGPSTime(GPSReceiveTimeOut_msec, GPS_port);
                }
                // The link state is OK whenever a time was received, whether or not SetTime then
                // accepts it.
                if (portTime.HasValue)
                {
                    TimeSourceState.TimeSourceLinkState = TimeSyncLinkState.OK;
                    SetTime(portTime.Value, null, 0, MaxClockOffset_msec, out delta, out errorCode, FirstTimeExecuteDoNotWriteToJournal, MaxAllowClockOffset_msec);
                    return errorCode == ErrorCode.OK;
                }
                Debugger.WRITE_INFORMATION_TO_LOG_FILE("TimeInfo", "Null time on " + GPS_port.ToString(), true);
            }

            // Reached when neither port yields a time.
            TimeSourceState.TimeSourceLinkState = TimeSyncLinkState.Fail;
            return false;
        }

        /// <summary>
        /// Parses the string, updates the AutoDST registry setting, applies the zone through
        /// BspSupport, clears cached culture data, and stores the string in AppParams. It then
        /// reads the zone back and logs it with the clock values. A failed read-back returns false
        /// even though the zone has already been applied and stored.
        /// </summary>
        public static bool SetTimeZone(string strTimeZoneInfo)
        {
            API.TIME_ZONE_INFORMATION tzi;
            if (!StrToTimeZoneInfo(strTimeZoneInfo, out tzi))
            {
                BelrilixDiagnose.WriteError("SetTimeZone - Fail, StrToTimeZoneInfo, StrTimeZone={0}", new object[] { strTimeZoneInfo });
                return false;
            }

            // The result is not checked, so a registry failure does not stop the zone from being
            // applied.
            SetAutoTimeShift(tzi);
            if (!Quarerio.TK_16L.Kernel.BspSupport.SetTimeZone(tzi))
            {
                BelrilixDiagnose.WriteError("SetTimeZone - Fail, BspSupport.SetTimeZone, TimeZoneInfo={0}, Bias={1}, StandardName={2}, StandardDate=(Month={3}, Day={4}, DayOfWeak={5}, Hour={6}, Minute={7}, Second={8}), StandardBias={9}, DaylightName={10}, DaylightDate=(Month={11}, Day={12}, DayOfWeak={13}, Hour={14}, Minute={15}, Second={16}), DaylightBias={17}",
                    new object[] { strTimeZoneInfo, tzi.Bias, tzi.StandardName, tzi.StandardDate.Month, tzi.StandardDate.Day, tzi.StandardDate.DayOfWeek, tzi.StandardDate.Hour, tzi.StandardDate.Minute, tzi.StandardDate.Second, tzi.StandardBias, tzi.DaylightName, tzi.DaylightDate.Month, tzi.DaylightDate.Day, tzi.DaylightDate.DayOfWeek, tzi.DaylightDate.Hour, tzi.DaylightDate.Minute, tzi.DaylightDate.Second, tzi.DaylightBias });
                return false;
            }

            SetDaylightTime();
            CultureInfo.CurrentCulture.ClearCachedData();
            // Stored only after BspSupport accepts the zone, so LoadTimeZone replays only a zone
            // that was applied.
            Quarerio.TK_16L.Kernel.Settings.AppParams.TimeZone = strTimeZoneInfo;
            BelrilixDiagnose.WriteLine("SetTimeZone - OK, TimeZoneInfo={0}, Bias={1}, StandardName={2}, StandardDate=(Month={3}, Day={4}, DayOfWeak={5}, Hour={6}, Minute={7}, Second={8}), StandardBias={9}, DaylightName={10}, DaylightDate=(Month={11}, Day={12}, DayOfWeak={13}, Hour={14}, Minute={15}, Second={16}), DaylightBias={17}",
                new object[] { strTimeZoneInfo, tzi.Bias, tzi.StandardName, tzi.StandardDate.Month, tzi.StandardDate.Day, tzi.StandardDate.DayOfWeek, tzi.StandardDate.Hour, tzi.StandardDate.Minute, tzi.StandardDate.Second, tzi.StandardBias, tzi.DaylightName, tzi.DaylightDate.Month, tzi.DaylightDate.Day, tzi.DaylightDate.DayOfWeek, tzi.DaylightDate.Hour, tzi.DaylightDate.Minute, tzi.DaylightDate.Second, tzi.DaylightBias });

            API.TIME_ZONE_INFORMATION current;
            if (!Quarerio.TK_16L.Kernel.BspSupport.GetTimeZone(out current))
            {
                BelrilixDiagnose.WriteError("SetTimeZone - Fail, BspSupport.GetTimeZone");
                return false;
            }
            BelrilixDiagnose.WriteLine("GetTimeZone - OK, Bias={0}, StandardName={1}, StandardDate=(Month={2}, Day={3}, DayOfWeak={4}, Hour={5}, Minute={6}, Second={7}), StandardBias={8}, DaylightName={9}, DaylightDate=(Month={10}, Day={11}, DayOfWeak={12}, Hour={13}, Minute={14}, Second={15}), DaylightBias={16}",
                new object[] { current.Bias, current.StandardName, current.StandardDate.Month, current.StandardDate.Day, current.StandardDate.DayOfWeek, current.StandardDate.Hour, current.StandardDate.Minute, current.StandardDate.Second, current.StandardBias, current.DaylightName, current.DaylightDate.Month, current.DaylightDate.Day, current.DaylightDate.DayOfWeek, current.DaylightDate.Hour, current.DaylightDate.Minute, current.DaylightDate.Second, current.DaylightBias });
            BelrilixDiagnose.WriteLine("DateTime.Now={0:dd.MM.yy HH:mm:ss.fff}, DateTime.UtcNow={1:dd.MM.yy HH:mm:ss.fff}", new object[] { DateTime.Now, DateTime.UtcNow });

            API.SYSTEMTIME localTime;
            API.GetLocalTime(out localTime);
            API.SYSTEMTIME systemTime;
            API.GetSystemTime(out systemTime);
            BelrilixDiagnose.WriteLine("GetLocalTime={0:dd.MM.yy HH:mm:ss.fff}, GetSystemTime={1:dd.MM.yy HH:mm:ss.fff}", new object[] { localTime.ToDateTime(), systemTime.ToDateTime() });
            return true;
        }

        /// <summary>
        /// On Windows CE only, sets AutoDST to 1 when the zone has a daylight name and to 0
        /// otherwise. Returns false when not on CE or when the registry access throws.
        /// </summary>
        private static bool SetAutoTimeShift(API.TIME_ZONE_INFORMATION timeZoneInfo)
        {
            if (!API.IsWindowsCE())
            {
                return false;
            }
            try
            {
                RegistryKey clockKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Clock");
                if (timeZoneInfo.DaylightName != null && timeZoneInfo.DaylightName.Length > 0)
                {
                    clockKey.SetValue("AutoDST", 1, RegistryValueKind.DWord);
                }
                else
                {
                    clockKey.SetValue("AutoDST", 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                BelrilixDiagnose.WriteException("SetAutoTimeShift - FAIL", ex);
                return false;
            }
            return true;
        }

        private static void SetDaylightTime()
        {
        }

        /// <summary>
        /// Formats the zone reported by BspSupport in the same string form that StrToTimeZoneInfo
        /// parses.
        /// </summary>
        public static string GetTimeZone()
        {
            API.TIME_ZONE_INFORMATION tzi;
            Quarerio.TK_16L.Kernel.BspSupport.GetTimeZone(out tzi);
            return TimeZoneInfoToStr(tzi);
        }

        /// <summary>
        /// Writes the standard name followed by hours:minutes:seconds of Bias plus StandardBias,
        /// with seconds always 0. When DaylightBias is nonzero, it also writes the daylight name
        /// and its offset, then the start rule and the end rule, each as ,Mmonth.week.day/h:m:s.
        /// Example: Bias -180, StandardBias 0 and name MSK give MSK-3:0:0.
        /// </summary>
        public static string TimeZoneInfoToStr(API.TIME_ZONE_INFORMATION timeZoneInfo)
        {
            StringBuilder sb = new StringBuilder();
            // Integer division truncates toward zero and the minutes use the absolute remainder,
            // so -330 is written as -5:30.
            sb.Append(string.Format("{0}{1}:{2}:{3}", new object[] { timeZoneInfo.StandardName, (timeZoneInfo.Bias + timeZoneInfo.StandardBias) / 60, Math.Abs((timeZoneInfo.Bias + timeZoneInfo.StandardBias) % 60), 0 }));
            if (timeZoneInfo.DaylightBias != 0)
            {
                sb.Append(string.Format("{0}{1}:{2}:{3}", new object[] { timeZoneInfo.DaylightName, (timeZoneInfo.Bias + timeZoneInfo.DaylightBias) / 60, Math.Abs((timeZoneInfo.Bias + timeZoneInfo.DaylightBias) % 60), 0 }));
                sb.Append(string.Format(",M{0}.{1}.{2}/{3}:{4}:{5}", new object[] { timeZoneInfo.DaylightDate.Month, timeZoneInfo.DaylightDate.Day, timeZoneInfo.DaylightDate.DayOfWeek, timeZoneInfo.DaylightDate.Hour, timeZoneInfo.DaylightDate.Minute, timeZoneInfo.DaylightDate.Second }));
                sb.Append(string.Format(",M{0}.{1}.{2}/{3}:{4}:{5}", new object[] { timeZoneInfo.StandardDate.Month, timeZoneInfo.StandardDate.Day, timeZoneInfo.StandardDate.DayOfWeek, timeZoneInfo.StandardDate.Hour, timeZoneInfo.StandardDate.Minute, timeZoneInfo.StandardDate.Second }));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reapplies the zone string that SetTimeZone saved in AppParams; does nothing when it is
        /// null or empty.
        /// </summary>
        public static void LoadTimeZone()
        {
            string timeZone = Quarerio.TK_16L.Kernel.Settings.AppParams.TimeZone;
            if (timeZone != null && timeZone.Length > 0)
            {
                SetTimeZone(timeZone);
            }
        }

        /// <summary>
        /// Разбирает строку описания часового пояса
        /// </summary>
        public static bool StrToTimeZoneInfo(string strTimeZoneInfo, out API.TIME_ZONE_INFORMATION timeZoneInfo)
        {
            // On failure the out value is this default with an empty DaylightName.
            timeZoneInfo = new API.TIME_ZONE_INFORMATION();
            timeZoneInfo.DaylightName = string.Empty;
            try
            {
                // The standard part is a name, signed hours, minutes and seconds. The optional
                // daylight part adds a name, its own offset, and two ,Mmonth.week.day/h:m:s rules:
                // the first starts daylight time and the second ends it. Only the start of the
                // string is anchored, so trailing text is ignored. Example:
                // EET-2:0:0EEST-3:0:0,M3.5.0/3:0:0,M10.5.0/4:0:0.
                string pattern = "^(?<StandartName>[A-Z,a-z,а-я,А-Я,\\x20,\\x28,\\x29]+)(?<StandartHour>[-,+,0-9]+):(?<StandartMinute>[0-9]+):(?<StandartSecond>[0-9]+)(?:(?<DaylightName>[A-Z,a-z,а-я,А-Я,\\x20,\\x28,\\x29]+)(?<DaylightHour>[-,+,0-9]+):(?<DaylightMinute>[0-9]+):(?<DaylightSecond>[0-9]+),M(?<StartMounth>[0-9]+)\\.(?<StartWeak>[0-9]+)\\.(?<StartDayOfWeek>[0-9]+)/(?<StartHour>[0-9]+):(?<StartMinute>[0-9]+):(?<StartSecond>[0-9]+),M(?<EndMounth>[0-9]+)\\.(?<EndWeak>[0-9]+)\\.(?<EndDayOfWeek>[0-9]+)/(?<EndHour>[0-9]+):(?<EndMinute>[0-9]+):(?<EndSecond>[0-9]+))?";
                Regex regex = new Regex(pattern);
                MatchCollection matches = regex.Matches(strTimeZoneInfo);
                if (matches.Count <= 0)
                {
                    return false;
                }

                Match match = matches[0];
                // A parse failure here, such as a sign run like "--3", throws, and the catch turns
                // that into a false result.
                int hour = int.Parse(match.Groups["StandartHour"].Value);
                int minute = int.Parse(match.Groups["StandartMinute"].Value);
                // The sign comes from the hour alone, so -3 with 30 minutes gives -210.
                timeZoneInfo.Bias = Math.Sign(hour) * (Math.Abs(minute) + 60 * Math.Abs(hour));
                // Month 0 in both rules means no daylight transition unless the daylight part
                // below fills them in.
                timeZoneInfo.StandardDate.Month = 0;
                timeZoneInfo.DaylightDate.Month = 0;
                timeZoneInfo.StandardBias = 0;
                timeZoneInfo.DaylightBias = 0;
                if (match.Groups["StandartName"].Value != null)
                {
                    timeZoneInfo.StandardName = match.Groups["StandartName"].Value;
                }

                // The daylight part is used only when both names are non-empty; the end rule fills
                // StandardDate and the start rule fills DaylightDate.
                if (match.Groups["StandartName"].Value != null && match.Groups["StandartName"].Value.Length > 0
                    && match.Groups["DaylightName"].Value != null && match.Groups["DaylightName"].Value.Length > 0)
                {
                    timeZoneInfo.StandardDate.Year = 0;
                    timeZoneInfo.StandardDate.Month = ushort.Parse(match.Groups["EndMounth"].Value);
                    timeZoneInfo.StandardDate.Day = ushort.Parse(match.Groups["EndWeak"].Value);
                    timeZoneInfo.StandardDate.DayOfWeek = ushort.Parse(match.Groups["EndDayOfWeek"].Value);
                    timeZoneInfo.StandardDate.Hour = ushort.Parse(match.Groups["EndHour"].Value);
                    timeZoneInfo.StandardDate.Minute = ushort.Parse(match.Groups["EndMinute"].Value);
                    timeZoneInfo.StandardDate.Second = ushort.Parse(match.Groups["EndSecond"].Value);
                    timeZoneInfo.StandardDate.MilliSecond = 0;

                    hour = int.Parse(match.Groups["DaylightHour"].Value);
                    minute = int.Parse(match.Groups["DaylightMinute"].Value);
                    timeZoneInfo.DaylightName = match.Groups["DaylightName"].Value;
                    // DaylightBias is stored relative to Bias: standard -2 and daylight -3 give
                    // Bias -120 and DaylightBias -60.
                    timeZoneInfo.DaylightBias = Math.Sign(hour) * (Math.Abs(minute) + 60 * Math.Abs(hour)) - timeZoneInfo.Bias;
                    timeZoneInfo.DaylightDate.Year = 0;
                    timeZoneInfo.DaylightDate.Month = ushort.Parse(match.Groups["StartMounth"].Value);
                    timeZoneInfo.DaylightDate.Day = ushort.Parse(match.Groups["StartWeak"].Value);
                    timeZoneInfo.DaylightDate.DayOfWeek = ushort.Parse(match.Groups["StartDayOfWeek"].Value);
                    timeZoneInfo.DaylightDate.Hour = ushort.Parse(match.Groups["StartHour"].Value);
                    timeZoneInfo.DaylightDate.Minute = ushort.Parse(match.Groups["StartMinute"].Value);
                    timeZoneInfo.DaylightDate.Second = ushort.Parse(match.Groups["StartSecond"].Value);
                    timeZoneInfo.DaylightDate.MilliSecond = 0;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts a transition rule into a date in systemTime.Year. The rule gives a month, a
        /// week number in Day and a weekday, and Day 5 resolves to the last such weekday of the
        /// month. Month 0 returns false, and so does any value that makes DateTime throw.
        /// </summary>
        public static bool SystemTimeToDateTime(API.SYSTEMTIME systemTime, out DateTime dateTime)
        {
            dateTime = default(DateTime);
            try
            {
                if (systemTime.Month == 0)
                {
                    return false;
                }
                dateTime = new DateTime(systemTime.Year, systemTime.Month, 1, systemTime.Hour, systemTime.Minute, systemTime.Second, systemTime.MilliSecond);
                // Moves to the requested weekday within the week of the 1st; a negative step lands
                // in the previous month, and the next check adds a week.
                dateTime = dateTime.AddDays(systemTime.DayOfWeek - (int)dateTime.DayOfWeek);
                if (dateTime.Month != systemTime.Month)
                {
                    dateTime = dateTime.AddDays(7);
                }
                // Example for March 2024, week 5, Sunday: 1 March is a Friday, so the step of -5
                // gives 25 February, +7 gives 3 March and +28 gives 31 March. That is still March,
                // so the result is 31 March.
                dateTime = dateTime.AddDays((systemTime.Day - 1) * 7);
                if (dateTime.Month != systemTime.Month)
                {
                    dateTime = dateTime.AddDays(-7);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Meant to be called repeatedly. The first call only records the current daylight saving
        /// state, and each later call that sees the state change writes a journal event and returns
        /// true. Before 2007 on the local clock it returns false without touching the stored state.
        /// </summary>
        public static bool ChangeDaylightSavingTimeCheck()
        {
            if (DateTime.Now.Year < 2007)
            {
                return false;
            }

            bool isDaylightSavingTime = DateTime.Now.IsDaylightSavingTime();
            if (!_isDaylightSavingTime.HasValue)
            {
                _isDaylightSavingTime = isDaylightSavingTime;
            }
            if (_isDaylightSavingTime == isDaylightSavingTime)
            {
                return false;
            }

            _isDaylightSavingTime = isDaylightSavingTime;
            Quarerio.TK_16L.Kernel.EventJournalChangeDaylightSavingTime journalEvent = new Quarerio.TK_16L.Kernel.EventJournalChangeDaylightSavingTime();
            journalEvent.DateTime = DateTime.Now;
            journalEvent.IsDaylightSavingTime = isDaylightSavingTime;
            Quarerio.TK_16L.Kernel.JournalDevice.This.Write(journalEvent);
            BelrilixDiagnose.WriteWarning(string.Format("Change daylight saving time, IsDaylightSavingTime={0}", isDaylightSavingTime));
            return true;
        }

        /// <summary>
        /// UTC clock that SetTime uses to measure the offset.
        /// </summary>
        public static DateTime WdtGetSystemTime()
        {
            return DateTime.UtcNow;
        }

        public static bool WdtSetSystemTime(DateTime dateTime)
        {
            return false;
        }
    }
}
