/*
 * Provides shared kernel helpers. The logging methods write to the diagnostic trace and, when a
 * watchdog is given, also pass the message to it as its current action. Other methods choose
 * platform-dependent paths for settings, data, logs and the trace cache. ReloadSettingsCheck
 * reloads Settings when a named event exists, then reapplies trace listeners, time zone and trace
 * level only where those values changed. GetLogPath, SetTrace and GetBusyComPorts read the loaded
 * Settings, so Settings must be loaded before they are called.
 */
using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;
using Quarerio.TK16L.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.MobileTelephony;
using System.Reflection;

namespace Quarerio.TK_16L.Kernel
{
    public static class Common
    {
        public const string TraceFileName = "trace.txt";
        public const string ErrorsFileName = "errors.txt";
        public const ushort VersionProtocol = 316; //увеличивать после обновления программного обеспечения конфигуратора
        public const string InitDirectory = "Init";
        public const string ArchiveDirectory = "Archive";
        /// <summary>
        /// Used as-is on CE and Unix; on other systems GetCachePath puts it under the executable
        /// directory.
        /// </summary>
        public const string TraceCacheDirectory = "\\Cache\\TK16L\\";
        public const int ModuleWatchdogPeriod = 300000;
        public const int ManagerPortsWatchdogPeriod = 300000;
        public static string SettingsFileName = "settings.xml";
        public static string SettingsFileName2 = "settings2.xml";

        #region Log

        /// <summary>
        /// Log trace and watchdog
        /// </summary>
        public static void Log(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteLine(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(message);
            }
        }

        /// <summary>
        /// LogWarning trace and watchdog
        /// </summary>
        public static void LogWarning(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteWarning(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(string.Format(@"WARNING: {0}", message));
            }
        }

        /// <summary>
        /// LogError trace and watchdog
        /// </summary>
        public static void LogError(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteError(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(string.Format(@"ERROR: {0}", message));
            }
        }

        /// <summary>
        /// LogException trace and watchdog
        /// </summary>
        public static void LogException(string message, Exception exception, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteException(message, exception);
            if (watchdog != null)
            {
                // exception is dereferenced here, so a watchdog call needs a non-null exception.
                watchdog.SetCurrentAction(string.Format(@"EXCEPTION: {0}, Message={1}", message, exception.Message));
            }
        }

        #endregion Log

        public static string GetVersionProtocol()
        {
            // Built from fixed parts, so it always yields "1.60".
            return String.Format("{0}.{1}", 1, 60);
        }

        public static string GetVersion()
        {
            return String.Format("Version={0}, Assembly=({1})", GetVersionProtocol(), Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// Get Path сontaining Tools.initial (download setting 'initial')
        /// </summary>
        public static string GetSettingsPath()
        {
            // Any CE or Unix host counts as a controller; only desktop runs fall back to the
            // executable directory.
            return GetSettingsPath(API.IsWindowsCE() || API.IsUnix());
        }

        /// <summary>
        /// Get Path сontaining Tools.initial (download setting 'initial')
        /// </summary>
        public static string GetSettingsPath(bool controller)
        {
            if (controller)
            {
                if (API.IsUnix())
                {
                    return "/user_app/TK16L";
                }
                return "\\NANDFLASH\\TK16L";
            }
            return GetCurrentPath();
        }

        public static string GetLogPath()
        {
            // TraceCache takes priority over the configured trace directory.
            if (Settings.AppParams.TraceCache)
            {
                return GetCachePath();
            }
            return Settings.AppParams.TraceFileDirectory;
        }

        public static void SetTrace(bool on)
        {
            // The file listener is removed first, so repeated calls never stack listeners, and
            // passing false just turns file tracing off.
            BelrilixTrace.RemoveFileListener();
            if (on)
            {
                BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), TraceFileName), Settings.AppParams.LogFileMaxSize);
            }
        }

        public static string GetDataPath()
        {
            // On Unix the data path is fixed and the drive search below is skipped.
            if (API.IsUnix())
            {
                return "/user_data/TK16L";
            }

            byte os1 = 0;
            byte os2 = 0;

            string[] dirArray;
            // The candidate list is searched in order and the first existing directory wins, so
            // order sets the preference.
            if ((os1 == 6 && os2 >= 3) || (os1 == 9 && os2 >= 1) || (os1 == 8 && os2 == 1) || (os1 >= 112 && os1 <= 121) || os1 == 144)
            {
                dirArray = new string[]
                {
                    "\\NANDFlash2",
                    "\\Storage Card",
                    "\\SDCard",
                    "\\NANDFlash"
                };
            }
            else
            {
                dirArray = new string[]
                {
                    "\\Storage Card",
                    "\\SDCard",
                    "\\NANDFlash"
                };
            }
            // GetDirectories on the root returns rooted names such as "\Storage Card", so they can
            // be compared whole with the candidates, ignoring case.
            string[] dirs = Directory.GetDirectories(Directory.GetDirectoryRoot(GetCurrentPath()));
            for (int i = 0; i < dirArray.Length; i++)
            {
                if (dirs != null)
                {
                    for (int j = 0; j < dirs.Length; j++)
                    {
                        if (String.Compare(dirArray[i], dirs[j], true) == 0)
                        {
                            return Path.Combine(dirArray[i], "TK16L");
                        }
                    }
                }
            }
            // Used when none of the candidate directories exists at the root.
            return "\\NANDFLASH\\TK16L";
        }

        public static bool SelfTesting()
        {
            // Writes a self-test OK entry to the journal and returns true without running any
            // check.
            EventJournal ej = new EventJournal();
            ej.DateTime = DateTime.Now;
            ej.EventType = EventJournalType.SelfTestOK;
            JournalDevice.This.Write(ej);
            return true;
        }

        /// <summary>
        /// Если есть флаг перезагрузки настроек, перезагружает настройки, обнуляет флаг
        /// </summary>
        public static bool ReloadSettingsCheck()
        {
            // The named event is the reload request; while it is absent the flag is cleared, so
            // the next time the event appears a reload runs again.
            if (!_event.OpenEvent("TK16L_RELOAD_SETTINGS"))
            {
                _isReloadSettings = false;
                return false;
            }
            _event.CloseEvent();
            // While the same event stays open, the reload runs only once; later calls return false
            // until the event disappears.
            if (_isReloadSettings)
            {
                return false;
            }
            _isReloadSettings = true;
            // Old values are captured before Settings.Load, so that after the reload only the
            // parts that changed are reapplied.
            bool trace = Settings.AppParams.TraceFile;
            bool cache = Settings.AppParams.TraceCache;
            bool tcp = Settings.AppParams.TraceTCP;
            string timeZone = Settings.AppParams.TimeZone;
            Settings.Load();
            if (trace != Settings.AppParams.TraceFile || cache != Settings.AppParams.TraceCache)
            {
                // File tracing stays on if either option is set; GetLogPath then picks the cache
                // or the trace directory.
                SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
            }
            if (tcp != Settings.AppParams.TraceTCP)
            {
                if (Settings.AppParams.TraceTCP)
                {
                    BelrilixTrace.AddTcpListener();
                }
                else
                {
                    BelrilixTrace.RemoveTcpListener();
                }
            }
            if (timeZone != Settings.AppParams.TimeZone)
            {
                Quarerio.TK16L.Kernel.TimeOperations.LoadTimeZone();
            }
            BelrilixDiagnose.TraceLevel = Settings.AppParams.TraceLevel;
            // Drops cached culture data so that culture-dependent formatting is rebuilt after the
            // reload.
            CultureInfo.CurrentCulture.ClearCachedData();
            BelrilixDiagnose.WriteWarning("Reload settings");
            return true;
        }

        public static string GetCurrentPath()
        {
            // Directory of the first module's full path, i.e. the location of the executing
            // assembly's main file.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        public static bool IsLowSpeedChannel(string serverName)
        {
            // Case-insensitive substring match; a null name is treated as a normal channel.
            if (serverName != null && serverName.IndexOf("RADIOCANAL", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the ports in the same order as settings, so settings[i] is the object that
        /// claimed port i. Duplicates are kept. For example, an internal dial-up modem plus
        /// TwoModems mode gives ports [1, 1, 2].
        /// </summary>
        public static byte[] GetBusyComPorts(out object[] settings)
        {
            List<byte> portList = new List<byte>();
            List<object> settingsList = new List<object>();

            byte com;

            // A port value of 0 means no port is assigned, so it is skipped here and in the RTU
            // checks.
            if (Settings.Radiokanal.ModemType == ModemType.COM_PORT && (byte)Settings.Radiokanal.PortName != 0)
            {
                com = (byte)Settings.Radiokanal.PortName;
                portList.Add(com); settingsList.Add(Settings.Radiokanal);
            }
            if (Settings.Modem.DialUpType != tsetup.DialUpType.None)
            {
                if (Settings.Modem.ModemType == EModemType.Internal)
                {
                    // The dial-up modem's port depends only on its type: internal uses 1,
                    // otherwise 2.
                    com = 1;
                }
                else
                {
                    com = 2;
                }
                portList.Add(com); settingsList.Add(Settings.Modem);
            }
            if (Settings.Modem.RasMode == ERasMode.TwoModems)
            {
                com = 1;
                // Both ports are always reported in two-modem mode, whatever ports were added
                // above.
                portList.Add(com); settingsList.Add(Settings.Modem.TwoModemsDialUpType);
                com = 2;
                portList.Add(com); settingsList.Add(Settings.Modem.ExternalModemBaud);
            }
            if (Settings.TimeSincParams.SyncType == TimeSyncType.GPS && Settings.TimeSincParams.LineType == SerialLineType.RS232)
            {
                com = Settings.TimeSincParams.LineNumber;
                portList.Add(com); settingsList.Add(Settings.TimeSincParams);
            }
            if ((byte)Settings.RtuParams.GsmModemComPort != 0)
            {
                com = (byte)Settings.RtuParams.GsmModemComPort;
                portList.Add(com); settingsList.Add(Settings.RtuParams);
            }
            if ((byte)Settings.RtuParams.GsmModemComPort2 != 0)
            {
                com = (byte)Settings.RtuParams.GsmModemComPort2;
                portList.Add(com); settingsList.Add(Settings.RtuParams);
            }
            if (Settings.ResetModemParams.PowerType == PowerType.TMU && Settings.ResetModemParams.LineType == SerialLineType.RS232)
            {
                com = Settings.ResetModemParams.LineNumber;
                portList.Add(com); settingsList.Add(Settings.ResetModemParams);
            }

            //Прописываем на всякий случай
            if (API.IsWindowsCE() && Shared_Platform.ZbeePlatform)
            {
                // This is the only duplicate check; port 1 is added with a placeholder settings
                // object only if no earlier entry claimed it.
                if (!portList.Contains(1))
                {
                    portList.Add(1); settingsList.Add(new object());
                }
            }

            settings = settingsList.ToArray();
            return portList.ToArray();
        }

        private static string GetCachePath()
        {
            if (API.IsWindowsCE() || API.IsUnix())
            {
                return TraceCacheDirectory;
            }
            // On desktop the separators are normalized and the ends trimmed. For example, with a
            // current path of C:\App this gives "C:\App" + "\" + "Cache\TK16L" =
            // "C:\App\Cache\TK16L".
            return String.Format("{0}{1}{2}", GetCurrentPath(), Path.DirectorySeparatorChar, TraceCacheDirectory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar));
        }

        #region Reload

        /// <summary>
        /// Set after a reload and cleared when the event is gone, so one event triggers one reload.
        /// </summary>
        private static bool _isReloadSettings;
        private static readonly SynchronizeEvent _event = new SynchronizeEvent();

        #endregion Reload
    }
}
