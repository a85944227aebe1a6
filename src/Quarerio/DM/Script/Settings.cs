/*
 * Holds the script module's XmlAppParams, read from the settings file in Common.InitDir when the
 * class is first used. Load(false) replaces the params object, while Load(true) copies the new
 * values into the existing one, so references held elsewhere stay current. Load and Save log
 * failures instead of throwing.
 */
namespace Quarerio.DM.Script
{
  using Quarerio.Common.Shared;
  using System;
  using System.IO;

  public static class Settings
  {
    private static XmlAppParams _appParams;
    private static string _fileName;

    static Settings()
    {
      _appParams = null;
      _fileName = String.Empty;
      // The path is fixed here from Common.InitDir; later changes go through FileName.
      _fileName = Path.Combine(Common.InitDir, Common.SettingsFileName);
      _appParams = new XmlAppParams();
      Load(false);
    }

    public static XmlAppParams AppParams
    {
      get { return _appParams; }
    }

    public static void Save()
    {
      try
      {
        var xmlSerializator = new XMLSerializator(_fileName, _appParams);
        xmlSerializator.Serialize();
      }
      catch (Exception exception)
      {
        Common.LogException(String.Format("Save config, FileName={0}", _fileName), exception, null);
      }
    }

    public static bool Load(bool onlySettings)
    {
      try
      {
        object newObject = new XmlAppParams();
        var xmlSerializator = new XMLSerializator(_fileName, newObject);
        newObject = xmlSerializator.Deserialize();
        // A null result keeps the current params, and the call still reports success.
        if (newObject != null)
        {
          if (onlySettings)
          {
            // SettingsAttribute copies the new values onto the live object that callers already
            // hold.
            SettingsAttribute.SetValues(_appParams, newObject);
          }
          else
          {
            _appParams = newObject as XmlAppParams;
          }
        }
        return true;
      }
      catch (Exception exception)
      {
        Common.LogException(String.Format("Load config, FileName={0}", _fileName), exception, null);
        return false;
      }
    }

    public static string FileName
    {
      get { return _fileName; }
      set { _fileName = value; }
    }
  }

  [ExcludeObfuscation]
  [Serializable]
  [Settings("Настройки скипта",
    ReadAccess = UserType.Admin | UserType.Support,
    WriteAccess = UserType.Admin)]
  public class XmlAppParams
  {
    [Settings("Трассировать в файл",
      ReadAccess = UserType.Admin | UserType.Support,
      WriteAccess = UserType.Admin)]
    public bool TraceFile = false;
    [Settings("Трассировать в кэш",
      ReadAccess = UserType.Admin | UserType.Support,
      WriteAccess = UserType.Admin)]
    public bool TraceCache = true;
    public System.Collections.Generic.List<DeviceParams> DevicesParams =
      new System.Collections.Generic.List<DeviceParams>();
  }
}
