using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Слушатель протоколирующий информацию по сокету.
    /// </summary>
    public class BelrilixTcpTraceListener : TraceListener
    {
        #region Конственые методы

        /// <summary>
        /// Открывает новый экземпляр слушателя протоколирующих данных в TCP.
        /// </summary>
        /// <param name="tcpPort">Порт на котором запускается слушатель.</param>
        public BelrilixTcpTraceListener(int tcpPort)
            : base("TcpWriter")
        {
            // The port is stored before StartListen binds, so the initializer value 10000 is
            // always overwritten.
            _tcpPort = tcpPort;

            StartListen();
        }

        /// <summary>
        /// Начинает прослушивание.
        /// </summary>
        private void StartListen()
        {
            try
            {
                IPAddress ipAddress = IPAddress.Loopback;
                IPEndPoint serverEndPoint = new IPEndPoint(ipAddress, _tcpPort);

                // IPv4 only, on the loopback interface, with a backlog of 10 pending connections.
                _listnerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _listnerSocket.Bind(serverEndPoint);
                _listnerSocket.Listen(10);

                _listnerSocket.BeginAccept(AcceptCallback, null);
            }
            catch (Exception ex)
            {
                // Bind failures, such as the port already being in use, leave the constructor as
                // BelrilixSocketException.
                throw new BelrilixSocketException(ExceptMessSock.SocketError, ExceptCodeSock.SocketError, ex);
            }
        }
        
        /// <summary>
        /// Обработка подключения.
        /// </summary>
        /// <param name="asyncResult">Информация об асинхронном результате.</param>
        private void AcceptCallback(IAsyncResult asyncResult)
        {
            // CloseListenSocket nulls the field before closing. A callback that runs after Close
            // returns here without calling EndAccept.
            if (_listnerSocket == null)
                return;

            try
            {
                Socket socket = _listnerSocket.EndAccept(asyncResult);

                BaseSocket dataSocket = new BaseSocket(socket);
                lock (this)
                {
                    _dataSockets.Add(dataSocket);
                }

                // Each accepted client starts the next accept, so connections keep being taken one
                // after another.
                _listnerSocket.BeginAccept(AcceptCallback, null);
            }
            catch (Exception)
            {
                // The callback runs on a thread-pool thread, so accept errors are not propagated.
            }
        }

        /// <summary>
        /// Закрывает слушающий сокет.
        /// </summary>
        private void CloseListenSocket()
        {
            try
            {
                if (_listnerSocket != null)
                {
                    // The field is cleared before closing, so AcceptCallback sees null.
                    Socket socket = _listnerSocket;
                    _listnerSocket = null;

                    socket.Close();
                }
            }
            catch (Exception ex)
            {
                throw new BelrilixSocketException(ExceptMessSock.SocketError, ExceptCodeSock.SocketError, ex);
            }
        }

        /// <summary>
        /// Закрывает сокеты данных.
        /// </summary>
        private void CloseDataSockets()
        {
            // Disconnect errors are ignored so that every socket is tried before the list is
            // cleared.
            for (int i = 0; i < _dataSockets.Count; i++)
            {
                try
                {
                    _dataSockets[i].Disconnect();
                }
                catch
                {
                }
            }
            _dataSockets.Clear();
        }

        /// <summary>
        /// Отсылает строку в сокеты данных.
        /// </summary>
        /// <param name="message"></param>
        private void SendMessage(string message)
        {
            // The loop runs backwards so that RemoveAt on a failed client does not skip the next
            // one. A failing client is only dropped from the list.
            for (int i = _dataSockets.Count - 1; i >= 0; i--)
            {
                byte[] data = Encoding.UTF8.GetBytes(message);

                try
                {
                    _dataSockets[i].Write(data);
                }
                catch
                {
                    _dataSockets.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Закрывает файл, поток или процесс вывода.
        /// </summary>
        public override void Close()
        {
            lock (this)
            {
                CloseListenSocket();
                CloseDataSockets();
            }
        }

        /// <summary>
        /// Освобождает данные.
        /// </summary>
        /// <param name="disposing">Признак вызова метода Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposing)
                    Close();

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Сбрасывает буфер вывода, заставляя его записать все буферизированные данные в хранилище данных.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Запись сообщения в конец файла или потока.
        /// </summary>
        /// <param name="message">Запись сообщения.</param>
        public override void Write(string message)
        {
            lock (this)
            {
                if (NeedIndent)
                    WriteIndent();

                // With no clients connected, the text is discarded. Nothing is queued for later
                // clients.
                SendMessage(message);
            }
        }

        /// <summary>
        /// Записывает сообщение, за которым следует признак конца строки, в конец файла или потока.
        /// </summary>
        /// <param name="message">Запись сообщения.</param>
        public override void WriteLine(string message)
        {
            lock (this)
            {
                if (NeedIndent)
                    WriteIndent();

                // Lines end with CRLF.
                message += "\r\n";
                SendMessage(message);

                NeedIndent = true;
            }
        }
        #endregion

        #region Поля

        /// <summary>
        /// Сокет прослушивающий соединения.
        /// </summary>
        private Socket _listnerSocket;

        /// <summary>
        /// Список сокетов данных.
        /// </summary>
        private readonly List<BaseSocket> _dataSockets = new List<BaseSocket>();

        /// <summary>
        /// TCP порт который слушает слушатель.
        /// </summary>
        private readonly int _tcpPort = 10000;

        #endregion
    }
}
