/*
 * Keeps one process-wide XmlAppParams backed by settings37.xml in Common.InitDir. The static
 * constructor sets the path, installs defaults and loads the file; AppParams then exposes the
 * current object, and Save and Load go through XMLSerializator. Errors are logged through
 * Common.LogException and not rethrown.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    #region Settings

    public static class Settings
    {
        private static XmlAppParams _appParams = null;
        private static readonly string _fileName = string.Empty;

        static Settings()
        {
            _fileName = Path.Combine(Common.InitDir, "settings37.xml");
            _appParams = new XmlAppParams();
            // Load runs after the defaults are set, so a failed or null load leaves the defaults
            // in place.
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
                if (tmpAppParams != null)
                {
                    // With onlySettings, values are copied into the existing instance, so objects
                    // already obtained through AppParams stay current. Otherwise the instance is
                    // replaced, and the as-cast yields null for a non-XmlAppParams result.
                    if(onlySettings)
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

        public static string FileName
        {
            get { return _fileName; }
        }

    }
    #endregion
}
