/*
 * Shared helpers for the script module of type 15: logging that sends each message to the
 * diagnostics and, when a watchdog is given, to its current action with a severity prefix;
 * choosing where trace files go; reloading settings when a named system event appears; and
 * formatting DeviceParams for logs. InitDir and ArchiveDir start as the directory of the executing
 * assembly's first module, and Settings reads its file from InitDir when it is first used.
 * ReloadSettingsCheck polls the event and uses _isReloadSettings so that a reload runs once per
 * signal, not on every poll while the event still exists.
 */
namespace Quarerio.DM.Script
{
  using System;
  using System.IO;
  using System.Globalization;
  using System.Reflection;

  using Quarerio.Common.Shared;
  using Quarerio.Public.TK_16L;

  public static class Common
  {
    public const ushort ModuleType = 15;
    public const string SettingsFileName = "settings15.xml";
    public const string TraceFileName = "trace15.txt"; // для диагностики TK16L
    public const string ErrorsFileName = "errors15.txt"; // для диагностики TK16L
    public const string TraceCacheDirectoryCE = "/Cache/ScriptDM/";
    public const string TraceCacheDirectoryUX = "/var/TK16L/ScriptDM/";
    public const string InitFile = "initFile.xml";
    /// <summary>
    /// Settings builds its file path from this in its static constructor, so a new value only takes
    /// effect if assigned before Settings is first touched.
    /// </summary>
    public static string InitDir = GetCurrentPath();
    public static string ArchiveDir = GetCurrentPath();
    private static bool _isReloadSettings;
    private static readonly SynchronizeEvent Event = new SynchronizeEvent();

    private const int _maxCountItems = 10;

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
        watchdog.SetCurrentAction(String.Format("WARNING: {0}", message));
      }
    }

    public static void LogError(string message, ITK16_L_WatchDog watchdog)
    {
      BelrilixDiagnose.WriteError(message);
      if (watchdog != null)
      {
        watchdog.SetCurrentAction(String.Format("ERROR: {0}", message));
      }
    }

    public static void LogException(string message, Exception exception, ITK16_L_WatchDog watchdog)
    {
      BelrilixDiagnose.WriteException(message, exception);
      if (watchdog != null)
      {
        watchdog.SetCurrentAction(String.Format("EXCEPTION: {0}, Message={1}", message, exception.Message));
      }
    }

    public static string GetVersion()
    {
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    /// <summary>
    /// With TraceCache on, traces go to the platform cache directory; otherwise they go to
    /// ArchiveDir.
    /// </summary>
    public static string GetLogPath()
    {
      if (Settings.AppParams.TraceCache)
      {
        return GetCachePath();
      }
      return ArchiveDir;
    }

    public static void SetTrace(bool on)
    {
      // The old listener is removed first so that calling this again never stacks two file
      // listeners; with on false, tracing to file simply stops.
      BelrilixTrace.RemoveFileListener();
      if (on)
      {
        BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), TraceFileName));
      }
    }

    /// <summary>
    /// Returns true only on the first poll after the event becomes openable; later polls return
    /// false until a poll fails to open it, which resets the flag for the next signal.
    /// </summary>
    public static bool ReloadSettingsCheck(ITK16_L_WatchDog watchdog)
    {
      // Проверка события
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

      // применение настроек
      bool saveTraceFile = Settings.AppParams.TraceFile;
      bool saveTraceCache = Settings.AppParams.TraceCache;
      // Passing true merges the new values into the existing params object instead of replacing
      // it.
      Settings.Load(true);

      // Для актева
      CultureInfo.CurrentCulture.ClearCachedData();

      // Для трассировки
      if ((saveTraceFile != Settings.AppParams.TraceFile) ||
          (saveTraceCache != Settings.AppParams.TraceCache))
      {
        // Either flag turns file tracing on; with both off, SetTrace only removes the listener.
        SetTrace(Settings.AppParams.TraceFile || Settings.AppParams.TraceCache);
      }

      LogWarning("Reload settings", watchdog);
      return true;
    }

    public static string DeviceParamsListToStr(DeviceParams[] deviceParamsList)
    {
      return DataUtils.ObjectArrayToStr(deviceParamsList,
                                        DeviceParamsToStr);
    }

    public static string ListDeviceParamsToStr(System.Collections.Generic.List<DeviceParams> listDeviceParams)
    {
      return DataUtils.ObjectListToStr(listDeviceParams,
                                       DeviceParamsToStr);
    }

    public static string DeviceParamsToStr(DeviceParams deviceParams)
    {
      return String.Format("DeviceID={0}, Project={1}, InitData=({2})", deviceParams.DeviceID, deviceParams.Project,
                           DataUtils.DataToStr(deviceParams.InitData));
    }

    /// <summary>
    /// Windows CE and Unix use fixed absolute directories; elsewhere the CE path is normalised and
    /// trimmed to a relative one, e.g. on Windows "/Cache/ScriptDM/" becomes "Cache\ScriptDM" under
    /// the assembly directory.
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
      return String.Format("{0}{1}{2}", GetCurrentPath(), Path.DirectorySeparatorChar,
                           TraceCacheDirectoryCE.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).
                             Trim(new [] {Path.DirectorySeparatorChar}));
    }

    private static string GetCurrentPath()
    {
      return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
    }
  }
}
