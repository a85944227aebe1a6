/*
 * Holds the program's saved options. Settings writes and reads them through XMLSerializator. They
 * cover trace switches, the search address range and ports, time-setting limits, starting values
 * for adding a virtual port, and the time-setting password. Public fields are serialized as they
 * are. The password is stored only in encrypted form in _setTimePasswordEncripted; SetTimePassword
 * is skipped by XML, encrypts on set and decrypts on get with the fixed key.
 */
using System;
using ChannelCommon;
using tsetup.RAS_v2;
using ClientTK16L;

using Quarerio.Common.Shared;
using RemoteAdmin.Client;

namespace ClientTK16L
{
    /// <summary>
    /// Параметры настройки программы и ФОС
    /// </summary>
    [Serializable()]
    [ExcludeObfuscation]
    public class XmlAppParams
    {
        private const string _passwordKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Список Ip Адресов УСПД, на которые будет рассылаться серия обновления ПО
        /// </summary>
        public BelrilixIPEndPoint[] UpdateSoftIpAddreses = null;

        /// <summary>
        /// These initial values remain whenever the settings file lacks a field or cannot be read.
        /// </summary>
        public bool Trace = true;
        public TraceLevel TraceLevel = TraceLevel.DataTransmit;

        public string ConfigFileName                    = string.Empty;
        /// <summary>
        /// The search starts and ends on the same address, so a first search covers a single host.
        /// </summary>
        public string SearchStartIpAddress              = "192.168.0.123";
        public string SearchEndIpAddress                = "192.168.0.123";
        public int SearchPortTK16L                      = 4660;
        public int SearchPortRemoteAdmin                = 3100;
        /// <summary>
        /// A ushort, so the value is capped at 65535, and 60000 is close to that limit.
        /// </summary>
        public ushort SearchTimeout                     = 60000;
        public ushort SearchPingTimeout                 = 3000;
        public ushort SetTimeMinDeltaDT                 = 2;
        public uint SetTimeMaxDeltaDT                   = 86400;
        public ushort SetTimeMaxDelayChannel            = 6;
        /// <summary>
        /// Public so that the serializer stores it; this encrypted text is the only form of the
        /// password written to the file.
        /// </summary>
        public string _setTimePasswordEncripted         = string.Empty;

        public PortType AddPortType = PortType.Telnet;
        public byte AddPortLineNumber = 1;
        public ushort AddPortTcpPort = 1234;

        [System.Xml.Serialization.XmlIgnore]
        public string SetTimePassword
        {
            get
            {
                // Null or empty stored text gives an empty password without calling Decrypt.
                if (_setTimePasswordEncripted == null || _setTimePasswordEncripted.Length == 0)
                {
                    return string.Empty;
                }

                return Cryptography.Decrypt(_setTimePasswordEncripted, _passwordKey);
                
            }
            set
            {
                // Null or empty input clears the stored text instead of encrypting it, which
                // matches the getter's empty case.
                if (value == null || value == string.Empty)
                {
                    _setTimePasswordEncripted = string.Empty;
                    return;
                }

                _setTimePasswordEncripted = Cryptography.Encrypt(value, _passwordKey);
            }
        }            
    }
}
