/*
 * Listens on the line's TCP port for a controller and hands each accepted socket to a single
 * ClientProcess, which relays it to the modem. Accepting is asynchronous: AcceptCallback re-arms
 * BeginAccept, closes extra connections while one is active, and rebuilds the listener after an
 * error. When ListenTimeout is above zero, a timer closes and reopens the whole channel once that
 * many minutes pass without ClientProcess pushing it back through ResetWatchdog. Open must be
 * called after construction to start listening; Close stops the relay thread before closing the
 * listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Quarerio.Public.Exceptions;

using Quarerio.Common.Shared;

namespace Radiokanal.Client
{
    /// <summary>
    /// Менеджер соединений
    /// </summary>
    public class ConnectionManager : IDisposable
    {
        /// <summary>
        /// Параметры канала связи
        /// </summary>
        private LineParams _lineParams = new LineParams();

        /// <summary>
        /// Socket для ожидания подключения контроллиров
        /// </summary>
        private Socket _listnerSocket;

        /// <summary>
        /// Модем
        /// </summary>
        private Modem _modem;

        /// <summary>
        /// Таймаут ожидания подключения, мс
        /// 0 - таймаут отсутствует
        /// </summary>
        private int _listenTimeout;

        /// <summary>
        /// Таймер для ожидания подключения контроллера
        /// </summary>
        private Timer _timerListenSocket;

        /// <summary>
        /// Процесс обработки данных
        /// </summary>
        private ClientProcess _clientProcess;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="lineParams">Параметры канала связи</param>
        /// <param name="modem">Модем</param>
        public ConnectionManager(LineParams lineParams, Modem modem)    
        {
            _lineParams = lineParams;
            _modem = modem;

            // Создать таймер на проверку подключения контроллера
            _listenTimeout = _lineParams.ListenTimeout * 60 * 1000;
            // ListenTimeout is in minutes: a value of 5 gives 5 * 60 * 1000 = 300000 ms. Zero or
            // less leaves _timerListenSocket null, so the channel is never restarted by timeout
            // and ResetWatchdog does nothing.
            if (_listenTimeout > 0)
            {
                // Due time and period are both the timeout, so without resets the timer fires
                // again every 300000 ms in that example.
                _timerListenSocket = new Timer(OnTimerListenSocket, null, _listenTimeout, _listenTimeout);
            }

            // One ClientProcess is created per manager and reused for every accepted connection.
            _clientProcess = new ClientProcess(_lineParams, this, _modem);
        }

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        public void Dispose()
        {
            // The timer is disposed under the same lock ResetWatchdog uses, and before Close, so
            // it cannot start a Close/Open restart while teardown runs.
            lock (this)
            {
                if (_timerListenSocket != null)
                {
                    _timerListenSocket.Dispose();
                    _timerListenSocket = null;
                }
            }
            Close();
            // Disposed after Close, since Close itself calls into the client process.
            _clientProcess.Dispose();
        }

        /// <summary>
        /// Параметры канала связи
        /// </summary>
        public LineParams LineParams
        {
            get { return _lineParams; }
        }

        /// <summary>
        /// Открыть канал связи
        /// </summary>
        public bool Open()
        {
            // Returns false when the listener cannot be created or bound, for example when the
            // port is already in use; the reason only goes to the diagnostics log.
            return StartListen();
        }

        /// <summary>
        /// Закрыть канал связи
        /// </summary>
        public void Close()
        {
            // The relay thread and its data socket are stopped before the listener, so an active
            // controller connection is dropped as well.
            _clientProcess.Close();

            CloseListenSocket();
        }

        /// <summary>
        /// Продлить работу
        /// </summary>
        public void ResetWatchdog()
        {
            // Called from the ClientProcess thread every minute; the lock keeps Change from
            // running on a timer that Dispose is tearing down.
            lock (this)
            {
                if (_timerListenSocket != null)
                {
                    // Change restarts the countdown from the full timeout.
                    _timerListenSocket.Change(_listenTimeout, _listenTimeout);
                }
            }
        }

        /// <summary>
        /// Контроллер подключен к серверу?
        /// </summary>
        private bool IsConnected()
        {
            return _clientProcess.IsConnected();
        }

        /// <summary>
        /// Ожидать подключения контроллера
        /// </summary>
        private bool StartListen()
        {
            try
            {
                BelrilixDiagnose.WriteLine(string.Format("ConnectionManager.StartListen, TcpPort={0}", _lineParams.TcpPort));

                // IPAddress.Any binds the port on every local IPv4 interface.
                IPAddress ipAddress = IPAddress.Any;
                IPEndPoint localEndpoint = new IPEndPoint(ipAddress, _lineParams.TcpPort);

                _listnerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _listnerSocket.Bind(localEndpoint);
                // Up to 10 pending connections are queued by the OS while no accept is
                // outstanding.
                _listnerSocket.Listen(10);

                // The listener itself is passed as the async state, so AcceptCallback can tell
                // which listener a completion belongs to.
                _listnerSocket.BeginAccept(new AsyncCallback(AcceptCallback), _listnerSocket);

                BelrilixDiagnose.WriteLine("ConnectionManager.StartListen - OK");

                return true;
            }
            catch (Exception e)
            {
                BelrilixDiagnose.WriteException("ConnectionManager.StartListen", e);
                return false;
            }
        }

        /// <summary>
        /// Закрыть SOCKET для ожидания подключения контроллера
        /// </summary>
        private void CloseListenSocket()
        {
            try
            {
                BelrilixDiagnose.WriteLine(string.Format("ConnectionManager.CloseListenSocket, TcpPort={0}", _lineParams.TcpPort));

                // The field is cleared before Close, so the accept completion caused by closing
                // sees a different _listnerSocket and AcceptCallback returns without touching it.
                if (_listnerSocket != null)
                {
                    Socket socket = _listnerSocket;
                    _listnerSocket = null;

                    socket.Close();
                }

                BelrilixDiagnose.WriteLine("ConnectionManager.CloseListenSocket - OK");
            }
            catch (Exception exc)
            {
                BelrilixDiagnose.WriteException("ConnectionManager.CloseListenSocket", exc);
            }
        }

        /// <summary>
        /// Подключен контроллер
        /// </summary>
        private void AcceptCallback(IAsyncResult asyncResult)
        {
            // A completion from a listener that has been closed or replaced is ignored, so only
            // the current listener re-arms accepting.
            if (_listnerSocket != asyncResult.AsyncState)
            {
                return;
            }

            Socket listnerSocket = null;
            Socket dataSocket = null;
            try
            {
                BelrilixDiagnose.WriteLine(string.Format("ConnectionManager.AcceptCallback, TcpPort={0}", _lineParams.TcpPort));
                Common.LogMessage(string.Format("Socket connected - OK, TcpPort={0}", _lineParams.TcpPort));

                listnerSocket = (Socket)asyncResult.AsyncState;
                dataSocket = listnerSocket.EndAccept(asyncResult);

                // Checks the data socket already held by ClientProcess; only one controller per
                // port is served at a time.
                bool connected = this.IsConnected();

                string localEndpoint = string.Format("ServerPoint={0}, ClientPoint={1}", listnerSocket.LocalEndPoint, dataSocket.RemoteEndPoint);

                BelrilixDiagnose.WriteLine(string.Format("ConnectionManager.AcceptCallback, Socket connected, {0}, Available={1}, IsConnected={2}", localEndpoint, dataSocket.Available, connected));

                if (connected)
                {
                    // The newcomer is shut down in both directions and closed; the existing
                    // connection is left intact.
                    dataSocket.Shutdown(SocketShutdown.Both);
                    dataSocket.Close();

                    BelrilixDiagnose.WriteWarning(string.Format("ConnectionManager.AcceptCallback, Close socket, Already connected, {0}", localEndpoint));
                    Common.LogWarning(string.Format("Close socket, Already connected, TcpPort={0}", _lineParams.TcpPort));
                    // Accepting is re-armed on this path too, because each BeginAccept yields one
                    // connection.
                    listnerSocket.BeginAccept(new AsyncCallback(AcceptCallback), listnerSocket);
                    return;
                }

                // StartProcess stops any previous relay thread first, then runs this socket on a
                // new background thread.
                _clientProcess.StartProcess(dataSocket);

                listnerSocket.BeginAccept(new AsyncCallback(AcceptCallback), listnerSocket);

                BelrilixDiagnose.WriteLine("ConnectionManager.AcceptCallback - OK");
            }
            catch (Exception e)
            {
                // Any failure here, including EndAccept throwing, leads to a full rebuild: the
                // listener is closed and a new one bound to the same port.
                BelrilixDiagnose.WriteException("ConnectionManager.AcceptCallback", e);
                BelrilixDiagnose.WriteWarning("ConnectionManager.AcceptCallback, Reconnect");

                CloseListenSocket();

                StartListen();
            }
        }

        /// <summary>
        /// Таймер на проверку подключения контроллера
        /// </summary>
        private void OnTimerListenSocket(object state)
        {
            // Runs on a timer thread once the listen timeout passes without a watchdog reset, and
            // restarts the whole channel.
            BelrilixDiagnose.WriteWarning(string.Format("ConnectionManager.OnTimerListenSocket, Timeout listen socket, Timeout={0}", _listenTimeout));

            // Close drops the current controller connection and the listener, then Open binds a
            // new listener; if binding fails, the still-running timer tries again on its next
            // period.
            Close();
            Open();
        }
    }
}
