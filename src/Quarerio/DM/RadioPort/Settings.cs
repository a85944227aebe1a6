using System;
using System.IO;
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    #region Settings

    /// <summary>
    /// Настройки модуля РП (файл settings45.xml в каталоге инициализации).
    /// </summary>
    public static class Settings
    {
        private static XmlAppParams _appParams = null;
        private static readonly string _fileName = string.Empty;

        /// <summary>
        /// Runs Load(false) once before first use. If loading fails, the defaults created here
        /// remain.
        /// </summary>
        static Settings()
        {
            _fileName = Path.Combine(Common.InitDir, Common.SettingsFileName);
            _appParams = new XmlAppParams();
            Load(false);
        }

        public static XmlAppParams AppParams
        {
            get { return _appParams; }
        }

        /// <summary>
        /// Сохранить в файл
        /// </summary>
        public static void Save()
        {
            try
            {
                XMLSerializator xmlSer = new XMLSerializator(_fileName, _appParams);
                xmlSer.Serialize();
            }
            catch (Exception ex)
            {
                // Failures are only logged; Save never throws.
                Common.LogException(string.Format("Сохранение конфигурации, FileName={0}", _fileName), ex, null);
            }
        }

        /// <summary>
        /// Загрузить из файла
        /// </summary>
        public static void Load(bool onlySettings)
        {
            try
            {
                object tmpAppParams = new XmlAppParams();
                XMLSerializator xmlSer = new XMLSerializator(_fileName, tmpAppParams);
                tmpAppParams = xmlSer.Deserialize();
                // Nothing deserialized leaves the current parameters unchanged.
                if (tmpAppParams != null)
                {
                    // onlySettings keeps the existing instance and copies values into it, so
                    // references taken from AppParams stay current. Otherwise the instance is
                    // replaced.
                    if (onlySettings)
                    {
                        SettingsAttribute.SetValues(_appParams, tmpAppParams);
                    }
                    else
                    {
                        _appParams = tmpAppParams as XmlAppParams;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(string.Format("Загрузка конфигурации, FileName={0}", _fileName), ex, null);
            }
        }
    }

    #endregion
}
