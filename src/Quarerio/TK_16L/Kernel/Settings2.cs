using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Quarerio.Common.Shared;
using Quarerio.DM.Discovery.Protocol;

namespace Quarerio.TK_16L.Kernel
{
    /// <summary>
    /// Второй файл настроек ядра (settings2.xml): данные сессии и коррекции времени, которые
    /// меняются при работе, и настройки серверов.
    /// </summary>
    public static class Settings2
    {
        private const string _xpathServer = "configuration/servers/server[@name=\"{0}\"]/param[@key=\"{1}\"]/@value";

        private static readonly XPathXml _xpathXml;
        private static readonly SessionParams _appParams;

        static Settings2()
        {
            _xpathXml = new XPathXml(Path.Combine(Common.GetSettingsPath(), Common.SettingsFileName2));
            _appParams = new SessionParams(_xpathXml);
        }

        /// <summary>
        /// Данные сессии
        /// </summary>
        public static SessionParams AppParams
        {
            get { return _appParams; }
        }

        /// <summary>
        /// Перечитать файл
        /// </summary>
        public static void Load()
        {
            _xpathXml.LoadSettings();
        }

        /// <summary>
        /// Имена серверов, у которых есть настройки
        /// </summary>
        public static string[] GetServersName()
        {
            XmlNodeList nodes = _xpathXml.GetNodes("configuration/servers/server/@name");
            if (nodes == null)
                return new string[0];

            string[] names = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
                names[i] = nodes[i].Value;
            return names;
        }

        /// <summary>
        /// Настройки сервера
        /// </summary>
        public static ServerParams ServerParams(string serverName)
        {
            ServerParams serverParams = new ServerParams();
            serverParams.TcpPort = Convert.ToUInt16(_xpathXml.GetValue(string.Format(_xpathServer, serverName, "TcpPort"), typeof(ushort), (ushort)0));
            serverParams.SendState = Convert.ToBoolean(_xpathXml.GetValue(string.Format(_xpathServer, serverName, "SendState"), typeof(bool), false));
            return serverParams;
        }

        /// <summary>
        /// Настройки типа сервера
        /// </summary>
        public static ServerTypeParams ServerTypeParams(string serverName)
        {
            return new ServerTypeParams(_xpathXml, serverName);
        }

        /// <summary>
        /// Идентификатор сессии и времена последней коррекции часов
        /// </summary>
        [ExcludeObfuscation]
        public class SessionParams
        {
            private const string _xpath = "configuration/session/param[@key=\"{0}\"]/@value";
            // Round-trip format, so a stored time reads back to the tick.
            private const string _dateTimeFormat = "o";

            readonly XPathXml _xpathXml;

            public SessionParams(XPathXml xpathXml)
            {
                _xpathXml = xpathXml;
            }

            public string SessionID
            {
                get { return Convert.ToString(_xpathXml.GetValue(string.Format(_xpath, "SessionID"), typeof(string), string.Empty)); }
                set { _xpathXml.SetValue(string.Format(_xpath, "SessionID"), value); }
            }

            public DateTime? TimeForCorrect
            {
                get { return GetDateTime("TimeForCorrect"); }
                set { SetDateTime("TimeForCorrect", value); }
            }

            public DateTime? TimeBeforeCorrect
            {
                get { return GetDateTime("TimeBeforeCorrect"); }
                set { SetDateTime("TimeBeforeCorrect", value); }
            }

            public DateTime? TimeAfterCorrect
            {
                get { return GetDateTime("TimeAfterCorrect"); }
                set { SetDateTime("TimeAfterCorrect", value); }
            }

            /// <summary>
            /// An empty or unreadable value is null.
            /// </summary>
            private DateTime? GetDateTime(string name)
            {
                string value = Convert.ToString(_xpathXml.GetValue(string.Format(_xpath, name), typeof(string), string.Empty));
                DateTime dateTime;
                if (DateTime.TryParseExact(value, _dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateTime))
                    return dateTime;
                return null;
            }

            private void SetDateTime(string name, DateTime? value)
            {
                _xpathXml.SetValue(string.Format(_xpath, name),
                    value.HasValue ? value.Value.ToString(_dateTimeFormat, CultureInfo.InvariantCulture) : string.Empty);
            }
        }
    }
}
