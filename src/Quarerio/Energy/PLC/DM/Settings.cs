/*
 * Keeps one shared set of module parameters that is read from and written to an XML file in the
 * archive directory. The static constructor builds the file path, installs a default parameter
 * object and then loads the file over it. Save hands the current object to XMLSerializator for
 * writing. Load either replaces the object or copies values into it, depending on its flag.
 * Failures in either direction are logged through Common.LogException and are not rethrown, so
 * callers keep whatever parameters were in place before.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Quarerio.Energy.PLC.DM;
using ExcludeObfuscationAttribute = Quarerio.Common.Shared.ExcludeObfuscationAttribute;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.DM
{
    public static class Settings
    {
        #region Xml-config

        /// <summary>
        /// Параметры модуля загружаемые из файла settings<КОД МОДУЛЯ>.xml
        /// </summary>
        private static XmlAppParams _appParams;
		private static string _fileName;

        static Settings()
        {
            _appParams = null;
            _fileName = String.Empty;
            _fileName = Path.Combine(Common.ArchiveDir, "settings3092.xml");

            // Creating defaults before loading means AppParams holds an object with the field
            // defaults below when the file is absent or cannot be read, because Load logs and
            // leaves the field as it is.
            _appParams = new XmlAppParams();
            Load(false);
        }

        public static XmlAppParams AppParams
        {
            get
            {
                return _appParams;
            }
        }

        /// <summary>
        /// Serializes under a lock on the parameter object, so two concurrent calls to Save do not
        /// write the file at the same time.
        /// </summary>
        public static void Save()
        {
            try
            {
                lock (_appParams)
                {
                    // создаем экземпляр сериализатора и -- сериализуем
                    XMLSerializator objSerializator =
                        new XMLSerializator(_fileName, _appParams);

                    objSerializator.Serialize();
                }
            }
            catch (Exception e)
            {
                Common.LogException(String.Format("Save config, FileName={0}", _fileName), e, null);
            }
        }

        /// <summary>
        /// Загружает конфигурационный файл в xml.
        /// </summary>
        public static void Load(bool onlySettings)
        {
            try
            {
                Object obj = new XmlAppParams();

                XMLSerializator objSerializator = new XMLSerializator(_fileName, obj);
                obj = objSerializator.Deserialize();
                if (obj != null)
                {
                    if (onlySettings)
                    {
                        SettingsAttribute.SetValues(_appParams, obj);
                        return;
                    }

                    _appParams = obj as XmlAppParams;
                }
            }
            catch (Exception e)
            {
                Common.LogException(String.Format("Load config, FileName={0}", _fileName), e, null);
            }
        }

		public static string FileName
		{
			get { return _fileName; }
		}

        #endregion
    }

    #region Класс параметров
    /// <summary>
    /// Параметры модуля загружаемые из файла settings<КОД МОДУЛЯ>.xml
    /// </summary>
    [Serializable, ExcludeObfuscation]
    [global::Quarerio.Common.Shared.Settings("Настройки модуля PLC", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
    public class XmlAppParams
    {
        /// <summary>
        /// Each parameter with this attribute carries a display caption and the user types allowed
        /// to read it (Admin, Support) and to write it (Admin).
        /// </summary>
        [global::Quarerio.Common.Shared.Settings("Трассировать в файл", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceFile = false;
        [global::Quarerio.Common.Shared.Settings("Трассировать в кэш", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceCache = true;
        [global::Quarerio.Common.Shared.Settings("Уровень логирования", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public TraceLevel TraceLevel = TraceLevel.Service;

        [global::Quarerio.Common.Shared.Settings("Таймаут перезагрузки узлов концентратора, мин", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public int ReloadChildTreeTimeOut = 180; //мин
        [global::Quarerio.Common.Shared.Settings("Таймаут обновления дерева PLC сети, мин", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public int ReloadPlcMetersTreeTimeOut = 60; //мин
        [global::Quarerio.Common.Shared.Settings("Таймаут обновления статусных журналов, мин", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public int UpdateJournalsTimeOut = 60; //мин

        /// <summary>
        /// Declared volatile, so threads always read the latest stored value. Like the two fields
        /// after it, it has no Settings attribute.
        /// </summary>
        public volatile int TariffsSetCommandId = 1;

        public DateTime TopologyImportDt = DateTime.MinValue;
        /// <summary>
        /// 3 × 60 × 60 × 1000 = 10,800,000 ms, which is three hours.
        /// </summary>
        public int TopologyImportAfterStartReadTimeOut_ms = 3 * 60 * 60 * 1000; // 3 часа после старта

        [global::Quarerio.Common.Shared.Settings("Таймаут ответа концентратора на запрос, мс", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public int M225AnswerTimeOut_ms = 500;
        /// <summary>
        /// 300000 ms is five minutes, much longer than the 500 ms allowed for the concentrator.
        /// </summary>
        [global::Quarerio.Common.Shared.Settings("Таймаут ответа счетчика на запрос, мс", ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public int MeterAnswerTimeOut_ms = 300000;
    }
    #endregion
}
