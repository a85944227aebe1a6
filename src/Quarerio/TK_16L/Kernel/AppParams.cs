using System;
using System.IO;
using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    [Serializable]
#if UnitTest
#else
    [Settings ("TK16L",
        ReadAccess = UserType.Admin | UserType.Support | UserType.User,
        WriteAccess = UserType.Admin | UserType.Support)]
#endif
    [ExcludeObfuscation]
    public class AppParams
    {
        private const string _xpath = "configuration/appSettings/param[@key=\"{0}\"]/@value";

        readonly XPathXml _xpathXml;

        public AppParams (XPathXml xpathXml)
        {
            _xpathXml = xpathXml;
        }

        internal object GetValue(string name, Type type, object defaultValue)
        {
            return _xpathXml.GetValue(string.Format(_xpath, name), type, defaultValue);
        }

        internal void SetValue(string name, object value)
        {
            _xpathXml.SetValue(string.Format(_xpath, name), value);
        }

        /// <summary>
        /// Удалить все параметры из настроек
        /// </summary>
        public void RemoveSettings()
        {
            try
            {
                _xpathXml.RemoveValues("configuration/appSettings");
                _xpathXml.SaveSettings();
            }
            catch
            {
            }
        }

#if UnitTest
#else
        [Settings ("Трассировать в файл",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
#endif
        public bool TraceFile
        {
            get { return Convert.ToBoolean(GetValue("TraceFile", typeof(bool), false)); }
            set { SetValue("TraceFile", value); }
        }

#if UnitTest
#else
        [Settings ("Трассировать через TCP",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
#endif
        public bool TraceTCP
        {
            get { return Convert.ToBoolean(GetValue("TraceTCP", typeof(bool), false)); }
            set { SetValue("TraceTCP", value); }
        }

#if UnitTest
#else
        [Settings ("Трассировать в кэш",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
#endif
        public bool TraceCache
        {
            get { return Convert.ToBoolean(GetValue("TraceCache", typeof(bool), true)); }
            set { SetValue("TraceCache", value); }
        }

#if UnitTest
#else
        [Settings ("Уровень трассировки",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin)]
#endif
        public TraceLevel TraceLevel
        {
            get
            {
                string value = Convert.ToString(GetValue("TraceLevel", typeof(string), 
                    SettingsAttribute.EnumToStr(TraceLevel.DataTransmit)));
                return (TraceLevel)SettingsAttribute.StrToEnum(value, typeof(TraceLevel));
            }

            set { SetValue("TraceLevel", SettingsAttribute.EnumToStr(value)); }
        }

#if UnitTest
#else
        [Settings ("Временная зона")]
#endif
        public string TimeZone
        {
            get { return Convert.ToString(GetValue("TimeZone", typeof(string), "Standard Time-3:0:0")); }
            set { SetValue("TimeZone", value); }
        }

        public bool DetailTrace
        {
            get { return Convert.ToBoolean(GetValue("DetailTrace", typeof(bool), false)); }
            set { SetValue("DetailTrace", value); }
        }

        public string ModuleInitDirectory
        {
            get
            {
                string defaultPath = @"\NANDFLASH\TK16L\DATA";

                if (API.IsUnix())
                    defaultPath = "/user_app/TK16L/DATA";
                
                return GetDirectory("ModuleInitDirectory", Path.Combine(defaultPath, "Init"));
            }

            set { SetValue("ModuleInitDirectory", value); }
        }

        public string ModuleArchiveDirectory
        {
            get
            {
                string path = Path.Combine(Common.GetDataPath(), "DATA");

                string defaultPath = Path.Combine(path, "Archive");

                path = GetDirectory("ModuleArchiveDirectory", defaultPath);
                
                if (defaultPath.ToLower().IndexOf("NANDFlash2".ToLower()) >= 0 &&
                    path.ToLower() != defaultPath.ToLower())
                {
                    path = defaultPath;

                    ModuleArchiveDirectory = defaultPath;
                    TraceFileDirectory = defaultPath;
                }

                return path;
            }

            set { SetValue("ModuleArchiveDirectory", value); }
        }

        public string ModuleCashArchiveDirectory
        {
            get
            {
                string defaultPath = @"\CashArchive";

                if (API.IsUnix())
                    defaultPath = "/var/Archive";
                
                return Convert.ToString(GetValue("ModuleCashArchiveDirectory", typeof(string), defaultPath));
            }

            set { SetValue("ModuleCashArchiveDirectory", value); }
        }

#if UnitTest
#else
        [Settings ("Таймаут сброса контроллера, мин", MinValue = 30, MaxValue = Int32.MaxValue)]
#endif
        public int ListenSocketTimeout
        {
            get { return Convert.ToInt32(GetValue("ListenSocketTimeout", typeof(int), 1440)); }
            set { SetValue("ListenSocketTimeout", value); }
        }

#if UnitTest
#else
        [Settings ("Длина буфера команд, Кб",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin,
            MinValue = 100, MaxValue = 32768)]
#endif
        public int LengthCommandsBuffer
        {
            get { return Convert.ToInt32(GetValue("LengthCommandsBuffer", typeof(int), 2048)); }
            set { SetValue("LengthCommandsBuffer", value); }
        }

        public string TraceFileDirectory
        {
            get { return Convert.ToString(GetValue("TraceFileDirectory", typeof(string), ModuleArchiveDirectory)); }
            set { SetValue("TraceFileDirectory", value); }
        }

#if UnitTest
#else
        [Settings ("Размер журнала событий контроллера, дней", MinValue = 1, MaxValue = 255)]
#endif
        public byte JournalMaxCountDays
        {
            get { return Convert.ToByte(GetValue("JournalMaxCountDays", typeof(byte), 35)); }
            set { SetValue("JournalMaxCountDays", value); }
        }

#if UnitTest
#else
        [Settings ("Максимальный размер пакета данных, байт",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin,
            MinValue = 100, MaxValue = 65535)]
#endif
        public ushort MaxPacketSize
        {
            get { return Convert.ToUInt16(GetValue("MaxPacketSize", typeof(ushort), 32768)); }
            set { SetValue("MaxPacketSize", value); }
        }

#if UnitTest
#else
        [Settings ("Максимальный размер файла трассировки, Кб",
            ReadAccess = UserType.Admin | UserType.Support,
            WriteAccess = UserType.Admin,
            MinValue = 100, MaxValue = 32768)]
#endif
        public int LogFileMaxSize
        {
            get { return Convert.ToInt32(GetValue("LogFileMaxSize", typeof (int), 500)); }
            set { SetValue("LogFileMaxSize", value); }
        }

#if UnitTest
#else
        [Settings ("Таймаут подключения перед сбросом GPRS, м", MinValue = 30, MaxValue = 1440)]
#endif
        public int ResetGprsTimeOut
        {
            get { return Convert.ToInt32(GetValue("ResetGprsTimeOut", typeof(int), 1440)); }
            set { SetValue("ResetGprsTimeOut", value); }
        }

        // ----------- TCP порты для команд управления

        /// <summary>
        /// TCP порт для запросов форматированных данных
        /// </summary>
        public ushort TcpPortMain
        {
            get { return Convert.ToUInt16(GetValue("TcpPortMain", typeof(ushort), Convert.ToUInt16(0x1234))); }
            set { SetValue("TcpPortMain", value); }
        }

        /// <summary>
        /// TCP порт для запросов неформатированных данных
        /// </summary>
        public ushort TcpPortAdditional
        {
            get { return Convert.ToUInt16(GetValue("TcpPortAdditional", typeof(ushort), Convert.ToUInt16(0x1197))); }
            set { SetValue("TcpPortAdditional", value); }
        }
        
        // --------- данные сессии

        /// <summary>
        /// Идентификатор сессии
        /// </summary>
        public string SessionID
        {
            get { return Settings2.AppParams.SessionID; }
            set { Settings2.AppParams.SessionID = value; }
        }

        /// <summary>
        /// Время коррекции
        /// </summary>
        public DateTime? TimeForCorrect
        {
            get { return Settings2.AppParams.TimeForCorrect; }
            set { Settings2.AppParams.TimeForCorrect = value; }
        }

        /// <summary>
        /// Время до коррекции
        /// </summary>
        public DateTime? TimeBeforeCorrect
        {
            get { return Settings2.AppParams.TimeBeforeCorrect; }
            set { Settings2.AppParams.TimeBeforeCorrect = value; }
        }

        /// <summary>
        /// Время после коррекции
        /// </summary>
        public DateTime? TimeAfterCorrect
        {
            get { return Settings2.AppParams.TimeAfterCorrect; }
            set { Settings2.AppParams.TimeAfterCorrect = value; }
        }
        
        private string GetDirectory(string name, string defaultPath)
        {
            string strDirectory = Convert.ToString(GetValue(name, typeof(string), defaultPath));

            try
            {
                if (API.IsWindowsCE() ||
                    API.IsUnix())
                {
                    if (!Directory.Exists(strDirectory))
                    {
                        Directory.CreateDirectory(strDirectory);
                    }
                }

                return strDirectory;
            }
            catch
            {
                SetValue(name, defaultPath);

                return defaultPath;
            }
        }
    }
}
