using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

namespace Quarerio.Common.SerialPort_IP485
{
    /// <summary>
    /// Прозрачный последовательный порт по TCP: линия контроллера или преобразователь IP485.
    /// В режиме RemotePortMode.IP485New каждое сообщение в обе стороны - тип (1 байт), длина
    /// (2 байта, старший первый) и тело: тип 0 - данные линии, тип 1 - настройки порта
    /// (номер линии, скорость 4 байта старшим первым, биты данных, nStopBits, nParity,
    /// DTRControlFlows, RTSControlFlows). В режиме RemotePortMode.TCPIP байты идут как есть.
    /// Таймауты чтения задаются как COMMTIMEOUTS: чтение возвращает принятое, когда пауза между
    /// байтами превысила интервал или истек общий таймаут, и 0, если ничего не пришло.
    /// </summary>
    public class Remote_IP485_Port
    {
        /// <summary>
        /// Тип сообщения IP485
        /// </summary>
        public const byte MessageData = 0;
        /// <summary>
        /// Compared with byte 0 of every IP485 message in both directions.
        /// </summary>
        public const byte MessagePortSettings = 1;

        private readonly string _ipAddress;
        private readonly ushort _tcpPort;
        private readonly byte _lineNumber;
        private readonly RemotePortMode _mode;
        private readonly object _sync = new object();
        private Socket _socket;
        /// <summary>
        /// _received holds line bytes not yet returned by Read; _message holds raw IP485 bytes
        /// until a whole message has arrived.
        /// </summary>
        private byte[] _received = new byte[0];
        private byte[] _message = new byte[0];
        private int _readIntervalTimeout;
        private int _readTotalTimeoutMultiplier;
        private int _readTotalTimeoutConstant;
        private int _writeTimeout;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="ipAddress">адрес контроллера или преобразователя</param>
        /// <param name="tcpPort">TCP порт линии</param>
        /// <param name="lineNumber">номер линии</param>
        /// <param name="ip485New">настройки порта передаются сообщениями IP485 (RemotePortMode.IP485New)</param>
        public Remote_IP485_Port(string ipAddress, ushort tcpPort, byte lineNumber, bool ip485New)
        {
            _ipAddress = ipAddress;
            _tcpPort = tcpPort;
            _lineNumber = lineNumber;
            _mode = ip485New ? RemotePortMode.IP485New : RemotePortMode.TCPIP;
        }

        public bool IsOpen
        {
            // Turns false after Close, including the Close done in Receive when the peer ends the
            // connection.
            get { return _socket != null; }
        }

        /// <summary>
        /// Соединиться с портом
        /// </summary>
        public void Open()
        {
            // Drops any previous connection first, so calling Open again reconnects.
            Close();
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.NoDelay = true;
                socket.Connect(_ipAddress, _tcpPort);
            }
            catch
            {
                // The socket that failed to connect is closed before rethrowing; _socket stays
                // null after the Close above.
                socket.Close();
                throw;
            }
            lock (_sync)
            {
                _socket = socket;
                // Bytes buffered from the previous connection are discarded so Read does not
                // return them as new data.
                _received = new byte[0];
                _message = new byte[0];
            }
        }

        public void Close()
        {
            Socket socket = _socket;
            _socket = null;
            if (socket != null)
            {
                socket.Close();
            }
        }

        /// <summary>
        /// Параметры линии; в режиме IP485New уходят на порт сообщением настроек. Порт один на
        /// прием и передачу, поэтому они действуют в обе стороны.
        /// </summary>
        public void SetReadPortSettings(int baudRate, int dataBits, StopBits stopBits, Parity parity, bool rts, bool dtr, bool setEqualToSend)
        {
            // In TCPIP mode nothing is sent and the call has no effect.
            if (_mode != RemotePortMode.IP485New)
            {
                return;
            }
            byte[] settings = new byte[10];
            settings[0] = _lineNumber;
            // Baud rate goes most significant byte first: 9600 (0x00002580) becomes 00 00 25 80.
            settings[1] = (byte)(baudRate >> 24);
            settings[2] = (byte)(baudRate >> 16);
            settings[3] = (byte)(baudRate >> 8);
            settings[4] = (byte)baudRate;
            settings[5] = (byte)dataBits;
            settings[6] = (byte)ToStopBits(stopBits);
            settings[7] = (byte)ToParity(parity);
            settings[8] = (byte)(dtr ? DTRControlFlows.enable : DTRControlFlows.disable);
            settings[9] = (byte)(rts ? RTSControlFlows.enable : RTSControlFlows.disable);
            // On the wire this is 01 00 0A followed by the 10-byte body, 13 bytes in all.
            SendMessage(MessagePortSettings, settings, 0, settings.Length);
        }

        /// <summary>
        /// Таймауты в мс, как в COMMTIMEOUTS. Общий таймаут записи UInt32.MaxValue - без ограничения.
        /// </summary>
        public void SetPortTimeouts(int readIntervalTimeout, int readTotalTimeoutMultiplier, int readTotalTimeoutConstant, int writeTotalTimeoutMultiplier, uint writeTotalTimeoutConstant)
        {
            _readIntervalTimeout = readIntervalTimeout;
            _readTotalTimeoutMultiplier = readTotalTimeoutMultiplier;
            _readTotalTimeoutConstant = readTotalTimeoutConstant;
            // Socket.SendTimeout 0 means no limit, so UInt32.MaxValue, and anything from
            // int.MaxValue up, maps to 0.
            _writeTimeout = writeTotalTimeoutConstant >= int.MaxValue ? 0 : (int)writeTotalTimeoutConstant;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (_mode == RemotePortMode.IP485New)
            {
                // Each Write becomes one data message; count must not exceed 65535, the largest
                // value of the two-byte length.
                SendMessage(MessageData, buffer, offset, count);
            }
            else
            {
                Send(buffer, offset, count);
            }
        }

        public int Read(ref byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return 0;

            // As in COMMTIMEOUTS: constant 100 and multiplier 2 with count 10 give 120 ms. A sum
            // of zero or less still waits 1 ms.
            int total = _readTotalTimeoutConstant + _readTotalTimeoutMultiplier * count;
            // Bytes left from an earlier Read are returned without waiting for the total timeout.
            if (_received.Length == 0 && !Receive(total > 0 ? total : 1))
                return 0;

            // Следующие байты берутся, пока каждый приходит в пределах интервала.
            while (_received.Length < count)
            {
                int length = _received.Length;
                // Receive returns true whenever the buffer is not empty, so only the length
                // comparison shows that no new byte came within the interval.
                if (!Receive(Math.Max(_readIntervalTimeout, 1)) || _received.Length == length)
                    break;
            }

            // Bytes beyond count stay in _received for the next Read.
            int read = Math.Min(count, _received.Length);
            Buffer.BlockCopy(_received, 0, buffer, offset, read);
            byte[] rest = new byte[_received.Length - read];
            Buffer.BlockCopy(_received, read, rest, 0, rest.Length);
            _received = rest;
            return read;
        }

        #region Private members

        /// <summary>
        /// Принять байты линии за время timeout
        /// </summary>
        /// <returns>в буфере есть байты линии</returns>
        private bool Receive(int timeout)
        {
            Socket socket = _socket;
            if (socket == null)
                throw new IOException(string.Format("Нет соединения с {0}:{1}", _ipAddress, _tcpPort));
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            int startLength = _received.Length;
            // Waits until at least one new line byte arrives; settings messages and partial
            // messages keep the loop waiting until the deadline.
            while (_received.Length == startLength)
            {
                int wait = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                // Poll takes microseconds, hence the factor 1000.
                if (wait <= 0 || !socket.Poll(wait * 1000, SelectMode.SelectRead))
                    break;
                // Available can be 0 when Poll reports readable on a closed connection; the
                // one-byte buffer lets Receive return 0 so the closure is seen.
                byte[] block = new byte[Math.Max(socket.Available, 1)];
                int received = socket.Receive(block, 0, block.Length, SocketFlags.None);
                if (received == 0)
                {
                    // соединение закрыто другой стороной
                    Close();
                    break;
                }
                if (_mode == RemotePortMode.IP485New)
                {
                    _message = Join(_message, block, received);
                    TakeMessages();
                }
                else
                {
                    _received = Join(_received, block, received);
                }
            }
            return _received.Length > 0;
        }

        /// <summary>
        /// Разобрать принятые сообщения IP485: данные линии - в буфер принятого
        /// </summary>
        private void TakeMessages()
        {
            while (_message.Length >= 3)
            {
                // The length is most significant byte first: 00 05 means a 5-byte body, so the
                // whole message is 8 bytes.
                int length = (_message[1] << 8) | _message[2];
                // An incomplete message stays in _message until the rest arrives.
                if (_message.Length < 3 + length)
                    return;
                // Messages of any other type, such as port settings, are consumed and dropped.
                if (_message[0] == MessageData)
                {
                    byte[] data = new byte[length];
                    Buffer.BlockCopy(_message, 3, data, 0, length);
                    _received = Join(_received, data, length);
                }
                byte[] rest = new byte[_message.Length - 3 - length];
                Buffer.BlockCopy(_message, 3 + length, rest, 0, rest.Length);
                _message = rest;
            }
        }

        private void SendMessage(byte type, byte[] body, int offset, int count)
        {
            byte[] message = new byte[3 + count];
            message[0] = type;
            // Same byte order as the length read in TakeMessages.
            message[1] = (byte)(count >> 8);
            message[2] = (byte)count;
            Buffer.BlockCopy(body, offset, message, 3, count);
            Send(message, 0, message.Length);
        }

        private void Send(byte[] buffer, int offset, int count)
        {
            Socket socket = _socket;
            if (socket == null)
                throw new IOException(string.Format("Нет соединения с {0}:{1}", _ipAddress, _tcpPort));
            // Set on every send so a change from SetPortTimeouts applies to the next write.
            socket.SendTimeout = _writeTimeout;
            int sent = 0;
            while (sent < count)
            {
                // Socket.Send may accept fewer bytes than asked, so it repeats until the whole
                // buffer is out.
                sent += socket.Send(buffer, offset + sent, count - sent, SocketFlags.None);
            }
        }

        private static byte[] Join(byte[] first, byte[] second, int secondLength)
        {
            byte[] result = new byte[first.Length + secondLength];
            Buffer.BlockCopy(first, 0, result, 0, first.Length);
            Buffer.BlockCopy(second, 0, result, first.Length, secondLength);
            return result;
        }

        private static nStopBits ToStopBits(StopBits stopBits)
        {
            // StopBits.None is sent as one stop bit, as StopBits.One is.
            if (stopBits == StopBits.OnePointFive)
                return nStopBits.onePointFive;
            if (stopBits == StopBits.Two)
                return nStopBits.two;
            return nStopBits.one;
        }

        private static nParity ToParity(Parity parity)
        {
            switch (parity)
            {
                case Parity.Odd:
                    return nParity.odd;
                case Parity.Even:
                    return nParity.even;
                case Parity.Mark:
                    return nParity.mark;
                case Parity.Space:
                    return nParity.space;
            }
            // Parity.None and any unlisted value are sent as none.
            return nParity.none;
        }

        #endregion
    }
}
