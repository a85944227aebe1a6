/*
 * Shared helpers for the PIKA16 module: logging to diagnostics and the watchdog, trace-file setup,
 * lookup of per-channel entries by number, month-relative time arithmetic, detection of a
 * settings-reload request, and one-line text dumps for logs. It also holds the XML-serializable
 * device classes: DeviceParams carries configured arrays and, in fields marked XmlIgnore, runtime
 * state such as Data (a DeviceDataProcess with buffers, timers and polled Values). The lookups in
 * Common scan those arrays. ReloadSettingsCheck keeps static state between calls and is meant to
 * be polled repeatedly. SetTrace reads Settings.AppParams through GetLogPath, so settings must be
 * loaded before it is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.DM.PIKA16.Protocol;
using Quarerio.Public;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.PIKA16
{
    /// <summary>
    /// Набор общих методов.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Both directories start as the folder of the executing assembly's first module, computed
        /// when the type is first touched; ArchiveDir is the log location GetLogPath uses when
        /// TraceCache is off.
        /// </summary>
        public static string InitDir = GetCurrentPath();
        public static string ArchiveDir = GetCurrentPath();

        /// <summary> Тип модуля.</summary>
        public const ushort ModuleType = 404;
        /// <summary> Имя файла с настройками.</summary>
        public const string SettingsFileName = "settings404.xml";
        /// <summary> Имя файла с трассировкой.</summary>
        public const string TraceFileName = "trace404.txt";
        /// <summary> Имя файла с ошибками.</summary>
        public const string ErrorsFileName = "errors404.txt";
        /// <summary> Путь для сохранения файла трассировки в Pocket PC.</summary>
        public const string TraceCacheDirectoryCE = "/Cache/PIKA16/";
        /// <summary>
        /// Trace cache directory chosen by GetCachePath when API.IsUnix() reports true; the CE
        /// constant above serves Windows CE and, rebuilt as a relative path, every other platform.
        /// </summary>
        public const string TraceCacheDirectoryUX = "/var/TK16L/PIKA16/";

        /// <summary>Максимальная длина ответа в байтах.</summary>
        public const int MaxAnswerLength = 300;

        /// <summary> Количество телесигналов. </summary>
        public const int CountTS = 0;
        /// <summary> Количество телеизмеренеий редко меняющихся значений(технологические)(ТИР). </summary>
        public const int CountTIR = 0;
        /// <summary> Количество телеизмеренеий токовых(ТИТ). </summary>
        public const int CountTIT = 16;

        /// <summary>
        /// Returns the platform cache directory from GetCachePath when
        /// Settings.AppParams.TraceCache is set, otherwise ArchiveDir; SetTrace joins the result
        /// with TraceFileName.
        /// </summary>
        public static string GetLogPath()
        {
            if (Settings.AppParams.TraceCache)
            {
                return GetCachePath();
            }

            return ArchiveDir;
        }

        /// <summary>
        /// The existing file listener is removed first, so a call with false switches file tracing
        /// off and a call with true points it at the path GetLogPath gives at that moment, for
        /// example after ReloadSettingsCheck changed TraceCache.
        /// </summary>
        public static void SetTrace(bool on)
        {
            BelrilixTrace.RemoveFileListener();
            if (on)
            {
                BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), TraceFileName));
            }
        }

        /// <summary> Сообщение в окно отладки или лог-файл. </summary>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="watchdog">Дескриптор часового приложения.</param>
        public static void Log(string message, ITK16_L_WatchDog watchdog)
        {
            // The message always goes to diagnostics; the watchdog is optional and a null one is
            // skipped, which lets callers without a watchdog use the same helper.
            BelrilixDiagnose.WriteLine(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(message);
            }
        }

        /// <summary> Предупреждение в окно отладки или лог-файл. </summary>
        /// <param name="message">Текст обшибки.</param>
        /// <param name="watchdog">Дескриптор часового приложения.</param>
        public static void LogWarning(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteWarning(message);
            if (watchdog != null)
            {
                // The watchdog text is prefixed with "WARNING: " so it can be told apart from
                // plain Log messages, which are passed through unchanged.
                watchdog.SetCurrentAction(string.Format("WARNING: {0}", message));
            }
        }

        /// <summary> Ошибка в окно отладки или лог-файл. </summary>
        /// <param name="message">Текст обшибки.</param>
        /// <param name="watchdog">Дескриптор часового приложения.</param>
        public static void LogError(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteError(message);
            if (watchdog != null)
            {
                watchdog.SetCurrentAction(string.Format("ERROR: {0}", message));
            }
        }

        /// <summary> Исключение в окно отладки или лог-файл. </summary>
        /// <param name="message">Текст обшибки.</param>
        /// <param name="exception">Исключение.</param>
        /// <param name="watchdog">Дескриптор часового приложения.</param>
        public static void LogException(string message, Exception exception, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteException(message, exception);
            if (watchdog != null)
            {
                // The watchdog gets "EXCEPTION: " plus the caller's message and the exception's
                // own Message; the full exception object goes only to diagnostics.
                watchdog.SetCurrentAction(string.Format("EXCEPTION: {0}, Message={1}", message, exception.Message));
            }
        }

        /// <summary>
        /// Routes the same text to LogWarning when warning is true and to Log otherwise, so a
        /// caller can pick the level from a runtime condition without branching.
        /// </summary>
        public static void LogCondition(string info, bool warning, ITK16_L_WatchDog watchdog)
        {
            if (warning)
            {
                LogWarning(info, watchdog);
            }
            else
            {
                Log(info, watchdog);
            }
        }

        /// <summary> Получить версию модуля.</summary>
        /// <returns> Строка с версией. </returns>
        public static string GetVersion()
        {
            // Yields the assembly version as Version.ToString formats it, with as many
            // dot-separated components as the assembly version defines.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Linear scan returning the first entry whose Number matches, so with duplicate numbers
        /// the earliest in the array wins; returns null when deviceParams or its ParamsTS array is
        /// null or nothing matches. The next four lookups follow the same pattern.
        /// </summary>
        public static ParamsTS? GetParamsTS(DeviceParams deviceParams, byte number)
        {
            if ((deviceParams != null) && (deviceParams.ParamsTS != null))
            {
                for (var i = 0; i < deviceParams.ParamsTS.Length; i++)
                {
                    if (deviceParams.ParamsTS[i].Number == number)
                    {
                        return deviceParams.ParamsTS[i];
                    }
                }
            }

            return null;
        }
        
        public static ParamsTIR? GetParamsTIR(DeviceParams deviceParams, byte number)
        {
            if ((deviceParams != null) && (deviceParams.ParamsTIR != null))
            {
                for (var i = 0; i < deviceParams.ParamsTIR.Length; i++)
                {
                    if (deviceParams.ParamsTIR[i].Number == number)
                    {
                        return deviceParams.ParamsTIR[i];
                    }
                }
            }

            return null;
        }

        public static ParamsTIT? GetParamsTIT(DeviceParams deviceParams, byte number)
        {
            if ((deviceParams != null) && (deviceParams.ParamsTIT != null))
            {
                for (var i = 0; i < deviceParams.ParamsTIT.Length; i++)
                {
                    if (deviceParams.ParamsTIT[i].Number == number)
                    {
                        return deviceParams.ParamsTIT[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as the parameter lookups, but over the runtime StateTIR array held in
        /// deviceParams.Data rather than over configured parameters.
        /// </summary>
        public static StateTIR? GetStateTIR(DeviceParams deviceParams, byte number)
        {
            if ((deviceParams != null) && (deviceParams.Data.StateTIR != null))
            {
                for (var i = 0; i < deviceParams.Data.StateTIR.Length; i++)
                {
                    if (deviceParams.Data.StateTIR[i].Number == number)
                    {
                        return deviceParams.Data.StateTIR[i];
                    }
                }
            }

            return null;
        }

        public static StateTIT? GetStateTIT(DeviceParams deviceParams, byte number)
        {
            // Unlike GetStateTIR, this lookup also checks that Data itself is non-null before
            // reading StateTIT.
            if ((deviceParams != null) && (deviceParams.Data != null) && (deviceParams.Data.StateTIT != null))
            {
                for (var i = 0; i < deviceParams.Data.StateTIT.Length; i++)
                {
                    if (deviceParams.Data.StateTIT[i].Number == number)
                    {
                        return deviceParams.Data.StateTIT[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the absolute difference, so argument order does not matter; the cast drops
        /// fractional milliseconds. Example: 10:00:00.000 and 09:59:59.250 give 750.
        /// </summary>
        public static Int64 MilliSecondsBetween(DateTime dateTime1, DateTime dateTime2)
        {
            return (Int64)Math.Abs((dateTime1 - dateTime2).TotalMilliseconds);
        }

        /// <summary>Получить сдвиг времени в мс.</summary>
        public static Int64 ShiftTime(DateTime dateTime)
        {
            // Truncates the input to whole seconds and measures from the start of its month.
            // Example: the 2nd day at 01:00:05.700 gives 86 400 000 + 3 600 000 + 5 000 = 90 005
            // 000 ms, with the 700 ms dropped.
            return Common.MilliSecondsBetween(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second), 
                Common.BeginTime(dateTime));
        }

        /// <summary>Получить время начала.</summary>
        public static DateTime BeginTime(DateTime dateTime)
        {
            // First day of the input's month at 00:00:00; ShiftTime uses it as the zero point.
            return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0);
        }

        /// <summary>Проверка перезагрузки настроек.</summary>
        /// <returns>true=перезагрузка</returns>
        public static bool ReloadSettingsCheck(ITK16_L_WatchDog watchdog)
        {
            // A reload is requested while the named event "TK16L_RELOAD_SETTINGS" can be opened.
            // When it cannot, the flag is cleared so the next appearance of the event triggers a
            // new reload.
            if (!_event.OpenEvent("TK16L_RELOAD_SETTINGS"))
            {
                _isReloadSettings = false;
                return false;
            }

            // The handle is closed at once; only the event's existence is tested. The flag check
            // below then makes the reload run once per appearance, and later calls return false
            // while the event still exists.
            _event.CloseEvent();

            if (_isReloadSettings)
            {
                return false;
            }

            _isReloadSettings = true;

            // The trace flags are captured before Settings.Load so the values after the reload can
            // be compared with them below.
            var traceFile = Settings.AppParams.TraceFile;
            var traceCache = Settings.AppParams.TraceCache;
            Settings.Load(true);

            // Clears cached culture data so culture-dependent formatting is re-read once the
            // reloaded settings take effect.
            CultureInfo.CurrentCulture.ClearCachedData();
            // Tracing is rebuilt only when either flag changed, and it is switched on if either
            // TraceFile or TraceCache is now true.
            if ((traceFile != Settings.AppParams.TraceFile) || (traceCache != Settings.AppParams.TraceCache))
            {
                SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
            }


            LogWarning("Reload settings", watchdog);
            return true;
        }

        /// <summary>
        /// Null-safe array length: a null array counts as 0 elements instead of throwing.
        /// </summary>
        public static int Length<T>(T[] array)
        {
            var len = 0;
            if (array != null)
            {
                len = array.Length;
            }

            return len;
        }

        #region PRIVATE METHODS

        /// <summary>
        /// Windows CE and Unix use the fixed absolute constants. Elsewhere the CE path has its
        /// separators converted to the native one and outer separators trimmed, then is appended to
        /// the assembly folder, giving for example &lt;assembly folder&gt;\Cache\PIKA16 on Windows.
        /// </summary>
        private static string GetCachePath()
        {
            if (API.IsWindowsCE())
            {
                return TraceCacheDirectoryCE;
            }
            if (API.IsUnix())
            {
                return TraceCacheDirectoryUX;
            }
            return string.Format(@"{0}{1}{2}", GetCurrentPath(), Path.DirectorySeparatorChar,
                TraceCacheDirectoryCE.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim
                    (Path.DirectorySeparatorChar));
        }

        private static string GetCurrentPath()
        {
            // Directory of the fully qualified file name of the executing assembly's first module;
            // used for InitDir, ArchiveDir and the fallback cache path.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        #region FOR LOG

        public static string StatePIKA16ToStr(StatePIKA16 statePIKA16)
        {
            // StateLink is printed under the label StateDeviceUK through
            // SettingsAttribute.EnumToStr; each value array is printed by its own List…ToStr
            // helper, each with a count prefix.
            return string.Format("StateDeviceUK={0}, ValuesTS=({1}), ValuesTIT=({2}), ValuesTIR=({3})",
                                 SettingsAttribute.EnumToStr(statePIKA16.StateLink), ListValueTSToStr(statePIKA16.ValuesTS), 
                                 ListValueTITToStr(statePIKA16.ValuesTIT), ListValueTIRToStr(statePIKA16.ValuesTIR));
        }

        public static string DeviceParamsToStr(DeviceParams deviceParams)
        {
            // A null device yields an empty string rather than throwing, so callers can log an
            // unset device directly.
            if (deviceParams == null)
            {
                return string.Empty;
            }
            return string.Format("DeviceID={0}, LineAddress=({1}), BaseAddress={2}, PeriodPollTS={3}, " +
                                 "PeriodPollTIR={4}, ParamsTS=({5}), ParamsTIR=({6}), ParamsTIT=({7})", deviceParams.DeviceID,
                                 LineAddressToStr(deviceParams.LineAddress), deviceParams.BaseAddress, 
                                 deviceParams.PeriodPollTS, deviceParams.PeriodPollTIR, 
                                 ParamsToStr(deviceParams.ParamsTS), ParamsToStr(deviceParams.ParamsTIR), ParamsToStr(deviceParams.ParamsTIT));
        }

        /// <summary>
        /// Output starts with "[count]", where a null array gives "[0]" and no entries. Entries are
        /// joined by ";". The cap check runs before each entry, so indices 0 to 100 are printed and
        /// at index 101 " ..." is appended; 150 entries give "[150]", 101 entries, then " ...".
        /// </summary>
        private static string ParamsToStr(ParamsTS[] paramsTS)
        {
            var len = 0;
            if (paramsTS != null) { len = paramsTS.Length; }
            var str = string.Format("[{0}]", len);
            if (paramsTS != null)
            {
                for (var i = 0; i < paramsTS.Length; i++)
                {
                    if (i > 100)
                    {
                        str += " ...";
                        break;
                    }

                    if (i > 0) { str += ";"; }
                    str += string.Format(" Number={0}, MinDelayImpulse={1}", paramsTS[i].Number, paramsTS[i].MinDelayImpulse);
                }
            }
            return str;
        }

        /// <summary>
        /// Same layout and 101-entry cap as the TS overload, listing timing fields and
        /// MinDelayImpulse for each TIR entry.
        /// </summary>
        private static string ParamsToStr(ParamsTIR[] paramsTIR)
        {
            var len = 0;
            if (paramsTIR != null) { len = paramsTIR.Length; }
            var str = string.Format("[{0}]", len);
            if (paramsTIR != null)
            {
                for (var i = 0; i < paramsTIR.Length; i++)
                {
                    if (i > 100)
                    {
                        str += " ...";
                        break;
                    }

                    if (i > 0) { str += ";"; }
                    str += string.Format(" Number={0}, MeasureTime={1}, UseAbsoluteTime={2}, ShiftTime={3}, MinDelayImpulse={4}", paramsTIR[i].Number,
                        paramsTIR[i].MeasureTime, paramsTIR[i].UseAbsoluteTime, paramsTIR[i].ShiftTime, paramsTIR[i].MinDelayImpulse);
                }
            }
            return str;
        }

        /// <summary>
        /// Same layout and cap again, with the poll, time-shift, gain, calibration and ADC limit
        /// fields of each TIT entry.
        /// </summary>
        private static string ParamsToStr(ParamsTIT[] paramsTIT)
        {
            var len = 0;
            if (paramsTIT != null) { len = paramsTIT.Length; }
            var str = string.Format("[{0}]", len);
            if (paramsTIT != null)
            {
                for (var i = 0; i < paramsTIT.Length; i++)
                {
                    if (i > 100)
                    {
                        str += " ...";
                        break;
                    }

                    if (i > 0) { str += ";"; }
                    str += string.Format(" Number={0}, PollPeriod={1}, UseAbsoluteTime={2}, ShiftTime={3}, KoeffGain={4}, KoeffCalibr={5}, MaxMaxADC={6}, " +
                                         "MaxADC={7}, MinADC={8}, MinMinADC={9}",
                        paramsTIT[i].Number, paramsTIT[i].PollPeriod, paramsTIT[i].UseAbsoluteTime, paramsTIT[i].ShiftTime,
                        paramsTIT[i].KoeffGain, paramsTIT[i].KoeffCalibr, paramsTIT[i].MaxMaxADC, paramsTIT[i].MaxADC, 
                        paramsTIT[i].MinADC, paramsTIT[i].MinMinADC);
                }
            }
            return str;
        }

        private static string LineAddressToStr(LineAddress lineAddress)
        {
            // Enum fields are cast to Int32, so the log shows their numeric codes rather than
            // names; the line type, parity and stop bits appear as numbers.
            var str = string.Format("LineType={0}, RS485Number={1}, IPAddress={2}, TcpPort={3}, IP485LineNumber={4}, " +
                                    "RS232Number={5}, Baud={6}, Parity={7}, StopBits={8}, DataBits={9}", (Int32) lineAddress.LineType, lineAddress.RS485Number,
                                    lineAddress.IPAddress, lineAddress.TcpPort, lineAddress.IP485LineNumber, lineAddress.RS232Number, lineAddress.Baud,
                                    (Int32) lineAddress.Parity, (Int32) lineAddress.StopBits, lineAddress.DataBits);
            return str;
        }

        /// <summary>
        /// Null gives "[0]"; otherwise "[n] " followed by entries joined by "; ". Unlike
        /// ParamsToStr, there is no cap on how many entries are printed. The TIT and TIR variants
        /// below behave the same.
        /// </summary>
        private static string ListValueTSToStr(ValueTS[] valueTS)
        {
            if (valueTS == null)
            {
                return "[0]";
            }
            var str = string.Format("[{0}] ", valueTS.Length);
            for (var i = 0; i < valueTS.Length; i++)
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
            var str = string.Format("[{0}] ", valueTIT.Length);
            for (var i = 0; i < valueTIT.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}, Value={1}", valueTIT[i].Number, valueTIT[i].Value);
            }
            return str;
        }

        private static string ListValueTIRToStr(ValueTIR[] valueTIR)
        {
            if (valueTIR == null)
            {
                return "[0]";
            }
            var str = string.Format("[{0}] ", valueTIR.Length);
            for (var i = 0; i < valueTIR.Length; i++)
            {
                if (i > 0)
                {
                    str += "; ";
                }
                str += string.Format("Number={0}, Value={1}", valueTIR[i].Number, valueTIR[i].Value);
            }
            return str;
        }

        #endregion FOR LOG

        /// <summary>
        /// True while the reload event has been seen and already handled; ReloadSettingsCheck
        /// clears it once the event can no longer be opened.
        /// </summary>
        private static bool _isReloadSettings = false;

        /// <summary>
        /// Single shared handle reused on every ReloadSettingsCheck call for opening and closing
        /// the reload event.
        /// </summary>
        private static readonly SynchronizeEvent _event = new SynchronizeEvent();

        #endregion PRIVATE METHODS
    }
    //----------------------------------------------------------

    /// <summary>Параметры устройства.</summary>
    [Serializable]
    [ExcludeObfuscation]
    public class DeviceParams
    {
        /// <summary>Линия устройства.</summary>
        public LineAddress LineAddress;

        /// <summary> Базовый адрес. </summary>
        public byte BaseAddress;

        /// <summary>Период опроса телесигналов(сек).</summary>
        public byte PeriodPollTS;

        /// <summary>Период опроса телеизмерения редко меняющегося(сек).</summary>
        public byte PeriodPollTIR;

        /// <summary>Параметры телесигналов.</summary>
        public ParamsTS[] ParamsTS;

        /// <summary>Параметры телеизмерений редко меняющихся.</summary>
        public ParamsTIR[] ParamsTIR;

        /// <summary>Параметры телеизмерений токовых.</summary>
        public ParamsTIT[] ParamsTIT;
        
        /// <summary>
        /// Runtime device state, excluded from XML so it is neither saved to nor read from the
        /// settings file.
        /// </summary>
        [XmlIgnore] 
        public DeviceState State;

        /// <summary>
        /// Both accessors lock on this DeviceParams instance, the same as lock(this), so reads and
        /// writes from different threads are serialized. It is XmlIgnore and starts null until a
        /// value is assigned.
        /// </summary>
        [XmlIgnore] 
        public StateLink? StateLink
        {
            get
            {
                DeviceParams obj; Monitor.Enter(obj = this);
                try { return _stateLink; }
                finally { Monitor.Exit(obj); }
            }
            set
            {
                DeviceParams obj; Monitor.Enter(obj = this);
                try { _stateLink = value; }
                finally { Monitor.Exit(obj); }
            }
        }

        /// <summary>
        /// Serialized identifier that defaults to empty; IsEmpty treats an empty or null ID as
        /// unset.
        /// </summary>
        public string DeviceID = string.Empty;
        /// <summary>
        /// Runtime buffers, timers and polled values. It is not serialized, so each instance,
        /// deserialized ones included, starts with a fresh DeviceDataProcess.
        /// </summary>
        [XmlIgnore] 
        public DeviceDataProcess Data = new DeviceDataProcess();

        private StateLink? _stateLink = null;

        public bool IsEmpty
        {
            get
            {
                // True only when DeviceID is null or empty and all three parameter arrays are
                // null; an empty but non-null array, LineAddress and BaseAddress do not affect the
                // result.
                return ((string.IsNullOrEmpty(DeviceID) && (ParamsTS == null) && (ParamsTIR == null) && (ParamsTIT == null)));
            }
        }
    }

    /// <summary>Данные для работы с прибором.</summary>
    public class DeviceDataProcess
    {
        /// <summary>Список телеизмерений редко меняющихся прибора.</summary>
        public StateTIR[] StateTIR;

        /// <summary>Список телеизмерений токовых прибора.</summary>
        public StateTIT[] StateTIT;

        /// <summary>Список коммандных элементов.</summary>
        public List<CommandParams> Commands = new List<CommandParams>();

        /// <summary>Активный массив ответа</summary>
        public byte[] Answer = new byte[Common.MaxAnswerLength];

        /// <summary>Таймер ожидания ответа.</summary>
        public Stopwatch WaitTimeout = new Stopwatch();

        /// <summary>Таймер ожидания подтверждения на передачу посылки.</summary>
        public Stopwatch SendTimeout = new Stopwatch();

        /// <summary>Значение полученные при опросе.</summary>
        public Values Values = new Values();
    }

    /// <summary>Параметры команды для отправки.</summary>
    public class CommandParams
    {
        /// <summary>Тип команды.</summary>
        public CommandType CommandType;

        /// <summary>Активный массив отправки.</summary>
        public byte[] Command;
    }

    /// <summary>
    /// Latest values received when polling the device. TS and ResetDateTime stay null until set,
    /// and the TIR and TIT arrays stay null until assigned.
    /// </summary>
    public class Values
    {
        /// <summary>Телеизмерение редко меняющиеся.</summary>
        public ushort[] TIR;

        /// <summary>Телеизмерение токовые.</summary>
        public ushort[] TIT;

        /// <summary>Телесигнал(16 бит).</summary>
        public ushort? TS = null;

        /// <summary>Дата синхронизации времени на устройстве.</summary>
        public DateTime? ResetDateTime = null;
    }
}
