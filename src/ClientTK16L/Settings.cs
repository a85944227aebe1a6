/*
 * Keeps the application settings as one shared XmlAppParams instance, stored in settingsCTK.xml
 * under the settings folder. The static constructor sets the path, installs the defaults and loads
 * the file before first use. Load replaces the instance only when the file deserializes; otherwise
 * the current values stay. Save writes the current instance back. Failures in either direction are
 * logged, not thrown.
 */
using System;
using System.IO;

namespace ClientTK16L
{
    /// <summary>
    /// Настройки приложения
    /// </summary>
    public static class Settings
    {
        #region Static members

        private static XmlAppParams _appParams = null;
        private static string       _fileName  = string.Empty;

        #endregion

        static Settings()
        {
            _fileName  = Path.Combine(Common.PathToSettings, "settingsCTK.xml");
            // Defaults are installed first, so AppParams is never left empty when the file is
            // missing or unreadable.
            _appParams = new XmlAppParams();
            Load();
        }

        public static XmlAppParams AppParams
        {
            get { return _appParams; }
        }

        /// <summary>
        /// Сохранить параметры программы
        /// </summary>
        public static void Save()
        {
            try
            {
                XMLSerializator serializator = new XMLSerializator(_fileName, _appParams);
                serializator.Serialize();
            }
            catch (Exception ex)
            {
                Common.LogException(string.Format("Сохранение настроек, FileName={0}", _fileName), ex);
            }
        }

        /// <summary>
        /// Загрузить параметры программы
        /// </summary>
        public static void Load()
        {
            try
            {
                object settings = new XmlAppParams();
                XMLSerializator serializator = new XMLSerializator(_fileName, settings);
                // Deserialize returns null on any failure, for example a missing or malformed
                // file, and in that case the check below keeps the current parameters.
                settings = serializator.Deserialize();
                if (settings != null)
                {
                    _appParams = settings as XmlAppParams;
                }
                Common.Log(string.Format("Загрузка настроек - OK, FileName={0}", _fileName));
            }
            catch (Exception ex)
            {
                Common.LogException(string.Format("Загрузка настроек, FileName={0}", _fileName), ex);
            }
        }

        public static string FileName
        {
            get { return _fileName; }
        }
    }
}
