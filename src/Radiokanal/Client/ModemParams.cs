using System;
using System.Xml.Serialization;
using Quarerio.TK_16L.RK;
using Quarerio.Public;
using Quarerio.Common.Shared;

namespace Radiokanal.Client
{
    /// <summary>
    /// This is a separate type from Radiokanal.ModemParams. Inside Radiokanal.Client the short name
    /// resolves to this one, and its switch time is an int rather than a ushort.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public struct ModemParams
    {
        // тип модема
        public RK_Modem_Support.eRK_Modem_Type ModemType; 
        // сетевой номер
        public byte NetNumber;
        // настройки модема
        public string PortName;
        public RK_Modem_Support.ModemBaudRate BaudRate;
        public string IpAddress;
        public int TcpPort;
        // общие настройки
        public int RsSwitchTime; // время переключения на прием
        public int MaxCommandSize; // максимальный размер команды
        public int AnswerTimeout; // таймаут ответа
    }
}
