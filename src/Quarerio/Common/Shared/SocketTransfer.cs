using System;
using System.IO;
using System.Net.Sockets;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Транспорт по TCP. Read отдает по одному пакету: границу пакета определяет OnCompleteReceive,
    /// а без него - все принятые байты. Байты следующего пакета остаются в буфере до следующего Read.
    /// </summary>
    public class SocketTransfer : ITransfer, IDisposable
    {
        private const int ReceiveBlockSize = 8192;

        private readonly string _ipAddress;
        private readonly int _port;
        private readonly object _sync = new object();
        private Socket _socket;
        /// <summary>
        /// The buffer starts at one block and grows by ReceiveBlockSize whenever less than a block
        /// is free. It is never shrunk.
        /// </summary>
        private byte[] _receivedData = new byte[ReceiveBlockSize];
        private int _receivedCount;
        /// <summary>
        /// Взводится в Connect и сбрасывается первым вызовом OnDisconnected,
        /// поэтому OnDisconnected вызывается не больше одного раза на соединение.
        /// </summary>
        private bool _performDisconnected;

        public SocketTransfer(string ipAddress, int port)
        {
            _ipAddress = ipAddress;
            _port = port;
        }

        public SocketTransfer(string ipAddress, ushort port)
            : this(ipAddress, (int)port)
        {
        }

        /// <summary>
        /// Адрес
        /// </summary>
        public string IpAddress
        {
            get { return _ipAddress; }
        }

        /// <summary>
        /// Порт
        /// </summary>
        public int Port
        {
            get { return _port; }
        }

        /// <summary>
        /// Установить соединение
        /// </summary>
        public void Connect()
        {
            // Any previous socket is closed first, and its OnDisconnected fires here, before the
            // new connection exists.
            Disconnect();
            // IPv4 only, so _ipAddress must be an IPv4 address or a host name that resolves to
            // one.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Nagle is turned off so short request packets go out at once instead of waiting
                // to be merged.
                socket.NoDelay = true;
                socket.Connect(_ipAddress, _port);
            }
            catch
            {
                // On failure _socket is left as Disconnect set it (null), so Connected stays
                // false.
                socket.Close();
                throw;
            }
            // The socket, an empty buffer and the disconnect flag are published together. Read and
            // TakePacket never see the new socket with bytes left from the old one.
            lock (_sync)
            {
                _socket = socket;
                _receivedCount = 0;
                _performDisconnected = true;
            }
        }

        /// <summary>
        /// Закрыть соединение
        /// </summary>
        public void Disconnect()
        {
            Socket socket;
            lock (_sync)
            {
                // The socket is taken out under the lock and closed outside it. A concurrent
                // second Disconnect gets null and only reaches PerformOnDisconnected, which does
                // nothing after the first call.
                socket = _socket;
                _socket = null;
                _receivedCount = 0;
            }
            if (socket != null)
            {
                try
                {
                    // Shutdown can throw on a socket the peer has already reset. It is ignored
                    // because Close follows anyway.
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                }
                socket.Close();
            }
            // Runs even when there was no socket. The _performDisconnected flag keeps this to one
            // notification per Connect.
            PerformOnDisconnected();
        }

        /// <summary>
        /// Соединение установлено. Закрытое другой стороной соединение закрывается и здесь.
        /// </summary>
        public bool Connected
        {
            get
            {
                // The field is read without the lock. The local copy keeps the checks on one
                // socket if Disconnect clears _socket meanwhile.
                Socket socket = _socket;
                if (socket == null)
                    return false;
                bool closed;
                try
                {
                    // читаемый сокет без данных - соединение закрыто другой стороной
                    closed = !socket.Connected || (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
                }
                catch (ObjectDisposedException)
                {
                    closed = true;
                }
                catch (SocketException)
                {
                    closed = true;
                }
                if (closed)
                {
                    // The getter has a side effect: a dead connection is closed and OnDisconnected
                    // fires.
                    Disconnect();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Отправить данные
        /// </summary>
        public void Write(byte[] data, int offset, int length)
        {
            Socket socket = _socket;
            if (socket == null)
                throw new IOException(string.Format("Нет соединения с {0}", LineInfo));
            try
            {
                int sent = 0;
                // Send can accept fewer bytes than asked, so it loops until all of length is sent.
                // A length of 0 sends nothing.
                while (sent < length)
                {
                    sent += socket.Send(data, offset + sent, length - sent, SocketFlags.None);
                }
            }
            catch
            {
                // Any send failure drops the connection before the exception is rethrown.
                Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Принять пакет
        /// </summary>
        /// <param name="timeout">таймаут ожидания, мсек</param>
        /// <returns>пакет или null, если за время ожидания пакет не принят</returns>
        public byte[] Read(int timeout)
        {
            // With timeout 0 or less, wait is clamped to 0. The socket is then polled once without
            // blocking.
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            while (true)
            {
                // A complete packet already buffered is returned without touching the socket, even
                // if the deadline has passed.
                byte[] packet = TakePacket();
                if (packet != null)
                    return packet;

                Socket socket = _socket;
                if (socket == null)
                    throw new IOException(string.Format("Нет соединения с {0}", LineInfo));

                // Poll takes microseconds. For example, 250 ms left gives Poll(250000).
                int wait = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (wait < 0)
                    wait = 0;
                int received;
                try
                {
                    // A readable socket with nothing to read means the peer closed. That case
                    // arrives here as received == 0.
                    if (!socket.Poll(wait * 1000, SelectMode.SelectRead))
                        return null;
                    lock (_sync)
                    {
                        // This keeps at least one full block free. With a length of 8192 and 1000
                        // bytes stored, 7192 < 8192, so the buffer grows to 16384.
                        if (_receivedData.Length - _receivedCount < ReceiveBlockSize)
                            Array.Resize(ref _receivedData, _receivedData.Length + ReceiveBlockSize);
                        // Receive runs under _sync so TakePacket and PurgeBuffer cannot shift
                        // bytes while they are being filled.
                        received = socket.Receive(_receivedData, _receivedCount, _receivedData.Length - _receivedCount, SocketFlags.None);
                        _receivedCount += received;
                    }
                }
                catch
                {
                    Disconnect();
                    throw;
                }
                // After data is added, the loop goes back to TakePacket. An incomplete packet
                // keeps it polling until the deadline.
                if (received == 0)
                {
                    // соединение закрыто другой стороной
                    Disconnect();
                    throw new IOException(string.Format("Соединение с {0} закрыто", LineInfo));
                }
            }
        }

        /// <summary>
        /// Очистить приемный буфер
        /// </summary>
        public void PurgeBuffer()
        {
            lock (_sync)
            {
                // Drops both the buffered bytes and whatever the socket already holds. Bytes
                // arriving after the loop stay for the next Read.
                _receivedCount = 0;
                Socket socket = _socket;
                if (socket == null)
                    return;
                try
                {
                    byte[] buffer = new byte[ReceiveBlockSize];
                    while (socket.Available > 0)
                    {
                        // Asking for at most Available bytes keeps Receive from blocking.
                        socket.Receive(buffer, 0, Math.Min(buffer.Length, socket.Available), SocketFlags.None);
                    }
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>
        /// Called from TakePacket. False means no complete packet yet. It may adjust the buffered
        /// count by ref, and a packetLength of 0 or beyond the count means the whole buffer.
        /// </summary>
        public CompleteReceiveHandler OnCompleteReceive { get; set; }

        public DisconnectedHandler OnDisconnected { get; set; }

        public string LineInfo
        {
            get { return string.Format("{0}:{1}", _ipAddress, _port); }
        }

        public void Dispose()
        {
            Disconnect();
        }

        #region Private members

        /// <summary>
        /// Забрать из буфера один пакет
        /// </summary>
        private byte[] TakePacket()
        {
            lock (_sync)
            {
                if (_receivedCount == 0)
                    return null;
                int packetLength = _receivedCount;
                CompleteReceiveHandler onCompleteReceive = OnCompleteReceive;
                // The handler runs while _sync is held, so Read, Disconnect and PurgeBuffer on
                // other threads wait for it.
                if (onCompleteReceive != null && !onCompleteReceive(_receivedData, ref _receivedCount, out packetLength))
                    return null;
                if (packetLength <= 0 || packetLength > _receivedCount)
                    packetLength = _receivedCount;
                byte[] packet = new byte[packetLength];
                Buffer.BlockCopy(_receivedData, 0, packet, 0, packetLength);
                _receivedCount -= packetLength;
                // The tail moves to the front. For example, with 100 bytes buffered and a 60-byte
                // packet, 40 bytes move to offset 0.
                Buffer.BlockCopy(_receivedData, packetLength, _receivedData, 0, _receivedCount);
                return packet;
            }
        }

        private void PerformOnDisconnected()
        {
            DisconnectedHandler onDisconnected = null;
            lock (_sync)
            {
                if (_performDisconnected)
                    onDisconnected = OnDisconnected;
                _performDisconnected = false;
            }
            // The handler is called outside the lock, so it can block or reconnect without holding
            // _sync.
            if (onDisconnected != null)
                onDisconnected();
        }

        #endregion
    }
}
