using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Quarerio.Common.Shared;

namespace RemoteAdmin.Shared
{
    /// <summary>
    /// Транспорт через GSM модем на COM порту: Connect набирает номер (ATD) и ждет CONNECT,
    /// дальше байты идут через звонок, Disconnect кладет трубку (+++, ATH).
    /// Read отдает по одному пакету: строку ответа модема или контроллера, которая начинается с
    /// CR LF ("\r\nOK\r\n", "\r\nNO CARRIER\r\n"), а иначе пакет, границу которого определяет
    /// OnCompleteReceive.
    /// </summary>
    public class GSMTransfer : ITransfer
    {
        private const int ReceiveBlockSize = 1024;
        private const int CommandTimeout = 3000;
        private const int DialTimeout = 60000;
        private const int GuardTime = 1000;

        private static readonly string[] FinalResults = { "OK", "CONNECT", "ERROR", "NO CARRIER", "BUSY", "NO DIALTONE", "NO ANSWER" };

        private readonly string _phoneNumber;
        private readonly string _portName;
        private readonly int _baudRate;
        private readonly object _sync = new object();
        private SerialPort _serialPort;
        private Stream _stream;
        /// <summary>
        /// Поток записи: у порта, открытого как файл, свой, отдельный от потока чтения
        /// </summary>
        private Stream _writeStream;
        /// <summary>
        /// Поток, чтение которого заканчивается после следующего принятого блока (положить трубку)
        /// </summary>
        private Stream _lastReadStream;
        private byte[] _receivedData = new byte[ReceiveBlockSize];
        private int _receivedCount;
        private bool _callUp;
        private bool _performDisconnected;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="phoneNumber">номер телефона контроллера</param>
        /// <param name="portName">COM порт модема, "\\.\COMn" или имя устройства</param>
        /// <param name="baudRate">скорость COM порта</param>
        public GSMTransfer(string phoneNumber, string portName, int baudRate)
        {
            _phoneNumber = phoneNumber;
            _portName = GetPortName(portName);
            _baudRate = baudRate;
        }

        /// <summary>
        /// Номер телефона
        /// </summary>
        public string PhoneNumber
        {
            get { return _phoneNumber; }
        }

        /// <summary>
        /// Позвонить
        /// </summary>
        public void Connect()
        {
            Disconnect();
            OpenPort();
            try
            {
                string answer = Command("ATE0", CommandTimeout);
                if (!answer.Contains("OK"))
                    throw new IOException(string.Format("Модем {0} не отвечает", _portName));
                answer = Command("ATD" + _phoneNumber, DialTimeout);
                if (!answer.Contains("CONNECT"))
                    throw new IOException(string.Format("Нет соединения с {0}: {1}", _phoneNumber, answer.Trim()));
            }
            catch
            {
                ClosePort();
                throw;
            }
            lock (_sync)
            {
                _callUp = true;
                _receivedCount = 0;
                _performDisconnected = true;
            }
        }

        /// <summary>
        /// Положить трубку
        /// </summary>
        public void Disconnect()
        {
            Stream stream = _stream;
            if (stream == null)
                return;
            bool callUp;
            lock (_sync)
            {
                // трубка кладется: ответы модема на +++ и ATH достаются этим командам, а не Read
                callUp = _callUp;
                _callUp = false;
            }
            try
            {
                if (callUp)
                {
                    // переход в командный режим: пауза, +++, пауза
                    Thread.Sleep(GuardTime);
                    Send("+++");
                    try
                    {
                        WaitAnswer(GuardTime + CommandTimeout);
                    }
                    catch (IOException)
                    {
                        // ответ на +++ потерян: ATH все равно кладет трубку
                    }
                }
                lock (_sync)
                {
                    _lastReadStream = stream;
                }
                Command("ATH", CommandTimeout);
            }
            catch (IOException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            ClosePort();
            PerformOnDisconnected();
        }

        /// <summary>
        /// Звонок установлен
        /// </summary>
        public bool Connected
        {
            get
            {
                lock (_sync)
                {
                    return _stream != null && _callUp;
                }
            }
        }

        /// <summary>
        /// Отправить данные
        /// </summary>
        public void Write(byte[] data, int offset, int length)
        {
            Stream stream = _writeStream;
            if (stream == null || !_callUp)
                throw new IOException(string.Format("Нет соединения с {0}", LineInfo));
            stream.Write(data, offset, length);
            stream.Flush();
        }

        /// <summary>
        /// Принять пакет
        /// </summary>
        /// <param name="timeout">таймаут ожидания, мсек</param>
        /// <returns>пакет или null, если за время ожидания пакет не принят</returns>
        public byte[] Read(int timeout)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            lock (_sync)
            {
                while (true)
                {
                    byte[] packet = _callUp ? TakePacket(true) : null;
                    if (packet != null)
                        return packet;
                    if (_stream == null)
                        throw new IOException(string.Format("Нет соединения с {0}", LineInfo));
                    int wait = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (wait <= 0)
                        return null;
                    Monitor.Wait(_sync, wait);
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
                _receivedCount = 0;
            }
        }

        public CompleteReceiveHandler OnCompleteReceive { get; set; }

        public DisconnectedHandler OnDisconnected { get; set; }

        public string LineInfo
        {
            get { return string.Format("{0} ({1})", _phoneNumber, _portName); }
        }

        #region Private members

        /// <summary>
        /// Открыть COM порт. Mono при открытии выставляет сигналы DTR и RTS, которых у
        /// псевдотерминала нет; такое устройство открывается как файл, для чтения и для записи
        /// отдельно: FileStream Mono буферизует запись, и чтение из другого потока отправило бы
        /// тот же буфер второй раз.
        /// </summary>
        private void OpenPort()
        {
            Stream stream;
            Stream writeStream;
            SerialPort serialPort = new SerialPort(_portName, _baudRate, Parity.None, 8, StopBits.One);
            try
            {
                serialPort.Open();
                serialPort.ReadTimeout = 100;
                stream = serialPort.BaseStream;
                writeStream = stream;
            }
            catch (IOException)
            {
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                    throw;
                serialPort = null;
                stream = new FileStream(_portName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                writeStream = new FileStream(_portName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            }
            lock (_sync)
            {
                _serialPort = serialPort;
                _stream = stream;
                _writeStream = writeStream;
                _lastReadStream = null;
                _receivedCount = 0;
                _callUp = false;
            }
            Thread thread = new Thread(ReadProcess);
            thread.IsBackground = true;
            thread.Start(stream);
        }

        private void ClosePort()
        {
            Stream stream;
            Stream writeStream;
            SerialPort serialPort;
            lock (_sync)
            {
                stream = _stream;
                writeStream = _writeStream;
                serialPort = _serialPort;
                _stream = null;
                _writeStream = null;
                _serialPort = null;
                _callUp = false;
                _receivedCount = 0;
                Monitor.PulseAll(_sync);
            }
            try
            {
                if (serialPort != null)
                    serialPort.Close();
                else if (stream != null)
                {
                    stream.Close();
                    writeStream.Close();
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Прием из порта в буфер
        /// </summary>
        private void ReadProcess(object state)
        {
            Stream stream = (Stream)state;
            byte[] block = new byte[ReceiveBlockSize];
            while (true)
            {
                int received;
                try
                {
                    received = stream.Read(block, 0, block.Length);
                }
                catch (TimeoutException)
                {
                    if (_stream != stream)
                        return;
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                lock (_sync)
                {
                    if (_stream != stream)
                        return;
                    if (received <= 0)
                    {
                        _callUp = false;
                        Monitor.PulseAll(_sync);
                        return;
                    }
                    if (_receivedData.Length - _receivedCount < received)
                        Array.Resize(ref _receivedData, _receivedCount + received + ReceiveBlockSize);
                    Buffer.BlockCopy(block, 0, _receivedData, _receivedCount, received);
                    _receivedCount += received;
                    Monitor.PulseAll(_sync);
                    // после ответа на ATH порт закрывается, и чтение следующего звонка не должно
                    // остаться за этим потоком
                    if (_lastReadStream == stream)
                        return;
                }
            }
        }

        /// <summary>
        /// Забрать из буфера один пакет
        /// </summary>
        /// <param name="useCompleteReceive">пакет данных определяется OnCompleteReceive</param>
        private byte[] TakePacket(bool useCompleteReceive)
        {
            if (_receivedCount == 0)
                return null;
            int packetLength = _receivedCount;
            if (_receivedCount >= 2 && _receivedData[0] == '\r' && _receivedData[1] == '\n')
            {
                // строка ответа модема или контроллера
                packetLength = IndexOfLineEnd(2);
                if (packetLength < 0)
                    return null;
                if (Encoding.ASCII.GetString(_receivedData, 2, packetLength - 4) == "NO CARRIER")
                    _callUp = false;
            }
            else if (useCompleteReceive)
            {
                CompleteReceiveHandler onCompleteReceive = OnCompleteReceive;
                if (onCompleteReceive != null && !onCompleteReceive(_receivedData, ref _receivedCount, out packetLength))
                    return null;
                if (packetLength <= 0 || packetLength > _receivedCount)
                    packetLength = _receivedCount;
            }
            else
            {
                // эхо команды или строка без CR LF в начале
                packetLength = IndexOfLineEnd(0);
                if (packetLength < 0)
                    return null;
            }
            byte[] packet = new byte[packetLength];
            Buffer.BlockCopy(_receivedData, 0, packet, 0, packetLength);
            _receivedCount -= packetLength;
            Buffer.BlockCopy(_receivedData, packetLength, _receivedData, 0, _receivedCount);
            return packet;
        }

        /// <summary>
        /// Длина строки до CR LF включительно, начиная поиск с start; -1, если конца нет
        /// </summary>
        private int IndexOfLineEnd(int start)
        {
            for (int i = start; i + 1 < _receivedCount; i++)
            {
                if (_receivedData[i] == '\r' && _receivedData[i + 1] == '\n')
                    return i + 2;
            }
            return -1;
        }

        /// <summary>
        /// Команда модему в командном режиме
        /// </summary>
        /// <returns>принятые строки до итогового ответа</returns>
        private string Command(string command, int timeout)
        {
            lock (_sync)
            {
                _receivedCount = 0;
            }
            Send(command + "\r");
            return WaitAnswer(timeout);
        }

        private void Send(string text)
        {
            Stream stream = _writeStream;
            if (stream == null)
                throw new IOException(string.Format("Нет соединения с {0}", LineInfo));
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        /// <summary>
        /// Ждать итоговый ответ модема (OK, CONNECT, ERROR, NO CARRIER ...)
        /// </summary>
        private string WaitAnswer(int timeout)
        {
            StringBuilder answer = new StringBuilder();
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            lock (_sync)
            {
                while (true)
                {
                    byte[] line = TakePacket(false);
                    if (line != null)
                    {
                        string text = Encoding.ASCII.GetString(line);
                        answer.Append(text);
                        string result = text.Trim();
                        foreach (string finalResult in FinalResults)
                        {
                            if (result.StartsWith(finalResult, StringComparison.Ordinal))
                                return answer.ToString();
                        }
                        continue;
                    }
                    if (_stream == null)
                        throw new IOException(string.Format("Нет соединения с {0}", LineInfo));
                    int wait = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (wait <= 0)
                        throw new IOException(string.Format("Модем {0} не ответил", _portName));
                    Monitor.Wait(_sync, wait);
                }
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
            if (onDisconnected != null)
                onDisconnected();
        }

        /// <summary>
        /// Имя "\\.\COM12" - это COM12 для SerialPort; на Unix имя устройства берется как есть
        /// </summary>
        private static string GetPortName(string portName)
        {
            if (portName != null && portName.StartsWith(@"\\.\", StringComparison.Ordinal))
                return portName.Substring(4);
            return portName;
        }

        #endregion
    }
}
