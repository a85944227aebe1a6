using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Public.Routines;

namespace Quarerio.TK_16L.RK
{
    /// <summary>
    /// Связь с радиомодемом: COM порт или TCP. Кадры радиоканала (RK_Frame_Center) передаются
    /// модему как есть, принятые байты добавляются в буфер вызывающего.
    /// </summary>
    public class RK_Modem_Support
    {
        /// <summary>
        /// Тип модема
        /// </summary>
        public enum eRK_Modem_Type
        {
            COM,
            [Settings("IP")]
            IP,
            ISA,
            Classic,
            [Settings("RS232")]
            RS232
        }

        /// <summary>
        /// Скорость модема, бит/с
        /// </summary>
        public enum ModemBaudRate
        {
            [Settings("1200")]
            br1200 = 1200
        }

        /// <summary>
        /// Обработчик трассировки
        /// </summary>
        public delegate void LogHandler(string message);

        private readonly string _portName;
        private readonly int _baudRate;
        private readonly string _ipAddress;
        private readonly int _tcpPort;
        private readonly eRK_Modem_Type _modemType;
        private readonly byte _netNumber;
        private readonly int _terminalNumber;
        private SerialPort _serialPort;
        private Socket _socket;
        private LogHandler _log;
        private readonly byte[] _readBuffer = new byte[4096];

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="portName">COM порт (COM, RS232, Classic)</param>
        /// <param name="baudRate">скорость COM порта</param>
        /// <param name="ipAddress">адрес модема (IP)</param>
        /// <param name="tcpPort">TCP порт модема (IP)</param>
        /// <param name="modemType">тип модема</param>
        /// <param name="netNumber">номер сети</param>
        /// <param name="terminalNumber">номер терминала</param>
        public RK_Modem_Support(string portName, int baudRate, string ipAddress, int tcpPort, eRK_Modem_Type modemType, byte netNumber, int terminalNumber)
        {
            _portName = portName;
            _baudRate = baudRate;
            _ipAddress = ipAddress;
            _tcpPort = tcpPort;
            _modemType = modemType;
            _netNumber = netNumber;
            _terminalNumber = terminalNumber;
        }

        /// <summary>
        /// Установить обработчик трассировки
        /// </summary>
        public void SetLogHandler(LogHandler log)
        {
            _log = log;
        }

        /// <summary>
        /// Установить связь с модемом
        /// </summary>
        public bool Create_Modem_Connection(out string message)
        {
            message = string.Empty;
            try
            {
                if (_modemType == eRK_Modem_Type.IP)
                {
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        socket.NoDelay = true;
                        socket.Connect(_ipAddress, _tcpPort);
                    }
                    catch
                    {
                        socket.Close();
                        throw;
                    }
                    _socket = socket;
                }
                else if (_modemType == eRK_Modem_Type.ISA)
                {
                    message = "Модем ISA не поддерживается";
                    return false;
                }
                else
                {
                    SerialPort serialPort = new SerialPort(GetPortName(_portName), _baudRate, Parity.None, 8, StopBits.One);
                    serialPort.Open();
                    serialPort.RtsEnable = false;
                    _serialPort = serialPort;
                }
                Log(string.Format("RK_Modem_Support.Create_Modem_Connection - OK, {0}", LineInfo));
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                Log(string.Format("RK_Modem_Support.Create_Modem_Connection - Fail, {0}, {1}", LineInfo, message));
                return false;
            }
        }

        /// <summary>
        /// Закрыть связь с модемом
        /// </summary>
        public bool Close_Modem_Connection(out string message)
        {
            message = string.Empty;
            try
            {
                if (_socket != null)
                {
                    Socket socket = _socket;
                    _socket = null;
                    socket.Close();
                }
                if (_serialPort != null)
                {
                    SerialPort serialPort = _serialPort;
                    _serialPort = null;
                    serialPort.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Переустановить связь с модемом
        /// </summary>
        public bool Recreate_Modem_Connection(out string message)
        {
            Close_Modem_Connection(out message);
            return Create_Modem_Connection(out message);
        }

        /// <summary>
        /// Передать данные модему. На COM порту передатчик включается RTS и выключается после
        /// передачи и времени переключения на прием.
        /// </summary>
        /// <param name="rsSwitchTime">время переключения на прием, мсек</param>
        /// <param name="data">данные</param>
        /// <param name="message">сообщение об ошибке</param>
        public bool Send_Data_To_Modem(uint rsSwitchTime, ByteString data, out string message)
        {
            message = string.Empty;
            try
            {
                byte[] buffer = data.ToArray();
                if (_socket != null)
                {
                    int sent = 0;
                    while (sent < buffer.Length)
                    {
                        sent += _socket.Send(buffer, sent, buffer.Length - sent, SocketFlags.None);
                    }
                    return true;
                }
                if (_serialPort != null)
                {
                    _serialPort.RtsEnable = true;
                    _serialPort.Write(buffer, 0, buffer.Length);
                    while (_serialPort.BytesToWrite > 0)
                    {
                        Thread.Sleep(1);
                    }
                    Thread.Sleep((int)rsSwitchTime);
                    _serialPort.RtsEnable = false;
                    return true;
                }
                message = "Нет связи с модемом";
                return false;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Принять данные от модема, не ожидая
        /// </summary>
        /// <param name="buffer">буфер, в конец которого добавляются принятые байты</param>
        /// <param name="stopReceive">связь с модемом потеряна</param>
        /// <returns>в буфере есть байты для разбора: кадры одной посылки разбираются по одному</returns>
        public bool Read_Data_From_Modem_Server(ref ByteString buffer, out bool stopReceive)
        {
            stopReceive = false;
            try
            {
                int received = 0;
                if (_socket != null)
                {
                    if (_socket.Poll(0, SelectMode.SelectRead))
                    {
                        received = _socket.Receive(_readBuffer, 0, _readBuffer.Length, SocketFlags.None);
                        // читаемый сокет без данных - модем закрыл соединение
                        if (received == 0)
                        {
                            stopReceive = true;
                            return false;
                        }
                    }
                }
                else if (_serialPort != null)
                {
                    int count = Math.Min(_serialPort.BytesToRead, _readBuffer.Length);
                    if (count > 0)
                    {
                        received = _serialPort.Read(_readBuffer, 0, count);
                    }
                }
                else
                {
                    stopReceive = true;
                    return false;
                }
                if (received > 0)
                {
                    buffer.Add(_readBuffer, 0, received);
                }
                return buffer.Length > 0;
            }
            catch (Exception ex)
            {
                Log(string.Format("RK_Modem_Support.Read_Data_From_Modem_Server - Fail, {0}", ex.Message));
                stopReceive = true;
                return false;
            }
        }

        private string LineInfo
        {
            get
            {
                if (_modemType == eRK_Modem_Type.IP)
                {
                    return string.Format("IP {0}:{1}, Net={2}", _ipAddress, _tcpPort, _netNumber);
                }
                return string.Format("{0} {1}, Net={2}", _portName, _baudRate, _netNumber);
            }
        }

        private void Log(string message)
        {
            LogHandler log = _log;
            if (log != null)
            {
                log(message);
            }
        }

        /// <summary>
        /// Имя устройства "\\.\COM12" - это имя COM12 для SerialPort
        /// </summary>
        private static string GetPortName(string portName)
        {
            if (portName != null && portName.StartsWith(@"\\.\", StringComparison.Ordinal))
            {
                return portName.Substring(4);
            }
            return portName;
        }
    }
}
