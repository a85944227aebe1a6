using System;
using System.IO.Ports;
using System.Threading;

namespace Quarerio.Common.SerialPort_IP485
{
    /// <summary>
    /// Последовательный порт контроллера. Таймауты задаются как COMMTIMEOUTS: чтение возвращает
    /// принятое, когда пауза между байтами превысила интервал или истёк общий таймаут, и 0, если
    /// ничего не пришло.
    /// </summary>
    public class Serial_Port
    {
        private readonly SerialPort _port;
        private int _readIntervalTimeout;
        private int _readTotalTimeoutMultiplier;
        private int _readTotalTimeoutConstant;

        public Serial_Port(string portName)
        {
            _port = new SerialPort(GetPortName(portName));
        }

        public Serial_Port(string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity, bool rts, bool dtr)
            : this(portName)
        {
            SetReadPortSettings(baudRate, dataBits, stopBits, parity, rts, dtr, true);
        }

        public bool IsOpen
        {
            get { return _port.IsOpen; }
        }

        public void Open()
        {
            _port.Open();
        }

        public void Close()
        {
            _port.Close();
        }

        /// <summary>
        /// Параметры линии. Порт один на приём и передачу, поэтому они действуют в обе стороны.
        /// </summary>
        public void SetReadPortSettings(int baudRate, int dataBits, StopBits stopBits, Parity parity, bool rts, bool dtr, bool setEqualToSend)
        {
            _port.BaudRate = baudRate;
            _port.DataBits = dataBits;
            _port.StopBits = stopBits;
            _port.Parity = parity;
            _port.RtsEnable = rts;
            _port.DtrEnable = dtr;
        }

        /// <summary>
        /// Таймауты в мс, как в COMMTIMEOUTS. Общий таймаут записи UInt32.MaxValue - без ограничения.
        /// </summary>
        public void SetPortTimeouts(int readIntervalTimeout, int readTotalTimeoutMultiplier, int readTotalTimeoutConstant, int writeTotalTimeoutMultiplier, uint writeTotalTimeoutConstant)
        {
            _readIntervalTimeout = readIntervalTimeout;
            _readTotalTimeoutMultiplier = readTotalTimeoutMultiplier;
            _readTotalTimeoutConstant = readTotalTimeoutConstant;
            _port.WriteTimeout = writeTotalTimeoutConstant >= int.MaxValue ? SerialPort.InfiniteTimeout : (int)writeTotalTimeoutConstant;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _port.Write(buffer, offset, count);
        }

        public int Read(ref byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return 0;

            int total = _readTotalTimeoutConstant + _readTotalTimeoutMultiplier * count;
            _port.ReadTimeout = total > 0 ? total : 1;
            int read;
            try
            {
                read = _port.Read(buffer, offset, count);
            }
            catch (TimeoutException)
            {
                return 0;
            }

            // More bytes are taken while each next one arrives within the interval timeout.
            while (read < count)
            {
                if (_port.BytesToRead == 0)
                {
                    Thread.Sleep(Math.Max(_readIntervalTimeout, 1));
                    if (_port.BytesToRead == 0)
                        break;
                }
                read += _port.Read(buffer, offset + read, Math.Min(count - read, _port.BytesToRead));
            }
            return read;
        }

        /// <summary>
        /// Windows CE names ports "COM1:"; the colon is dropped for SerialPort.
        /// </summary>
        private static string GetPortName(string portName)
        {
            return portName.TrimEnd(':');
        }
    }
}
