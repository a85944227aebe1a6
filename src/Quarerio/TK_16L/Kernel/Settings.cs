/*
 * Exposes the program's settings as static state built once in the static constructor. A single
 * XPathXml document over the settings file backs eight parameter-group objects, and each one is
 * handed out through a read-only property. Server parameters and names are not kept here but
 * fetched from Settings2, and Load rereads the document before loading Settings2. When the file is
 * missing at start-up, Save fills it by reading every AppParams property, writing each value back,
 * and then storing the file once.
 */
using System;
using Quarerio.Common.Shared;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using Quarerio.TK16L.Common;
using Quarerio.DM.Discovery.Protocol;

namespace Quarerio.TK_16L.Kernel
{
    /// <summary>
    /// Настройки приложения
    /// </summary>
    public static class Settings
    {
        private static XPathXml _xpathXml = null;
        private static Object _syncObject = new Object();

        private static AppParams _appParams = null;
        private static TimeSincParams _timeSincParams = null;
        private static RtuEmulatorParams _rtuParams = null;
        private static ResetModemParams _resetModemParams = null;
        private static RadiokanalSettings _radiokanal = null;
        private static ModemSettings _modem = null;
        private static VpnSettings _vpn = null;
        private static RetranslateParams _retranslateParams = null;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        static Settings()
        {
            // The path joins the settings directory with the fixed file name, and every group
            // below is built on this one instance.
            _xpathXml = new XPathXml(Path.Combine(Common.GetSettingsPath(), Common.SettingsFileName));

            _appParams = new AppParams(_xpathXml);
            _resetModemParams = new ResetModemParams(_xpathXml);
            _timeSincParams = new TimeSincParams(_xpathXml);
            _rtuParams = new RtuEmulatorParams(_xpathXml);
            _radiokanal = new RadiokanalSettings(_xpathXml);
            _modem = new ModemSettings(_xpathXml);
            _vpn = new VpnSettings(_xpathXml);
            _retranslateParams = new RetranslateParams(_xpathXml);
            
            // On first run the file does not exist yet, so it is created holding the AppParams
            // defaults.
            if (!File.Exists(_xpathXml.FileName))
                Save();
        }

        /// <summary>
        /// Настройки приложения.
        /// </summary>
        public static AppParams AppParams
        {
            get { return _appParams; }
        }

        /// <summary>
        /// Настройки сервера
        /// </summary>
        /// <param name="serverName">Наименование типа сервера</param>
        public static ServerParams ServerParams(string serverName)
        {
            // Server settings live in Settings2, and these three members only forward to it.
            return Settings2.ServerParams(serverName);
        }

        public static string[] GetServersName()
        {
            return Settings2.GetServersName();
        }

        public static ServerTypeParams ServerTypeParams(string serverName)
        {
            return Settings2.ServerTypeParams(serverName);
        }

        /// <summary>
        /// Настройки сброса модема
        /// </summary>
        public static ResetModemParams ResetModemParams
        {
            get { return _resetModemParams; }
        }

        /// <summary>
        /// Настройки синхронизации времени
        /// </summary>
        public static TimeSincParams TimeSincParams
        {
            get { return _timeSincParams; }
        }

        /// <summary>
        /// Настройки эмулятора устройств
        /// </summary>
        public static RtuEmulatorParams RtuParams
        {
            get { return _rtuParams; }
        }

        /// <summary>
        /// Настройки радиоканала
        /// </summary>
        public static RadiokanalSettings Radiokanal
        {
            get { return _radiokanal; }
        }
        
        /// <summary>
        /// Настройки модемов
        /// </summary>
        public static ModemSettings Modem
        {
            get { return _modem; }
        }

        public static VpnSettings VpnParams
        {
            get { return _vpn; }
        }

        /// <summary>
        /// Ретрансляция
        /// </summary>
        public static RetranslateParams RetranslateParams
        {
            get { return _retranslateParams; }
        }

        /// <summary>
        /// Чтение настроек
        /// </summary>
        public static void Load()
        {
            // Every group object sees the reloaded values at once because they all hold the same
            // document instance.
            _xpathXml.LoadSettings();

            Settings2.Load();
        }

        /// <summary>
        /// Файл настроек
        /// </summary>
        public static string FileName
        {
            get { return _xpathXml.FileName; }
        }

        /// <summary>
        /// Сохранить настройки во внешний файл
        /// </summary>
        static void Save()
        {
            // Установить режим - не сохранять
            _xpathXml.DisableSaveFile = true;

            // While DisableSaveFile is set, the property writes only change the document. The
            // finally block clears the flag and saves the file once, even if a property throws.
            try
            {
                // Only the AppParams group is written out here.
                SaveSettings(_appParams);
            }
            finally
            {
                _xpathXml.DisableSaveFile = false;
                _xpathXml.SaveSettings();
            }
        }

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        /// <param name="settings">Экземпляр класса параметров</param>
        static void SaveSettings(object settings)
        {
            if (settings == null)
                return;

            // Writes each public read-write property back with the value of its own getter, so a
            // getter that returns its default for a missing key puts that default into the
            // document. For example, TraceFile, absent from a new file, reads false and is then
            // set to false. Getters with side effects run here as well: the directory getters may
            // create folders, and SessionID and the time-correction properties pass through to
            // Settings2.AppParams.
            Type objectType = settings.GetType();

            PropertyInfo[] propertyInfo = objectType.GetProperties();

            for (int i = 0; i < propertyInfo.Length; i++)
            {
                // Properties lacking either a getter or a setter are skipped.
                if (propertyInfo[i].CanRead && propertyInfo[i].CanWrite)
                {
                    object value = propertyInfo[i].GetValue(settings, null);

                    propertyInfo[i].SetValue(settings, value, null);
                }
            }
        }
    }
}
