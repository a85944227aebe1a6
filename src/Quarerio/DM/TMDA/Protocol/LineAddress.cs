using System;
using System.IO.Ports;
using System.Security.Permissions;
using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA.Protocol
{
    #region структура LineAddress
    /// <summary>
    /// Структура для представления адреса линии передачи данных
    /// RS485
    /// TCP → RS485
    /// UDP → RS485
    /// RS232
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public struct LineAddress
    {
        #region Переменные
        /// <summary>
        /// Тип линии
        /// </summary>
        public LineType LineType;

        /// <summary>
        /// Номер линии RS485
        /// </summary>
        public byte RS485Number;

        /// <summary>
        /// IP адрес для протоколов TCP или UDP (данная , собственно, линия)
        /// </summary>
        public string IPAddress;

        /// <summary>
        /// Порт TCP и UDP (данная линия)
        /// </summary>
        public UInt16 TcpPort;

        /// <summary>
        /// Номер линии RS485 на устроустве TCP UDP → RS485
        /// </summary>
        public byte IP485LineNumber;

        /// <summary>
        /// Номер линии RS232
        /// </summary>
        public byte RS232Number;

        /// <summary>
        /// Скорость обмена (RS485, RS232)
        /// </summary>
        public UInt32 Baud;

        /// <summary>
        /// Бит четности (RS485, RS232)
        /// </summary>
        public Parity Parity;

        /// <summary>
        /// Число стоп-битов (RS485, RS232)
        /// </summary>
        public StopBits StopBits;

        /// <summary>
        /// Число знаков кода (RS485, RS232)
        /// </summary>
        public byte DataBits;
        #endregion

        public void SetDefault()
        {
            LineType = LineType.RS485;
            RS485Number = 1;
            IPAddress = String.Empty;
            TcpPort = 0;
            IP485LineNumber = 0;
            RS232Number = 0;
            Baud = 19200;
            Parity = Parity.None;
            StopBits = StopBits.One;
            DataBits = 8;
        }

    }

    #endregion

}
