/*
 * Runs a request/response client over an ITransfer link: each public command is encoded by the
 * protocol object, sent, and the client waits until the server returns a packet of the matching
 * command type. Every operation holds one lock, so only one exchange runs at a time. Packets of
 * other types that arrive meanwhile are queued, and ReadAsyncCommand later takes them off the
 * queue one per call. Asynchronous packets are handed to event handlers on thread-pool threads,
 * except ReadAsync data, which goes straight to the registered ChannelTransfer objects. Connect
 * must succeed before any command, and it already queries the channel type.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using Quarerio.Common.Shared;
using Quarerio.Public;

namespace ChannelCommon
{
    /// <summary>
    /// All public commands share one pattern: build the bytes, call SendCommand with the expected
    /// reply type, then decode. A reply that cannot be decoded throws, while the server's own error
    /// code goes back to the caller through the out parameter.
    /// </summary>
    public class ChannelClient : IDisposable
    {
        /// <summary>
        /// Number of times a command is sent before SendCommand throws a timeout: three sends in
        /// total.
        /// </summary>
        private const Int32 _countTry = 3;
        /// <summary>
        /// Cap on queued unsolicited packets; beyond it the oldest are dropped.
        /// </summary>
        private const Int32 _maxCountReceiveCmnds = 1000;

        /// <summary>
        /// Restarted on each send and whenever more received bytes are reported, so a timeout
        /// measures silence, not total time.
        /// </summary>
        private readonly Stopwatch _timerAnswer = new Stopwatch();

        /// <summary>
        /// Invoked from thread-pool threads, not from the thread that read the packet.
        /// </summary>
        public GetAddressesHandler OnGetAddresses;
        public InitHandler OnInit;
        public GetAddressStateHandler OnGetAddressState;

        /// <summary>
        /// Guards the transfer, the queue and the transfer list; nested acquisition (Connect
        /// calling GetChannelType) works because Monitor locks are reentrant.
        /// </summary>
        private readonly Object _lock = new Object();
        private readonly ProtocolChannel.ClientCommand _protocol;
        private readonly ITransfer _transfer;
        private readonly UInt32 _timeoutAnswer;
        private readonly List<ChannelTransfer> _transfers = new List<ChannelTransfer>();
        private readonly List<Byte[]> _receiveCmnds = new List<Byte[]>();
        /// <summary>
        /// True only while GetFilterAnswer's Read(0) runs; OnCompleteReceive passes it to the
        /// protocol's CompleteReceive.
        /// </summary>
        private Boolean _filterAnswer;
        /// <summary>
        /// Last length reported by the receive callback; SendCommand compares it between loop
        /// passes to tell whether data is still arriving.
        /// </summary>
        private Int32 _receivedCount;
        /// <summary>
        /// Filled by Connect; stays at its default until a connect has succeeded.
        /// </summary>
        private ProtocolChannel.ChannelType _channelType;

        /// <summary>
        /// Uses the loopback address and, through the chain below, a 10000 ms answer timeout.
        /// </summary>
        public ChannelClient(UInt16 tcpPort)
            : this(IPAddress.Loopback.ToString(), tcpPort)
        { }

        public ChannelClient(String ipAddress, UInt16 tcpPort)
            : this(ipAddress, tcpPort, 10000)
        { }

        public ChannelClient(String ipAddress, UInt16 tcpPort, UInt32 timeoutAnswer)
            : this(new SocketTransfer(ipAddress, tcpPort), timeoutAnswer)
        { }

        /// <summary>
        /// Constructor chain ends here; the callback is registered before any Connect, so every
        /// received chunk passes through the protocol's packet completion check.
        /// </summary>
        public ChannelClient(ITransfer transfer, UInt32 timeoutAnswer)
        {
            _transfer = transfer;
            _transfer.OnCompleteReceive = OnCompleteReceive;
            _timeoutAnswer = timeoutAnswer;
            _protocol = new ProtocolChannel.ClientCommand();
        }

        /// <summary>
        /// Освобождение ресурсов и отключение канала
        /// </summary>
        public void Dispose()
        {
            // Disconnect is skipped when the link is already down, so Dispose can be called more
            // than once.
            if (Connected)
                Disconnect();
        }

        /// <summary>
        /// Краткое представление канала связи
        /// </summary>
        public string LineInfo
        {
            get { return _transfer.LineInfo; }
        }

        /// <summary>
        /// Удаленная точка связи
        /// </summary>
        public ITransfer Transfer { get { return _transfer; } }

        /// <summary>
        /// Канал является активным/соединенным
        /// </summary>
        public Boolean Connected
        {
            get { lock (_lock) { return _transfer.Connected; } }
        }

        /// <summary>
        /// Тип канала
        /// </summary>
        public ProtocolChannel.ChannelType ChannelType
        {
            get { lock (_lock) { return _channelType; } }
        }

        /// <summary>
        /// Время (в миллисекундах) ожидания ответа 
        /// </summary>
        public UInt32 TimeoutAnswer { get { return _timeoutAnswer; } }

        /// <summary>
        /// Установить соединение
        /// </summary>
        public void Connect()
        {
            BelrilixDiagnose.WriteLine("ChannelClient.Connect, LineInfo=({0})", _transfer.LineInfo);

            lock (_lock)
            {
                // The channel type is queried right after opening, inside the same lock, so no
                // other command can run first; its error code is discarded.
                _transfer.Connect();
                ProtocolChannel.ErrorCode errorCode;
                GetChannelType(out errorCode, out _channelType);
            }
            BelrilixDiagnose.WriteLine("ChannelClient.Connect - OK");
        }

        /// <summary>
        /// Закрыть канал связи
        /// </summary>
        public void Disconnect()
        {
            BelrilixDiagnose.WriteLine("ChannelClient.Disconnect, LineInfo=({0})", _transfer.LineInfo);

            lock (_lock)
            {
                _transfer.Disconnect();
            }
            BelrilixDiagnose.WriteLine("ChannelClient.Disconnect - OK");
        }

        /// <summary>
        /// Опросить тип канала связи
        /// </summary>
        public void GetChannelType(out ProtocolChannel.ErrorCode errorCode, out ProtocolChannel.ChannelType channelType)
        {
            BelrilixDiagnose.WriteLine("ChannelClient.GetChannelType");

            lock (_lock)
            {
                const ProtocolChannel.CommandServer waitCommand = ProtocolChannel.CommandServer.GetChannelType;
                var cmnd = _protocol.CommandGetChannelType();
                Byte[] answer;
                SendCommand(cmnd, waitCommand, out answer);
                // Decode failure throws, but a server-reported error code is returned normally in
                // errorCode.
                if (!_protocol.DecodeGetChannelType(answer, out errorCode, out channelType))
                    throw new Exception(String.Format("ChannelClient.GetChannelType, Decode error, Answer=({0})", DataUtils.DataToStr(answer)));
            }
            BelrilixDiagnose.WriteLine("ChannelClient.GetChannelType - OK, ErrorCode={0}, ChannelType={1}",
              DataUtils.EnumToStr(errorCode), DataUtils.EnumToStr(channelType));
        }

        /// <summary>
        /// Опросить список присутствующих адресов (Модулей)
        /// </summary>
        public void GetAddresses(out ProtocolChannel.ErrorCode errorCode, out String[] addressList)
        {
            BelrilixDiagnose.WriteLine("ChannelClient.GetAddresses");

            lock (_lock)
            {
                const ProtocolChannel.CommandServer waitCommand = ProtocolChannel.CommandServer.GetAddresses;
                Byte[] cmnd = _protocol.CommandGetAddresses();
                Byte[] answer;
                SendCommand(cmnd, waitCommand, out answer);
                if (!_protocol.DecodeGetAddresses(answer, out errorCode, out addressList))
                    throw new Exception(String.Format("ChannelClient.GetAddresses, Decode error, Answer=({0})", DataUtils.DataToStr(answer)));
            }
            BelrilixDiagnose.WriteLine("ChannelClient.GetAddresses - OK, ErrorCode={0}, AddressList=({1})",
              DataUtils.EnumToStr(errorCode), DataUtils.ObjectArrayToStr(addressList));
        }

        /// <summary>
        /// Записать данные в порт Модуля
        /// </summary>
        public void Write(String address, UInt16 tcpPort, Byte[] data, out ProtocolChannel.ErrorCode errorCode)
        {
            BelrilixDiagnose.WriteLine("ChannelClient.Write, Address=({0}), TcpPort={1}, Data=({2})",
              address, tcpPort, DataUtils.DataToStr(data));

            lock (_lock)
            {
                const ProtocolChannel.CommandServer waitCommand = ProtocolChannel.CommandServer.Write;
                var cmnd = _protocol.CommandWrite(address, tcpPort, data);
                Byte[] answer;
                SendCommand(cmnd, waitCommand, out answer);
                if (!_protocol.DecodeWrite(answer, out errorCode))
                    throw new Exception(String.Format("ChannelClient.Write, Decode error, Answer=({0})", DataUtils.DataToStr(answer)));
            }
            BelrilixDiagnose.WriteLine("ChannelClient.Write - OK, ErrorCode={0}", DataUtils.EnumToStr(errorCode));
        }

        /// <summary>
        /// Инициализировать Модуль?
        /// </summary>
        public void Init(String address, UInt16 tcpPort, Boolean readSerialNumber, out ProtocolChannel.ErrorCode errorCode)
        {
            BelrilixDiagnose.WriteLine("ChannelClient.Init, Address=({0}), TcpPort={1}, ReadSerialNumber={2}", address, tcpPort, readSerialNumber);

            lock (_lock)
            {
                const ProtocolChannel.CommandServer waitCommand = ProtocolChannel.CommandServer.Init;
                var cmnd = _protocol.CommandInit(address, tcpPort, readSerialNumber);
                Byte[] answer;
                SendCommand(cmnd, waitCommand, out answer);
                if (!_protocol.DecodeInit(answer, out errorCode))
                    throw new Exception(String.Format("ChannelClient.Init, Decode error, Answer=({0})", DataUtils.DataToStr(answer)));
            }
            BelrilixDiagnose.WriteLine("ChannelClient.Init - OK, ErrorCode={0}", DataUtils.EnumToStr(errorCode));
        }

        /// <summary>
        /// Опросить состояние Модуля?
        /// </summary>
        public void GetAddressState(String address, out ProtocolChannel.ErrorCode errorCode, out ProtocolChannel.AddressState addressState)
        {
            BelrilixDiagnose.WriteLine("ChannelClient.GetAddressState, Address=({0})", address);

            lock (_lock)
            {
                const ProtocolChannel.CommandServer waitCommand = ProtocolChannel.CommandServer.GetAddressState;
                var cmnd = _protocol.CommandGetAddressState(address);
                Byte[] answer;
                SendCommand(cmnd, waitCommand, out answer);
                if (!_protocol.DecodeGetAddressState(answer, out errorCode, out addressState))
                    throw new Exception(String.Format("ChannelClient.GetAddressState, Decode error, Answer=({0})", DataUtils.DataToStr(answer)));
            }
            BelrilixDiagnose.WriteLine("ChannelClient.GetAddressState - OK, ErrorCode={0}, AddressState={1}",
              DataUtils.EnumToStr(errorCode), DataUtils.EnumToStr(addressState));
        }

        /// <summary>
        /// Асинхронные ответы/события приходят на любую команду даже если ожидается ответ другой комадды
        /// Данный метод будет вызывать принятые асинхронные ответы на обработку
        /// </summary>
        public void ReadAsyncCommand()
        {
            // Passing None means the first decodable queued packet is handled, whatever its type.
            ReadAsyncCommand(ProtocolChannel.CommandServer.None, false);
        }

        /// <summary>
        /// Асинхронные ответы/события приходят на любую команду даже если ожидается ответ другой комадды
        /// Данный метод будет вызывать принятые асинхронные ответы на обработку
        /// </summary>
        public void ReadAsyncCommand(ProtocolChannel.CommandServer waitCommand)
        {
            ReadAsyncCommand(waitCommand, false);
        }

        /// <summary>
        /// Асинхронные ответы/события приходят на любую команду даже если ожидается ответ другой комадды
        /// Данный метод будет вызывать принятые асинхронные ответы на обработку
        /// </summary>
        /// <param name="allExcludeWait">Вызывать принятые асинхронные ответы кроме ждущего</param>
        public void ReadAsyncCommand(ProtocolChannel.CommandServer waitCommand, Boolean allExcludeWait)
        {
            lock (_lock)
            {
                Byte[] cmnd;
                // One poll with no command, zero timeout and no retries: it moves any packet
                // already available into the queue before the queue is scanned.
                SendCommand(null, true, 0, 0, ProtocolChannel.CommandServer.None, out cmnd);
                // At most one packet is handled per call, because each branch that removes an
                // entry also breaks.
                for (var index = 0; index < _receiveCmnds.Count; index++)
                {
                    cmnd = _receiveCmnds[index];
                    ProtocolChannel.CommandServer command;
                    Byte[] data;
                    if (_protocol.DecodeCommand(cmnd, out command, out data))
                    {
                        if (waitCommand != ProtocolChannel.CommandServer.None)
                        {
                            // Example: waitCommand=InitAsync with allExcludeWait=false skips
                            // everything except InitAsync; with true it skips only InitAsync.
                            if (allExcludeWait ? waitCommand == command : waitCommand != command)
                                continue;
                        }
                        // Removed before handling, so a decode exception in ReceiveCommand still
                        // drops the packet.
                        _receiveCmnds.RemoveAt(index);
                        ReceiveCommand(command, cmnd);
                        break;
                    }
                    // A packet that cannot be decoded is discarded and ends this call.
                    _receiveCmnds.RemoveAt(index);
                    break;
                }
            }
        }

        /// <summary>
        /// Добавить транспорт в список транспортов
        /// </summary>
        public void AddTransfer(ChannelTransfer transfer)
        {
            lock (_lock)
            {
                // Duplicates are ignored, so OnRead delivers data to each registered transfer
                // once.
                if (_transfers.IndexOf(transfer) < 0)
                    _transfers.Add(transfer);
            }
        }

        /// <summary>
        /// Удалить транспорт из списока транспортов
        /// </summary>
        public void DeleteTransfer(ChannelTransfer transfer)
        {
            lock (_lock)
            {
                var index = _transfers.IndexOf(transfer);
                if (index >= 0)
                    _transfers.RemoveAt(index);
            }
        }

        /// <summary>
        /// Thread-pool callback; the state object is cast back, and any other type is ignored.
        /// </summary>
        private void OnGetAddresses2(Object arg)
        {
            var param = arg as ProtocolChannel.EventGetAddressesParams;
            if (param == null)
                return;
            if (OnGetAddresses != null)
                OnGetAddresses(this, param.ErrorCode, param.AddressList);
        }

        private void OnInit2(Object arg)
        {
            var param = arg as ProtocolChannel.EventInitParams;
            if (param == null)
                return;
            if (OnInit != null)
                OnInit(this, param.ErrorCode, param.Address, param.SerialNumber);
        }

        private void OnGetAddressState2(Object arg)
        {
            var param = arg as ProtocolChannel.EventGetAddressStateParams;
            if (param == null)
                return;
            if (OnGetAddressState != null)
                OnGetAddressState(this, param.ErrorCode, param.Address, param.AddressState);
        }

        private void SendCommand(Byte[] cmnd, ProtocolChannel.CommandServer waitCommand, out Byte[] answer)
        {
            // Uses the configured timeout and three tries; a null command here would throw after
            // the first timeout.
            SendCommand(cmnd, true, _timeoutAnswer, _countTry, waitCommand, out answer);
        }

        /// <summary>
        /// Returns when a packet of type waitCommand arrives, when timeout is 0 after one pass, or
        /// when a command-less poll times out; throws after countTry sends with no answer.
        /// </summary>
        private void SendCommand(Byte[] cmnd, Boolean waitAnswer, UInt32 timeout, Byte countTry, ProtocolChannel.CommandServer waitCommand, out Byte[] answer)
        {
            if (DataUtils.Length(cmnd) > 0)
                BelrilixDiagnose.WriteLine(
                  "ChannelClient.SendCommand, LineInfo=({0}), Cmnd=({1}), WaitAnswer={2}, Timeout={3}, CountTry={4}, WaitCommand={5}",
                  LineInfo, DataUtils.DataToStr(cmnd), waitAnswer, timeout, countTry, DataUtils.EnumToStr(waitCommand));
            answer = null;
            var sendCmnd = true;
            var countSend = 0;
            var receivedCount = 0;
            while (true)
            {
                if (sendCmnd)
                {
                    sendCmnd = false;
                    // Example with countTry=3: sends happen at countSend 0, 1 and 2; the third
                    // timeout finds countSend=3 and throws. Without a command nothing is resent,
                    // so this throws on the first retry.
                    if (countSend > 0)
                        if (countSend >= countTry || DataUtils.Length(cmnd) == 0)
                            throw new Exception("ChannelClient.SendCommand, Answer timeout");
                    countSend++;
                    if (DataUtils.Length(cmnd) > 0)
                    {
                        // Stale input is purged and the progress counter reset, so bytes from
                        // before this send don't count as an answer.
                        _transfer.PurgeBuffer();
                        receivedCount = 0;
                        _transfer.Write(cmnd, 0, cmnd.Length);
                    }
                    _timerAnswer.Restart();
                    if (!waitAnswer)
                        break;
                }
                // If nothing comes back, a second read with the filter flag set is tried.
                answer = _transfer.Read(10);
                if (DataUtils.Length(answer) == 0)
                    answer = GetFilterAnswer();
                if (DataUtils.Length(answer) > 0)
                {
                    ProtocolChannel.CommandServer command;
                    Byte[] data;
                    if (_protocol.DecodeCommand(answer, out command, out data))
                    {
                        // Only a packet of the awaited type ends the wait; any other decoded
                        // packet is queued and the loop continues.
                        if (waitCommand == command)
                            break;
                        AddReceiveCommand(command, answer);
                        answer = null;
                    }
                }
                // Zero timeout means a single read pass, used by ReadAsyncCommand's poll.
                if (timeout == 0)
                    break;
                // While the received length keeps changing the timer restarts, so a slow but
                // active reply is not cut off.
                if (receivedCount != _receivedCount)
                    _timerAnswer.Restart();
                receivedCount = _receivedCount;
                if (_timerAnswer.ElapsedMilliseconds >= timeout)
                {
                    if (DataUtils.Length(cmnd) <= 0)
                        break;
                    // Triggers a resend on the next pass, where the try limit is checked.
                    sendCmnd = true;
                }
            }
            if (DataUtils.Length(cmnd) > 0 || DataUtils.Length(answer) > 0)
                BelrilixDiagnose.WriteLine("ChannelClient.SendCommand - OK, Answer=({0})", DataUtils.DataToStr(answer));
        }

        private void AddReceiveCommand(ProtocolChannel.CommandServer command, Byte[] cmnd)
        {
            BelrilixDiagnose.WriteLine("ChannelClient.AddReceiveCommand, LineInfo=({0}), Command={1}, Cmnd=({2})",
              LineInfo, DataUtils.EnumToStr(command), DataUtils.DataToStr(cmnd));
            _receiveCmnds.Add(cmnd);
            // Example: with 1001 entries, RemoveRange(0, 1) drops the oldest one.
            if (_receiveCmnds.Count > _maxCountReceiveCmnds)
                _receiveCmnds.RemoveRange(0, _receiveCmnds.Count - _maxCountReceiveCmnds);
            BelrilixDiagnose.WriteLine("ChannelClient.AddReceiveCommand - OK, ReceiveCmnds.Count={0}", _receiveCmnds.Count);
        }

        private void ReceiveCommand(ProtocolChannel.CommandServer command, Byte[] cmnd)
        {
            BelrilixDiagnose.WriteLine("ChannelClient.ReceiveCommand, LineInfo=({0}), Command={1}, Cmnd=({2})",
              LineInfo, DataUtils.EnumToStr(command), DataUtils.DataToStr(cmnd));

            // Types other than these four are only logged and ignored.
            if (command == ProtocolChannel.CommandServer.GetAddressesAsync)
            {
                ProtocolChannel.ErrorCode errorCode;
                String[] addressList;
                if (!_protocol.DecodeGetAddressesAsync(cmnd, out errorCode, out addressList))
                    throw new Exception(String.Format("ChannelClient.ReceiveCommand, Decode error GetAddressesAsync, Cmnd=({0})", DataUtils.DataToStr(cmnd)));
                // Handlers run outside the lock on a pool thread, so they may call back into this
                // client without blocking the receive path.
                ThreadPool.QueueUserWorkItem(OnGetAddresses2, new ProtocolChannel.EventGetAddressesParams
                {
                    ErrorCode = errorCode,
                    AddressList = addressList
                });
            }
            else if (command == ProtocolChannel.CommandServer.ReadAsync)
            {
                ProtocolChannel.ErrorCode errorCode;
                String address;
                UInt16 tcpPort;
                Byte[] data;
                if (!_protocol.DecodeReadAsync(cmnd, out errorCode, out address, out tcpPort, out data))
                    throw new Exception(String.Format("ChannelClient.ReceiveCommand, Decode error ReadAsync, Cmnd=({0})", DataUtils.DataToStr(cmnd)));
                // Unlike the other events, read data is delivered synchronously while the lock is
                // held.
                OnRead(address, tcpPort, data);
            }
            else if (command == ProtocolChannel.CommandServer.InitAsync)
            {
                ProtocolChannel.ErrorCode errorCode;
                String address, serialNumber;
                if (!_protocol.DecodeInitAsync(cmnd, out errorCode, out address, out serialNumber))
                    throw new Exception(String.Format("ChannelClient.ReceiveCommand, Decode error InitAsync, Cmnd=({0})", DataUtils.DataToStr(cmnd)));
                ThreadPool.QueueUserWorkItem(OnInit2, new ProtocolChannel.EventInitParams
                {
                    ErrorCode = errorCode,
                    Address = address,
                    SerialNumber = serialNumber
                });
            }
            else if (command == ProtocolChannel.CommandServer.GetAddressStateAsync)
            {
                ProtocolChannel.ErrorCode errorCode;
                String address;
                ProtocolChannel.AddressState addressState;
                if (!_protocol.DecodeGetAddressStateAsync(cmnd, out errorCode, out address, out addressState))
                    throw new Exception(String.Format("ChannelClient.ReceiveCommand, Decode error GetAddressStateAsync, Cmnd=({0})", DataUtils.DataToStr(cmnd)));
                ThreadPool.QueueUserWorkItem(OnGetAddressState2, new ProtocolChannel.EventGetAddressStateParams
                {
                    ErrorCode = errorCode,
                    Address = address,
                    AddressState = addressState
                });
            }
            BelrilixDiagnose.WriteLine("ChannelClient.ReceiveCommand - OK");
        }

        /// <summary>
        /// Data goes to every registered transfer whose address matches by Common.IsEqualAddress
        /// and whose port equals tcpPort; with no match it is dropped.
        /// </summary>
        private void OnRead(String address, UInt16 tcpPort, Byte[] data)
        {
            foreach (var transfer in _transfers)
                if (Common.IsEqualAddress(transfer.Address, address) && transfer.TcpPort == tcpPort)
                    transfer.OnRead(data);
        }

        /// <summary>
        /// The finally block clears the flag even if Read throws, so later reads are not treated as
        /// filtered.
        /// </summary>
        private Byte[] GetFilterAnswer()
        {
            _filterAnswer = true;
            try
            {
                return _transfer.Read(0);
            }
            finally
            {
                _filterAnswer = false;
            }
        }

        /// <summary>
        /// Callback given to the transfer in the constructor; it tells whether the buffer holds a
        /// complete packet and records the length for SendCommand's progress check.
        /// </summary>
        private Boolean OnCompleteReceive(Byte[] data, ref Int32 length, out Int32 packetLength)
        {
            var ok = _protocol.CompleteReceive(data, ref length, _filterAnswer, out packetLength);
            _receivedCount = length;
            return ok;
        }
    }
}
