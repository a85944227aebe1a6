/*
 * Runs the radio modem link on one background worker that drains a shared queue of outgoing
 * commands. SetLink, Send and ResetLink encode their payload through ClientCommand into numbered
 * packets, append them to _sendData, and merge queued items for the same line into frames capped
 * at MaxCommandSize. The worker takes one item at a time and sends it framed with a trailing
 * marker. It then reads replies until the station's marker, the answer timeout or a stop signal,
 * and treats the exchange as done only when every packet number the item carried is acknowledged,
 * trying up to three times. Received commands are acknowledged by quittances put back on the
 * queue, and fully assembled payloads go to the item's OnReceive handler. Lines registered by
 * SetLink are polled again after each successful exchange until ResetLink removes them; items
 * queued before Open wait until Open starts the worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Routines;
using Quarerio.TK_16L.RK;
using Radiokanal.Protocol;

namespace Radiokanal.Client
{
    /// <summary>
    /// Класс управления модемом
    /// </summary>
    public class Modem : IDisposable
    {
        /// <summary>
        /// Replaced on every Open that gets past the already-open check, whether or not the
        /// connection then succeeds; SendData, ReceiveData and Close use it.
        /// </summary>
        private RK_Modem_Support _radioModem                    = null;
        private ModemParams _modemParams                        = new ModemParams();
        /// <summary>
        /// Read and written only under lock(this), in Open, Close and IsOpen.
        /// </summary>
        private bool _isOpen                                    = false;
        private Thread _thread                                  = null;
        /// <summary>
        /// Run flag of the worker: ThreadProcess loops while it is true and clears it on any exit.
        /// </summary>
        private bool _isAlive                                   = false;
        private object _isAliveLock                             = new object();
        /// <summary>
        /// Builds the frames sent to a station and parses the ones received; only the worker thread
        /// uses it.
        /// </summary>
        private RK_Frame_Center  _radioMessage                  = new RK_Frame_Center();
        /// <summary>
        /// Next packet number to hand out; a byte, so it wraps from 255 to 0, and it only changes
        /// inside Send under the _sendData lock.
        /// </summary>
        private byte _numberPacket                              = 0;
        /// <summary>
        /// Queue of items waiting for the worker. Every access locks this list: callers append,
        /// quittances are inserted at index 0, MergeData rewrites it, and GetCommand removes from
        /// the front.
        /// </summary>
        private List<ModemProcessData> _sendData                = new List<ModemProcessData>();
        /// <summary>
        /// Five bytes placed at the start of every outgoing buffer, ahead of the frames.
        /// </summary>
        private byte[] _rsSwitchPacket                          = new byte[5];
        /// <summary>
        /// Reusable buffers for one exchange; only SendData and ReceiveData touch them, both on the
        /// worker thread, so they take no lock.
        /// </summary>
        private ByteString _outBuffer                           = new ByteString();
        private ByteString _inBuffer                            = new ByteString();
        /// <summary>
        /// Payload being assembled from decoded commands; it survives between ParseReceive calls,
        /// so a message spread over several replies builds up until a command reports it complete,
        /// and it is dropped on ClearBuffers or a decode failure.
        /// </summary>
        private byte[] _inData                                  = null;
        private ByteString _pathToTK                            = new ByteString();
        private ByteString _command                             = new ByteString();
        /// <summary>
        /// Size limit handed to CommandSendData when splitting payloads; Init lowers it below
        /// MaxCommandSize.
        /// </summary>
        private int _maxCommandSize                             = 200;
        private ClientCommand _clientCommand                    = new ClientCommand();
        /// <summary>
        /// Measures the answer window of each ReceiveData call.
        /// </summary>
        private Stopwatch _answerTimeout                        = new Stopwatch();
        /// <summary>
        /// Packet numbers gathered by MergeData from the items it combines.
        /// </summary>
        private List<byte> _mergePackets                        = new List<byte>();
        /// <summary>
        /// Packet numbers of the current item not yet acknowledged, refilled on each ParseReceive
        /// call.
        /// </summary>
        private List<byte> _parsePackets                        = new List<byte>();
        /// <summary>
        /// Lines to poll repeatedly; AddKeepAlive keeps its entries distinct under IsEqual, and
        /// every access locks the list.
        /// </summary>
        private List<LineParams> _keepAliveLines                = new List<LineParams>();

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="modemParams">Параметры модема</param>
        public Modem(ModemParams modemParams)
        {
            _modemParams = modemParams;

            // Init reads _modemParams, so it must follow the assignment above.
            Init();
        }

        /// <summary>
        /// Уничтожение объекта
        /// </summary>
        public void Dispose()
        {
            // Close on a modem that is not open only logs and returns, so Dispose may be called
            // more than once.
            Close();
        }

        /// <summary>
        /// Параметры модема
        /// </summary>
        public ModemParams ModemParams
        {
            get
            {
                return _modemParams;
            }
        }

        /// <summary>
        /// Установить связь с модемом
        /// </summary>
        public bool Open(bool thowExcept)
        {
            // Close takes the same lock, so it cannot run while Open starts the worker. IsAlive
            // does not, so the worker runs without waiting for Open to return.
            lock (this)
            {
                try
                {
                    BelrilixDiagnose.WriteLine(string.Format("Modem.Open, {0}", Common.ModemParamsToStr(_modemParams)));

                    // A second Open while connected keeps the running worker and connection and
                    // reports success.
                    if (_isOpen)
                    {
                        BelrilixDiagnose.WriteLine("Modem.Open, Already connected");
                        return true;
                    }

                    // A connection object is created on every attempt, replacing the one from any
                    // earlier failed Open.
                    _radioModem = new RK_Modem_Support(_modemParams.PortName, (int)_modemParams.BaudRate, _modemParams.IpAddress, _modemParams.TcpPort, _modemParams.ModemType, _modemParams.NetNumber, 0);

                    string message = string.Empty;
                    if (!_radioModem.Create_Modem_Connection(out message))
                    {
                        BelrilixDiagnose.WriteError(string.Format("Modem.Open, Connect - Fail, Message={0}", message));

                        // With thowExcept the failure leaves as an exception, caught by the
                        // handler below and rethrown; otherwise false is returned and no worker is
                        // started.
                        if (thowExcept)
                        {
                            throw new Exception(string.Format("Modem.Open,  Connect - Fail, Message={0}", message));
                        }

                        return false;
                    }

                    // Library trace lines are routed to Log, which forwards them to
                    // BelrilixDiagnose.
                    _radioModem.SetLogHandler(new RK_Modem_Support.LogHandler(Log));

                    // The worker starts before _isOpen is set; if starting it throws, _isOpen
                    // stays false.
                    StartProcess();

                    _isOpen = true;

                    BelrilixDiagnose.WriteLine("Modem.Open - OK");

                    return true;
                }
                catch (Exception ex)
                {
                    if (thowExcept)
                    {
                        throw ex;
                    }

                    BelrilixDiagnose.WriteException("Modem.Open", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Закрыть соединение
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                try
                {
                    BelrilixDiagnose.WriteLine(string.Format("Modem.Close, {0}", Common.ModemParamsToStr(_modemParams)));

                    if (!_isOpen)
                    {
                        BelrilixDiagnose.WriteLine("Modem.Close, Not connected");
                        return;
                    }

                    // The worker is stopped first, so no SendData or ReceiveData is using the
                    // connection while it is being closed.
                    StopProcess();

                    string message = string.Empty;
                    if (!_radioModem.Close_Modem_Connection(out message))
                    {
                        BelrilixDiagnose.WriteError(string.Format("Modem.Close, Close - Fail, Message={0}", message));

                        // When the library reports a failed close, this return skips the reset
                        // below, so _isOpen stays true although the worker has already been
                        // stopped.
                        return;
                    }

                    BelrilixDiagnose.WriteLine("Modem.Close - OK");
                }
                catch (Exception ex)
                {
                    BelrilixDiagnose.WriteException("Modem.Close", ex);
                }

                // Reached after a successful close or after an exception; both leave the modem
                // marked closed.
                _isOpen = false;
            }
        }

        /// <summary>
        /// Признак установленной связи
        /// </summary>
        public bool IsOpen
        {
            get
            {
                lock (this)
                {
                    return _isOpen;
                }
            }
        }

        /// <summary>
        /// Побновить связь
        /// </summary>
        /// <param name="lineParams">Параметры связи</param>
        /// <param name="onReceive">Обработчик приема данных</param>
        public void SetLink(LineParams lineParams, ReceiveDataHandler onReceive)
        {
            BelrilixDiagnose.WriteLine(string.Format("Modem.SetLink, LineParams=({0})", Common.LineParamsToStr(lineParams)));

            // Registering before queueing means the first successful exchange for this line
            // already schedules the next poll.
            AddKeepAlive(lineParams);

            ModemProcessData processData = new ModemProcessData();
            processData.LineParams = lineParams;
            processData.Data = null;
            processData.OnReceive = onReceive;

            // Only the ClearBuffers and CloseSocket flags are encoded, with no payload; onReceive
            // is stored with the item, and SendKeepAlive copies it into every later poll for the
            // line.
            Send(processData, CommandParam.ClearBuffers | CommandParam.CloseSocket);

            BelrilixDiagnose.WriteLine(string.Format("Modem.SetLink - OK"));
        }

        /// <summary>
        /// Отправить данные
        /// </summary>
        /// <param name="lineParams">Параметры связи</param>
        /// <param name="data">Данные</param>
        /// <param name="onReceive">Обработчик приема данных</param>
        public void Send(LineParams lineParams, byte[] data, ReceiveDataHandler onReceive)
        {
            BelrilixDiagnose.WriteLine(string.Format("Modem.Send, LineParams=({0}), Data={1}", Common.LineParamsToStr(lineParams), BelrilixDiagnose.DataToStr(data)));

            ModemProcessData processData = new ModemProcessData();
            processData.LineParams = lineParams;
            processData.Data = data;
            processData.OnReceive = onReceive;

            // Returns as soon as the data is queued; the exchange happens later on the worker, and
            // replies reach onReceive on that thread.
            Send(processData, CommandParam.None);

            BelrilixDiagnose.WriteLine(string.Format("Modem.Send - OK"));
        }

        /// <summary>
        /// Сбросить связь
        /// </summary>
        /// <param name="lineParams">Параметры связи</param>
        public void ResetLink(LineParams lineParams)
        {
            BelrilixDiagnose.WriteLine(string.Format("Modem.ResetLink, LineParams=({0})", Common.LineParamsToStr(lineParams)));

            // Removing first stops the worker from queueing further polls for this line once the
            // current exchange ends.
            RemoveKeepAlive(lineParams);

            ModemProcessData processData = new ModemProcessData();
            processData.LineParams = lineParams;
            processData.Data = null;
            // With no handler, data in the reply is still decoded and acknowledged but delivered
            // to no one.
            processData.OnReceive = null;

            Send(processData, CommandParam.ClearBuffers | CommandParam.CloseSocket);

            BelrilixDiagnose.WriteLine(string.Format("Modem.ResetLink - OK"));
        }

        /// <summary>
        /// Признак установленной связи
        /// </summary>
        /// <param name="lineParams">Параметры связи</param>
        public bool ExistLink(LineParams lineParams)
        {
            // True only for lines set by SetLink and not yet reset.
            return IsKeepAlive(lineParams);
        }

        /// <summary>
        /// Признак наличия установленной связи
        /// </summary>
        public bool ExistLinks()
        {
            return ExistKeepAlive();
        }

        /// <summary>
        /// Обработка соединения
        /// </summary>
        private void ThreadProcess()
        {
            BelrilixDiagnose.WriteLine(string.Format("Modem.ThreadProcess"));

            try
            {
                // Each pass takes at most one queued item; with an empty queue it just sleeps
                // about 1 ms and checks again.
                while (IsAlive)
                {
                    Thread.Sleep(1);

                    ModemProcessData processData = new ModemProcessData();
                    if (GetCommand(out processData))
                    {
                        try
                        {
                            int tryCount = 0;
                            bool sendOk = false;
                            bool commandNotSupported = false;

                            // Up to three send and receive attempts; a failed send skips the
                            // receive and still uses up an attempt.
                            while (tryCount < 3)
                            {
                                tryCount++;

                                if (!SendData(processData))
                                {
                                    Common.LogError(string.Format("[Modem:{0}], Send - Fail", ModemToStr()));
                                }
                                else
                                {
                                    if (!ReceiveData(processData, out commandNotSupported))
                                    {
                                        Common.LogError(string.Format("[Modem:{0}], Receive - Fail", ModemToStr()));
                                    }
                                    else
                                    {
                                        sendOk = true;
                                    }
                                }

                                // commandNotSupported carries ReceiveData's complete flag, set
                                // when ParseReceive rejected the reply; retries then stop while
                                // sendOk stays false.
                                if (sendOk || commandNotSupported)
                                {
                                    break;
                                }
                            }

                            // Polling continues only after a fully acknowledged exchange, so a
                            // line whose item failed all attempts is not polled again until
                            // another item for it succeeds.
                            if (sendOk && IsKeepAlive(processData.LineParams))
                            {
                                SendKeepAlive(processData);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the packet in hand is dropped, as after its third failed
                            // attempt. The worker goes on with the queue, and the modem stays open.
                            BelrilixDiagnose.WriteException("Modem.ThreadProcess", ex);
                        }
                    }
                }

                BelrilixDiagnose.WriteLine(string.Format("Modem.ThreadProcess - OK"));
            }
            catch (Exception ex)
            {
                BelrilixDiagnose.WriteException("Modem.ThreadProcess", ex);
            }
            finally
            {
                // Cleared on every exit, including an exception escaping the loop, so StopProcess
                // and a later StartProcess see the worker as stopped.
                IsAlive = false;
            }
        }

        /// <summary>
        /// Добавить контроль соединения
        /// </summary>
        private void AddKeepAlive(LineParams lineParams)
        {
            // A line already present is ignored, so the list never holds two equal entries and
            // RemoveKeepAlive has only one to drop.
            lock (_keepAliveLines)
            {
                for (int i = 0; i < _keepAliveLines.Count; i++)
                {
                    if (IsEqual(_keepAliveLines[i], lineParams))
                    {
                        return;
                    }
                }

                _keepAliveLines.Add(lineParams);
            }
        }

        /// <summary>
        /// Удалить контроль соединения
        /// </summary>
        private void RemoveKeepAlive(LineParams lineParams)
        {
            lock (_keepAliveLines)
            {
                for (int i = 0; i < _keepAliveLines.Count; i++)
                {
                    if (IsEqual(_keepAliveLines[i], lineParams))
                    {
                        _keepAliveLines.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Есть ли контроль соединения
        /// </summary>
        private bool IsKeepAlive(LineParams lineParams)
        {
            lock (_keepAliveLines)
            {
                for (int i = 0; i < _keepAliveLines.Count; i++)
                {
                    if (IsEqual(_keepAliveLines[i], lineParams))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Есть ли какие-либо контроли соединений
        /// </summary>
        private bool ExistKeepAlive()
        {
            lock (_keepAliveLines)
            {
                return _keepAliveLines.Count > 0;
            }
        }

        /// <summary>
        /// Параметры равны?
        /// </summary>
        private bool IsEqual(LineParams lineParams1, LineParams lineParams2)
        {
            // Lines match only when all six fields match; ProtocolType and Version take part, so
            // the same station under another protocol or version counts as a separate line.
            if (lineParams1.TcpPort != lineParams2.TcpPort)
            {
                return false;
            }

            if (lineParams1.ListenTimeout != lineParams2.ListenTimeout)
            {
                return false;
            }

            if (lineParams1.NumberTK != lineParams2.NumberTK)
            {
                return false;
            }

            if (!Quarerio.Common.Shared.DataUtils.IsEqual(lineParams1.PathToTK, lineParams2.PathToTK))
            {
                return false;
            }

            if (lineParams1.ProtocolType != lineParams2.ProtocolType)
            {
                return false;
            }

            if (lineParams1.Version != lineParams2.Version)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Строка модема
        /// </summary>
        private string ModemToStr()
        {
            // Label for log lines: port name, IP address or ISA, and an empty label for any other
            // type.
            if (_modemParams.ModemType == RK_Modem_Support.eRK_Modem_Type.COM)
            {
                return string.Format("{0}", _modemParams.PortName);
            }
            else if (_modemParams.ModemType == RK_Modem_Support.eRK_Modem_Type.IP)
            {
                return string.Format("IP {0}", _modemParams.IpAddress);
            }
            else if (_modemParams.ModemType == RK_Modem_Support.eRK_Modem_Type.ISA)
            {
                return string.Format("ISA");
            }

            return string.Empty;
        }

        /// <summary>
        /// Отправить данные
        /// </summary>
        /// <param name="processData">Данные обработки</param>
        /// <param name="commandParam">Параметры команды</param>
        private void Send(ModemProcessData processData, CommandParam commandParam)
        {
            // Holding the queue lock across numbering, enqueueing and merging keeps the numbers of
            // one call consecutive and its chunks in order even when several threads call Send.
            lock (_sendData)
            {
                BelrilixDiagnose.WriteLine(string.Format("Modem.Send, ProcessData=({0}), CommandParam={1}", ModemProcessDataToStr(processData), (int)commandParam));

                // CommandSendData is given _numberPacket as the first number, the current queue
                // length as the command count and _maxCommandSize as the size limit, and returns
                // the encoded packets or null.
                List<byte[]> arraysData = _clientCommand.CommandSendData(processData.LineParams.ProtocolType, processData.LineParams.Version, commandParam, _numberPacket, (byte)_sendData.Count, processData.Data, _maxCommandSize);
                if (arraysData != null)
                {
                    for (int i = 0; i < arraysData.Count; i++)
                    {
                        ModemProcessData cacheProcessData = processData;
                        cacheProcessData.Data = arraysData[i];
                        cacheProcessData.SendNumberPackets = new byte[1];
                        // Each chunk expects a quittance for its own number, in byte arithmetic:
                        // with _numberPacket 254 and three chunks the numbers are 254, 255 and 0.
                        cacheProcessData.SendNumberPackets[0] = (byte)(_numberPacket + i);

                        _sendData.Add(cacheProcessData);
                    }

                    // In that example _numberPacket becomes 1 after this line.
                    _numberPacket += (byte)arraysData.Count;
                }

                // Merging runs even when CommandSendData returned null and nothing new was queued.
                MergeData(processData);

                BelrilixDiagnose.WriteLine("Modem.Send - OK");
            }
        }

        /// <summary>
        /// Отправить специальную команду
        /// </summary>
        /// <param name="processData">Данные обработки</param>
        /// <param name="commandParam">Параметры команды</param>
        /// <param name="numberPacket">Номер пакета</param>
        private void SendSpecialCommand(ModemProcessData processData, CommandParam commandParam, byte numberPacket)
        {
            // ParseReceive calls this on the worker to acknowledge a received packet by its
            // number.
            lock (_sendData)
            {
                List<byte[]> arraysData = _clientCommand.CommandSendData(processData.LineParams.ProtocolType, processData.LineParams.Version, commandParam, numberPacket, (byte)_sendData.Count, null, _maxCommandSize);
                if (arraysData != null && arraysData.Count > 0)
                {
                    ModemProcessData insProcessData = processData;
                    insProcessData.Data = arraysData[0];
                    // A null SendNumberPackets adds nothing to the numbers the worker waits for,
                    // so a quittance sent on its own is counted as acknowledged at once.
                    insProcessData.SendNumberPackets = null;

                    // Inserted at the front, but MergeData then moves it, together with every
                    // other queued item for the same line that fits, to wherever its scan stops.
                    _sendData.Insert(0, insProcessData);
                }

                MergeData(processData);
            }
        }

        /// <summary>
        /// Объединить данные атрибуты которых совпадают
        /// </summary>
        private void MergeData(ModemProcessData processData)
        {
            lock (_sendData)
            {
                // With one item or none there is nothing to combine.
                if (_sendData.Count <= 1)
                {
                    return;
                }

                _mergePackets.Clear();
                byte[] arrayData = new byte[0];
                int i = 0;

                // i advances only past items for other lines; a matching item is removed, so the
                // next one slides into index i.
                while (i < _sendData.Count)
                {
                    if (!IsEqual(_sendData[i].LineParams, processData.LineParams))
                    {
                        i++;
                        continue;
                    }

                    // Each matching item's encoded bytes are appended in queue order; the scan
                    // stops at the first one AddArrays refuses, with MaxCommandSize as its limit,
                    // and that item and all after it stay queued.
                    if (!Quarerio.Common.Shared.DataUtils.AddArrays(arrayData, _sendData[i].Data, _modemParams.MaxCommandSize, out arrayData))
                    {
                        break;
                    }

                    // The packet numbers of every merged chunk are kept, so the worker waits for a
                    // quittance for each; quittance items contribute none.
                    if (_sendData[i].SendNumberPackets != null)
                    {
                        _mergePackets.AddRange(_sendData[i].SendNumberPackets);
                    }

                    _sendData.RemoveAt(i);
                }

                ModemProcessData insProcessData = processData;
                insProcessData.Data = arrayData;
                insProcessData.SendNumberPackets = _mergePackets.ToArray();
                // The combined item goes where the scan ended. Example: queue [X1, Y, X2, X3] with
                // X1 and X2 fitting together and X3 refused: X1 is removed (i stays 0), Y is
                // skipped (i becomes 1), X2 is removed, X3 stops the scan, giving [Y, X1+X2, X3].
                // When nothing is refused, the combined item ends up last in the queue.
                _sendData.Insert(i, insProcessData);
            }
        }

        /// <summary>
        /// Отправить данные контроля связи
        /// </summary>
        /// <param name="processData">Данные обработки</param>
        private void SendKeepAlive(ModemProcessData processData)
        {
            lock (_sendData)
            {
                // Сначала отправляем накопившиесся данные
                for (int i = 0; i < _sendData.Count; i++)
                {
                    // A queued item for the same line will itself be the next exchange for it and
                    // schedule the following poll, so no extra poll is added.
                    if (IsEqual(_sendData[i].LineParams, processData.LineParams))
                    {
                        return;
                    }
                }

                ModemProcessData cacheProcessData = processData;
                // A poll with no payload; Send still numbers whatever CommandSendData encodes, so
                // the reply must acknowledge it like any other packet.
                cacheProcessData.Data = null;

                // Send takes the same lock again; Monitor locks are reentrant, so the worker
                // thread already holding it does not block.
                Send(cacheProcessData, CommandParam.None);
            }
        }

        /// <summary>
        /// Запустить процесс
        /// </summary>
        private void StartProcess()
        {
            // Ends any earlier worker so that only one thread drains the queue.
            StopProcess();

            _thread = new Thread(ThreadProcess);
            // A background thread, so a modem left open does not keep the process running.
            _thread.IsBackground = true;
            // Set before the worker starts, so a Close that comes first still finds it to stop.
            IsAlive = true;
            _thread.Start();
        }

        /// <summary>
        /// Остановить процесс
        /// </summary>
        private void StopProcess()
        {
            if (_thread != null)
            {
                if (IsAlive)
                {
                    IsAlive = false;
                    // ReceiveData can wait up to AnswerTimeout per attempt, three attempts per
                    // item (3000 ms each in the Settings defaults), so the worker may not see the
                    // cleared flag within this 1000 ms wait; it is then aborted and given another
                    // second.
                    if (!_thread.Join(1000))
                    {
                        _thread.Abort();
                        _thread.Join(1000);
                    }
                }
            }

            // Dropped even if the aborted thread has not yet ended.
            _thread = null;
        }

        /// <summary>
        /// Признак активности
        /// </summary>
        private bool IsAlive
        {
            // Not lock(this): Close holds that while it waits for the worker to read the flag.
            get
            {
                lock (_isAliveLock)
                {
                    return _isAlive;
                }
            }
            set
            {
                lock (_isAliveLock)
                {
                    _isAlive = value;
                }
            }
        }

        /// <summary>
        /// Отправить данные
        /// </summary>
        /// <param name="processData">Данные обработки</param>
        private bool SendData(ModemProcessData processData)
        {
            BelrilixDiagnose.WriteLine(string.Format("Modem.SendData, {0}", ModemProcessDataToStr(processData)));

            // An empty or null path leaves _pathToTK empty.
            _pathToTK.Clear();
            if (Quarerio.Common.Shared.DataUtils.Length<byte>(processData.LineParams.PathToTK) > 0)
            {
                _pathToTK.Add(processData.LineParams.PathToTK);
            }

            _outBuffer.Clear();
            _outBuffer.Add(_rsSwitchPacket);

            _command.Clear();
            if (processData.Data != null && processData.Data.Length > 0)
            {
                _command.Add(processData.Data);
            }

            ushort crc = 0;
            if (_command.Length > 0)
            {
                // A payload, when present, is framed for the station from NetNumber, NumberTK and
                // the path; crc receives the frame checksum and is not used further here.
                _outBuffer.Add(_radioMessage.GetMessageForTK(_modemParams.NetNumber, processData.LineParams.NumberTK, _pathToTK, _command, ref crc));
            }

            // A marker frame, built with null in place of a command, always follows, so an item
            // with no payload sends the marker alone; ReceiveData in turn stops when the station's
            // marker arrives.
            _outBuffer.Add(_radioMessage.GetMarkerForTK(_modemParams.NetNumber, processData.LineParams.NumberTK, _pathToTK, null));

            string message = string.Empty;
            // After a failed send the connection is recreated once and the same buffer resent
            // once; a second failure or a failed recreate returns false, which ThreadProcess
            // counts as one of its three attempts.
            if (!_radioModem.Send_Data_To_Modem((uint)_modemParams.RsSwitchTime, _outBuffer, out message))
            {
                BelrilixDiagnose.WriteWarning(string.Format("Modem.SendData, Send data - Fail, Message={0}", message));
                if (_radioModem.Recreate_Modem_Connection(out message))
                {
                    BelrilixDiagnose.WriteWarning(string.Format("Modem.SendData, Recreate connection - OK"));
                    if (!_radioModem.Send_Data_To_Modem((uint)_modemParams.RsSwitchTime, _outBuffer, out message))
                    {
                        BelrilixDiagnose.WriteError(string.Format("Modem.SendData, Send data (2) - Fail, Message={0}", message));
                        return false;
                    }
                }
                else
                {
                    BelrilixDiagnose.WriteError(string.Format("Modem.SendData, Recreate connection - Fail, Message={0}", message));
                    return false;
                }
            }

            // Only successful sends reach the exchange log.
            Common.LogMessage(string.Format("[Modem:{0}], [OUT]: {1}", ModemToStr(), BelrilixDiagnose.DataToStr(_outBuffer.ToArray())));

            BelrilixDiagnose.WriteLine(string.Format("Modem.SendData - OK"));

            return true;
        }

        /// <summary>
        /// Принять данные
        /// </summary>
        /// <param name="processData">Данные обработки</param>
        /// <param name="complete">Получение данных завершено</param>
        private bool ReceiveData(ModemProcessData processData, out bool complete)
        {
            BelrilixDiagnose.WriteLine(string.Format("Modem.ReceiveData, {0}", ModemProcessDataToStr(processData)));

            complete = false;
            bool receiveQuittance = false;

            // Items with no packet numbers, such as lone quittances, start out acknowledged, so
            // this method returns true for them whatever arrives.
            if (processData.SendNumberPackets == null || processData.SendNumberPackets.Length == 0)
            {
                receiveQuittance = true;
            }

            _answerTimeout.Restart();
            _inBuffer.Clear();

            bool stopReceive = false;
            // _inBuffer was just cleared, so this starts at 0.
            uint lastReceivelength = _inBuffer.Length;
            string receiveStr = string.Empty;

            // With AnswerTimeout at 3000 the modem is polled about every millisecond for up to 3
            // s, ending sooner on a stop signal or the station's marker.
            while (_answerTimeout.ElapsedMilliseconds < _modemParams.AnswerTimeout)
            {
                Thread.Sleep(1);

                // _inBuffer is passed by ref and is not cleared inside the loop; its length is
                // compared below so the log text is rebuilt only when it changed.
                bool receive = _radioModem.Read_Data_From_Modem_Server(ref _inBuffer, out stopReceive);
                if (stopReceive)
                {
                    BelrilixDiagnose.WriteError(string.Format("Modem.ReceiveData, Stop receive, {0}", ModemProcessDataToStr(processData)));
                    break;
                }

                if (receive)
                {
                    if (lastReceivelength != _inBuffer.Length)
                    {
                        receiveStr = ByteStringToStr(_inBuffer);
                        lastReceivelength = _inBuffer.Length;
                    }

                    byte numberTK;
                    ByteString pathToTK;
                    ByteString inData;

                    bool markerRecived;
                    int leaveLine;
                    bool controlCodeRecive;
                    bool crcError;

                    // The expected NumberTK is passed as the last argument; a true result gives
                    // the sender's number, path, payload and marker, control code and CRC flags of
                    // a frame.
                    if (_radioMessage.GetMessageFromTK(_modemParams.NetNumber, _inBuffer, out numberTK, out pathToTK, out inData, out markerRecived, out leaveLine, out controlCodeRecive, out crcError, processData.LineParams.NumberTK))
                    {
                        Common.LogMessage(string.Format("[Modem:{0}], [IN]: {1}", ModemToStr(), receiveStr));

                        if (inData != null && inData.Length > 0)
                        {
                            byte[] data = inData.ToArray();
                            BelrilixDiagnose.WriteLine(string.Format("Modem.ReceiveData, Receive data, NumberTK={0}, PathToTK=({1}), InData=({2}), MarkerRecived={3}, Leave={4}, ControlCodeRecive={5}, CrcError={6}", numberTK, ByteStringToStr(pathToTK), BelrilixDiagnose.DataToStr(data), markerRecived, leaveLine, controlCodeRecive, crcError));

                            // After a reply has been rejected, further data in the same window is
                            // only logged.
                            if (!complete)
                            {
                                bool receiveSpecialCommand = false;

                                // A reply from another station or over another path is logged and
                                // ignored, and waiting goes on.
                                if (processData.LineParams.NumberTK != numberTK || !IsEqual(pathToTK, processData.LineParams.PathToTK))
                                {
                                    BelrilixDiagnose.WriteError(string.Format("Modem.ReceiveData, Encorrect receive params, SendNumberTK={0}, ReceiveNumberTK={1}, SendPathToTK=({2}), ReceivePathToTK=({3})", processData.LineParams.NumberTK, numberTK, BelrilixDiagnose.DataToStr(processData.LineParams.PathToTK), ByteStringToStr(pathToTK)));
                                }
                                else
                                {
                                    if (!ParseReceive(processData, data, out receiveSpecialCommand))
                                    {
                                        // ParseReceive rejected the reply; complete makes
                                        // ThreadProcess stop retrying this item.
                                        complete = true;
                                    }
                                    else if (receiveSpecialCommand)
                                    {
                                        // ParseReceive found every packet number of the item
                                        // acknowledged within this one data block.
                                        receiveQuittance = true;
                                    }
                                }
                            }
                        }

                        // The marker ends the wait even when quittances are still missing; the
                        // result is then false and ThreadProcess tries again.
                        if (markerRecived)
                        {
                            BelrilixDiagnose.WriteLine(string.Format("Modem.ReceiveData, Marker received"));
                            break;
                        }
                    }
                }
            }

            if (receiveQuittance)
            {
                BelrilixDiagnose.WriteLine(string.Format("Modem.ReceiveData - OK, Complete={0}", complete));
            }
            else
            {
                BelrilixDiagnose.WriteError(string.Format("Modem.ReceiveData - Fail, Packet not quittanced, Complete={0}", complete));
            }

            // true means the item was acknowledged, not that any data arrived.
            return receiveQuittance;
        }

        /// <summary>
        /// Обработать принятые данные
        /// </summary>
        private bool ParseReceive(ModemProcessData processData, byte[] data, out bool receiveQuittance)
        {
            BelrilixDiagnose.WriteLine(string.Format("Modem.ParseReceive, DataParams=({0}), Data=({1})", ModemProcessDataToStr(processData), BelrilixDiagnose.DataToStr(data)));

            receiveQuittance = false;

            // Refilled on every call, so all of the item's quittances must come in one data block;
            // acknowledgements spread over two replies are not combined.
            _parsePackets.Clear();
            if (processData.SendNumberPackets != null)
            {
                _parsePackets.AddRange(processData.SendNumberPackets);
            }

            // A block may hold several commands; each pass consumes one of commandLength bytes.
            while (data != null && data.Length > 0)
            {
                ProtocolType protocolType;
                byte version;
                CommandParam commandParam;
                byte numberPacket;
                byte countCommands;

                bool completeReceive;
                int commandLength;

                // The protocol check and flag handling below use the outputs of this first decode;
                // if it returns false they are skipped and the second decode alone decides.
                if (_clientCommand.DecodeSendData(data, true, out protocolType, out version, out commandParam, out numberPacket, out countCommands, ref _inData, out completeReceive, out commandLength))
                {
                    if (protocolType != processData.LineParams.ProtocolType || version != processData.LineParams.Version)
                    {
                        BelrilixDiagnose.WriteError(string.Format("Modem.ParseReceive - Fail, Encorrect receive params, RxProtocolType={0}, TxProtocolType={1}, RxVersion={2}, TxVersion={3}", protocolType, processData.LineParams.ProtocolType, version, processData.LineParams.Version));
                        // A mismatch abandons the rest of the block, so no quittances are queued
                        // for its remaining commands.
                        return false;
                    }

                    if ((commandParam & CommandParam.ClearBuffers) == CommandParam.ClearBuffers)
                    {
                        // A ClearBuffers flag from the far side drops any partly assembled
                        // payload.
                        _inData = null;
                        BelrilixDiagnose.WriteLine(string.Format("Modem.ParseReceive, Clear buffer"));
                    }

                    if ((commandParam & CommandParam.SocketError) == CommandParam.SocketError)
                    {
                        BelrilixDiagnose.WriteWarning(string.Format("Modem.ParseReceive, Socket error"));
                    }

                    if ((commandParam & CommandParam.Quittance) == CommandParam.Quittance)
                    {
                        // Removing a number that is not pending has no effect, so repeated or
                        // stray quittances change nothing.
                        _parsePackets.Remove(numberPacket);

                        BelrilixDiagnose.WriteLine(string.Format("Modem.ParseReceive, Quittance received, NumberPaket={0}", numberPacket));
                    }
                    else
                    {
                        // Every other command is acknowledged with its own packet number through
                        // the queue; the quittance goes out on a later exchange.
                        SendSpecialCommand(processData, CommandParam.Quittance, numberPacket);

                        BelrilixDiagnose.WriteLine(string.Format("Modem.ParseReceive, Send quittance, NumberPaket={0}", numberPacket));
                    }
                }

                if (!_clientCommand.DecodeSendData(data, false, out protocolType, out version, out commandParam, out numberPacket, out countCommands, ref _inData, out completeReceive, out commandLength))
                {
                    // On a decode failure the partial payload is discarded and a ClearBuffers
                    // command with no data is queued for the same line.
                    _inData = null;

                    ModemProcessData cacheProcessData = processData;
                    cacheProcessData.Data = null;

                    Send(cacheProcessData, CommandParam.ClearBuffers);

                    BelrilixDiagnose.WriteError(string.Format("Modem.ParseReceive - Fail,  Error parse command, Data=({0})", BelrilixDiagnose.DataToStr(data)));

                    return false;
                }

                BelrilixDiagnose.WriteLine(string.Format("Modem.ParseReceive, Receive packet, ProtocolType={0}, Version={1}, CommandParam={2}, NumberPacket={3}, CountBufferPackets={4}, Data=({5}), CompleteReceive={6}, CommandLength={7}", protocolType, version, (int)commandParam, numberPacket, countCommands, BelrilixDiagnose.DataToStr(_inData), completeReceive, commandLength));

                // Example: a 30-byte block whose first command is 12 bytes leaves its last 18
                // bytes for the next pass.
                data = Quarerio.Common.Shared.DataUtils.GetData(data, commandLength, data.Length - commandLength);

                // The handler runs on the worker thread before the exchange ends, so a slow
                // handler holds up the whole queue.
                if (completeReceive)
                {
                    if (_inData != null && _inData.Length > 0)
                    {
                        if (processData.OnReceive != null)
                        {
                            processData.OnReceive.Invoke(_inData);
                        }
                    }

                    // Reset even when nothing was delivered, so the next message starts empty.
                    _inData = null;
                }
            }

            // For an item with no expected numbers the list starts empty, so this is true for any
            // reply to it.
            if (_parsePackets.Count == 0)
            {
                receiveQuittance = true;
            }

            BelrilixDiagnose.WriteLine(string.Format("Modem.ParseReceive - OK, ReceiveQuittance={0}", receiveQuittance));

            // true means the block was processed; whether it was acknowledged is reported through
            // receiveQuittance.
            return true;
        }

        /// <summary>
        /// Перевод ByteString в строку
        /// </summary>
        private string ByteStringToStr(ByteString byteString)
        {
            if (byteString == null)
            {
                return string.Empty;
            }

            return BelrilixDiagnose.DataToStr(byteString.ToArray());
        }

        /// <summary>
        /// Массивы равны?
        /// </summary>
        private bool IsEqual(ByteString array1, byte[] array2)
        {
            // A null array counts as empty, so a null path and a zero-length path compare equal.
            int nLen1 = 0;
            if (array1 != null)
            {
                nLen1 = (int)array1.Length;
            }

            int nLen2 = 0;
            if (array2 != null)
            {
                nLen2 = array2.Length;
            }

            if (nLen1 != nLen2)
            {
                return false;
            }

            for (int i = 0; i < nLen1; i++)
            {
                if (array1[i] != array2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Взять команду для обработки
        /// </summary>
        private bool GetCommand(out ModemProcessData processData)
        {
            lock (_sendData)
            {
                // Set even on an empty queue because the out parameter must be assigned; callers
                // must check the result first.
                processData = new ModemProcessData();

                if (_sendData.Count == 0)
                {
                    return false;
                }

                processData = _sendData[0];
                _sendData.RemoveAt(0);

                return true;
            }
        }

        /// <summary>
        /// Представление данных обработки в виде строки
        /// </summary>
        private string ModemProcessDataToStr(ModemProcessData processData)
        {
            return string.Format("LineParams=({0}), Data=({1}) SendNumberPackets=({2})", Common.LineParamsToStr(processData.LineParams), BelrilixDiagnose.DataToStr(processData.Data), BelrilixDiagnose.DataToStr(processData.SendNumberPackets));
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        private void Init()
        {
            // Starts from MaxCommandSize and shrinks by the length of one encoded bare quittance;
            // for example, if that quittance encodes to 10 bytes and MaxCommandSize is 200,
            // payloads are split with a limit of 190.
            _maxCommandSize = _modemParams.MaxCommandSize;

            List<byte[]> arraysData = _clientCommand.CommandSendData(ProtocolType.TK16L, 0, CommandParam.Quittance, 0, 0, null, _maxCommandSize);
            if (arraysData != null && arraysData.Count > 0)
            {
                // If the quittance is not shorter than the limit, the limit stays unchanged.
                if (_maxCommandSize > arraysData[0].Length)
                {
                    _maxCommandSize -= arraysData[0].Length;
                }
            }
        }

        /// <summary>
        /// Вывод трассировки
        /// </summary>
        private void Log(string message)
        {
            BelrilixDiagnose.WriteLine(message);
        }
    }
}
