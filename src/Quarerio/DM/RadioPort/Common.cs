/*
 * Static helpers shared by the radio port module: directory paths and file names, logging, trace
 * file setup, a settings reload check, time arithmetic, and text dumps of device parameters and
 * states. Each log helper writes to the diagnostics log and, when a watchdog is given, also sets
 * it as the watchdog's current action. The directory fields start out as the assembly's folder and
 * are replaced when the module is initialized. The trace file goes either to a platform cache
 * directory or to the archive directory, depending on settings. ReloadSettingsCheck re-reads
 * settings when an external named event appears and re-applies tracing if the trace flags changed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.RadioPort
{
    public static class Common
    {
        /// <summary>
        /// Both fields default to the folder of the executing assembly's first module until the
        /// module's Init overwrites them with the kernel's directories.
        /// </summary>
        public static string InitDir = GetCurrentPath();
        public static string ArchiveDir = GetCurrentPath();

        public const ushort ModuleType = 45; // Модуль РЦРУ

        public const string SettingsFileName = "settings45.xml";
        public const string TraceFileName = "trace45.txt";
        public const string ErrorsFileName = "errors45.txt";
        /// <summary>
        /// Cache directories used when trace caching is on: the first on Windows CE, the second on
        /// Unix; on other platforms GetCachePath derives a relative folder from the CE string.
        /// </summary>
        public const string TraceCacheDirectoryCE = "/Cache/RadioPort/";
        public const string TraceCacheDirectoryUX = "/var/TK16L/RadioPort/";

        public static bool AsyncPoll = true;

        public static void Log(string message, ITK16_L_WatchDog watchdog) 
        {
            BelrilixDiagnose.WriteLine(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(message);
            }
        }

        public static void LogWarning(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteWarning(message);
            if (watchdog != null)
            {
                // Warnings, errors and exceptions are prefixed by their level in the watchdog's
                // action text; plain Log messages are not.
                watchdog.SetCurrentAction(string.Format("WARNING: {0}", message));
            }
        }

        public static void LogError(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteError(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(string.Format("ERROR: {0}", message));
            }
        }

        public static void LogException(string message, Exception exception, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteException(message, exception);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(string.Format("EXCEPTION: {0}, Message={1}", message, exception.Message));
            }
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string GetLogPath()
        {
            // When TraceCache is set, the cache directory takes priority over the archive folder.
            if (Settings.AppParams.TraceCache)
            {
                return GetCachePath();
            }
            return ArchiveDir;
        }

        public static void SetTrace(bool on)
        {
            // The current file listener is removed first; a new one is added for the current log
            // path only when on is true, so passing false simply stops file tracing.
            BelrilixTrace.RemoveFileListener();
            if (on)
            {
                BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), TraceFileName));
            }
        }

        /// <summary>
        /// Set once a reload has run for the current signal and cleared when the named event can no
        /// longer be opened, so each appearance of the event causes a single reload.
        /// </summary>
        private static bool _isReloadSettings = false;
        private static SynchronizeEvent _event = new SynchronizeEvent();
        public static bool ReloadSettingsCheck(ITK16_L_WatchDog watchdog)
        {
            // The named event acts as a reload request from outside the module; if it cannot be
            // opened, there is no request.
            if (!_event.OpenEvent("TK16L_RELOAD_SETTINGS"))
            {
                _isReloadSettings = false;
                return false;
            }
            // The handle is only needed to test that the event exists, so it is closed right away.
            _event.CloseEvent();

            // The flag is still set from an earlier call while the event exists, so settings are
            // not reloaded on every poll.
            if (_isReloadSettings)
            {
                return false;
            }
            _isReloadSettings = true;

            bool lastTraceFile = Settings.AppParams.TraceFile;
            bool lastTraceCache = Settings.AppParams.TraceCache;

            Settings.Load(true);
            // Clears the culture's cached data so regional settings changed outside the process
            // are picked up.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            // Tracing is reset only when one of the two trace flags changed.
            if ((lastTraceFile != Settings.AppParams.TraceFile) || (lastTraceCache != Settings.AppParams.TraceCache))
            {
                SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
            }
            
            LogWarning("Reload settings", watchdog);
            return true;
        }

        public static string EnabledTSToStr(EnabledTS[] enabledTS)
        {
            if (enabledTS == null)
            {
                return "[0]";
            }

            // The output is the count in brackets, then the entries joined by "; ". For example,
            // numbers 3 and 7 give "[2] Number=3; Number=7", and null gives "[0]".
            string str = string.Format("[{0}] ", enabledTS.Length);
            for (int i = 0; i < enabledTS.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}", enabledTS[i].Number);
            }
            return str;
        }

        public static long MilliSecondsBetween(DateTime dateTime1, DateTime dateTime2)
        {
            // Absolute difference, so argument order does not matter; the cast drops any fraction
            // of a millisecond.
            return (long)Math.Abs((dateTime1 - dateTime2).TotalMilliseconds);
        }

        public static long ShiftTime(DateTime dateTime)
        {
            // Milliseconds from the start of the month to dateTime truncated to whole seconds. For
            // example, the 3rd at 02:00:05.700 gives 2 days + 2 h + 5 s = 180005 s = 180005000 ms.
            return MilliSecondsBetween(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second), Common.BeginTime(dateTime));
        }

        public static DateTime BeginTime(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0);
        }

        public static string StateRPToStr(StateRP stateRP)
        {
            return String.Format("StateDeviceRP={0}, ValuesTS=({1}), ValuesTIT=({2}), ValuesTU=({3}), ValuesTIR=({4})",
                new object[] { SettingsAttribute.EnumToStr(stateRP.StateDeviceRP),
                ListValueTSToStr(stateRP.ValuesTS),
                ListValueTITToStr(stateRP.ValuesTIT),
                ListValueTUToStr(stateRP.ValuesTU),
                ListValueTIRToStr(stateRP.ValuesTIR)
                });
        }

        /// <summary>
        /// Null yields an empty string; array fields are rendered by the list helpers below.
        /// </summary>
        public static string DeviceParamsToStr(DeviceParams deviceParams)
        {
            if (deviceParams == null)
            {
                return string.Empty;
            }

            return String.Format("DeviceID={0}, IpAddress={1}, TcpPort={2}, PeriodPollTS={3}, PeriodPollTIR={4}, ParamsTS=({5}), ParamsTIR=({6}), ParamsTU=({7}), ParamsTIT=({8})", 
                new object[] { deviceParams.DeviceID, deviceParams.IpAddress, deviceParams.TcpPort, deviceParams.PeriodPollTS, deviceParams.PeriodPollTIR,
                ParamsTSToStr(deviceParams.ParamsTS),
                ParamsTIRToStr(deviceParams.ParamsTIR),
                ParamsTUToStr(deviceParams.ParamsTU),
                ParamsTITToStr(deviceParams.ParamsTIT)
                });
        }

        /// <summary>
        /// The list helpers below share one format: "[count] " followed by the entries joined by ";
        /// ", with "[0]" for a null array.
        /// </summary>
        private static string ListValueTSToStr(ValueTS[] valueTS)
        {
            if (valueTS == null)
            {
                return "[0]";
            }

            string str = string.Format("[{0}] ", valueTS.Length);
            for (int i = 0; i < valueTS.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}, Value={1}", valueTS[i].Number, valueTS[i].Value);
            }
            return str;
        }

        private static string ListValueTITToStr(ValueTIT[] valueTIT)
        {
            if (valueTIT == null)
            {
                return "[0]";
            }

            string str = string.Format("[{0}] ", valueTIT.Length);
            for (int i = 0; i < valueTIT.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}, Value={1}", valueTIT[i].Number, valueTIT[i].Value);
            }
            return str;
        }

        private static string ListValueTUToStr(ValueTU[] valueTU)
        {
            if (valueTU == null)
            {
                return "[0]";
            }

            string str = string.Format("[{0}] ", valueTU.Length);
            for (int i = 0; i < valueTU.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}, Value={1}", valueTU[i].Number, valueTU[i].Value);
            }
            return str;
        }

        private static string ListValueTIRToStr(ValueTIR[] valueTIR)
        {
            if (valueTIR == null)
            {
                return "[0]";
            }

            string str = string.Format("[{0}] ", valueTIR.Length);
            for (int i = 0; i < valueTIR.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}, Value={1}", valueTIR[i].Number, valueTIR[i].Value);
            }
            return str;
        }

        private static string ParamsTSToStr(ParamsTS[] paramsTS)
        {
            // Unlike the other list helpers, a null array yields an empty string here.
            if (paramsTS == null)
            {
                return string.Empty;
            }
            string str = string.Format("[{0}] ", paramsTS.Length);
            for (int i = 0; i < paramsTS.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}, MinDelayImpulse={1}", paramsTS[i].Number, paramsTS[i].MinDelayImpulse);
            }
            return str;
        }

        private static string ParamsTIRToStr(ParamsTIR[] paramsTIR)
        {
            if (paramsTIR == null)
            {
                return "[0]";
            }

            string str = string.Format("[{0}] ", paramsTIR.Length);
            for (int i = 0; i < paramsTIR.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format(" Number={0}, MeasureTime={1}, UseAbsoluteTime={2}, ShiftTime={3}, MinDelayImpulse={4}",
                    paramsTIR[i].Number, paramsTIR[i].MeasureTime, paramsTIR[i].UseAbsoluteTime, paramsTIR[i].ShiftTime, paramsTIR[i].MinDelayImpulse);
            }
            return str;
        }

        private static string ParamsTITToStr(ParamsTIT[] paramsTIT)
        {
            if (paramsTIT == null)
            {
                return "[0]";
            }

            string str = string.Format("[{0}] ", paramsTIT.Length);
            for (int i = 0; i < paramsTIT.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}, PollPeriod={1}, UseAbsoluteTime={2}, ShiftTime={3}, MinADC={4}, MaxADC={5}, MinValue={6}, MaxValue={7}",
                    paramsTIT[i].Number, paramsTIT[i].PollPeriod, paramsTIT[i].UseAbsoluteTime, paramsTIT[i].ShiftTime, paramsTIT[i].MinADC, paramsTIT[i].MaxADC, paramsTIT[i].MinValue, paramsTIT[i].MaxValue);
            }
            return str;
        }

        private static string ParamsTUToStr(ParamsTU[] paramsTU)
        {
            if (paramsTU == null)
            {
                return "[0]";
            }

            string str = string.Format("[{0}] ", paramsTU.Length);
            for (int i = 0; i < paramsTU.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}", paramsTU[i].Number);
            }
            return str;
        }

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
            // On other platforms the CE path is made relative: '/' becomes the platform separator
            // and outer separators are trimmed. On Windows this gives the assembly folder + "\" +
            // "Cache\RadioPort".
            return string.Format("{0}{1}{2}", GetCurrentPath(), Path.DirectorySeparatorChar, TraceCacheDirectoryCE.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar));
        }
        private static string GetCurrentPath()
        {
            // Directory of the file behind the executing assembly's first module.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }
    }
}
