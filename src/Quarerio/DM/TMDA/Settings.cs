/*
 * Holds the process-wide ТМДА settings as a single XmlAppParams, which the static constructor
 * loads from an XML file in Common.InitDir and Save writes back through XMLSerializator. Load
 * either replaces the whole instance or copies file values into the existing one. Both Load and
 * Save log and swallow exceptions, so a failure leaves the current settings in place.
 */
using System;
using System.IO;
using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA
{
    /// <summary>
    /// Настройки.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Параметры.
        /// </summary>
        private static XmlAppParams _appParams;

        /// <summary>
        /// Имя файла.
        /// </summary>
        private static readonly string _fileName;

        /// <summary>
        /// Конструктор.
        /// </summary>
        static Settings() {
            _appParams = null;
            _fileName = string.Empty;
            // The path and a default instance are set before Load, so the file name is known and
            // AppParams has defaults if the file is missing or fails to load.
            _fileName = Path.Combine(Common.InitDir, "settings403.xml");
            _appParams = new XmlAppParams();
            Load(false);
        }

        /// <summary>
        /// Настройки приложения.
        /// </summary>
        public static XmlAppParams AppParams
        {
            get
            {
                return _appParams;
            }
        }

        /// <summary>
        /// Сохранение.
        /// </summary>
        public static void Save()
        {
            try {
                // формирование сериализатора настроек
                XMLSerializator xmlSerializer = new XMLSerializator(_fileName, _appParams);
                // сериализация настроек
                xmlSerializer.Serialize();
            } catch (Exception ex) {
                Common.LogException(string.Format("Сохранение конфигурации, FileName={0}", _fileName), ex, null);
            }
        }

        /// <summary>
        /// Загрузка.
        /// </summary>
        public static void Load(bool onlySettings)
        {
            try {
                // формирование исходных настроек
                XmlAppParams xmlAppParams = new XmlAppParams();
                // формирование сериализатора настроек
                XMLSerializator xmlSerializer = new XMLSerializator(_fileName, xmlAppParams);
                // десериализация настроек
                object obj = xmlSerializer.Deserialize();
                // если объект создался
                if (obj != null) {
                    // With onlySettings, the existing instance is kept and filled through
                    // SettingsAttribute.SetValues, so references obtained earlier from AppParams
                    // see the new values; otherwise the instance is replaced and old references
                    // keep the previous object.
                    if (onlySettings) {
                        SettingsAttribute.SetValues(_appParams, obj);
                    } else {
                        // сохранение настроек
                        _appParams = obj as XmlAppParams;
                    }
                }
            } catch (Exception ex) {
                Common.LogException(string.Format("Загрузка конфигурации, FileName={0}", _fileName), ex, null);
            }
        }

        /// <summary>
        /// Имя файла.
        /// </summary>
        public static string FileName
        {
            get
            {
                return _fileName;
            }
        }
    }	
}
