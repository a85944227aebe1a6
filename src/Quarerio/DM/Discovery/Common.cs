/*
 * Holds the discovery module's shared settings and helpers. These are fixed file names and
 * defaults, logging that writes diagnostics and mirrors the message onto an optional watchdog,
 * trace-file switching, a settings reload triggered by a named system event, and text formatting
 * for device and TK state records. Log paths come from the assembly's own directory, either
 * directly or under a cache subfolder depending on the TraceCache setting. ReloadSettingsCheck
 * keeps a static flag between calls, so an event that stays raised triggers only one reload across
 * repeated calls. The classes after Common are plain data holders for device parameters and TK
 * states.
 */
using Quarerio.Common.Shared;
using Quarerio.DM.Discovery.Protocol;
using Quarerio.Protocols.TK16L;
using Quarerio.Public.TK_16L;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Quarerio.DM.Discovery
{
    public static class Common
    {
        public const ushort ModuleType = 100;
        public const string SettingsFileName = "settings100.xml";
        public const string TraceFileName = "trace100.txt";
        public const string ErrorsFileName = "errors100.txt";

        public const string TraceCacheDirectory = "/Cache/Discovery/";
        /// <summary>
        /// Both directories default to the folder holding the executing assembly's first module,
        /// evaluated once when the class initializes.
        /// </summary>
        public static string InitDir = GetCurrentPath();
        public static string ArchiveDir = GetCurrentPath();
        public const string CurrentStatesFileName = "CurrentStates.xml";

        public const ushort TcpPortDefault = 4848;
        public const string PlcRegistryKey = "Comm\\PLCNDIS1";
        public const string PlcHostNameDefault = "uspd";

        /// <summary>
        /// True while the reload event has been seen and already acted on; reset once the event can
        /// no longer be opened.
        /// </summary>
        private static bool _isReloadSettings = false;
        private static readonly SynchronizeEvent _event = new SynchronizeEvent();

        #region Логирование

        public static void Log(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteLine(message);
            // The watchdog is optional; a null one only skips the current-action update.
            if(watchdog != null)
                watchdog.SetCurrentAction(message);
        }

        public static void LogWarning(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteWarning(message);
            if(watchdog != null)
                watchdog.SetCurrentAction($"WARNING: {message}");
        }

        public static void LogError(string message, ITK16_L_WatchDog watchdog)
        {
            BelrilixDiagnose.WriteError(message);
            if(watchdog != null)
                watchdog.SetCurrentAction($"ERROR: {message}");
        }

        public static void LogException(string message, Exception exception, ITK16_L_WatchDog watchdog)
        {
            // The watchdog text includes only exception.Message, while the full exception goes to
            // the diagnostic writer.
            BelrilixDiagnose.WriteException(message, exception);
            if(watchdog != null)
                watchdog.SetCurrentAction($"EXCEPTION: {message}, Message={exception.Message}");
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string GetLogPath()
        {
            // TraceCache sends traces to the cache folder from GetCachePath; otherwise they go to
            // ArchiveDir.
            if(Settings.AppParams.TraceCache)
                return GetCachePath();
            else
                return ArchiveDir;
        }

        public static void SetTrace(bool on)
        {
            // RemoveFileListener runs first, and a listener is added only when on is true, so
            // SetTrace(false) just stops file tracing.
            BelrilixTrace.RemoveFileListener();
            if(on)
                BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), Common.TraceFileName));
        }

        public static bool ReloadSettingsCheck(ITK16_L_WatchDog watchdog)
        {
            #region Проверка запроса на перезагрузку настроек
            // Example over repeated calls: with the event raised on calls 1 to 3, the results are
            // true, false, false. With the event gone on call 4, the result is false and the flag
            // resets. With the event raised again on call 5, the result is true.
            if(!_event.OpenEvent("TK16L_RELOAD_SETTINGS"))
            {
                _isReloadSettings = false;
                return false;
            }
            // The handle is closed right after the check; only whether the event could be opened
            // matters here.
            _event.CloseEvent();
            if(_isReloadSettings)
                return false;
            _isReloadSettings = true;
            #endregion

            #region Перезагрузка настроек
            // Trace flags are captured before Load so the trace listener is rebuilt only if
            // TraceFile or TraceCache changed, since TraceCache also moves the log path.
            bool traceFIle = Settings.AppParams.TraceFile;
            bool traceCache = Settings.AppParams.TraceCache;

            Settings.Load(true);
            // Clearing the culture cache lets culture-dependent formatting pick up changed system
            // settings.
            CultureInfo.CurrentCulture.ClearCachedData();

            if(traceFIle != Settings.AppParams.TraceFile || traceCache != Settings.AppParams.TraceCache)
                SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);

            LogWarning("Reload settings", watchdog);
            #endregion

            return true;
        }

        #endregion

        #region ToStr

        public static string DeviceParamsToStr(DeviceParams deviceParams)
        {
            if(deviceParams == null)
                return string.Empty;
            return $"DeviceID={deviceParams.DeviceID}, DiscoveryType={DataUtils.EnumToStr(deviceParams.DiscoveryType)}, ServerParams=({ServerParamsToStr(deviceParams.ServerParams)}), ClientParams=({ClientParamsToStr(deviceParams.ClientParams)}), TKStaticList=({DataUtils.ObjectArrayToStr(deviceParams.TKStaticList, TKStaticParamsToStr)})";
        }

        public static bool EqualDevice(string ipAddress1, string serialNumber1, string ipAddress2, string serialNumber2)
        {
            // Emptiness is tested only on the first pair of values. Example: an empty ipAddress1
            // with equal, non-empty serial numbers gives true, while both first values empty gives
            // false.
            if(DataUtils.Length(ipAddress1) > 0 && DataUtils.EqualString(ipAddress1, ipAddress2))
                return true;
            if(DataUtils.Length(serialNumber1) > 0 && DataUtils.EqualString(serialNumber1, serialNumber2))
                return true;
            return false;
        }

        public static string TKStateListToStr(TKState[] tkStateList)
        {
            return DataUtils.ObjectArrayToStr(tkStateList, TKStateToStr);
        }

        public static string TKStateToStr(TKState tkState)
        {
            return $"IpAddress={tkState.IpAddress}, SerialNumber={tkState.SerialNumber}, LinkState={DataUtils.EnumToStr(tkState.LinkState)}, LastDiscoveryConnect={DataUtils.DateTimeToStr(tkState.LastDiscoveryConnect)}, LastDataTransfer={DataUtils.DateTimeToStr(tkState.LastDataTransfer)}";
        }

        private static string TKStaticParamsToStr(TKStaticParams tkStaticParams)
        {
            return $"IpAddress={tkStaticParams.IpAddress}, TcpPort={tkStaticParams.TcpPort}";
        }

        private static string ServerParamsToStr(ServerParams serverParams)
        {
            return $"TcpPort={serverParams.TcpPort}, SendState={serverParams.SendState}";
        }

        private static string ClientParamsToStr(ClientParams clientParams)
        {
            return $"IpAddress={clientParams.IpAddress}, TcpPort={clientParams.TcpPort}, SendState={clientParams.SendState}";
        }

        #endregion
        
        /// <summary>
        /// Example on Windows: swapping '/' for '\' and trimming turns the constant into
        /// Cache\Discovery, giving &lt;assembly dir&gt;\Cache\Discovery. Where both separators are
        /// '/', the Replace changes nothing.
        /// </summary>
        private static string GetCachePath()
        {
            // On Windows CE the constant is used as-is, as an absolute path.
            if(Environment.OSVersion.Platform == PlatformID.WinCE)
                return TraceCacheDirectory;
            else
                return $"{GetCurrentPath()}{Path.DirectorySeparatorChar}{TraceCacheDirectory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar)}";
        }

        private static string GetCurrentPath()
        {
            // Uses the first module's full file name, so the result is the folder the assembly was
            // loaded from.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }
    }

    [ExcludeObfuscation]
    public class DeviceParams
    {
        public string DeviceID = string.Empty;
        public DiscoveryType DiscoveryType;
        public ServerParams ServerParams = new ServerParams();
        public ClientParams ClientParams = new ClientParams();
        public TKStaticParams[] TKStaticList = new TKStaticParams[0];

        /// <summary>
        /// New devices start with both server and client on the default TCP port with SendState on,
        /// and with a preset client IP address.
        /// </summary>
        public DeviceParams()
        {
            this.ServerParams.TcpPort = Common.TcpPortDefault;
            this.ServerParams.SendState = true;
            this.ClientParams.IpAddress = "192.168.0.123";
            this.ClientParams.TcpPort = Common.TcpPortDefault;
            this.ClientParams.SendState = true;
        }
    }

    /// <summary>
    /// Текущее состояние ТК
    /// </summary>
    [ExcludeObfuscation]
    public class TKCurrentState
    {
        /// <summary>
        /// Ip адрес ТК
        /// </summary>
        public string IpAddress { get; set; }
        /// <summary>
        /// TCP порт ТК
        /// </summary>
        public int TcpPort { get; set; }
        /// <summary>
        /// Серийный номер ТК
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Состояние на связь с ТК
        /// </summary>
        public LinkState LinkState { get; set; }
        /// <summary>
        /// Дата и время опроса
        /// </summary>
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Дата и время последнего Discovery соединения ТК
        /// </summary>
        public DateTime? DiscoveryDateTime { get; set; }
        /// <summary>
        /// Дата и время последнего успешного опроса
        /// </summary>
        public DateTime? DateTimeLinkOK { get; set; }
    }

    /// <summary>
    /// Result of one link check for a TK; unlike TKCurrentState it carries no discovery or
    /// last-success times.
    /// </summary>
    public class TKLinkState
    {
        /// <summary>
        /// Ip адрес ТК
        /// </summary>
        public string IpAddress { get; set; }
        /// <summary>
        /// TCP порт ТК
        /// </summary>
        public int TcpPort { get; set; }
        /// <summary>
        /// Серийный номер ТК
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Дата и время проверки
        /// </summary>
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Состояние связи
        /// </summary>
        public LinkState LinkState { get; set; }
    }
}
