using System;
using System.IO;
using Quarerio.Common.Shared;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Настройки клиента Remote Admin (файл settingsRAC.xml рядом с программой).
    /// </summary>
    public static class Settings
    {
        private static readonly XPathXml _xpathXml;
        private static readonly XmlAppParams _appParams;

        /// <summary>
        /// Runs once, on first use of Settings, so the file is opened when AppParams or Save is
        /// first touched. If either constructor throws, every later access to Settings raises
        /// TypeInitializationException.
        /// </summary>
        static Settings()
        {
            _xpathXml = new XPathXml(Path.Combine(Common.PathToConfig, Common.SettingsFile));
            _appParams = new XmlAppParams(_xpathXml);
        }

        /// <summary>
        /// The same instance is returned on every call, so all callers read and write through one
        /// shared XPathXml.
        /// </summary>
        public static XmlAppParams AppParams
        {
            get { return _appParams; }
        }

        /// <summary>
        /// Property setters only call SetValue and never this method, so changes persist only when
        /// Save is called.
        /// </summary>
        public static void Save()
        {
            _xpathXml.SaveSettings();
        }
    }

    /// <summary>
    /// Each property maps to one appSettings param whose key string equals the property name, and
    /// is read through GetValue on every get, with nothing kept in fields. The Settings attribute
    /// combines Admin and Support as flags for reading and gives writing to Admin only.
    /// </summary>
    [ExcludeObfuscation]
    [Serializable]
    [Settings("Настройки клиента Remote Admin",
        ReadAccess = UserType.Admin | UserType.Support,
        WriteAccess = UserType.Admin)]
    public class XmlAppParams
    {
        private readonly XPathXml _xpathXml;
        private const string _xpath = "configuration/appSettings/param[@key=\"{0}\"]/@value";

        public XmlAppParams(XPathXml xpathXml)
        {
            _xpathXml = xpathXml;
        }

        /// <summary>
        /// Defaults below are boxed as the requested type. UInt32 and Decimal ones carry a cast,
        /// since an unsuffixed literal such as 60000 would box as Int32.
        /// </summary>
        internal object GetValue(string name, Type type, object defaultValue)
        {
            return _xpathXml.GetValue(String.Format(_xpath, name), type, defaultValue);
        }

        internal void SetValue(string name, object value)
        {
            _xpathXml.SetValue(String.Format(_xpath, name), value, false);
        }

        [Settings("Таймаут ответа сервера, мс")]
        public int AnswerTimeout
        {
            // 30000 ms is 30 s. Renaming a key string leaves values stored under the old key
            // unread.
            get { return Convert.ToInt32(GetValue("AnswerTimeout", typeof (Int32), 30000)); }
            set { SetValue("AnswerTimeout", value); }
        }

        [Settings("Таймаут сообщения о выполнении файла, мс")]
        public uint RunMessageTimeout
        {
            // 60000 ms is one minute; the cast keeps the boxed default UInt32.
            get { return Convert.ToUInt32(GetValue("RunMessageTimeout", typeof (UInt32), (UInt32)60000)); }
            set { SetValue("RunMessageTimeout", value); }
        }

        [Settings("Закачка: закачиваемый файл")]
        public string UploadFileSource
        {
            get { return Convert.ToString(GetValue("UploadFileSource", typeof (String), string.Empty)); }
            set { SetValue("UploadFileSource", value); }
        }

        [Settings("Закачка: целевой каталог")]
        public string UploadPathTarget
        {
            // Verbatim string, so the value is a single backslash followed by NANDFlash.
            get { return Convert.ToString(GetValue("UploadPathTarget", typeof (String), @"\NANDFlash")); }
            set { SetValue("UploadPathTarget", value); }
        }

        [Settings("Закачка: размер порции, байт")]
        public decimal UploadSizePortion
        {
            // 32768 bytes is 32 KiB per portion.
            get { return Convert.ToDecimal(GetValue("UploadSizePortion", typeof (Decimal), (Decimal)32768)); }
            set { SetValue("UploadSizePortion", value); }
        }

        [Settings("Закачка: создавать каталог")]
        public bool UploadForceCreateDirectory
        {
            get { return Convert.ToBoolean(GetValue("UploadForceCreateDirectory", typeof (Boolean), true)); }
            set { SetValue("UploadForceCreateDirectory", value); }
        }

        [Settings("Закачка: сжатие")]
        public bool UploadCompress
        {
            get { return Convert.ToBoolean(GetValue("UploadCompress", typeof (Boolean), false)); }
            set { SetValue("UploadCompress", value); }
        }

        [Settings("Закачка: число попыток")]
        public decimal UploadCountTry
        {
            // Three attempts by default, held as Decimal like the portion size.
            get { return Convert.ToDecimal(GetValue("UploadCountTry", typeof (Decimal), (Decimal)3)); }
            set { SetValue("UploadCountTry", value); }
        }

        [Settings("Закачка: автоматический режим")]
        public bool UploadAutoMode
        {
            get { return Convert.ToBoolean(GetValue("UploadAutoMode", typeof (Boolean), false)); }
            set { SetValue("UploadAutoMode", value); }
        }

        [Settings("Обновление ПО: адреса контроллеров")]
        public BelrilixIPEndPoint[] UpdateEndPoints
        {
            get
            {
                // Адреса хранятся одной строкой "адрес:порт;адрес:порт".
                string value = Convert.ToString(GetValue("UpdateEndPoints", typeof (String), string.Empty));
                // RemoveEmptyEntries drops empty fields, so "h1:1;;h2:2;" yields two endpoints,
                // and an empty or missing value yields an empty array, never null. Items are not
                // trimmed before parsing.
                string[] items = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // A new array is built on each read; changing its elements does not change the
                // stored setting.
                BelrilixIPEndPoint[] result = new BelrilixIPEndPoint[items.Length];
                for (int i = 0; i < items.Length; i++)
                    result[i] = Common.StrToIpEndPoint(items[i]);
                return result;
            }
            set
            {
                // Null is written as an empty string, which reads back as an empty array. Items
                // are joined with ';', the separator the getter splits on, so a formatted endpoint
                // must not contain ';'.
                string[] items = new string[value == null ? 0 : value.Length];
                for (int i = 0; i < items.Length; i++)
                    items[i] = Common.IpEndPointToStr(value[i]);
                SetValue("UpdateEndPoints", string.Join(";", items));
            }
        }

        [Settings("Обновление ПО: каталог программы")]
        public string UpdateProgramDirectory
        {
            get { return Convert.ToString(GetValue("UpdateProgramDirectory", typeof (String), @"\NANDFLASH\TK16L")); }
            set { SetValue("UpdateProgramDirectory", value); }
        }

        [Settings("Обновление ПО: каталог новой версии")]
        public string UpdateProgramNewVersionDirectory
        {
            get { return Convert.ToString(GetValue("UpdateProgramNewVersionDirectory", typeof (String), string.Empty)); }
            set { SetValue("UpdateProgramNewVersionDirectory", value); }
        }

        [Settings("Обновление ПО: файл автозапуска")]
        public string UpdateFileStartup
        {
            get { return Convert.ToString(GetValue("UpdateFileStartup", typeof (String), string.Empty)); }
            set { SetValue("UpdateFileStartup", value); }
        }

        [Settings("Обновление ПО: каталог файла автозапуска")]
        public string UpdateDirectoryFileStartup
        {
            get { return Convert.ToString(GetValue("UpdateDirectoryFileStartup", typeof (String), @"\NANDFlash\Startup")); }
            set { SetValue("UpdateDirectoryFileStartup", value); }
        }

        [Settings("Обновление ПО: размер порции, байт")]
        public decimal UpdateSizePortion
        {
            // 32768 bytes, the same portion size as uploads.
            get { return Convert.ToDecimal(GetValue("UpdateSizePortion", typeof (Decimal), (Decimal)32768)); }
            set { SetValue("UpdateSizePortion", value); }
        }

        [Settings("Обновление ПО: число попыток")]
        public decimal UpdateCountTry
        {
            get { return Convert.ToDecimal(GetValue("UpdateCountTry", typeof (Decimal), (Decimal)3)); }
            set { SetValue("UpdateCountTry", value); }
        }

        [Settings("Обновление ПО: автоматический режим")]
        public bool UpdateAutoMode
        {
            get { return Convert.ToBoolean(GetValue("UpdateAutoMode", typeof (Boolean), false)); }
            set { SetValue("UpdateAutoMode", value); }
        }

        [Settings("Обновление ПО: заменить файл автозапуска и перезагрузить")]
        public bool UpdateReplaceShutdown
        {
            get { return Convert.ToBoolean(GetValue("UpdateReplaceShutdown", typeof (Boolean), false)); }
            set { SetValue("UpdateReplaceShutdown", value); }
        }

        [Settings("Обновление ПО: сжатие")]
        public bool UpdateCompress
        {
            // Unlike UploadCompress, compression is on by default here.
            get { return Convert.ToBoolean(GetValue("UpdateCompress", typeof (Boolean), true)); }
            set { SetValue("UpdateCompress", value); }
        }

        [Settings("Обновление ПО: задержка перезагрузки, с")]
        public int UpdateShutdownTimeout
        {
            // Seconds, default 5.
            get { return Convert.ToInt32(GetValue("UpdateShutdownTimeout", typeof (Int32), 5)); }
            set { SetValue("UpdateShutdownTimeout", value); }
        }

        [Settings("Обновление ПО: пауза после перезагрузки, с")]
        public int UpdatePauseAfterShutdown
        {
            // Seconds to wait, default 60.
            get { return Convert.ToInt32(GetValue("UpdatePauseAfterShutdown", typeof (Int32), 60)); }
            set { SetValue("UpdatePauseAfterShutdown", value); }
        }

        [Settings("Настройки: тип настроек")]
        public string SettingsType
        {
            get { return Convert.ToString(GetValue("SettingsType", typeof (String), "TK16L")); }
            set { SetValue("SettingsType", value); }
        }

        [Settings("Настройки: перезагрузить контроллер")]
        public bool SettingsRestartController
        {
            get { return Convert.ToBoolean(GetValue("SettingsRestartController", typeof (Boolean), false)); }
            set { SetValue("SettingsRestartController", value); }
        }

        [Settings("Настройки: размер порции, байт")]
        public uint SettingsSizePortion
        {
            // 32768 bytes; the cast keeps the boxed default UInt32.
            get { return Convert.ToUInt32(GetValue("SettingsSizePortion", typeof (UInt32), (UInt32)32768)); }
            set { SetValue("SettingsSizePortion", value); }
        }

        [Settings("Настройки: число попыток")]
        public int SettingsCountTry
        {
            get { return Convert.ToInt32(GetValue("SettingsCountTry", typeof (Int32), 3)); }
            set { SetValue("SettingsCountTry", value); }
        }

        [Settings("Настройки: задержка перезагрузки, с")]
        public int SettingsTimeoutShutdown
        {
            get { return Convert.ToInt32(GetValue("SettingsTimeoutShutdown", typeof (Int32), 5)); }
            set { SetValue("SettingsTimeoutShutdown", value); }
        }

        [Settings("Настройки: время удержания события обновления, мс")]
        public int SettingsRefreshEventHoldTime
        {
            // 30000 ms is 30 s.
            get { return Convert.ToInt32(GetValue("SettingsRefreshEventHoldTime", typeof (Int32), 30000)); }
            set { SetValue("SettingsRefreshEventHoldTime", value); }
        }

        [Settings("Реестр: раздел TK16L")]
        public string SettingsRegistrySubKey
        {
            // Verbatim string: each backslash is a key separator, not an escape.
            get { return Convert.ToString(GetValue("SettingsRegistrySubKey", typeof (String), @"Software\NPF QUARERIO\TK16L")); }
            set { SetValue("SettingsRegistrySubKey", value); }
        }

        [Settings("Реестр: каталог запуска")]
        public string SettingsRegistryStartUpFolder
        {
            get { return Convert.ToString(GetValue("SettingsRegistryStartUpFolder", typeof (String), "StartUpFolder")); }
            set { SetValue("SettingsRegistryStartUpFolder", value); }
        }

        [Settings("Реестр: каталог инициализации")]
        public string SettingsRegistryInitFolder
        {
            get { return Convert.ToString(GetValue("SettingsRegistryInitFolder", typeof (String), "InitFolder")); }
            set { SetValue("SettingsRegistryInitFolder", value); }
        }

        [Settings("Реестр: версия")]
        public string SettingsRegistryVersion
        {
            get { return Convert.ToString(GetValue("SettingsRegistryVersion", typeof (String), "Version")); }
            set { SetValue("SettingsRegistryVersion", value); }
        }

        [Settings("Реестр: каталог настроек")]
        public string SettingsRegistrySettingsFolder
        {
            get { return Convert.ToString(GetValue("SettingsRegistrySettingsFolder", typeof (String), "SettingsFolder")); }
            set { SetValue("SettingsRegistrySettingsFolder", value); }
        }

        [Settings("Задержка перезагрузки после смены пароля и сетевых настроек, с")]
        public int SetPasswordShutdownTimeout
        {
            // Seconds, default 5.
            get { return Convert.ToInt32(GetValue("SetPasswordShutdownTimeout", typeof (Int32), 5)); }
            set { SetValue("SetPasswordShutdownTimeout", value); }
        }

        [Settings("Реестр: раздел файлов инициализации реестра")]
        public string InitRegRegistrySubKey
        {
            get { return Convert.ToString(GetValue("InitRegRegistrySubKey", typeof (String), @"init")); }
            set { SetValue("InitRegRegistrySubKey", value); }
        }

        [Settings("Реестр: параметр файлов инициализации реестра")]
        public string InitRegRegistryParams
        {
            get { return Convert.ToString(GetValue("InitRegRegistryParams", typeof (String), "InitRegistry")); }
            set { SetValue("InitRegRegistryParams", value); }
        }

        [Settings("Файл инициализации реестра по умолчанию")]
        public string InitRegistryFile
        {
            get { return Convert.ToString(GetValue("InitRegistryFile", typeof (String), @"\NANDFlash\initreg.xml")); }
            set { SetValue("InitRegistryFile", value); }
        }

        [Settings("Разделитель строк мультистроки в файле инициализации реестра")]
        public string DividerMultiStringInitRegistry
        {
            get { return Convert.ToString(GetValue("DividerMultiStringInitRegistry", typeof (String), ",")); }
            // Stored as a string, so a divider of several characters is not rejected here.
            set { SetValue("DividerMultiStringInitRegistry", value); }
        }

        [Settings("XPath пароля")]
        public string XPathPasswordInitRegistry
        {
            // In this regular string "\\" is one backslash and \" a quote, so the stored default
            // is
            // registry/key[@name="HKEY_LOCAL_MACHINE\Comm\Security\UserAccounts\{0}"]/value[@name="Passwd"],
            // with {0} left for the caller to fill.
            get { return Convert.ToString(GetValue("XPathPasswordInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\Security\\UserAccounts\\{0}\"]/value[@name=\"Passwd\"]")); }
            set { SetValue("XPathPasswordInitRegistry", value); }
        }

        [Settings("XPath имени контроллера")]
        public string XPathControllerNameInitRegistry
        {
            // No placeholder: the controller name path is fixed.
            get { return Convert.ToString(GetValue("XPathControllerNameInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Ident\"]/value[@name=\"Name\"]")); }
            set { SetValue("XPathControllerNameInitRegistry", value); }
        }

        [Settings("XPath исходного имени контроллера")]
        public string XPathControllerOrigNameInitRegistry
        {
            // Same Ident key as the name path, differing only in the value name OrigName.
            get { return Convert.ToString(GetValue("XPathControllerOrigNameInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Ident\"]/value[@name=\"OrigName\"]")); }
            set { SetValue("XPathControllerOrigNameInitRegistry", value); }
        }

        [Settings("XPath DHCP")]
        public string XPathEnableDHCPInitRegistry
        {
            // {0} stands in the Comm\{0}\Parms\TcpIp segment, the same shape as
            // NetworkParamsTcpIpRegistrySubKey in XPath form.
            get { return Convert.ToString(GetValue("XPathEnableDHCPInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\\TcpIp\"]/value[@name=\"EnableDHCP\"]")); }
            set { SetValue("XPathEnableDHCPInitRegistry", value); }
        }

        [Settings("XPath IP адреса")]
        public string XPathIpAddressInitRegistry
        {
            get { return Convert.ToString(GetValue("XPathIpAddressInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\\TcpIp\"]/value[@name=\"IpAddress\"]")); }
            set { SetValue("XPathIpAddressInitRegistry", value); }
        }

        [Settings("XPath маски подсети")]
        public string XPathSubnetMaskInitRegistry
        {
            get { return Convert.ToString(GetValue("XPathSubnetMaskInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\\TcpIp\"]/value[@name=\"Subnetmask\"]")); }
            set { SetValue("XPathSubnetMaskInitRegistry", value); }
        }

        [Settings("XPath шлюза")]
        public string XPathDefaultGatewayInitRegistry
        {
            get { return Convert.ToString(GetValue("XPathDefaultGatewayInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\\TcpIp\"]/value[@name=\"DefaultGateway\"]")); }
            set { SetValue("XPathDefaultGatewayInitRegistry", value); }
        }

        [Settings("XPath DNS")]
        public string XPathDNSInitRegistry
        {
            get { return Convert.ToString(GetValue("XPathDNSInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\\TcpIp\"]/value[@name=\"DNS\"]")); }
            set { SetValue("XPathDNSInitRegistry", value); }
        }

        [Settings("XPath MAC адреса")]
        public string XPathMACAddressInitRegistry
        {
            // MACAddress sits under Parms, one level above the TcpIp key used by the DHCP, IP,
            // mask, gateway and DNS paths.
            get { return Convert.ToString(GetValue("XPathMACAddressInitRegistry", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\"]/value[@name=\"MACAddress\"]")); }
            set { SetValue("XPathMACAddressInitRegistry", value); }
        }

        [Settings("XPath MAC адреса iMX28, часть 1")]
        public string XPathMACAddressInitRegistryiMX28_1
        {
            // MAC1, MAC2 and MAC3 are three separate values under one Parms key.
            get { return Convert.ToString(GetValue("XPathMACAddressInitRegistryiMX28_1", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\"]/value[@name=\"MAC1\"]")); }
            set { SetValue("XPathMACAddressInitRegistryiMX28_1", value); }
        }

        [Settings("XPath MAC адреса iMX28, часть 2")]
        public string XPathMACAddressInitRegistryiMX28_2
        {
            get { return Convert.ToString(GetValue("XPathMACAddressInitRegistryiMX28_2", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\"]/value[@name=\"MAC2\"]")); }
            set { SetValue("XPathMACAddressInitRegistryiMX28_2", value); }
        }

        [Settings("XPath MAC адреса iMX28, часть 3")]
        public string XPathMACAddressInitRegistryiMX28_3
        {
            get { return Convert.ToString(GetValue("XPathMACAddressInitRegistryiMX28_3", typeof (String), "registry/key[@name=\"HKEY_LOCAL_MACHINE\\Comm\\{0}\\Parms\"]/value[@name=\"MAC3\"]")); }
            set { SetValue("XPathMACAddressInitRegistryiMX28_3", value); }
        }

        [Settings("Реестр: раздел имени контроллера")]
        public string NetworkIdentSubKey
        {
            // Ident and Name match the key and value in XPathControllerNameInitRegistry.
            get { return Convert.ToString(GetValue("NetworkIdentSubKey", typeof (String), "Ident")); }
            set { SetValue("NetworkIdentSubKey", value); }
        }

        [Settings("Реестр: имя контроллера")]
        public string NetworkControllerName
        {
            get { return Convert.ToString(GetValue("NetworkControllerName", typeof (String), "Name")); }
            set { SetValue("NetworkControllerName", value); }
        }

        [Settings("Сетевой интерфейс E422U")]
        public string NetworkE422U
        {
            get { return Convert.ToString(GetValue("NetworkE422U", typeof (String), "E422U1")); }
            set { SetValue("NetworkE422U", value); }
        }

        [Settings("Сетевой интерфейс TK16L31")]
        public string NetworkTK16L31
        {
            get { return Convert.ToString(GetValue("NetworkTK16L31", typeof (String), "TK16L31")); }
            set { SetValue("NetworkTK16L31", value); }
        }

        [Settings("Резервный сетевой интерфейс TK16L31")]
        public string NetworkReservTK16L31
        {
            get { return Convert.ToString(GetValue("NetworkReservTK16L31", typeof (String), "TK16L312")); }
            set { SetValue("NetworkReservTK16L31", value); }
        }

        [Settings("Сетевой интерфейс iMX28")]
        public string NetworkiMX28
        {
            get { return Convert.ToString(GetValue("NetworkiMX28", typeof (String), "ENET1")); }
            set { SetValue("NetworkiMX28", value); }
        }

        [Settings("Второй сетевой интерфейс iMX28")]
        public string NetworkiMX28_2
        {
            get { return Convert.ToString(GetValue("NetworkiMX28_2", typeof (String), "ENET2")); }
            set { SetValue("NetworkiMX28_2", value); }
        }

        [Settings("Реестр: раздел интерфейса")]
        public string NetworkRegistrySubKey
        {
            // Verbatim, so @"Comm\{0}" holds one backslash, the same text the escaped "\\" yields
            // in the XPath defaults.
            get { return Convert.ToString(GetValue("NetworkRegistrySubKey", typeof (String), @"Comm\{0}")); }
            set { SetValue("NetworkRegistrySubKey", value); }
        }

        [Settings("Реестр: драйвер интерфейса")]
        public string NetworkDriver
        {
            get { return Convert.ToString(GetValue("NetworkDriver", typeof (String), "DisplayName")); }
            set { SetValue("NetworkDriver", value); }
        }

        [Settings("Реестр: параметры интерфейса")]
        public string NetworkParamsRegistrySubKey
        {
            get { return Convert.ToString(GetValue("NetworkParamsRegistrySubKey", typeof (String), @"Comm\{0}\Parms")); }
            set { SetValue("NetworkParamsRegistrySubKey", value); }
        }

        [Settings("Реестр: параметры TCP/IP интерфейса")]
        public string NetworkParamsTcpIpRegistrySubKey
        {
            get { return Convert.ToString(GetValue("NetworkParamsTcpIpRegistrySubKey", typeof (String), @"Comm\{0}\Parms\TcpIp")); }
            set { SetValue("NetworkParamsTcpIpRegistrySubKey", value); }
        }

        [Settings("Реестр: DHCP")]
        public string NetworkEnableDHCP
        {
            // Value names from here to NetworkDNS repeat those in the XPath*InitRegistry defaults,
            // including the lower-case m in Subnetmask.
            get { return Convert.ToString(GetValue("NetworkEnableDHCP", typeof (String), "EnableDHCP")); }
            set { SetValue("NetworkEnableDHCP", value); }
        }

        [Settings("Реестр: IP адрес")]
        public string NetworkIpAddress
        {
            get { return Convert.ToString(GetValue("NetworkIpAddress", typeof (String), "IpAddress")); }
            set { SetValue("NetworkIpAddress", value); }
        }

        [Settings("Реестр: маска подсети")]
        public string NetworkSubnetMask
        {
            get { return Convert.ToString(GetValue("NetworkSubnetMask", typeof (String), "Subnetmask")); }
            set { SetValue("NetworkSubnetMask", value); }
        }

        [Settings("Реестр: шлюз")]
        public string NetworkDefaultGateway
        {
            get { return Convert.ToString(GetValue("NetworkDefaultGateway", typeof (String), "DefaultGateway")); }
            set { SetValue("NetworkDefaultGateway", value); }
        }

        [Settings("Реестр: DNS")]
        public string NetworkDNS
        {
            get { return Convert.ToString(GetValue("NetworkDNS", typeof (String), "DNS")); }
            set { SetValue("NetworkDNS", value); }
        }

        [Settings("Реестр: MAC адрес")]
        public string NetworkMACAddress
        {
            get { return Convert.ToString(GetValue("NetworkMACAddress", typeof (String), "MACAddress")); }
            set { SetValue("NetworkMACAddress", value); }
        }

        [Settings("Реестр: MAC адрес iMX28, часть 1")]
        public string NetworkMACAddressiMX28_1
        {
            // Same MAC1..MAC3 names as in the iMX28 XPath defaults.
            get { return Convert.ToString(GetValue("NetworkMACAddressiMX28_1", typeof (String), "MAC1")); }
            set { SetValue("NetworkMACAddressiMX28_1", value); }
        }

        [Settings("Реестр: MAC адрес iMX28, часть 2")]
        public string NetworkMACAddressiMX28_2
        {
            get { return Convert.ToString(GetValue("NetworkMACAddressiMX28_2", typeof (String), "MAC2")); }
            set { SetValue("NetworkMACAddressiMX28_2", value); }
        }

        [Settings("Реестр: MAC адрес iMX28, часть 3")]
        public string NetworkMACAddressiMX28_3
        {
            get { return Convert.ToString(GetValue("NetworkMACAddressiMX28_3", typeof (String), "MAC3")); }
            set { SetValue("NetworkMACAddressiMX28_3", value); }
        }
    }
}
