using System;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace Quarerio.DM.Discovery
{
    /// <summary> Включения файлов MatrixDataConfig </summary>
    public static class Settings
    {
        static XmlAppParams _appParams = null;
        static readonly string _fileName = string.Empty;

        /// <summary> 
        /// Конструктор 
        /// </summary> 
        static Settings()
        {
            // The path must be set before Load runs, because Load reads _fileName.
            _fileName = System.IO.Path.Combine(Common.InitDir, "settings100.xml");
            // A default instance is created first. If the file is missing or fails to load, Load
            // only logs the error, and AppParams keeps these defaults.
            _appParams = new XmlAppParams();
            Load(false);
        }

        /// <summary> Параметры приложения </summary>
        public static XmlAppParams AppParams { get { return _appParams; } }

        /// <summary> Сохранить файл </summary>
        public static void Save()
        {
            // Errors are logged and not thrown, so a failed save never reaches the caller.
            try
            {
                XMLSerializator ser = new XMLSerializator(_fileName, _appParams);
                ser.Serialize();
            }
            catch (Exception ex)
            {
                Common.LogException(string.Format("Save config, FileName={0}", _fileName), 
                                                  ex, null);
            }
        }

        /// <summary> Загрузка из файла </summary>
        /// <param name="onlySettings"> Если true, то загружаются данные только в подклассы с аттрибутом "Settings"
        /// иначе - реализуется загрузка в аппарат параметров  </param>
        public static void Load(bool onlySettings)
        {
            try
            {
                Object obj = new XmlAppParams();
                XMLSerializator ser = new XMLSerializator(_fileName, obj);
                // Deserializes into a fresh object, so an exception leaves the current _appParams
                // untouched.
                obj = ser.Deserialize();

                if (obj != null)
                { 
                    // With true, only members marked with the Settings attribute are copied into
                    // the existing instance, so references to AppParams stay valid. With false,
                    // the instance is replaced.
                    if (onlySettings == true) SettingsAttribute.SetValues(_appParams, obj);
                    else _appParams = obj as XmlAppParams;
                }
            }
            catch (Exception ex)
            { 
                Common.LogException(string.Format("Load config, FileName={0}", _fileName), 
                                                  ex, null);
            }
        }

        /// <summary> Имя файла </summary>
        public static string FileName
        {
            get { return _fileName; }
        }
    }
}
