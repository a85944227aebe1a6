/*
 * Keeps the client's settings in one static XmlAppParams backed by settingsRKC.xml in the folder
 * given by Common.GetSettingsPath. The static constructor fixes the file name, installs a fresh
 * XmlAppParams and calls Load. Load replaces that object with the deserialized file, or, when
 * deserializing yields null, adds a default channel and writes it out. Save and Load log
 * exceptions instead of throwing, so after a failed read AppParams keeps whatever it held before.
 */
using System;
using System.IO;
using Quarerio.Common.Shared;
using Quarerio.Public.Routines;
using Quarerio.TK_16L.RK;

namespace Radiokanal.Client
{
    public static class Settings
    {
        private static XmlAppParams _appParams = null;
        private static string _fileName        = string.Empty;

        static Settings()
        {
            _appParams = null;
            _fileName = string.Empty;

            _fileName = Path.Combine(Common.GetSettingsPath(), "settingsRKC.xml");

            _appParams = new XmlAppParams();

            // Runs on first use of any Settings member, so AppParams is already loaded when first
            // read.
            Load();
        }

        /// <summary>
        /// Настройки
        /// </summary>
        public static XmlAppParams AppParams
        {
            get
            {
                return _appParams;
            }
        }

        /// <summary>
        /// Сохранение настроек
        /// </summary>
        public static void Save()
        {
            try
            {
                XMLSerializator serializator = new XMLSerializator(_fileName, _appParams);
                serializator.Serialize();
            }
            catch (Exception error)
            {
                BelrilixDiagnose.WriteException(String.Format("Сохранение конфигурации, FileName={0}", _fileName), error);
            }
        }

        /// <summary>
        /// Загрузка настроек
        /// </summary>
        public static void Load()
        {
            try
            {
                Object obj = new XmlAppParams();

                XMLSerializator serializator = new XMLSerializator(_fileName, obj);

                obj = serializator.Deserialize();
                if (obj != null)
                {
                    _appParams = obj as XmlAppParams;
                }
                else
                {
                    // A null result adds the defaults to the object made in the constructor and
                    // writes them to the file.
                    SaveDefault();
                }
            }
            catch (Exception error)
            {
                BelrilixDiagnose.WriteException(String.Format("Загрузка конфигурации, FileName={0}", _fileName), error);
            }
        }

        /// <summary>
        /// Файл настроек
        /// </summary>
        public static string FileName
        {
            get
            {
                return _fileName;
            }
        }

        /// <summary>
        /// Конфигурация по-умолчанию
        /// </summary>
        public static void SaveDefault()
        {
            // Adds to the existing ChannelsParams instead of replacing it, so every call appends
            // one more default channel.
            _appParams.TraceFile = false;
            _appParams.TraceCache = true;

            ChannelParams channelParams = new ChannelParams();
            channelParams.ModemParams.ModemType = RK_Modem_Support.eRK_Modem_Type.IP;
            channelParams.ModemParams.NetNumber = 0;
            channelParams.ModemParams.PortName = string.Empty;
            channelParams.ModemParams.BaudRate = RK_Modem_Support.ModemBaudRate.br1200;
            channelParams.ModemParams.IpAddress = "192.168.0.109";
            channelParams.ModemParams.TcpPort = 4660;
            channelParams.ModemParams.RsSwitchTime = 100;
            // These feed Modem: MaxCommandSize caps merged frames and sets the split limit, and
            // AnswerTimeout, in milliseconds, bounds each wait for a reply.
            channelParams.ModemParams.MaxCommandSize = 200;
            channelParams.ModemParams.AnswerTimeout = 3000;

            LineParams lineParams = new LineParams();
            lineParams.TcpPort = 3101;
            lineParams.ListenTimeout = 0;
            lineParams.NumberTK = 255;
            lineParams.PathToTK = new byte[0];
            lineParams.ProtocolType = Radiokanal.Protocol.ProtocolType.RemoteAdmin;
            lineParams.Version = 0;
            channelParams.LinesParams.Add(lineParams);

            _appParams.ChannelsParams.Add(channelParams);

            // Save logs rather than throws, so when writing fails the defaults exist only in
            // memory.
            Save();
        }
    }
}
