using System;
using System.IO;
using Quarerio.TK16L.Common;
using Quarerio.Common.Shared;


namespace ClientTK16L
{
  /// <summary>
  /// Результат поиска контроллеров.
  /// </summary>
  public class SearchControllerResult
  {
    /// <summary>
    /// IP адрес контроллера (заполняется только при поиске в порту Ethernet).
    /// </summary>
    public string IpAddress = string.Empty;

    /// <summary>
    /// Порт TK16L.
    /// </summary>
    public int PortTK16L = 0;

    /// <summary>
    /// Порт RemoteAdmin (0 - не поддерживается).
    /// </summary>
    public int PortRemoteAdmin = 0;

    /// <summary>
    /// Таймаут опроса (0 - не определен).
    /// </summary>
    public ushort Timeout = 0;

    /// <summary>
    /// Состояние контроллера (индикаторы).
    /// </summary>
    public System.Collections.Generic.List<IParams> Params = new System.Collections.Generic.List<IParams>();
  }

  /// <summary>
  /// Конфигурация.
  /// </summary>
	public static class Config
	{
    /// <summary>
    /// Параметры конфигурации.
    /// </summary>
    public static ConfigParams Params
    {
      get { return _configParams; }
    }

    /// <summary>
    /// Сохранить конфигурацию в файл.
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static bool Save(string fileName)
		{
			// The current cursor is saved first so that the finally block restores it even if
			// saving throws.
			System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				// The file name and settings are updated only after serialization succeeds, so a
				// failed save keeps the previous file as the remembered one.
				XMLSerializator sr = new XMLSerializator(fileName,_configParams);
				sr.Serialize();
				_fileName = fileName;
				Settings.AppParams.ConfigFileName = fileName;
				// Stores this path as the last used configuration file.
				Settings.Save();
        Common.Log(string.Format("Сохранение конфигурации - OK, FileName={0}", fileName));
				return true;
			}
			catch (Exception ex)
			{
        Common.ShowException(string.Format("Сохранение конфигурации, FileName={0}", fileName), ex);
				return false;
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = currentCursor;
			}
		}

    /// <summary>
    /// Прочитать конфигурацию из файла.
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static bool Load(string fileName)
		{
			// A null or empty name returns false with no message; a missing file shows an error.
			if (fileName == null || fileName.Length == 0) return false;
			// check file exists
			if (!System.IO.File.Exists(fileName))
			{
			  Common.ShowError(string.Format("Отсутствует файл конфигурации \r\n {0}",fileName));
				return false;
			}

			System.Windows.Forms.Cursor currentCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
        // A fresh default instance is passed to the serializer together with the file name.
        object params0 = new ConfigParams();
        XMLSerializator sr = new XMLSerializator(fileName, params0);
        params0 = sr.Deserialize();

        // If deserialization returns null, the current parameters stay in use, but the file name
        // is still recorded and true is returned.
        if (params0 != null)
        {
          _configParams = params0 as ConfigParams;
          // Owner links in the item tree are set up again after every load.
          Item.InitOwnerItems(_configParams.RootItem);
        }

				_fileName = fileName;
				Settings.AppParams.ConfigFileName = fileName;
				Settings.Save();
        Common.Log(string.Format("Загрузка конфигурации - OK, FileName={0}", fileName));
				return true;
			}
			catch(Exception ex)
			{
        Common.ShowException(string.Format("Загрузка конфигурации, FileName={0}",fileName), ex);
				return false;
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = currentCursor;
			}
		}

    /// <summary>
    /// Путь к файлу конфигурации.
    /// </summary>
		public static string FileName
		{
			get { return _fileName; }
		}

    /// <summary>
    /// Разрешение всех кнопок сохранения конфигурации.
    /// </summary>
    public static bool SaveEnabled
    {
      set
      {
        // The value is stored before handlers run, so they read the new state. The event fires on
        // every assignment, even when the value is unchanged.
        _saveEnabled = value;
        if (SaveEnabledEvent != null)
          SaveEnabledEvent.Invoke(_saveEnabled);
      }
      get { return _saveEnabled; }
    }

    /// <summary>
    /// Регистрация обработчиков событий о разрешении кнопок сохранения конфигурации.
    /// </summary>
    public static event SaveEnabledHandler SaveEnabledEvent;

    /// <summary>
    /// Starts with default parameters so that Params can be used before any file is loaded.
    /// </summary>
    static private ConfigParams _configParams = new ConfigParams();
    static private string _fileName = string.Empty;
    static private bool _saveEnabled = false;
  }
}
