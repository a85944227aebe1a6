/*
 * Remote admin helpers: the config directory, a version string, loading a test type from a plug-in
 * assembly, and reloading settings when a named system event appears. Settings wraps one XPathXml
 * file in PathToConfig, and XmlAppParams reads each property through an XPath query on every get,
 * so Settings.Load refreshes all values without creating new objects. ReloadSettingsCheck uses
 * _isReloadSettings so each signal triggers one reload, not one per poll.
 */
namespace RemoteAdmin
{
  using System;
  using System.IO;
  using System.Reflection;
  using Quarerio.Common.Shared;
  using Public;
  using RemoteAdmin.Protocol;

  public static partial class Common
  {
    public const string SettingsFileName = "settingsRA.xml";
    public const string TraceFileName = "traceRA.txt";
    public const string ErrorsFileName = "errorsRA.txt";
    public const int MaxTraceFileSize = 100*1024; // = 100 KB
    public const ushort ProtocolVersion = 256;  // Версия протокола обмена с сервером (в их хозяйстве, нам не важна)

    /// <summary>
    /// Directory of the executing assembly's first module; the settings and trace files are placed
    /// here.
    /// </summary>
    public static string PathToConfig = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

    private static bool _isReloadSettings = false;
    private static readonly SynchronizeEvent _event = new SynchronizeEvent();

    public static string GetVersion()
    {
      return string.Format("Assembly=({0})",
                           Assembly.GetExecutingAssembly().GetName().Version);
    }

    /// <summary>
    /// Loads the assembly and creates its first type whose direct base is QuarerioTest. Returns
    /// null, after logging, if loading fails, no such type exists or construction throws.
    /// </summary>
    public static QuarerioTest GetTest(string filePath)
    {
      Type testType = null;
      try
      {
        Assembly assembly = Assembly.LoadFrom(filePath);
        // GetTypes failures such as unloadable types are caught by the same handler and logged as
        // a load error.
        Type[] types = assembly.GetTypes();

        // Поиск типа, унаследованного от QuarerioTest
        for (int i = 0; i < types.Length; i++)
        {
          // Only direct subclasses match; a type derived from a subclass of QuarerioTest is
          // skipped.
          if (types[i].BaseType == typeof (QuarerioTest))
          {
            testType = types[i];
            break;
          }
        }
      }
      catch (Exception exception)
      {
        BelrilixDiagnose.WriteException(String.Format("Load assembly {0}", filePath), exception);
        return null;
      }

      if (testType == null)
      {
        BelrilixDiagnose.WriteLine(String.Format("QuarerioTest not found in assembly {0}", filePath));
        return null;
      }
      BelrilixDiagnose.WriteLine(String.Format("Find QuarerioTest in assembly {0}", filePath));

      // Создание объекта этого типа
      QuarerioTest test = null;
      try
      {
        // GetConstructors returns only public instance constructors and the first is invoked
        // without arguments, so the test type needs a public parameterless one; with none, the
        // index error is caught and null is returned.
        ConstructorInfo[] constructors = testType.GetConstructors(); // Таким образом, потому что нужен конструктор без параметров!!!
        test = (QuarerioTest) constructors[0].Invoke(null);
      }
      catch (Exception exception)
      {
        BelrilixDiagnose.WriteException("Create test", exception);
        return null;
      }

      return test;
    }

    /// <summary>
    /// Returns true only on the first poll after the event becomes openable, and resets once the
    /// event can no longer be opened.
    /// </summary>
    public static bool ReloadSettingsCheck()
    {
      // Проверка события
      if (!_event.OpenEvent("TK16L_RELOAD_SETTINGS"))
      {
        _isReloadSettings = false;
        return false;
      }
      _event.CloseEvent();

      if (_isReloadSettings)
      {
        return false;
      }
      _isReloadSettings = true;

      // применение настроек
      bool saveTrace = Settings.AppParams.Trace;
      // This rereads the XML in place; the params object keeps reading the new values through
      // XPath.
      Settings.Load();

      // Для актева
      System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

      // Для трассировки
      if (saveTrace != Settings.AppParams.Trace)
      {
        if (Settings.AppParams.Trace)
        {
          // Включить запись трассировки в файл
          BelrilixTrace.AddFileListener(Path.Combine(PathToConfig, TraceFileName));
        }
        else
        {
          BelrilixTrace.RemoveFileListener();
        }
      }

      BelrilixDiagnose.WriteWarning("Reload settings");
      return true;
    }
  }

  public static class Settings
  {
    private static readonly XPathXml _xpathXml;
    private static readonly XmlAppParams _appParams;

    static Settings()
    {
      // Файлы
      _xpathXml = new XPathXml(Path.Combine(Common.PathToConfig,
                                            Common.SettingsFileName));
      // The params object holds no copied values; each property reads from this XPathXml.
      _appParams = new XmlAppParams(_xpathXml);
    }

    public static XmlAppParams AppParams
    {
      get { return _appParams; }
    }

    public static void Load()
    {
      _xpathXml.LoadSettings();
    }

    public static string FileName
    {
      get { return _xpathXml.FileName; }
    }
  }

  [ExcludeObfuscation]
  [Serializable]
  [Settings("Настройки Remote Admin",
    ReadAccess = UserType.Admin | UserType.Support,
    WriteAccess = UserType.Admin)]
  public class XmlAppParams
  {
    private readonly XPathXml _xpathXml;
    private const string _xpath = "configuration/appSettings/param[@key=\"{0}\"]/@value";

    public XmlAppParams(XPathXml xpathXml)
    {
      _xpathXml = xpathXml;
    }

    /// <summary>
    /// The type and default are handed to XPathXml along with the filled-in query.
    /// </summary>
    internal object GetValue(string name, Type type, object defaultValue)
    {
      return _xpathXml.GetValue(String.Format(_xpath, name), type, defaultValue);
    }

    internal void SetValue(string name, object value)
    {
      _xpathXml.SetValue(String.Format(_xpath, name), value, false);
    }

    [Settings("Вывод трассировочной информации")]
    public bool Trace
    {
      get { return Convert.ToBoolean(GetValue("Trace", typeof (bool), false)); }
      set { SetValue("Trace", value); }
    }

    [Settings("Дополнительный TCP порт")]
    public ushort TcpPortAdditional
    {
      // 4502 is the default passed to the lookup, and the result is converted to ushort.
      get { return Convert.ToUInt16(GetValue("TcpPortAdditional", typeof (UInt16), (UInt16)4502)); }
      set { SetValue("TcpPortAdditional", value); }
    }
  }
}
