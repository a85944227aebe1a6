using System;
using System.Net.Sockets;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Сокет данных: чтение пакетов с ожиданием, запись, проверка и закрытие. Границы пакета
    /// определяет ComleteReceive; базовый вариант считает пакетом всё, что принято.
    /// </summary>
    public class BaseSocket : IDisposable
    {
        #region Поля

        /// <summary>
        /// Таймаут чтения по умолчанию, мс.
        /// </summary>
        protected int _timeout = 30000;

        /// <summary>
        /// Принятые и ещё не выданные данные.
        /// </summary>
        protected byte[] _receivedData = new byte[4096];

        /// <summary>
        /// Число принятых байт в _receivedData.
        /// </summary>
        protected int _receivedCount;

        #endregion

        #region Конструкторы

        public BaseSocket()
        {
        }

        /// <summary>
        /// The property setter runs here, so the receive buffer also starts empty for this socket.
        /// </summary>
        public BaseSocket(Socket dataSocket)
        {
            DataSocket = dataSocket;
        }

        #endregion

        #region Свойства и события

        /// <summary>
        /// Сокет данных. Новый сокет начинает приём с пустого буфера.
        /// </summary>
        public Socket DataSocket
        {
            get { return _dataSocket; }
            set
            {
                _dataSocket = value;
                // Bytes left over from the previous socket are dropped so they are never joined to
                // the new stream.
                _receivedCount = 0;
            }
        }
        private Socket _dataSocket;

        public event Action<string> OnLogWarning;

        public event Action<string, Exception> OnLogException;

        #endregion

        #region Методы

        /// <summary>
        /// Проверяет состояние сокета. Connected ложно и тогда, когда удалённая сторона закрыла
        /// соединение. С throwExcept вместо false бросается BelrilixSocketException.
        /// </summary>
        public bool CheckSocket(TypeCheckSocket typeCheck, bool throwExcept)
        {
            bool result = false;
            // Works on a local copy, so clearing DataSocket midway cannot swap sockets between the
            // null check and the polls.
            Socket socket = _dataSocket;
            try
            {
                if (socket != null)
                {
                    // Poll(0, ...) returns at once. In the connection check, "readable with
                    // nothing available" means the remote side has closed, even while Connected is
                    // still true.
                    if (typeCheck == TypeCheckSocket.Readable)
                        result = socket.Poll(0, SelectMode.SelectRead);
                    else if (typeCheck == TypeCheckSocket.Writable)
                        result = socket.Poll(0, SelectMode.SelectWrite);
                    else
                        result = socket.Connected && !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as one from an already closed socket, is logged and counts
                // as a failed check.
                Log(string.Format("BaseSocket.CheckSocket, TypeCheck={0}", typeCheck), ex);
                result = false;
            }

            // Any typeCheck other than Readable or Writable is reported as NotConnected.
            if (!result && throwExcept)
            {
                if (typeCheck == TypeCheckSocket.Readable)
                    throw new BelrilixSocketException(ExceptMessSock.SocketNotReadable, ExceptCodeSock.SocketNotReadable, null);
                if (typeCheck == TypeCheckSocket.Writable)
                    throw new BelrilixSocketException(ExceptMessSock.SocketNotWritable, ExceptCodeSock.SocketNotWritable, null);
                throw new BelrilixSocketException(ExceptMessSock.NotConnected, ExceptCodeSock.NotConnected, null);
            }
            return result;
        }

        /// <summary>
        /// Читает один пакет, ожидая его не дольше timeout мс. Без пакета возвращает null или,
        /// с throwTimeoutExcept, бросает исключение ResponseTimeout. Принятое сверх пакета
        /// остаётся для следующего чтения.
        /// </summary>
        public byte[] Read(int timeout, bool throwTimeoutExcept)
        {
            // Elapsed time is the difference of two TickCount readings. Under unchecked arithmetic
            // this stays correct when the counter wraps past int.MaxValue.
            int startTick = Environment.TickCount;
            while (true)
            {
                int dataSize;
                // If ComleteReceive reports a size larger than what has been received, the loop
                // keeps waiting for more bytes.
                if (_receivedCount > 0 && ComleteReceive(out dataSize) && dataSize <= _receivedCount)
                {
                    byte[] packet = new byte[dataSize];
                    Array.Copy(_receivedData, 0, packet, 0, dataSize);
                    _receivedCount -= dataSize;
                    // The remainder is moved to the start of the buffer; Array.Copy handles the
                    // overlapping ranges.
                    Array.Copy(_receivedData, dataSize, _receivedData, 0, _receivedCount);
                    return packet;
                }

                // The remaining time is recomputed on each pass, so timeout bounds the whole call.
                // With 1000 ms and a first chunk at 300 ms, the next Poll waits at most 700 ms.
                int remaining = timeout - (Environment.TickCount - startTick);
                if (remaining <= 0)
                    break;

                Socket socket = _dataSocket;
                if (socket == null)
                    throw new BelrilixSocketException(ExceptMessSock.NotConnected, ExceptCodeSock.NotConnected, null);

                try
                {
                    // Poll takes microseconds, hence the factor 1000. When Poll times out, the
                    // next pass finds remaining <= 0 and leaves the loop.
                    if (!socket.Poll(remaining * 1000, SelectMode.SelectRead))
                        continue;

                    int available = socket.Available;
                    if (available == 0)
                    {
                        // Readable with nothing to read: the other side closed the connection.
                        if (OnLogWarning != null)
                            OnLogWarning("BaseSocket.Read - connection closed by remote side");
                        throw new BelrilixSocketException(ExceptMessSock.NotConnected, ExceptCodeSock.NotConnected, null);
                    }

                    // The buffer grows to exactly the size needed and is never shrunk.
                    if (_receivedData.Length < _receivedCount + available)
                        Array.Resize(ref _receivedData, _receivedCount + available);
                    // Receive may return fewer bytes than requested, so the count advances by the
                    // actual result.
                    _receivedCount += socket.Receive(_receivedData, _receivedCount, available, SocketFlags.None);
                }
                catch (BelrilixSocketException)
                {
                    // Errors of this class are rethrown as they are, so NotConnected does not
                    // become ReadError.
                    throw;
                }
                catch (Exception ex)
                {
                    Log("BaseSocket.Read", ex);
                    throw new BelrilixSocketException(ExceptMessSock.ReadError, ExceptCodeSock.ReadError, ex);
                }
            }

            // An incomplete packet stays in the buffer for the next Read.
            if (throwTimeoutExcept)
                throw new BelrilixSocketException(ExceptMessSock.ResponseTimeout, ExceptCodeSock.ResponseTimeout, null);
            return null;
        }

        /// <summary>
        /// Отправляет данные целиком.
        /// </summary>
        public void Write(byte[] data)
        {
            Socket socket = _dataSocket;
            if (socket == null)
                throw new BelrilixSocketException(ExceptMessSock.NotConnected, ExceptCodeSock.NotConnected, null);
            try
            {
                int sent = 0;
                // Send may accept only part of the data, so it is called again for the rest. A
                // null data array fails inside the try and surfaces as WriteError.
                while (sent < data.Length)
                    sent += socket.Send(data, sent, data.Length - sent, SocketFlags.None);
            }
            catch (Exception ex)
            {
                Log("BaseSocket.Write", ex);
                throw new BelrilixSocketException(ExceptMessSock.WriteError, ExceptCodeSock.WriteError, ex);
            }
        }

        public void Disconnect()
        {
            Disconnect(true);
        }

        /// <summary>
        /// Закрывает сокет данных; повторный вызов ничего не делает.
        /// </summary>
        public void Disconnect(bool throwExcept)
        {
            // The field is cleared before closing, so a second call returns early. The received
            // data is discarded as well.
            Socket socket = _dataSocket;
            DataSocket = null;
            if (socket == null)
                return;
            try
            {
                // Shutdown is called only while connected, because it throws on a socket that is
                // not connected.
                if (socket.Connected)
                    socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
            catch (Exception ex)
            {
                Log("BaseSocket.Disconnect", ex);
                if (throwExcept)
                    throw new BelrilixSocketException(ExceptMessSock.CloseError, ExceptCodeSock.CloseError, ex);
            }
        }

        public void Dispose()
        {
            // Dispose never throws; close errors only go to OnLogException.
            Disconnect(false);
        }

        /// <summary>
        /// Определяет, принят ли пакет целиком, и его размер.
        /// </summary>
        protected virtual bool ComleteReceive(out int dataSize)
        {
            // By default one packet is everything received so far, so Read returns all buffered
            // bytes at once.
            dataSize = _receivedCount;
            return _receivedCount > 0;
        }

        private void Log(string message, Exception ex)
        {
            // With no subscriber, the error is dropped without any trace.
            if (OnLogException != null)
                OnLogException(message, ex);
        }

        #endregion
    }
}
