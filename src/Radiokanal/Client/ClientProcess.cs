/*
 * Relays bytes between one accepted TCP connection from a controller and the modem link for one
 * line. StartProcess hands the socket to a background thread, which opens the modem link with
 * OnReceiveData as its callback, forwards each socket read to the modem and writes packets queued
 * by that callback back to the socket. While running it calls ConnectionManager.ResetWatchdog
 * every minute, and it ends after ten minutes without incoming data or when the socket drops.
 * _receiveData is shared between the callback and the worker thread under a lock, and IsAlive is
 * the stop flag exchanged between StopProcess and the thread.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

using Quarerio.Public;
using Quarerio.Protocols;
using Quarerio.Common.Shared;

using Quarerio.Energy.TkClient;

namespace Radiokanal.Client
{
    public class ClientProcess : IDisposable
    {
        /// <summary>
        /// Период сброса WatchDog, мс
        /// </summary>
        private const int _periodResetWatchdog = 60000;

        /// <summary>
        /// Таймаут получения данных, мс
        /// </summary>
        private const int _dataTimeout = 600000;

        /// <summary>
        /// Менеджер соединений
        /// </summary>
        private ConnectionManager _connectionManager;

        /// <summary>
        /// Модем
        /// </summary>
        private Modem _modem;

        /// <summary>
        /// Параметры канала связи
        /// </summary>
        private LineParams _lineParams = new LineParams();

        /// <summary>
        /// Поток управления процессом
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// Socket адаптера
        /// </summary>
        private BaseSocket _dataSocket = new BaseSocket();

        /// <summary>
        /// Состояние потока управления процессом
        /// </summary>
        private bool _isAlive;

        /// <summary>
        /// Приемочный буфер данных канала связи
        /// </summary>
        private List<byte[]> _receiveData = new List<byte[]>();

        /// <summary>
        /// Конструктор - создать экземпляр
        /// </summary>
        /// <param name="lineParams">Параметры канала связи</param>
        /// <param name="connectionManager">Менеджер соединений</param>
        /// <param name="modem">Модем</param>
        public ClientProcess(LineParams lineParams, ConnectionManager connectionManager, Modem modem)
        {
            _lineParams = lineParams;
            _connectionManager = connectionManager;
            _modem = modem;
        }

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        public void Dispose()
        {
            // Close runs first so the worker thread is stopped before the socket wrapper is
            // disposed under it.
            Close();
            _dataSocket.Dispose();
        }

        /// <summary>
        /// Закрыть канал связи
        /// </summary>
        public void Close()
        {
            // Stopping the thread first lets its finally block disconnect the socket and reset the
            // modem link; the extra Disconnect still closes the socket when no thread was running.
            StopProcess();
            _dataSocket.Disconnect(true);
        }

        /// <summary>
        /// Контроллер подключен к серверу?
        /// </summary>
        public bool IsConnected()
        {
            // ConnectionManager uses this to refuse a second controller while a socket is still
            // connected, so the answer depends on the socket, not on whether the worker thread is
            // alive.
            return _dataSocket.CheckSocket(TypeCheckSocket.Connected, false);
        }

        /// <summary>
        /// Запустить обработку канала связи
        /// </summary>
        /// <param name="dataSocket">socket дата канала</param>
        public void StartProcess(Socket dataSocket)
        {
            // Закрыть предыдущее подключение
            this.StopProcess();

            // The same BaseSocket wrapper is reused for every connection; only the underlying
            // socket is replaced, after the previous thread has been stopped.
            _dataSocket.DataSocket = dataSocket;

            _thread = new Thread(new ThreadStart(ThreadProcess));
            // Признак - использовать поток "служба", при закрытии процесса, он будет закрыт автоматически
            _thread.IsBackground = true;    
            _thread.Start();
        }

        /// <summary>
        /// Поток обработки данных канала связи
        /// </summary>
        private void ThreadProcess()
        {
            BelrilixDiagnose.WriteLine("ClientProcess.ThreadProcess");

            // Set by the thread itself, so StopProcess only waits on a thread that has reached
            // this point.
            IsAlive = true;

            try
            {
                try
                {
                    // One stopwatch paces the watchdog reset, the other measures the time since
                    // the last incoming bytes.
                    Stopwatch stopwatchWatchdog = Stopwatch.StartNew();
                    Stopwatch stopwatchDataTOut = Stopwatch.StartNew();

                    // From here on the modem may deliver replies through OnReceiveData, so the
                    // queue can fill before the first socket read.
                    _modem.SetLink(_lineParams, OnReceiveData);

                    while (this.IsAlive)
                    {
                        // The 1 ms sleep keeps the polling loop from spinning while the socket and
                        // the queue are idle.
                        Thread.Sleep(1);

                        // ----------------------------------------------------------
                        // Продлить работу службы над текущим подключением
                        // ----------------------------------------------------------
                        if (stopwatchWatchdog.ElapsedMilliseconds >= _periodResetWatchdog)
                        {
                            // Every 60000 ms this restarts the ConnectionManager listen timer, so
                            // an open connection is not torn down by the listen timeout even when
                            // little data flows.
                            _connectionManager.ResetWatchdog();
                            stopwatchWatchdog.Restart();
                        }

                        // ----------------------------------------------------------
                        // Проверка таймаута получения данных
                        // ----------------------------------------------------------
                        if (stopwatchDataTOut.ElapsedMilliseconds >= _dataTimeout)
                        {
                            // With _dataTimeout at 600000 ms, a controller silent for ten minutes
                            // has its connection dropped even if the socket is still up.
                            BelrilixDiagnose.WriteLine(string.Format("ClientProcess.ThreadProcess, Wait data timeout, Timeout={0}", _dataTimeout));
                            break;
                        }

                        // ----------------------------------------------------------
                        // Принять данные от контроллера в модем
                        // ----------------------------------------------------------
                        if (!_dataSocket.CheckSocket(TypeCheckSocket.Connected, false))
                        {
                            BelrilixDiagnose.WriteLine(string.Format("ClientProcess.ThreadProcess, Socket not connected"));
                            break;
                        }

                        // A null or empty result means nothing arrived on this pass; only
                        // non-empty reads reset the data timeout.
                        byte[] data = _dataSocket.Read(10, false);

                        if ((data != null) && (data.Length > 0))
                        {
                            Common.LogMessage(string.Format("[Port:{0}] [IN]: {1}", _lineParams.TcpPort, BelrilixDiagnose.DataToStr(data)));
                            stopwatchDataTOut.Restart();
                            // Each chunk read from the socket is passed to the modem as is;
                            // replies come back through OnReceiveData rather than as a return
                            // value.
                            _modem.Send(_lineParams, data, OnReceiveData);
                        }

                        // ----------------------------------------------------------
                        // Отправить пакеты от модема на контроллер
                        // ----------------------------------------------------------
                        if (GetReceiveData(out data))
                        {
                            // Only one queued packet is written per pass, so a burst from the
                            // modem drains over several iterations in arrival order.
                            _dataSocket.Write(data);
                            Common.LogMessage(string.Format("[Port:{0}] [OUT]: {1}", _lineParams.TcpPort, BelrilixDiagnose.DataToStr(data)));
                        }
                    }

                    BelrilixDiagnose.WriteLine(string.Format("ClientProcess.ThreadProcess - OK"));
                }
                catch (Exception exc)
                {
                    // Any exception ends the loop the same way as a timeout; it is logged and not
                    // rethrown, since nothing above a thread entry point could catch it.
                    BelrilixDiagnose.WriteException("ClientProcess.ThreadProcess", exc);
                }
            }
            finally
            {
                // Cleanup runs on every exit path: dropping the socket makes IsConnected false so
                // a new controller can be accepted, and the modem link for this line is released.
                _dataSocket.Disconnect(true);
                _modem.ResetLink(_lineParams);
                // Cleared last so StopProcess, seeing false, skips waiting on a thread that has
                // already finished.
                this.IsAlive = false;
            }
        }

        /// <summary>
        /// Получить данные из приемочного буфера
        /// </summary>
        /// <param name="data">Тело пакета</param>
        private bool GetReceiveData(out byte[] data)
        {
            bool result;

            // The same list object is the lock taken by OnReceiveData, so enqueue and dequeue
            // never interleave.
            lock (_receiveData)
            {
                data = null;

                if (_receiveData.Count == 0)
                {
                    return false;
                }

                // Taking index 0 makes the list a FIFO: packets are forwarded in the order the
                // modem delivered them.
                data = _receiveData[0];
                _receiveData.RemoveAt(0);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Принять данные от модема
        /// </summary>
        /// <param name="data">Данные</param>
        private void OnReceiveData(byte[] data)
        {
            try
            {
                // Called by the modem, not by the worker loop; failures are logged and swallowed
                // so an error here never propagates into the modem code.
                BelrilixDiagnose.WriteLine(string.Format("ClientProcess.OnReceiveData, Data=({0})", BelrilixDiagnose.DataToStr(data)));

                // Packets are only queued here; the worker thread writes them to the socket.
                lock (_receiveData)
                {
                    _receiveData.Add(data);
                }

                BelrilixDiagnose.WriteLine("ClientProcess.OnReceiveData - OK");
            }
            catch (Exception exc)
            {
                BelrilixDiagnose.WriteException("ClientProcess.OnReceiveData", exc);
            }
        }

        /// <summary>
        /// Остановить поток обработки данных канала связи
        /// </summary>
        private void StopProcess()
        {
            // When the thread has already stopped on its own, IsAlive is false and the reference
            // is simply dropped.
            if (_thread != null)
            {
                if (this.IsAlive)
                {
                    this.IsAlive = false;
                    // Clearing IsAlive makes the loop exit on its next check; the thread gets 1000
                    // ms to finish its cleanup before it is aborted and waited on for another 1000
                    // ms.
                    if (!_thread.Join(1000))
                    {
                        _thread.Abort();
                        _thread.Join(1000);
                    }
                }
            }

            _thread = null;
        }

        /// <summary>
        /// Состояние обработки канала связи
        /// </summary>
        private bool IsAlive
        {
            // Both accessors lock this instance because the flag is shared between the worker
            // thread and callers of StartProcess, Close and Dispose.
            get
            {
                bool value;
                lock (this)
                {
                    value = _isAlive;
                }
                return value;
            }

            set
            {
                lock (this)
                {
                    _isAlive = value;
                }
            }
        }
    }
}
