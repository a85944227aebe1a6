/*
 * Gathers what the UK module shares: fixed file names, cache directories and channel-count limits;
 * a process-wide lock; logging that writes to the diagnostics output and mirrors the text to an
 * optional watchdog; lookups and copies of the channel parameters held in
 * Settings.AppParams.DeviceParams; string formatters used in log messages; a settings reload
 * triggered by a named event; and month-relative time helpers. Most helpers read
 * Settings.AppParams directly, so they assume settings are loaded and DeviceParams is not null.
 * The mutable shared state is the lock, the reload flag, the event wrapper and the public InitDir
 * and ArchiveDir paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Reflection;
using Quarerio.Public.TK_16L;
using Quarerio.Common.Shared;
using System.Globalization;

namespace Quarerio.DM.UK
{
    /// <summary>
    /// Общее для проекта.
    /// </summary>
    public static class Common
    {
        #region Общие константы

        /// <summary>
        /// Тип УК
        /// </summary>
        public const UInt16 ModuleType = 37;

        /// <summary>
        /// Имя файла настроек
        /// </summary>
        public const String SettingsFileName = "settings37.xml";

        /// <summary>
        /// Имя файла для трассировки
        /// </summary>
        public const String TraceFileName = "trace37.txt";

        /// <summary>
        /// Имя файла для фатальных ошибок
        /// </summary>
        public const String ErrorsFileName = "errors37.txt";

        /// <summary>
        /// Имя файла состояния
        /// </summary>
        public const String StateFileName = "state37.xml";

        /// <summary>
        /// Cache directory for CE-Express
        /// </summary>
        public const String TraceCacheDirectoryCE = "/Cache/UK/";

        /// <summary>
        /// Cache directory for Unix
        /// </summary>
        public const String TraceCacheDirectoryUX = "/var/TK16L/UK/";

        /// <summary>
        /// Максимальное количество ТС
        /// </summary>
        public const int MaxCountTS = 32;

        /// <summary>
        /// Максимальное количество ТИТ
        /// </summary>
        public const int MaxCountTIT = 8;

        /// <summary>
        /// Максимальное количество ТУ
        /// </summary>
        public const int MaxCountTU = 2;

        #endregion

        #region Общие функции

        /// <summary>
        /// Блокировать
        /// </summary>
        public static void Lock()
        {
            // Monitor.Enter is reentrant for the calling thread, so nested Lock calls are allowed,
            // but each one must be matched by an Unlock on the same thread; an exception between
            // the two leaves the lock held unless Unlock sits in a finally block.
            Monitor.Enter(_lock);
        }

        /// <summary>
        /// Разблокировать
        /// </summary>
        public static void Unlock()
        {
            // Monitor.Exit throws SynchronizationLockException when the calling thread does not
            // hold _lock, so Unlock must never run without a preceding Lock on that thread.
            Monitor.Exit(_lock);
        }

        /// <summary>
        /// Получить полный путь к папке с трассировочными и прочими файлами.
        /// </summary>
        /// <returns>Полный путь</returns>
        public static String GetLogPath()
        {
            // The TraceCache setting picks the platform cache directory from GetCachePath;
            // otherwise the result is ArchiveDir, which starts as the assembly's directory but is
            // a public field that callers can reassign.
            if (Settings.AppParams.TraceCache)
            {
                return GetCachePath();
            }
            return Common.ArchiveDir;
        }

        /// <summary>
        /// Задать текущую директорию приложения
        /// </summary>
        public static String InitDir = GetCurrentPath();

        /// <summary>
        /// Задать директории для сохранения файлов (трейсов, архива, паролей)
        /// </summary>
        public static String ArchiveDir = GetCurrentPath();
        
        /// <summary>
        /// Switches the trace file listener on or off. Removal happens on every call before a
        /// listener may be added, and the new path comes from GetLogPath at call time, so after
        /// TraceCache or ArchiveDir changes, calling SetTrace(true) again moves the trace file;
        /// ReloadSettingsCheck does this when the trace settings change.
        /// </summary>
        public static void SetTrace(bool on)
        {
            BelrilixTrace.RemoveFileListener();
            if (on)
            {
                BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), TraceFileName));
            }
        }

        /// <summary>
        /// Writes to the diagnostics output and, when a watchdog is given, also records the message
        /// as its current action; a null watchdog is allowed and skips that step.
        /// </summary>
        public static void Log(String message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteLine(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(message);
            }
        }
        /// <summary>
        /// Same as Log but written as a warning, with the watchdog text prefixed by "WARNING: ".
        /// </summary>
        public static void LogWarning(String message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteWarning(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(String.Format("WARNING: {0}", message));
            }
        }
        /// <summary>
        /// Error variant of Log; the watchdog text carries the "ERROR: " prefix.
        /// </summary>
        public static void LogError(String message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteError(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(String.Format("ERROR: {0}", message));
            }
        }
        /// <summary>
        /// The watchdog text reads "EXCEPTION: {message}, Message={exception.Message}", so
        /// exception must not be null whenever a watchdog is passed.
        /// </summary>
        public static void LogException(String message, Exception exception, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteException(message, exception);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(String.Format("EXCEPTION: {0}, Message={1}", message, exception.Message));
            }
        }

        /// <summary>
        /// Returns the version of the assembly that contains Common, as the four dot-separated
        /// parts Major.Minor.Build.Revision.
        /// </summary>
        public static String GetVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Linear search over the configured TIR parameters; if numbers repeat, the first matching
        /// entry wins, and null is returned when the array is null or nothing matches. Because the
        /// result is nullable, ParamsTIR is a value type and the caller gets a copy.
        /// </summary>
        public static ParamsTIR? GetParamsTIR(Byte number)
        {
            ParamsTIR[] paramsTIR = Settings.AppParams.DeviceParams.ParamsTIR;
            if (paramsTIR != null)
            {
                for (int i = 0; i < paramsTIR.Length; i++)
                {
                    if (paramsTIR[i].Number == number)
                    {
                        return paramsTIR[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup for TU parameters, with the same first-match and null rules.
        /// </summary>
        public static ParamsTU? GetParamsTU(Byte number)
        {
            ParamsTU[] paramsTU = Settings.AppParams.DeviceParams.ParamsTU;
            if (paramsTU != null)
            {
                for (int i = 0; i < paramsTU.Length; i++)
                {
                    if (paramsTU[i].Number == number)
                    {
                        return paramsTU[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup for TIT parameters, with the same first-match and null rules.
        /// </summary>
        public static ParamsTIT? GetParamsTIT(Byte number)
        {
            ParamsTIT[] paramsTIT = Settings.AppParams.DeviceParams.ParamsTIT;
            if (paramsTIT != null)
            {
                for (int i = 0; i < paramsTIT.Length; i++)
                {
                    if (paramsTIT[i].Number == number)
                    {
                        return paramsTIT[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns DeviceParams.DeviceID, which DeviceParams initialises to String.Empty.
        /// </summary>
        public static String GetDeviceID()
        {
            return Settings.AppParams.DeviceParams.DeviceID;
        }

        /// <summary>
        /// True when DeviceParams.IsEmpty holds, that is no device ID and none of the four
        /// parameter arrays set.
        /// </summary>
        public static bool IsDeviceEmpty()
        {
            if (Settings.AppParams.DeviceParams.IsEmpty)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the settings object itself, not a copy, so changes made through the result
        /// change Settings.AppParams.DeviceParams.
        /// </summary>
        public static DeviceParams GetDeviceParams()
        {
            return Settings.AppParams.DeviceParams;
        }

        /// <summary>
        /// Absolute difference, so argument order doesn't matter; the cast drops any fractional
        /// millisecond. Example: 10:00:01.500 and 10:00:00.000 give 1500 in either order.
        /// </summary>
        public static long MilliSecondsBetween(DateTime dateTime1, DateTime dateTime2)
        {
            return (long)Math.Abs((dateTime1 - dateTime2).TotalMilliseconds);
        }

        /// <summary>
        /// Builds "[count]" followed by each entry's Number, entries joined by ";" and each
        /// starting with a space: numbers 1, 2, 5 give "[3] Number=1; Number=2; Number=5". A null
        /// array gives "[0]".
        /// </summary>
        public static String ParamsToStr(ParamsTS[] paramsTS)
        {
            int countTS = 0;
            if (paramsTS != null)
            {
                countTS = paramsTS.Length;
            }
            String listTSStr = String.Format("[{0}]", countTS);
            if (paramsTS != null)
            {
                for (int i = 0; i < paramsTS.Length; i++)
                {
                    // The check fires at index 101, so at most 101 entries (indices 0 to 100) are
                    // printed before " ..." is appended.
                    if (i > 100)
                    {
                        listTSStr += " ...";
                        break;
                    }
                    if (i > 0) listTSStr += ";";
                    listTSStr += String.Format(" Number={0}", paramsTS[i].Number);
                }
            }
            return listTSStr;
        }

        /// <summary>
        /// Same layout and 101-entry cap as the TS overload, adding measure time, absolute-time
        /// flag and shift per entry; the ShiftUTC label shows the ShiftTime field.
        /// </summary>
        public static String ParamsToStr(ParamsTIR[] paramsTIR)
        {
            int countTIR = 0;
            if (paramsTIR != null)
            {
                countTIR = paramsTIR.Length;
            }
            String listTIRStr = String.Format("[{0}]", countTIR);
            if (paramsTIR != null)
            {
                for (int i = 0; i < paramsTIR.Length; i++)
                {
                    if (i > 100)
                    {
                        listTIRStr += " ...";
                        break;
                    }
                    if (i > 0) listTIRStr += ";";
                    listTIRStr += String.Format(" Number={0}, MeasureTime={1}, UseAbsoluteTime={2}, ShiftUTC={3}",
                        paramsTIR[i].Number, paramsTIR[i].MeasureTime, paramsTIR[i].UseAbsoluteTime, paramsTIR[i].ShiftTime);
                }
            }
            return listTIRStr;
        }

        /// <summary>
        /// Same layout and cap as the TS overload, listing TU numbers only.
        /// </summary>
        public static String ParamsToStr(ParamsTU[] paramsTU)
        {
            int countTU = 0;
            if (paramsTU != null)
            {
                countTU = paramsTU.Length;
            }
            String listTUStr = String.Format("[{0}]", countTU);
            if (paramsTU != null)
            {
                for (int i = 0; i < paramsTU.Length; i++)
                {
                    if (i > 100)
                    {
                        listTUStr += " ...";
                        break;
                    }
                    if (i > 0) listTUStr += ";";
                    listTUStr += String.Format(" Number={0}", paramsTU[i].Number);
                }
            }
            return listTUStr;
        }

        /// <summary>
        /// Same layout and cap, adding poll period, ADC limits, absolute-time flag and ShiftTime
        /// for each TIT entry.
        /// </summary>
        public static String ParamsToStr(ParamsTIT[] paramsTIT)
        {
            int countTIT = 0;
            if (paramsTIT != null)
            {
                countTIT = paramsTIT.Length;
            }
            String listTITStr = String.Format("[{0}]", countTIT);
            if (paramsTIT != null)
            {
                for (int i = 0; i < paramsTIT.Length; i++)
                {
                    if (i > 100)
                    {
                        listTITStr += " ...";
                        break;
                    }
                    if (i > 0) listTITStr += ";";
                    listTITStr += String.Format(" Number={0}, PollPeriod={1}, MaxADC={2}, MinADC={3}, UseAbsoluteTime={4}, ShiftUTC={5}",
                        paramsTIT[i].Number, paramsTIT[i].PollPeriod,
                        paramsTIT[i].MaxADC, paramsTIT[i].MinADC,
                        paramsTIT[i].UseAbsoluteTime, paramsTIT[i].ShiftTime);
                }
            }
            return listTITStr;
        }

        /// <summary>
        /// Unlike ParamsToStr there is no entry cap, and the header has no trailing space, so the
        /// first entry follows it directly: two events give "[2]DateTime=...; DateTime=...". Dates
        /// use the dd.MM.yy HH:mm:ss.fff pattern; null gives "[0]".
        /// </summary>
        public static String EventDataToStr(EventTITData[] eventTITData)
        {
            int countEventTITData = 0;
            if (eventTITData != null)
            {
                countEventTITData = eventTITData.Length;
            }
            String listEventTITDataStr = String.Format("[{0}]", countEventTITData);
            if (eventTITData != null)
            {
                for (int i = 0; i < countEventTITData; i++)
                {
                    if (i > 0) listEventTITDataStr += "; ";
                    listEventTITDataStr += String.Format("DateTime={0:dd.MM.yy HH:mm:ss.fff}, Number={1}, Value={2}, OutOfRange={3}",
                        eventTITData[i].DateTime, eventTITData[i].Number, eventTITData[i].Value, eventTITData[i].OutOfRange);
                }
            }
            return listEventTITDataStr;
        }

        /// <summary>
        /// Same layout as the TIT event overload, showing time and Mask for each TU event.
        /// </summary>
        public static String EventDataToStr(EventTUData[] eventTUData)
        {
            int countEventTUData = 0;
            if (eventTUData != null)
            {
                countEventTUData = eventTUData.Length;
            }
            String listEventTUDataStr = String.Format("[{0}]", countEventTUData);
            if (eventTUData != null)
            {
                for (int i = 0; i < countEventTUData; i++)
                {
                    if (i > 0) listEventTUDataStr += "; ";
                    listEventTUDataStr += String.Format("DateTime={0:dd.MM.yy HH:mm:ss.fff}, Mask={1}",
                        eventTUData[i].DateTime, eventTUData[i].Mask);
                }
            }
            return listEventTUDataStr;
        }

        /// <summary>
        /// Same layout as the TIT event overload, showing time and Mask for each TS event.
        /// </summary>
        public static String EventDataToStr(EventTSData[] eventTSData)
        {
            int countEventTSData = 0;
            if (eventTSData != null)
            {
                countEventTSData = eventTSData.Length;
            }
            String listEventTSDataStr = String.Format("[{0}]", countEventTSData);
            if (eventTSData != null)
            {
                for (int i = 0; i < countEventTSData; i++)
                {
                    if (i > 0) listEventTSDataStr += "; ";
                    listEventTSDataStr += String.Format("DateTime={0:dd.MM.yy HH:mm:ss.fff}, Mask={1}",
                        eventTSData[i].DateTime, eventTSData[i].Mask);
                }
            }
            return listEventTSDataStr;
        }

        /// <summary>
        /// Null gives an empty string; otherwise each of the four parameter lists is formatted by
        /// the matching ParamsToStr overload and wrapped in parentheses.
        /// </summary>
        public static String DeviceParamsToStr(DeviceParams deviceParams)
        {
            if (deviceParams == null)
            {
                return String.Empty;
            }
            return String.Format("DeviceID={0}, ParamsTS=({1}), ParamsTIR=({2}), ParamsTU=({3}), ParamsTIT=({4})",
                deviceParams.DeviceID,
                ParamsToStr(deviceParams.ParamsTS),
                ParamsToStr(deviceParams.ParamsTIR),
                ParamsToStr(deviceParams.ParamsTU),
                ParamsToStr(deviceParams.ParamsTIT));
        }

        /// <summary>
        /// Reloads settings once each time the named event "TK16L_RELOAD_SETTINGS" appears,
        /// returning true only on the call that performed the reload. The static _isReloadSettings
        /// flag makes it edge-triggered: while the event can still be opened, later calls return
        /// false, and only a call that fails to open it clears the flag and arms the next reload.
        /// </summary>
        public static bool ReloadSettingsCheck(ITK16_L_WatchDog watchdog)
        {
            // Opening the event only tests that it exists; the handle is closed straight away
            // below.
            if (!Event.OpenEvent("TK16L_RELOAD_SETTINGS"))
            {
                _isReloadSettings = false;
                return false;
            }

            Event.CloseEvent();
            if (_isReloadSettings)
            {
                return false;
            }
            _isReloadSettings = true;

            // Trace flags are captured before Load so tracing is reconfigured only when one of
            // them actually changes.
            bool isFileTraceOld = Settings.AppParams.TraceFile;
            bool isCacheTraceOld = Settings.AppParams.TraceCache;

            Settings.Load(true);
            // Drops cached culture data, so culture-dependent formatting such as the date patterns
            // in EventDataToStr picks up current system settings.
            CultureInfo.CurrentCulture.ClearCachedData();

            if (isFileTraceOld != Settings.AppParams.TraceFile ||
                isCacheTraceOld != Settings.AppParams.TraceCache)
            {
                // Tracing stays on if either file or cache tracing is enabled; GetLogPath then
                // picks the directory from the reloaded TraceCache value.
                SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
            }

            // Logged as a warning, so a watchdog shows it as "WARNING: Reload settings".
            LogWarning("Reload settings", watchdog);
            return true;
        }

        /// <summary>
        /// Returns a new array of the configured TS parameters, or an empty array rather than null
        /// when none are set; resizing or replacing entries in the result leaves the settings array
        /// unchanged.
        /// </summary>
        public static ParamsTS[] GetParamsTS()
        {
            List<ParamsTS> paramsTSList = new List<ParamsTS>();
            if (Settings.AppParams.DeviceParams.ParamsTS != null)
            {
                for (int i = 0; i < Settings.AppParams.DeviceParams.ParamsTS.Length; i++)
                {
                    paramsTSList.Add(Settings.AppParams.DeviceParams.ParamsTS[i]);
                }
            }
            return paramsTSList.ToArray();
        }

        /// <summary>
        /// Same copy for TIR parameters; since ParamsTIR is a value type, the elements are copies
        /// too.
        /// </summary>
        public static ParamsTIR[] GetParamsTIR()
        {
            List<ParamsTIR> paramsTIRList = new List<ParamsTIR>();
            if (Settings.AppParams.DeviceParams.ParamsTIR != null)
            {
                for (int i = 0; i < Settings.AppParams.DeviceParams.ParamsTIR.Length; i++)
                {
                    paramsTIRList.Add(Settings.AppParams.DeviceParams.ParamsTIR[i]);
                }
            }
            return paramsTIRList.ToArray();
        }

        /// <summary>
        /// Same copy for TIT parameters; ParamsTIT is a value type, so elements are copied as well.
        /// </summary>
        public static ParamsTIT[] GetParamsTIT()
        {
            List<ParamsTIT> paramsTITList = new List<ParamsTIT>();
            if (Settings.AppParams.DeviceParams.ParamsTIT != null)
            {
                for (int i = 0; i < Settings.AppParams.DeviceParams.ParamsTIT.Length; i++)
                {
                    paramsTITList.Add(Settings.AppParams.DeviceParams.ParamsTIT[i]);
                }
            }
            return paramsTITList.ToArray();
        }

        /// <summary>
        /// Same copy for TU parameters; ParamsTU is a value type, so elements are copied as well.
        /// </summary>
        public static ParamsTU[] GetParamsTU()
        {
            List<ParamsTU> paramsTUList = new List<ParamsTU>();
            if (Settings.AppParams.DeviceParams.ParamsTU != null)
            {
                for (int i = 0; i < Settings.AppParams.DeviceParams.ParamsTU.Length; i++)
                {
                    paramsTUList.Add(Settings.AppParams.DeviceParams.ParamsTU[i]);
                }
            }
            return paramsTUList.ToArray();
        }

        /// <summary>
        /// One line with the channel counts and the contactor and driver version and modification
        /// values.
        /// </summary>
        public static String ContactorInfoToStr(ContactorInfo contactorInfo)
        {
            return String.Format("CountTS={0}, CountTIT={1}, CountTU={2}, ContactorVersion={3}, ContactorModification={4}, DriverVersion={5}, DriverModification={6}",
                contactorInfo.CountTS, contactorInfo.CountTIT, contactorInfo.CountTU,
                contactorInfo.ContactorVersion, contactorInfo.ContactorModification,
                contactorInfo.DriverVersion, contactorInfo.DriverModification);
        }

        /// <summary>
        /// Formats the device state using its enum name from SettingsAttribute.EnumToStr, each
        /// value list through the private ListValue helpers, and the contactor info through
        /// ContactorInfoToStr.
        /// </summary>
        public static String StateUKToStr(StateUK stateUK)
        {
            return String.Format("StateDeviceUK={0}, ValuesTS=({1}), ValuesTIT=({2}), ValuesTU=({3}), ValuesTIR=({4}), ContactorInfo=({5})",
                SettingsAttribute.EnumToStr(stateUK.StateDeviceUK), ListValueTSToStr(stateUK.ValuesTS), ListValueTITToStr(stateUK.ValuesTIT),
                ListValueTUToStr(stateUK.ValuesTU), ListValueTIRToStr(stateUK.ValuesTIR),
                ContactorInfoToStr(stateUK.ContactorInfo));
        }
        /// <summary>
        /// Milliseconds from midnight on the first day of the month to dateTime, with its
        /// milliseconds dropped first. Example: the 3rd at 01:02:03.456 gives 2 days plus 1 h 2 min
        /// 3 s, 176523000. StateTIR.Init takes this modulo the poll period to get a poll phase when
        /// absolute time is off.
        /// </summary>
        public static long ShiftTime(DateTime dateTime)
        {
            return MilliSecondsBetween(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second), BeginTime(dateTime));
        }

        /// <summary>
        /// Midnight on the first day of dateTime's month.
        /// </summary>
        public static DateTime BeginTime(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0);
        }
        #endregion

        #region Private members

        /// <summary>
        /// Получить строку со значениями ТС
        /// </summary>
        /// <param name="valueTS"></param>
        /// <returns></returns>
        private static string ListValueTSToStr(ValueTS[] valueTS)
        {
            // Null gives "[0]"; otherwise the header "[n] " ends with a space and entries are
            // joined by "; ", as in "[2] Number=1, Value=...; Number=2, Value=...".
            if (valueTS == null)
            {
                return "[0]";
            }
            string listTSStr = String.Format("[{0}] ", valueTS.Length);
            for (int i = 0; i < valueTS.Length; i++)
            {
                if (i > 0) listTSStr += "; ";
                listTSStr += String.Format("Number={0}, Value={1}", valueTS[i].Number, valueTS[i].Value);
            }
            return listTSStr;
        }

        /// <summary>
        /// Same layout as ListValueTSToStr for TIT values.
        /// </summary>
        private static string ListValueTITToStr(ValueTIT[] valueTIT)
        {
            if (valueTIT == null)
            {
                return "[0]";
            }
            string listTITStr = String.Format("[{0}] ", valueTIT.Length);
            for (int i = 0; i < valueTIT.Length; i++)
            {
                if (i > 0) listTITStr += "; ";
                listTITStr += String.Format("Number={0}, Value={1}", valueTIT[i].Number, valueTIT[i].Value);
            }
            return listTITStr;
        }

        /// <summary>
        /// Same layout as ListValueTSToStr for TU values.
        /// </summary>
        private static string ListValueTUToStr(ValueTU[] valueTU)
        {
            if (valueTU == null)
            {
                return "[0]";
            }
            string listTUStr = String.Format("[{0}] ", valueTU.Length);
            for (int i = 0; i < valueTU.Length; i++)
            {
                if (i > 0) listTUStr += "; ";
                listTUStr += String.Format("Number={0}, Value={1}", valueTU[i].Number, valueTU[i].Value);
            }
            return listTUStr;
        }

        /// <summary>
        /// Same layout as ListValueTSToStr for TIR values.
        /// </summary>
        private static string ListValueTIRToStr(ValueTIR[] valueTIR)
        {
            if (valueTIR == null)
            {
                return "[0]";
            }
            string listTIRStr = String.Format("[{0}] ", valueTIR.Length);
            for (int i = 0; i < valueTIR.Length; i++)
            {
                if (i > 0) listTIRStr += "; ";
                listTIRStr += String.Format("Number={0}, Value={1}", valueTIR[i].Number, valueTIR[i].Value);
            }
            return listTIRStr;
        }

        /// <summary>
        /// Windows CE and Unix use fixed absolute directories; elsewhere the CE directory is
        /// rebuilt under the assembly's folder: "/Cache/UK/" becomes "Cache\UK" after replacing '/'
        /// and trimming separators, giving "C:\App\Cache\UK" when the assembly sits in "C:\App".
        /// </summary>
        private static string GetCachePath()
        {
            if (API.IsWindowsCE())
            {
                return TraceCacheDirectoryCE;
            }
            else if (API.IsUnix())
            {
                return TraceCacheDirectoryUX;
            }
            else
            {
                return String.Format("{0}{1}{2}", GetCurrentPath(), Path.DirectorySeparatorChar,
                    TraceCacheDirectoryCE.Replace(Path.AltDirectorySeparatorChar,
                    Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar));
            }
        }

        /// <summary>
        /// Directory of the file behind the first module of the assembly containing Common;
        /// InitDir, ArchiveDir and GetCachePath are built from it.
        /// </summary>
        private static String GetCurrentPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        /// <summary>
        /// Set after a reload and cleared whenever the reload event cannot be opened; it stops
        /// ReloadSettingsCheck from reloading again while the same event still exists.
        /// </summary>
        private static bool _isReloadSettings = false;
        /// <summary>
        /// Wrapper used only by ReloadSettingsCheck to probe and close the named event.
        /// </summary>
        private static readonly SynchronizeEvent Event = new SynchronizeEvent();
        /// <summary>
        /// Private monitor object behind Lock and Unlock, so other code can take this lock only
        /// through those two methods.
        /// </summary>
        private static readonly Object _lock = new object();
        #endregion

    }
}
