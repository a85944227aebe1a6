/*
 * Holds the process-wide application settings, which are read from and written to an XML file in
 * Common.InitDir through XMLSerializator. The static constructor sets up the path and default
 * values, then loads the file. Failures in loading or saving are logged and swallowed, so the
 * settings object is never left unset by a failed read. XmlAppParams holds the values, each tagged
 * with a Settings attribute that gives its label, access rights and allowed range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.DM.PIKA16.Protocol;

namespace Quarerio.DM.PIKA16
{
    /// <summary>
    /// Параметры приложения
    /// </summary>
    public static class Settings
    {
        #region Поля

        /// <summary>
        /// Параметры приложения
        /// </summary>
        static XmlAppParams _appParams;

        /// <summary>
        /// Имя файла с параметрами приложения
        /// </summary>
        private static readonly string _fileName = string.Empty;

        #endregion //Поля

        #region Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        static Settings()
        {
            // The order matters here: the path must be set before Load reads it, and the default
            // object must exist so that a failed load still leaves usable values.
            _appParams = null;

            _fileName = Path.Combine(Common.InitDir, "settings404.xml");
            //Выделение памяти под настройки
            _appParams = new XmlAppParams();

            // A full load replaces the defaults when the file deserializes to a non-null object.
            // If the file cannot be read, the error is logged and the defaults remain.
            Load(false);
        }

        #endregion //Конструктор

        #region Методы

        /// <summary>
        /// Сохранение параметров 
        /// в файлы с настройками
        /// </summary>
        public static void Save()
        {
            try
            {
                // The current AppParams object is written to FileName. Any exception is logged and
                // not rethrown, so the caller cannot tell whether the save failed.
                var ser = new XMLSerializator(_fileName, _appParams);
                ser.Serialize();
            }
            catch (Exception ex)
            {
                Common.LogException(string.Format("Сохранение конфигурации, FileName={0}", _fileName), ex, null);
            }
        }

        /// <summary>
        /// Загрузка параметров из файлов с настройками
        /// </summary>
        public static void Load(bool onlySettings)
        {
            try
            {
                // The file is read into a temporary object, so a failed read leaves _appParams
                // unchanged.
                object tmpValue = new XmlAppParams();
                var ser = new XMLSerializator(_fileName, tmpValue);
                tmpValue = ser.Deserialize();

                if (tmpValue != null)
                {
                    if (onlySettings)
                    {
                        // With onlySettings, values are copied into the existing object, so
                        // references already taken from AppParams see them. Otherwise the object
                        // is replaced, and old references keep the old values.
                        SettingsAttribute.SetValues(_appParams, tmpValue);
                    }
                    else
                    {
                        _appParams = tmpValue as XmlAppParams;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(string.Format("Загрузка конфигурации, FileName={0}", _fileName), ex, null);
            }
        }

        #endregion //Методы

        #region Свойства

        /// <summary>
        /// Параметры приложения
        /// </summary>
        public static XmlAppParams AppParams
        {
            get
            {
                return _appParams;
            }
        }

        /// <summary>
        /// Имя файла с параметрами приложения
        /// </summary>
        public static string FileName
        {
            get
            {
                return _fileName;
            }
        }

        #endregion //Свойства
    }

    /// <summary>
    /// Параметры приложения
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Settings("Настройки ТМДА",
        ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
    public class XmlAppParams
    {
        #region Поля

        [Settings("Трассировать в файл",
            ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceFile;

        [Settings("Трассировать в кэш",
            ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin)]
        public bool TraceCache = true;

        /// <summary>
        /// The field initializers are the values in effect when no file has been loaded. MinValue
        /// and MaxValue give the allowed range, here 1 to 60000 ms.
        /// </summary>
        [Settings("Таймаут ожидания ответа, мс", MinValue = 1, MaxValue = 60000)]
        public ushort AnswerTimeout = 2000;

        [Settings("Максимальное кол-во попыток связи", MinValue = 1, MaxValue = 10)]
        public byte MaxTrySend = 3;

        [Settings("Период возобновления опроса, мс",
            ReadAccess = UserType.Admin | UserType.Support, WriteAccess = UserType.Admin,
            MinValue = 1, MaxValue = int.MaxValue)]
        public int RestartPeriod = 60000;

        [Settings("Использовать настройки ТМДА по умолчанию")]
        public bool UseDefaultSettings = true;

        #region Настройки устройств

        /// <summary>
        /// Starts as an empty list, so it is non-null even when the file has no device entries.
        /// </summary>
        public List<DeviceParams> DevicesParams = new List<DeviceParams>();

        #endregion //Настройки устройств

        #endregion //Поля
    }
}
