/*
 * Polls Modbus devices over a serial, IP485 or TCP line and reports their answers through
 * ProcessProtocol. Start subscribes this object to the kernel's port access, and Work then
 * receives the port on each cycle. Each call first drains queued control commands, then walks the
 * poll list in _deviceParams.Commands, sending each due request and collecting its answer. The
 * monitor on this object guards the poll list and state, while the _commands queue has its own
 * lock so callers can enqueue without waiting. Answers are checked by CRC or TCP header, masked
 * and filtered by IsSendAnswer before they are published, and one-shot commands are dropped after
 * each pass.
 */
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.SerialPorts;
using Quarerio.Public.TK_16L;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using ClientCommand = Quarerio.DM.ModbusUniversal.Modbus.ClientCommand;

namespace Quarerio.DM.ModbusUniversal
{
    internal class Device : IDisposable, ITK16_L_KDSM_Serial_Port_Thread_Support
    {
        #region Const
        /// <summary>
        /// Five minutes in milliseconds (300000), passed to both subscribe calls in Start as the
        /// watchdog refresh period.
        /// </summary>
        private const int _watchdogRefreshPeriod = 5 * 60000;
        #endregion

        #region Private
        /// <summary>
        /// Owns the poll list (Commands) and the line address; every handler below reads and edits
        /// it while holding the device monitor.
        /// </summary>
        private readonly DeviceParams _deviceParams;
        private readonly ProcessProtocol _processProtocol;
        /// <summary>
        /// ChannelFail while the port is unavailable, OK once Work sees it open. Work logs and
        /// reports LinkFail only on the change from OK to ChannelFail, so a dead line is not
        /// reported again on every cycle.
        /// </summary>
        private DeviceState _state;
        /// <summary>
        /// Position in the poll list for the loop in Work. It is reset to 0 only when that loop
        /// reaches the end, so if a port exception leaves Work mid-list, the next call resumes at
        /// the following command.
        /// </summary>
        private int _indexCommand;
        /// <summary>
        /// A 300-byte receive buffer reused by every SendCommand. The answer that SendCommand hands
        /// back may be this same array, so its contents are valid only until the next send.
        /// </summary>
        private byte[] _answer = new byte[300];
        /// <summary>
        /// Times the wait for an answer inside SendCommand; it is compared with the command's
        /// AnswerTimeout.
        /// </summary>
        private readonly Stopwatch _waitTimeout = new Stopwatch();
        /// <summary>
        /// Times the gap between successive Work calls for CheckAccessChannel.
        /// </summary>
        private readonly Stopwatch _workTimeout = new Stopwatch();
        /// <summary>
        /// Builds request frames for AddOZNACommands; _modbusServer below only decodes existing
        /// requests in AddDeltaCommands to learn their register range.
        /// </summary>
        private readonly Modbus.ClientCommand _modbusClient = new Modbus.ClientCommand();
        private readonly Modbus.ServerCommand _modbusServer = new Modbus.ServerCommand();
        /// <summary>
        /// Queue of control commands posted without WaitComplete. Work drains it in FIFO order
        /// through ProcessCommands. It is locked on itself, not on the device monitor.
        /// </summary>
        private readonly List<CommandDevice> _commands = new List<CommandDevice>();
        #endregion

        #region Ctor
        /// <summary>
        /// Keeps both references; nothing is opened until Start.
        /// </summary>
        public Device(DeviceParams deviceParams, ProcessProtocol processProtocol)
        {
            _deviceParams = deviceParams;
            _processProtocol = processProtocol;
        }

        /// <summary>
        /// Releasing the device means unsubscribing from port access; Stop is called with a null
        /// watchdog.
        /// </summary>
        public void Dispose()
        {
            Stop(null);
        }
        #endregion

        #region Public
        /// <summary>
        /// The state is ChannelFail during subscription and stays so if subscription fails, in
        /// which case the method logs and returns false. Remote line types (IP485, TCPIP,
        /// ModbusTCP) subscribe with an IP address and TCP port, and all others with the local line
        /// number from GetLineInfo. The 9600 baud, 8 data bits, one stop bit and no parity given
        /// here are only subscription defaults; Work sets each command's own settings before it is
        /// sent.
        /// </summary>
        public virtual bool Start(ITK16_L_WatchDog watchdog)
        {
            Common.Log($"Device.Start, LineAddress=({LogHelper.LineAddressToStr(_deviceParams.LineAddress)})", watchdog);

            _state = DeviceState.ChannelFail;
            GetLineInfo(_deviceParams.LineAddress, out eTK16L_Serial_Line_Type type, out int lineNumber);

            if (_deviceParams.LineAddress.LineType == LineType.IP485 ||
                _deviceParams.LineAddress.LineType == LineType.TCPIP ||
                _deviceParams.LineAddress.LineType == LineType.ModbusTCP)
            {
                if (!ModuleTK16L.This._kernelInterface.Subscribe_Remote_Serial_Port_Access2(this, _deviceParams, _watchdogRefreshPeriod,
                    type,
                    _deviceParams.LineAddress.IPAddress, _deviceParams.LineAddress.TcpPort, (byte)lineNumber, 9600, 8, StopBits.One, Parity.None))
                {
                    Common.LogError($"Device.Start - Fail, Error init port", watchdog);
                    return false;
                }
            }
            else if (!ModuleTK16L.This._kernelInterface.Subscribe_Local_Serial_Port_Access(this, _deviceParams, _watchdogRefreshPeriod,
                type, lineNumber, 9600, 8, StopBits.One, Parity.None))
            {
                Common.LogError($"Device.Start - Fail, Error init port", watchdog);
                return false;
            }
            _state = DeviceState.OK;
            Common.Log($"Device.Start - OK", watchdog);
            return true;
        }

        /// <summary>
        /// Unsubscribes this device. On failure it only logs and changes nothing else.
        /// </summary>
        public virtual void Stop(ITK16_L_WatchDog watchdog)
        {
            Common.Log($"Device.Stop", watchdog);
            if (!ModuleTK16L.This._kernelInterface.UnSubscribe_From_Serial_Port_Access(this, _deviceParams))
            {
                Common.LogError($"Device.Stop - Fail", watchdog);
                return;
            }
            Common.Log($"Device.Stop - OK", watchdog);
        }

        /// <summary>
        /// With WaitComplete the command runs at once on the caller's thread under the device
        /// monitor, so the caller may block until a running Work cycle lets the monitor go.
        /// Otherwise the command is queued and handled at the start of the next Work call, or
        /// between tries inside one.
        /// </summary>
        public void AddCommand(CommandDevice command, ITK16_L_WatchDog watchdog)
        {
            if(command.WaitComplete)
                ProcessCommand(command, watchdog);
            else
            {
                AddCommand(command);
            }
        }
           
        /// <summary>
        /// Handles one port cycle: drain control commands, check the link, then for each poll
        /// command that is due, set the port to its settings, send it and repeat tries until
        /// IsSendAnswer reports the try complete, and finally drop completed one-shot commands. An
        /// ESerial_PortException is rethrown to the caller after the monitor is released. Any other
        /// exception is logged and ends the cycle. unSubscribe is never set true here.
        /// </summary>
        void ITK16_L_KDSM_Serial_Port_Thread_Support.Work(Quarerio.Public.SerialPorts.IClient_Serial_Port_Interface port, object id, bool connected, ITK16_L_WatchDog watchdog, out bool unSubscribe)
        {
            unSubscribe = false;

            // Logs if the previous call was long ago and restarts the timer that measures the gap
            // between calls.
            CheckAccessChannel(watchdog);

            Lock();
            try
            {
                // Applying queued edits first means the poll loop below works on a list already
                // updated with adds and deletes.
                ProcessCommands(watchdog);

                String portInfo = GetPortInfo(_deviceParams.LineAddress);

                // The port counts as unusable in three cases: the caller reports it not connected,
                // there is no port object, or the port is closed.
                if (!connected || port == null || !port.IsOpen)
                {
                    // Already reported; stay silent until the port comes back.
                    if (_state == DeviceState.ChannelFail)
                        return;
                    Common.LogError($"Device.Work, Port not connected, DeviceID={_deviceParams.DeviceID}, Connected={connected}, IsOpen={port != null && port.IsOpen}, {portInfo}", watchdog);
                    _state = DeviceState.ChannelFail;

                    // Reports LinkFail for pending commands; see SendCommandsError for which
                    // commands actually get an answer.
                    SendCommandsError(AnswerResultCode.LinkFail, watchdog);

                    // connected can only be true here if the port is null or closed although the
                    // caller called it connected. Throwing the port exception hands that case back
                    // to the caller, while a plain disconnect just returns.
                    if (connected)
                        throw new ESerial_PortException("Port not connected", 0, null);

                    return;
                }

                // First cycle with a usable port after a failure: log at warning level and go back
                // to OK, so that a later failure is reported again.
                if (_state == DeviceState.ChannelFail)
                {
                    Common.LogWarning($"Device.Work, Port connected, DeviceID={_deviceParams.DeviceID}, {portInfo}", watchdog);
                    _state = DeviceState.OK;
                }

                while (true)
                {
                    watchdog.ToggleWatchDog();

                    // A null entry also ends the pass. Resetting the index makes the next Work
                    // call start from the first command.
                    if (!GetCommand(_indexCommand, out CommandParams commandParams) || commandParams == null)
                    {
                        _indexCommand = 0;
                        break;
                    }

                    // The index is advanced before the checks below, so skipped commands, and a
                    // command whose try loop ends early, are not revisited in this pass.
                    _indexCommand++;

                    // Skips commands whose poll slot has not come yet. IsCmndToSend also stamps
                    // LastTimePoll when it answers yes.
                    if (!IsCmndToSend(commandParams))
                        continue;

                    // Skips a cyclic command that got no answer at its last send until
                    // RestartPeriod has passed since that send.
                    if (IsCmndWaitTimeout(commandParams))
                        continue;

                    try
                    {
                        // Each command carries its own line settings, so the port is reconfigured
                        // per command. Both buffers are then cleared so that bytes left from the
                        // previous exchange cannot be taken as this answer.
                        port.SetWritePortSettings((int)commandParams.Baud, commandParams.DataBits, commandParams.StopBits, commandParams.Parity, true, true, true);
                        // An AnswerTimeout of 0 is raised to 1 before it reaches the port.
                        uint answerTimeout = commandParams.AnswerTimeout;
                        if (answerTimeout == 0)
                            answerTimeout = 1;
                        // Inter-character interval derived from the baud rate and frame size; at
                        // 9600 baud with 8N1, WaitInterval gives 5.
                        uint waitInterval = WaitInterval(commandParams);
                        port.SetPortTimeouts(waitInterval, 0, answerTimeout, 0, 0);
                        watchdog.ToggleWatchDog();
                        port.ClearReadBuffer(); //Очистка буфера приема
                        port.ClearWriteBuffer(); //Очистка буфера передачи
                    }
                    catch (Exception e)
                    {
                        // A port exception ends the cycle; any other error skips only this
                        // command.
                        Common.LogException($"Device.Work, Init port, DeviceID={_deviceParams.DeviceID}, {portInfo}, Baud={commandParams.Baud}, DataBits={commandParams.DataBits}, StopBits={DataUtils.EnumToStr(commandParams.StopBits)}, Pariry={DataUtils.EnumToStr(commandParams.Parity)}, AnswerTimeout={commandParams.AnswerTimeout}", e, watchdog);
                        if (e is ESerial_PortException)
                            throw;
                        continue;
                    }

                    // completeTry is set by IsSendAnswer. While it is false the same command is
                    // sent again within this pass, which is how confirmation reads and follow-up
                    // requests happen.
                    var completeTry = false;
                    while (!completeTry)
                    {

                        // Handles control commands queued between tries, so a long run of retries
                        // does not hold them up.
                        ProcessCommands(watchdog);

                        // Releasing and retaking the monitor gives a thread waiting in a
                        // synchronous AddCommand a chance to run between tries. Monitor is
                        // reentrant, so ProcessCommands above runs fine while this thread holds
                        // it.
                        Unlock();
                        Lock();

                        // Cyclic commands pause 10 ms before each try.
                        if (commandParams.PermanentPoll)
                            Thread.Sleep(10);

                        // false means the send or read failed with a non-port exception, which has
                        // already been logged; the command is left and the pass moves on to the
                        // next one. A timeout still returns true with whatever was read.
                        bool result = SendCommand(port, commandParams, out byte[] answer, out int readLength, watchdog);
                        if (!result)
                            break;

                        watchdog.ToggleWatchDog();
                        byte[] answer2 = null;
                        try
                        {
                            if (readLength > 0)
                            {
                                // For Modbus TCP, DecodeCommandTcp strips the header and answer2
                                // gets the rest. For RTU the frame must pass CheckCRC, and answer2
                                // is the frame without its two CRC bytes. Either failure is
                                // treated as no answer.
                                if (commandParams.ProcessData.ModbusProtocol == ModbusProtocol.Tcp)
                                {
                                    if (!Common.DecodeCommandTcp(answer, 0, readLength, out var _, out answer2))
                                    {
                                        Common.LogWarning($"Device.Work, Decode - Fail, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}, Answer={BelrilixDiagnose.DataToStr(answer, 0, readLength)}", watchdog);
                                        readLength = 0;
                                    }
                                }
                                else
                                {
                                    if (CheckCRC(answer, 0, readLength))
                                        answer2 = answer.GetData(0, readLength - 2);
                                    else
                                    {
                                        Common.LogWarning($"Device.Work, CRC - Fail, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}, Answer={BelrilixDiagnose.DataToStr(answer, 0, readLength)}", watchdog);
                                        readLength = 0;
                                    }
                                }

                                // A failed decode counts as no answer. The buffers are cleared so
                                // that a tail of the bad frame does not mix into the next read.
                                if (readLength == 0)
                                {
                                    answer2 = null;
                                    port.ClearReadBuffer(); //Очистка буфера приема
                                    port.ClearWriteBuffer(); //Очистка буфера передачи
                                }
                            }
                            // The mask is applied before IsSendAnswer, so masked bits never count
                            // as a value change.
                            SetMask(ref answer2, commandParams);

                            if (IsSendAnswer(commandParams, answer2, out completeTry))
                            {
                                // This command is a probe with a follow-up request. The probe's
                                // own result is only stored in its state, and commandParams is
                                // swapped for a one-shot copy carrying the follow-up. The next
                                // pass of this loop sends that copy, and its answer is published
                                // under the same CmndID. The probe itself stays in the poll list.
                                if (DataUtils.Length(commandParams.CmndModbusResult) > 0)
                                {
                                    commandParams.ProcessData.StateModbus.DateTime = DateTime.UtcNow;
                                    commandParams.ProcessData.StateModbus.ResultCode = readLength == 0 ? AnswerResultCode.NotAnswer : AnswerResultCode.OK;
                                    commandParams.ProcessData.StateModbus.СmndModbus = readLength == 0 ? null : answer2;
                                    commandParams = GetResultCommandParams(commandParams);
                                    completeTry = false;
                                    continue;
                                }

                                // With no answer, the request bytes are sent back with NotAnswer
                                // instead of data.
                                if (readLength == 0)
                                    SendAnswerCommand(commandParams, AnswerResultCode.NotAnswer, commandParams.CmndModbus, watchdog);
                                else
                                    SendAnswerCommand(commandParams, AnswerResultCode.OK, answer2, watchdog);
                            }
                        }
                        catch (Exception e)
                        {
                            // As above, only port exceptions leave the cycle. If the error came
                            // before IsSendAnswer set completeTry, the loop tries this command
                            // again.
                            Common.LogException($"Device.Work, Process answer from port, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}, {portInfo}, Answer={BelrilixDiagnose.DataToStr(answer2)}", e, watchdog);
                            if (e is ESerial_PortException)
                                throw;
                        }
                    }
                }
                
                // Reached only after a full pass. One-shot commands marked Complete by
                // SendAnswerCommand or SendCommandsError are removed here.
                RemoveCompleteCommands(watchdog);
            }
            catch (Exception e)
            {
                if (e is ESerial_PortException)
                    throw;
                // Other errors are logged. The monitor is still released in finally, and the next
                // Work call continues from _indexCommand.
                Common.LogException($"Device.Work", e, watchdog);
            }
            finally
            {
                Unlock();
            }
        }

        #endregion

        #region Private
        /// <summary>
        /// Writes the request and gathers bytes into _answer until a complete frame is recognised,
        /// the buffer is full or AnswerTimeout passes. Returns false only for a non-port exception;
        /// a port exception is rethrown. On timeout it returns true, with readLength holding
        /// whatever the forced scan left, possibly unmatched bytes that the CRC or TCP check in
        /// Work then rejects.
        /// </summary>
        private bool SendCommand(IClient_Serial_Port_Interface port, CommandParams commandParams, out byte[] answer, out int readLength, ITK16_L_WatchDog watchDog)
        {
            answer = null;
            readLength = 0;
            String portInfo = GetPortInfo(_deviceParams.LineAddress);

            try
            {
                watchDog.ToggleWatchDog();

                // Modbus TCP: each send gets a new transaction number written into the first two
                // bytes of the stored request, so CompleteReceiveTcp matches the reply to this
                // send and not to a late reply to an earlier one.
                if (commandParams.ProcessData.ModbusProtocol == ModbusProtocol.Tcp && DataUtils.Length(commandParams.ProcessData.CmndModbusFull) >= 2)
                {
                    commandParams.ProcessData.CmndTcpId++;
                    int ff = 0;
                    DataUtils.UInt16ToData(commandParams.ProcessData.CmndTcpId, ref commandParams.ProcessData.CmndModbusFull, ref ff, true);
                }

                // SendTimeout marks the moment of this send; IsCmndWaitTimeout reads it to hold
                // back a silent cyclic command.
                commandParams.ProcessData.SendTimeout.Restart();
                port.Write(commandParams.ProcessData.CmndModbusFull, 0, commandParams.ProcessData.CmndModbusFull.Length);

                if (commandParams.Trace)
                    Common.Log($"DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}, {portInfo}, TX:{BelrilixDiagnose.DataToStr(commandParams.ProcessData.CmndModbusFull)}", watchDog);

                // The answer timer starts after the write, so AnswerTimeout covers only the wait
                // for the reply.
                _waitTimeout.Restart();
                readLength = 0;

                while (true)
                {
                    watchDog.ToggleWatchDog();

                    int startOffset = readLength;

                    // Each read appends after the bytes already gathered, into whatever space is
                    // left in the 300-byte buffer.
                    int currReadLength = port.Read(ref _answer, startOffset, _answer.Length - startOffset);
                    answer = _answer;

                    if (commandParams.Trace)
                        Common.Log($"DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}, {portInfo}, RX:{BelrilixDiagnose.DataToStr(answer, startOffset, currReadLength)}", watchDog);

                    readLength = readLength + currReadLength;

                    // Without force, the check accepts only the whole gathered buffer as one
                    // frame. A partial frame returns false and the loop reads more.
                    if (commandParams.ProcessData.ModbusProtocol == ModbusProtocol.Tcp)
                    {
                        if (CompleteReceiveTcp(commandParams.ProcessData.CmndModbusFull, false, ref answer, ref readLength))
                            break;
                    }
                    else
                    {
                        if (CompleteReceiveRtu(commandParams.ProcessData.CmndModbusFull, false, ref answer, ref readLength))
                            break;
                    }

                    // The buffer is full with no complete frame: stop reading and let the check in
                    // Work reject it.
                    if (readLength >= _answer.Length)
                        break; //В буфере нет места для приема пакета

                    // Last chance: a forced scan looks for a valid frame anywhere in what arrived,
                    // trimming leading garbage or trailing bytes.
                    if (_waitTimeout.ElapsedMilliseconds >= commandParams.AnswerTimeout)
                    {
                        if (commandParams.ProcessData.ModbusProtocol == ModbusProtocol.Tcp)
                            CompleteReceiveTcp(commandParams.ProcessData.CmndModbusFull, true, ref answer, ref readLength);
                        else
                            CompleteReceiveRtu(commandParams.ProcessData.CmndModbusFull, true, ref answer, ref readLength);
                        break;
                    }
                        
                }
            }
            catch (Exception e)
            {
                Common.LogException($"Device.SendCommand, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}, {portInfo}, Cmnd={BelrilixDiagnose.DataToStr(commandParams.ProcessData.CmndModbusFull)}", e, watchDog);
                if (e is ESerial_PortException)
                    throw;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks for an RTU frame that starts with the request's unit byte and ends in a valid CRC.
        /// It tries each start offset and, for each one, lengths from longest to shortest. Without
        /// force, only offset 0 at the full length is tried. When the match is not the whole
        /// buffer, answer becomes the window returned by GetData and length becomes its size.
        /// Example with force: bytes [FF, 01, 03, 02, 00, 0A, c1, c2] for unit 01 fail at offset 0
        /// and match at offset 1 with length 7.
        /// </summary>
        private bool CompleteReceiveRtu(byte[] cmnd, bool force, ref byte[] answer, ref int length)
        {
            byte unitID = 0;
            // Адрес возможно не указывается в команде
            if (DataUtils.Length(cmnd) > 0)
                unitID = cmnd[0];

            for (var offset = 0; offset < length; offset++)
            {
                for (int l = length - offset; l > 0; l--)
                {
                    if (answer[offset] == unitID && CheckCRC(answer, offset, l))
                    {
                        if (offset != 0 || l != length)
                        {
                            answer = answer.GetData(offset, l);
                            length = l;
                        }
                        return true;
                    }
                    if (!force)
                        return false; //В точное попадание не получилось, но есть время, чтобы в следующий раз найти 
                }
            }
            return false;
        }

        /// <summary>
        /// Decodes the request first to get the values an answer must carry. If the request itself
        /// does not decode, no answer can match, even with force.
        /// </summary>
        private bool CompleteReceiveTcp(byte[] cmnd, bool force, ref byte[] answer, ref int length)
        {
            if (!Common.DecodeCommandTcp(cmnd, 0, DataUtils.Length(cmnd), out var cmndProtocolID, out byte[] cmndUnitID))
                return false;

            // Same scan as the RTU version. A frame matches only if its transaction id (the first
            // value DecodeCommandTcp reads) and first unit byte equal the request's.
            for (var offset = 0; offset < length; offset++)
            {
                for (int l = length - offset; l > 0; l--)
                {
                    if (Common.DecodeCommandTcp(answer, offset, l, out ushort protocolID, out byte[] unitID))
                    {
                        if (cmndProtocolID == protocolID &&
                            DataUtils.Length(cmndUnitID) > 0 && DataUtils.Length(unitID) > 0 &&
                            cmndUnitID[0] == unitID[0])
                        {
                            if (offset != 0 || l != length)
                            {
                                answer = answer.GetData(offset, l);
                                length = l;
                            }
                            return true;
                        }
                    }

                    // As in the RTU scan, without force only the full buffer at offset 0 is tried.
                    if (!force)
                        return false;
                }

            }
            return false;
        }

        /// <summary>
        /// The monitor is taken on this device object and is reentrant, so ProcessCommand can lock
        /// again while Work already holds it on the same thread.
        /// </summary>
        private void Lock()
        {
            Monitor.Enter(this);
        }

        /// <summary>
        /// Must pair with a Lock on the same thread; the finally blocks in Work and ProcessCommand
        /// keep the pairs matched.
        /// </summary>
        private void Unlock()
        {
            Monitor.Exit(this);
        }


        /// <summary>
        /// Drains the queue until it is empty, handing each entry to ProcessCommand. Entries added
        /// while draining are picked up in the same call.
        /// </summary>
        protected void ProcessCommands(ITK16_L_WatchDog watchdog)
        {
            while (true)
            {
                CommandDevice command = GetCommand();

                if (command == null)
                    return;

                ProcessCommand(command, watchdog);
            }
        }

        /// <summary>
        /// Dispatches by the command's runtime type under the device monitor. A type that matches
        /// none of the branches does nothing. Complete is called after the monitor is released,
        /// even when a handler throws.
        /// </summary>
        private void ProcessCommand(CommandDevice command, ITK16_L_WatchDog watchdog)
        {
            Lock();
            try
            {
                if (command is CommandAddModbusCommand)
                    ProcessCommandAddModbusCommand(command as CommandAddModbusCommand, watchdog);
                else
                if (command is CommandPollState)
                    ProcessCommandPollState(command as CommandPollState, watchdog);
                else
                if (command is CommandClearCommands)
                    ProcessCommandClearCommands(command as CommandClearCommands, watchdog);
                else
                if (command is CommandDeleteCommand)
                    ProcessCommandDeleteCommand(command as CommandDeleteCommand, watchdog);
                else
                if (command is CommandAddCheckValue)
                    ProcessCommandAddCheckValue(command as CommandAddCheckValue, watchdog);
            }
            finally
            {
                Unlock();
                command.Complete();
            }
        }

        private void AddCommand(CommandDevice command)
        {
            lock (_commands)
            {
                _commands.Add(command);
            }
        }

        /// <summary>
        /// Removes and returns the oldest queued command, or null when the queue is empty.
        /// </summary>
        private CommandDevice GetCommand()
        {
            lock (_commands)
            {
                if (_commands.Count == 0)
                    return null;

                CommandDevice command = _commands[0];
                _commands.RemoveAt(0);
                return command;
            }
        }

        /// <summary>
        /// Converts the incoming parameters and reports LinkFail at once if the line is down; the
        /// command is still added. A duplicate is answered from its stored state instead of being
        /// added. CmndID 44402 and 48126/48127 are expanded into derived commands by
        /// AddOZNACommands and AddDeltaCommands. Any other ID is added as is, replacing a command
        /// with the same ID.
        /// </summary>
        private void ProcessCommandAddModbusCommand(CommandAddModbusCommand command, ITK16_L_WatchDog watchdog)
        {
            Common.Log($"Device.ProcessCommandAddModbusCommand, CmndParams=({LogHelper.CmndParamsToStr(command.CmndParams)})", watchdog);

            var commandParams = Common.CmndParamsToCommandParams(_deviceParams, command.CmndParams);

            if (_state == DeviceState.ChannelFail)
                SendAnswerCommand(commandParams, AnswerResultCode.LinkFail, commandParams.CmndModbus, watchdog);

            if (ExistCommand(commandParams, out CommandParams existCommandParams))
            {
                Common.Log($"Device.AddModbusCommand, Exist command with same params, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}", watchdog);
                SendStateCommand(existCommandParams, watchdog);
                return;
            }

            if (commandParams.CmndID == 44402)
                AddOZNACommands(commandParams, watchdog);
            else if (commandParams.CmndID == 48126 || commandParams.CmndID == 48127)
                AddDeltaCommands(commandParams, watchdog);
            else
                AddModbusCommand(commandParams, watchdog);

            Common.Log($"Device.ProcessCommandAddModbusCommand - OK", watchdog);
        }

        /// <summary>
        /// For each check entry, every poll command with the same CmndID gets the entry appended to
        /// its CheckValueList, and the array is rebuilt each time. Entries whose ID matches no
        /// command are ignored, and an entry sent twice is appended twice.
        /// </summary>
        private void ProcessCommandAddCheckValue(CommandAddCheckValue command, ITK16_L_WatchDog watchdog)
        {
            Common.Log($"Device.ProcessCommandAddCheckValue, CheckParamsList=({Common.CheckValueParams2ListToStr(command.CheckParamsList)})", watchdog);
            for (int i = 0; i < DataUtils.Length(command.CheckParamsList); i++)
                for (int j = 0; j < _deviceParams.Commands.Count; j++)
                    if (command.CheckParamsList[i].CmndID == _deviceParams.Commands[j].CmndID)
                    {
                        var checkParamsList = new List<CheckValueParams2>();
                        if (DataUtils.Length(_deviceParams.Commands[j].CheckValueList) > 0)
                            checkParamsList.AddRange(_deviceParams.Commands[j].CheckValueList);
                        checkParamsList.Add(command.CheckParamsList[i]);
                        _deviceParams.Commands[j].CheckValueList = checkParamsList.ToArray();
                    }
            Common.Log($"Device.ProcessCommandAddCheckValue - OK", watchdog);
        }

        /// <summary>
        /// Removes every command with the ID, walking backward so that RemoveAt does not skip the
        /// element after a removed one. ResultDelete is OK if at least one command was removed, and
        /// Fail otherwise.
        /// </summary>
        private void ProcessCommandDeleteCommand(CommandDeleteCommand command, ITK16_L_WatchDog watchdog)
        {
            Common.Log($"Device.ProcessCommandDeleteCommand, CmndID={command.CmndID}", watchdog);

            command.ResultDelete = ResultDelete.Fail;

            for (int i = _deviceParams.Commands.Count - 1; i >= 0; i--)
            {
                if (_deviceParams.Commands[i].CmndID == command.CmndID)
                {
                    _deviceParams.Commands.RemoveAt(i);
                    command.ResultDelete = ResultDelete.OK;
                }
            }

            Common.Log($"Device.ProcessCommandDeleteCommand - OK, ResultDelete={SettingsAttribute.EnumToStr(command.ResultDelete)}", watchdog);
        }

        /// <summary>
        /// Empties the poll list; queued control commands are not touched.
        /// </summary>
        private void ProcessCommandClearCommands(CommandClearCommands command, ITK16_L_WatchDog watchdog)
        {
            Common.Log($"Device.ProcessCommandClearCommands", watchdog);
            _deviceParams.Commands.Clear();
            Common.Log($"Device.ProcessCommandClearCommands - OK", watchdog);
        }

        /// <summary>
        /// Collects the StateModbus of each poll command in list order, first refreshing its
        /// CmndParams from the command, and stamps the result with the current UTC time.
        /// </summary>
        private void ProcessCommandPollState(CommandPollState command, ITK16_L_WatchDog watchdog)
        {
            Common.Log($"Device.ProcessCommandPollState", watchdog);

            var states = new List<StateModbus>();
            int index = -1;

            while (true)
            {
                watchdog.ToggleWatchDog();
                index++;

                if (!GetCommand(index, out CommandParams commandParams) || commandParams == null)
                    break;

                commandParams.ProcessData.StateModbus.CmndParams = Common.CommandParamsToCmndParams(commandParams);
                states.Add(commandParams.ProcessData.StateModbus);
            }

            command.DateTime = DateTime.UtcNow;
            command.StateModbus = states.ToArray();

            Common.Log($"Device.ProcessCommandPollState - OK, DateTime={DataUtils.DateTimeToStr(command.DateTime)}, StateModbus=({Common.StateModbusListToStr(command.StateModbus)})", watchdog);
        }

        /// <summary>
        /// Bounds-checked indexed access to the poll list; returns false for an index outside it.
        /// </summary>
        private bool GetCommand(int index, out CommandParams commandParams)
        {
            commandParams = null;

            if (index < 0 || index >= _deviceParams.Commands.Count)
                return false;

            commandParams = _deviceParams.Commands[index];
            return true;
        }

        /// <summary>
        /// Builds the line description used in log messages.
        /// </summary>
        private String GetPortInfo(LineAddress lineAddress)
        {
            String result;

            GetLineInfo(lineAddress, out var type, out int lineNumber);

            if (lineAddress.LineType == LineType.IP485)
                result = $"IP={lineAddress.IPAddress}, TcpPort={lineAddress.TcpPort}, LineNumber={lineNumber}";
            else
            if (lineAddress.LineType == LineType.TCPIP || lineAddress.LineType == LineType.ModbusTCP)
                result = $"IP={lineAddress.IPAddress}, TcpPort={lineAddress.TcpPort}";
            else
                result = $"TypeLine={DataUtils.EnumToStr(type)}, LineNumber={lineNumber}";

            return result;
        }

        /// <summary>
        /// Maps the line type to the kernel's serial line type and picks the line number field that
        /// belongs to it. TCPIP and ModbusTCP share slt_TCPIP with line number 0. An unlisted type
        /// gives slt_Unknown and 0.
        /// </summary>
        private void GetLineInfo(LineAddress lineAddress, out eTK16L_Serial_Line_Type lineType, out int lineNumber)
        {
            lineType = eTK16L_Serial_Line_Type.slt_Unknown;
            switch (lineAddress.LineType)
            {
                case LineType.RS485:
                    lineType = eTK16L_Serial_Line_Type.slt_RS485;
                    break;
                case LineType.IP485:
                    lineType = eTK16L_Serial_Line_Type.slt_IP485;
                    break;
                case LineType.RS232:
                    lineType = eTK16L_Serial_Line_Type.slt_RS232;
                    break;
                case LineType.TCPIP:
                case LineType.ModbusTCP:
                    lineType = eTK16L_Serial_Line_Type.slt_TCPIP;
                    break;
            }

            lineNumber = 0;
            switch (lineAddress.LineType)
            {
                case LineType.RS485:
                    lineNumber = lineAddress.Rs485Number;
                    break;
                case LineType.IP485:
                    lineNumber = lineAddress.IP485LineNumber;
                    break;
                case LineType.RS232:
                    lineNumber = lineAddress.RS232Number;
                    break;
                case LineType.TCPIP:
                case LineType.ModbusTCP:
                    lineNumber = 0;
                    break;
            }
        }

        /// <summary>
        /// Warns when 60 seconds or more have passed since the previous Work call. On the first
        /// call the stopwatch has not run yet, so its elapsed time is 0 and nothing is logged.
        /// </summary>
        private void CheckAccessChannel(ITK16_L_WatchDog watchdog)
        {
            if (_workTimeout.ElapsedMilliseconds >= 60000)
                Common.LogWarning($"Device.CheckAccessChannel, No access to the port, DeviceID={_deviceParams.DeviceID}, IsRunning={_workTimeout.IsRunning}, Timeout={_workTimeout.ElapsedMilliseconds}", watchdog);
            _workTimeout.Restart();
        }

        /// <summary>
        /// Walks the whole poll list on a link failure. Only the command at index 0 is sent a
        /// LinkFail answer, and that call marks it Complete if it is one-shot. Every other one-shot
        /// command is marked Complete without an answer. A null entry ends the walk.
        /// </summary>
        private void SendCommandsError(AnswerResultCode answerResultCode, ITK16_L_WatchDog watchDog)
        {
            int index = -1;
            while (true)
            {
                watchDog.ToggleWatchDog();

                index++;
                if (!GetCommand(index, out var commandParams))
                    break;

                if (commandParams == null)
                    return;

                if (index == 0)
                    SendAnswerCommand(commandParams, answerResultCode, commandParams.CmndModbus, watchDog);

                if (commandParams.OnePoll)
                    commandParams.ProcessData.State = CommandState.Complete;
            }
        }

        /// <summary>
        /// Publishes one answer with the priority and buffer mode taken from the command's flags,
        /// then records it in the command's StateModbus. The payload is kept in the state only for
        /// OK. One-shot commands are marked Complete, so RemoveCompleteCommands drops them after
        /// the current pass.
        /// </summary>
        private void SendAnswerCommand(CommandParams commandParams, AnswerResultCode resultCode, byte[] cmndModbus, ITK16_L_WatchDog watchdog)
        {
            var dateTime = DateTime.UtcNow;

            _processProtocol.SendAnswerCommand(
                _deviceParams.DeviceID, commandParams.CmndID, GetPriority(commandParams), GetBufferMode(commandParams),
                resultCode, dateTime, cmndModbus, watchdog);

            commandParams.ProcessData.StateModbus.CmndParams = Common.CommandParamsToCmndParams(commandParams);
            commandParams.ProcessData.StateModbus.DateTime = dateTime;
            commandParams.ProcessData.StateModbus.ResultCode = resultCode;
            commandParams.ProcessData.StateModbus.СmndModbus = null;
            if (resultCode == AnswerResultCode.OK)
                commandParams.ProcessData.StateModbus.СmndModbus = cmndModbus;

            if (commandParams.OnePoll)
                commandParams.ProcessData.State = CommandState.Complete;
        }

        /// <summary>
        /// One-shot answers are not buffered; every other command is buffered with Save.
        /// </summary>
        private BufferMode GetBufferMode(CommandParams commandParams)
        {
            if (commandParams.OnePoll)
                return BufferMode.None;
            if (commandParams.PermanentPoll)
                return BufferMode.Save;
            return BufferMode.Save;
        }

        /// <summary>
        /// The checks run in this order, so a one-shot command is Higher whatever its PollPeriod,
        /// and a cyclic one is Lower. Of the rest, a period of 60 minutes or more is Highest and
        /// shorter periods are Normal. AddModbusCommand orders the poll list by this value.
        /// </summary>
        private Quarerio.Public.TK_16L.Priority GetPriority(CommandParams commandParams)
        {
            if (commandParams.OnePoll)
                return Quarerio.Public.TK_16L.Priority.Higher;
            if (commandParams.PermanentPoll)
                return Quarerio.Public.TK_16L.Priority.Lower;
            if (commandParams.PollPeriod >= 60)
                return Quarerio.Public.TK_16L.Priority.Highest;

            return Quarerio.Public.TK_16L.Priority.Normal;
        }

        /// <summary>
        /// Decides whether a command's poll slot has come. Slots are counted from local midnight in
        /// steps of PollPeriod minutes, or 1 second for cyclic commands. The command is due when
        /// the current slot number is above the slot of LastTimePoll, which is then set to now.
        /// One-shot commands are always due. A LastTimePoll from an earlier day counts as slot -1,
        /// so the first check after midnight polls.
        /// </summary>
        private bool IsCmndToSend(CommandParams commandParams)
        {
            var dateTime = DateTime.Now;
            var dateTimeStart = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);

            // Example: a PollPeriod of 15 gives 900000 ms slots, so 10:07 falls in slot 40
            // (36420000 / 900000) and 10:15 starts slot 41.
            int period = commandParams.PollPeriod * 60 * 1000;
            if (commandParams.OnePoll)
                return true;

            // Если циклическая команда, то опрос все равно делается каждую секунду
            if (commandParams.PermanentPoll)
                period = 1 * 1000;

            //Опрос делаем от начала дня, так как нужно опрашивать с одинаковой периодичностью, за границами дня тоже
            //Если опрос устройства идет больше одного дня, то опрос сбрасываем, так как могли поменяться настройки на устройстве, которые нужно считать
            long countPollPrevious = -1;
            long countPollCurrent = -1;
            long b = MilliSecondsBetween(dateTime, dateTimeStart);
            if (b >= 0)
                countPollCurrent = b / period;

            if (commandParams.ProcessData.LastTimePoll >= dateTimeStart)
            {
                long i = MilliSecondsBetween(commandParams.ProcessData.LastTimePoll, dateTimeStart);
                if (i >= 0)
                    countPollPrevious = i / period;
            }

            // Не выполнялся опрос или переход через сутки
            // Если только запустили закрытие, то опрашивали уже на предыдущем интервале
            if (commandParams.ProcessData.LastTimePoll == DateTime.MinValue)
            {
                // On the first check after start, the command polls at once only when the time
                // falls exactly on a slot boundary. Otherwise, for example starting at 10:07 with
                // 15-minute slots, previous is set to 40 and LastTimePoll to now, so the first
                // poll waits for 10:15.
                countPollPrevious = countPollCurrent - 1;
                // Если на момент запуска начало нового интервала опроса, то продолжаем опрос на текущем, так как, возможно, что опрос только что был сделан
                if (b % period != 0)
                {
                    countPollPrevious = countPollCurrent;
                    commandParams.ProcessData.LastTimePoll = dateTime;
                }
            }

            if (countPollCurrent > countPollPrevious)
            {
                commandParams.ProcessData.LastTimePoll = dateTime;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Absolute difference, so argument order does not matter; fractions of a millisecond are
        /// truncated.
        /// </summary>
        private long MilliSecondsBetween(DateTime dateTime1, DateTime dateTime2)
        {
            return (long)Math.Abs((dateTime1 - dateTime2).TotalMilliseconds);
        }

        /// <summary>
        /// Returns the time of four characters plus 1 ms, rounded, in milliseconds. A character is
        /// the data bits plus one start bit plus the numeric value of the StopBits enum, plus one
        /// more for any parity. Example: at 9600 baud with 8 data bits, StopBits.One and no parity,
        /// a character is 10 bits, or 1.0417 ms; 4.1667 + 1 rounds to 5. A baud rate of 0 gives 1.
        /// </summary>
        private uint WaitInterval(CommandParams commandParams)
        {
            int i = commandParams.DataBits + 1 + (int)commandParams.StopBits;
            if (commandParams.Parity != Parity.None)
                i++;

            double result = 0;
            if (commandParams.Baud > 0)
                result = i * 1000d / commandParams.Baud;
            return (uint)Math.Round(result * 4 + 1);
        }

        /// <summary>
        /// Computes CRC16 over all but the last two bytes of the window and compares it with the
        /// value read from those two bytes. A null array, or a window of two bytes or less, fails.
        /// </summary>
        private bool CheckCRC(byte[] answer, int offset, int length)
        {
            if (answer == null || length <= 2)
                return false;

            var checkCRC16 = answer.CRC16(offset, length - 2);
            int i0 = offset + length - 2;
            answer.DataToUInt16(ref i0, false, out ushort cRC16);

            if (checkCRC16 == cRC16)
                return true;
            return false;
        }

        /// <summary>
        /// Clears the masked bits of the answer in place. Each Mask byte i is applied to
        /// answer[MaskOffset + i] as value &amp; ~mask, and positions past the end of the answer
        /// are skipped. Example: a mask of 0x0F on 0x3C leaves 0x30. Nothing happens for an empty
        /// mask or answer.
        /// </summary>
        private void SetMask(ref byte[] answer, CommandParams commandParams)
        {
            if (commandParams.Mask == null || commandParams.Mask.Length == 0 ||
                answer == null || answer.Length == 0)
                return;

            for (int i = 0; i < commandParams.Mask.Length; i++)
                if (commandParams.MaskOffset + i < answer.Length)
                    answer[commandParams.MaskOffset + i] = (byte)(~commandParams.Mask[i] & answer[commandParams.MaskOffset + i]);
        }

        /// <summary>
        /// Decides whether to publish this answer (the return value) and whether the command needs
        /// another try now (completeTry false). Non-cyclic: an empty answer after a real result is
        /// retried up to 3 times before it is accepted. Cyclic: a reading is accepted once it has
        /// been seen 3 times in a row, or after 10 changes since the last accepted reading, and is
        /// then published only if it differs from the last published value. An empty answer after
        /// NotAnswer is never republished.
        /// </summary>
        private bool IsSendAnswer(CommandParams commandParams, byte[] answer, out bool completeTry)
        {
            completeTry = true;

            // The previous answer is kept for the cyclic change test, and the new one is stored
            // before any early return.
            var lastAnswer = commandParams.ProcessData.CurrentAnswer;
            commandParams.ProcessData.CurrentAnswer = answer;

            // Команду без ответа не отправляем
            if (DataUtils.Length(answer) == 0 && commandParams.ProcessData.StateModbus.ResultCode == AnswerResultCode.NotAnswer)
            {
                commandParams.ProcessData.CountAnswerConfirm = 0;
                commandParams.ProcessData.CountResetAnswerConfirm = 0;
                return false;
            }

            if (!commandParams.PermanentPoll)
            {
                // Ответа нет, повторяем опрос несколько раз, что исключить случайное получение пустого ответа
                // Две команды идут рядом. 
                // При второй команде происходит проверка, есть ответ от первой, но ответ еще может прийти, из-за задержки в нашей программе.
                // Получаем в ответе тоже, что и в первый раз, это будет означать, что второго ответа не было.
                if (DataUtils.Length(answer) == 0)
                    if (commandParams.ProcessData.StateModbus.ResultCode != AnswerResultCode.NotAnswer)
                        if (commandParams.ProcessData.CountAnswerConfirm < 3)
                        {
                            // Example: with a last result of OK and an empty answer, tries 1 to 3
                            // raise the counter to 3 and retry. The fourth empty answer falls
                            // through, resets the counter and, unless the check-value test below
                            // says otherwise, is published as NotAnswer.
                            commandParams.ProcessData.CountAnswerConfirm++;
                            completeTry = false;
                            return false;
                        }
                commandParams.ProcessData.CountAnswerConfirm = 0;

                if (!commandParams.OnePoll)
                {
                    // Первый не циклический опрос
                    if (DeviceHelper.IsCheckValue(commandParams))
                        return IsSendValueChange(commandParams, answer);
                }
                return true;
            }

            // Cyclic: an unchanged reading adds one confirmation. At 3 the count is held at 3, so
            // a value that stays stable is accepted on the first try of each later poll.
            if (!DeviceHelper.IsValueChange(commandParams, lastAnswer, answer, false))
            {
                commandParams.ProcessData.CountAnswerConfirm++;
                if (commandParams.ProcessData.CountAnswerConfirm >= 3)
                {
                    commandParams.ProcessData.CountAnswerConfirm = 3;
                    commandParams.ProcessData.CountResetAnswerConfirm = 0;
                }
                else
                    completeTry = false;
            }
            else
            {
                // A changed reading counts as its first sighting. After 10 changes without 3 equal
                // sightings in a row, the try is accepted anyway so that the loop ends.
                commandParams.ProcessData.CountAnswerConfirm = 1;
                commandParams.ProcessData.CountResetAnswerConfirm++;
                if (commandParams.ProcessData.CountResetAnswerConfirm >= 10)
                    commandParams.ProcessData.CountResetAnswerConfirm = 0;
                else
                    completeTry = false;
            }

            if (completeTry)
                if (IsSendValueChange(commandParams, answer))
                    return true;
            return false;
        }

        /// <summary>
        /// True for a command that has never had a result, or when DeviceHelper finds a change from
        /// the last published payload.
        /// </summary>
        private bool IsSendValueChange(CommandParams commandParams, byte[] answer)
        {
            return commandParams.ProcessData.StateModbus.ResultCode == AnswerResultCode.None ||
                DeviceHelper.IsValueChange(commandParams, commandParams.ProcessData.StateModbus.СmndModbus, answer, true);
        }

        /// <summary>
        /// Builds the one-shot follow-up for a probe: a copy whose request is CmndModbusResult,
        /// re-initialised with Init, flagged OnePoll and not cyclic. CopyCommand does not carry
        /// CmndModbusResult over to the copy.
        /// </summary>
        private CommandParams GetResultCommandParams(CommandParams commandParams)
        {
            var commandParamsResult = CopyCommand(commandParams);
            if (DataUtils.Length(commandParams.CmndModbusResult) > 0)
            {
                commandParamsResult.CmndModbus = commandParams.CmndModbusResult;
                commandParamsResult.Init(_deviceParams);
            }
            commandParamsResult.OnePoll = true;
            commandParamsResult.PermanentPoll = false;

            return commandParamsResult;
        }

        /// <summary>
        /// Copies the configuration fields only. CmndModbus and Mask are arrays, so the copy shares
        /// them with the source. ProcessData, CheckValue, CheckValueList and CmndModbusResult are
        /// not taken from the source.
        /// </summary>
        private CommandParams CopyCommand(CommandParams commandParams)
        {
            var result = new CommandParams()
            {
                CmndID = commandParams.CmndID,
                CmndModbus = commandParams.CmndModbus,
                OnePoll = commandParams.OnePoll,
                PermanentPoll = commandParams.PermanentPoll,
                PollPeriod = commandParams.PollPeriod,
                AnswerTimeout = commandParams.AnswerTimeout,
                Baud = commandParams.Baud,
                Parity = commandParams.Parity,
                StopBits = commandParams.StopBits,
                DataBits = commandParams.DataBits,
                Mask = commandParams.Mask,
                MaskOffset = commandParams.MaskOffset,
                Trace = commandParams.Trace,
            };

            return result;
        }

        /// <summary>
        /// Drops the two trailing CRC bytes from a frame built by _modbusClient; arrays shorter
        /// than two bytes are returned as they are.
        /// </summary>
        private byte[] RemoveCRC(byte[] cmnd)
        {
            if (DataUtils.Length(cmnd) < 2)
                return cmnd;
            var result = cmnd.GetData(0, cmnd.Length - 2);
            return result;
        }

        /// <summary>
        /// The request holds a 48-bit map in its first 6 bytes, followed by one float per set bit.
        /// Each set bit i names register i*2, plus 96 for CmndID 48127. Every existing plain read
        /// command whose register range holds one of those registers is copied into a cyclic
        /// check-value command, using the byte offset and delta of the first such register. The
        /// copies are added without replacing an equal command. If the floats run out, nothing is
        /// added.
        /// </summary>
        private void AddDeltaCommands(CommandParams commandParams, ITK16_L_WatchDog watchDog)
        {
            if (DataUtils.Length(commandParams.CmndModbus) < 6)
                return;
            var deltas = new List<DeltaParams>();
            // The floats start right after the 6-byte map, one per set bit, in bit order.
            int i0 = 6;
            for (int i = 0; i < 48; i++)
            {
                // Биты записаны в обратной последовательности
                byte b1 = (byte)(7 - i % 8);
                // Bit i sits in byte i/8 at bit 7 - i%8; for example, i = 9 is bit 6 of byte 1.
                byte b2 = (byte)(i / 8);
                if (commandParams.CmndModbus[b2].IsSetBit(b1))
                {
                    var delta = new DeltaParams { AddressReg = 0 };
                    if (commandParams.CmndID == 48127)
                        delta.AddressReg = 32 * 3;
                    delta.AddressReg = (ushort)(delta.AddressReg + i * 2);
                    if (!commandParams.CmndModbus.DataToSingle(ref i0, true, out delta.DeltaValue))
                        return;
                    deltas.Add(delta);
                }
            }

            if (deltas.Count == 0)
                return;

            var commands = new List<CommandParams>();
            int i1 = 0;
            while (true)
            {
                if (!GetCommand(i1, out var commandParams2))
                    break;
                i1++;

                // Commands that already check a value are left alone, which also keeps copies made
                // by an earlier call from being copied again.
                if (commandParams2.CheckValue.CheckValue)
                    continue;

                // The stored request is converted with GetCommandRtu and decoded as a Read Holding
                // or Read Input Registers request; any other request is skipped.
                var cmndModbus = Common.GetCommandRtu(commandParams2.CmndModbus);
                if (!_modbusServer.DecodeReadHoldingRegisters(cmndModbus, out byte unitId, out ushort address, out ushort count))
                    if (!_modbusServer.DecodeReadInputRegisters(cmndModbus, out unitId, out address, out count))
                        continue;

                bool contain = false;
                byte offsetValue = 0;
                float deltaValue = 0;
                for (int i = 0; i < deltas.Count; i++)
                    if (deltas[i].AddressReg >= address && deltas[i].AddressReg < address + count)
                    {
                        // Byte offset of the register in an RTU read answer: the unit, function
                        // and byte count take 3 bytes, then each register takes 2. Example: a read
                        // starting at register 10 that holds delta register 14 gives 3 + 2*4 = 11.
                        offsetValue = (byte)(3 + 2 * (deltas[i].AddressReg - address));
                        deltaValue = deltas[i].DeltaValue;
                        contain = true;
                        break;
                    }
                if (!contain)
                    continue;

                // The copy keeps the original CmndID, so adding it replaces the original plain
                // command in the list.
                commandParams2 = CopyCommand(commandParams2);
                commandParams2.PermanentPoll = true;
                commandParams2.OnePoll = false;
                commandParams2.CheckValue.CheckValue = true;
                commandParams2.CheckValue.OffsetValue = offsetValue;
                commandParams2.CheckValue.DeltaValue = deltaValue;
                commandParams2.CheckValue.CurrentValue = null;

                commands.Add(commandParams2);
            }

            // The copies are added only after the scan, since each add replaces entries in the
            // list being walked by index.
            for (int i = 0; i < commands.Count; i++)
                AddModbusCommand(commands[i], false, watchDog);
        }

        /// <summary>
        /// Replaces the request with nine cyclic probe commands under fixed IDs. Each probe reads
        /// one holding register and carries a larger block read as CmndModbusResult, which Work
        /// sends as a follow-up when the probe's answer is to be published. Both frames come from
        /// _modbusClient with their CRC removed, and each add replaces any command with the same
        /// ID. Two of the probes, 44407 and 44408, read the same register but have different
        /// follow-ups.
        /// </summary>
        private void AddOZNACommands(CommandParams commandParams, ITK16_L_WatchDog watchDog)
        {
            byte unitId = 0;
            // Адрес возможно не указывается в команде
            if (DataUtils.Length(commandParams.CmndModbus) > 0)
                unitId = commandParams.CmndModbus[0];

            var commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44402;
            // The other settings come from the copied request; only the ID, frames and poll flags
            // are overridden.
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 98, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 98, 96));
            AddModbusCommand(commandParams_2, watchDog);

            commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44403;
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 198, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 198, 96));
            AddModbusCommand(commandParams_2, watchDog);

            commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44404;
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 298, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 298, 108));
            AddModbusCommand(commandParams_2, watchDog);

            commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44407;
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 498, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 498, 158));
            AddModbusCommand(commandParams_2, watchDog);

            commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44408;
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 498, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 656, 176));
            AddModbusCommand(commandParams_2, watchDog);

            commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44405;
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 898, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 898, 46));
            AddModbusCommand(commandParams_2, watchDog);

            commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44406;
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 974, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 940, 36));
            AddModbusCommand(commandParams_2, watchDog);

            commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44412;
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 996, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 996, 110));
            AddModbusCommand(commandParams_2, watchDog);

            commandParams_2 = CopyCommand(commandParams);
            commandParams_2.CmndID = 44413;
            commandParams_2.CmndModbus = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 1294, 1));
            commandParams_2.PermanentPoll = true;
            commandParams_2.OnePoll = false;
            commandParams_2.CmndModbusResult = RemoveCRC(_modbusClient.CommandReadHoldingRegisters(unitId, 1294, 52));
            AddModbusCommand(commandParams_2, watchDog);
        }

        /// <summary>
        /// Walks backward so that removals do not shift entries not yet visited. The watchdog is
        /// also toggled every 100 indexes on long lists.
        /// </summary>
        private void RemoveCompleteCommands(ITK16_L_WatchDog watchDog)
        {
            for (var i = _deviceParams.Commands.Count - 1; i >= 0; i--)
            {
                if (_deviceParams.Commands[i].ProcessData.State == CommandState.Complete)
                {
                    watchDog.ToggleWatchDog();

                    ushort cmndID = _deviceParams.Commands[i].CmndID;
                    RemoveCommand(_deviceParams.Commands[i]);
                    Common.Log($"Device.RemoveCompleteCommands, Remove command, DeviceID={_deviceParams.DeviceID}, CmndID={cmndID}, CountCommands={_deviceParams.Commands.Count}", watchDog);
                }
                if (i % 100 == 0)
                    watchDog.ToggleWatchDog();
            }
        }

        /// <summary>
        /// The save watchdog is restarted only when the command was actually in the list.
        /// </summary>
        private void RemoveCommand(CommandParams commandParams)
        {
            if (_deviceParams.Commands.Remove(commandParams))
                _processProtocol.ProcessCommand.RestartSaveWatchdog();
        }

        /// <summary>
        /// Finds a command equal in every compared field; see EqualCommandParams.
        /// </summary>
        private bool ExistCommand(CommandParams commandParams, out CommandParams existCommandParams)
        {
            existCommandParams = null;
            for (int i = 0; i < _deviceParams.Commands.Count; i++)
                if (EqualCommandParams(_deviceParams.Commands[i], commandParams))
                {
                    existCommandParams = _deviceParams.Commands[i];
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Finds the first command with the given ID.
        /// </summary>
        private bool ExistCommand(ushort cmndID, out CommandParams existCommandParams)
        {
            existCommandParams = null;
            for (int i = 0; i < _deviceParams.Commands.Count; i++)
                if (_deviceParams.Commands[i].CmndID == cmndID)
                {
                    existCommandParams = _deviceParams.Commands[i];
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Compares configuration and check values field by field. Trace, CmndModbusResult and
        /// ProcessData are not compared, so two commands that differ only in those count as equal.
        /// </summary>
        private bool EqualCommandParams(CommandParams commandParams1, CommandParams commandParams2)
        {
            if (commandParams1.CmndID != commandParams2.CmndID) return false;
            if (!commandParams1.CmndModbus.IsEqual(commandParams2.CmndModbus)) return false;
            if (commandParams1.OnePoll != commandParams2.OnePoll) return false;
            if (commandParams1.PermanentPoll != commandParams2.PermanentPoll) return false;
            if (commandParams1.PollPeriod != commandParams2.PollPeriod) return false;
            if (commandParams1.AnswerTimeout != commandParams2.AnswerTimeout) return false;
            if (commandParams1.Baud != commandParams2.Baud) return false;
            if (commandParams1.Parity != commandParams2.Parity) return false;
            if (commandParams1.StopBits != commandParams2.StopBits) return false;
            if (commandParams1.DataBits != commandParams2.DataBits) return false;
            if (!commandParams1.Mask.IsEqual(commandParams2.Mask)) return false;
            if (commandParams1.MaskOffset != commandParams2.MaskOffset) return false;
            if (!DataUtils.EqualStruct(commandParams1.CheckValue, commandParams2.CheckValue)) return false;

            if (DataUtils.Length(commandParams1.CheckValueList) != DataUtils.Length(commandParams2.CheckValueList)) return false;
            for (int i = 0; i < DataUtils.Length(commandParams1.CheckValueList); i++)
                if (!DataUtils.EqualStruct(commandParams1.CheckValueList[i], commandParams2.CheckValueList[i])) return false;

            return true;
        }

        /// <summary>
        /// Answers a repeated add request from stored state, but only for cyclic commands without a
        /// follow-up that have had a result. Stored data goes out as OK; otherwise NotAnswer is
        /// sent with the request bytes. Other commands get no answer here.
        /// </summary>
        private void SendStateCommand(CommandParams commandParams, ITK16_L_WatchDog watchdog)
        {
            Common.Log($"Device.SendStateCommand, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}, PermanentPoll={commandParams.PermanentPoll}, PollPeriod={commandParams.PollPeriod}, СmndModbus=({DataUtils.DataToStr(commandParams.ProcessData.StateModbus.СmndModbus)})", watchdog);

            var sate = commandParams.ProcessData.StateModbus;

            // A probe's state holds its own read, not its follow-up's answer, so it is not resent.
            if (commandParams.PermanentPoll && DataUtils.Length(commandParams.CmndModbusResult) == 0)
                if (sate.ResultCode != AnswerResultCode.None)
                {
                    if (DataUtils.Length(sate.СmndModbus) > 0)
                    {
                        if (commandParams.PermanentPoll)
                            SendAnswerCommand(commandParams, AnswerResultCode.OK, sate.СmndModbus, watchdog);
                    }
                    else
                        SendAnswerCommand(commandParams, AnswerResultCode.NotAnswer, commandParams.CmndModbus, watchdog);
                }
            Common.Log($"Device.SendStateCommand - OK", watchdog);
        }

        private void AddModbusCommand(CommandParams commandParams, ITK16_L_WatchDog watchDog)
        {
            AddModbusCommand(commandParams, true, watchDog);
        }

        /// <summary>
        /// If a command with the same ID exists and removeEqual is false while an exactly equal
        /// command exists, nothing changes. Otherwise the old command is removed and its Trace flag
        /// passes to the new one. The list is then trimmed if it holds more than 500 entries, and
        /// the new command is inserted by priority.
        /// </summary>
        private void AddModbusCommand(CommandParams commandParams, bool removeEqual, ITK16_L_WatchDog watchDog)
        {
            Common.Log($"Device.AddModbusCommand, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}, CheckValue=({Common.CheckValueParamsToStr(commandParams.CheckValue)}), CheckValueList=({Common.CheckValueParams2ListToStr(commandParams.CheckValueList)}), CmndModbusResult=({DataUtils.DataToStr(commandParams.CmndModbusResult)}), RemoveEqual={removeEqual}", watchDog);

            if (ExistCommand(commandParams.CmndID, out CommandParams existCommandParams))
            {
                //Команда с таким номером есть
                if (!removeEqual && ExistCommand(commandParams, out _))
                {
                    //Удалять команды с такими же параметрами не нужно и точно такая команда есть
                    Common.Log($"Device.AddModbusCommand - OK, Exist equal command, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}", watchDog);
                    return;
                }

                commandParams.Trace = existCommandParams.Trace;

                RemoveCommand(existCommandParams);
                Common.Log($"Device.AddModbusCommand, Remove equal command, DeviceID={_deviceParams.DeviceID}, CmndID={commandParams.CmndID}", watchDog);
            }

            // With more than 500 entries, find the run of commands at the end that share the last
            // command's priority and remove the first of that run. Example: priorities [Higher,
            // Normal, Lower, Lower] remove index 2. If all entries share one priority, index 0 is
            // removed.
            if (_deviceParams.Commands.Count > 500)
            {
                Common.LogWarning($"Device.AddModbusCommand, Overflow list commands, DeviceID={_deviceParams.DeviceID}, CountCommands={_deviceParams.Commands.Count}", watchDog);
                int index = 0;  //Удаляем команды с низким приоритетом, начиная с конца
                var priority = GetPriority(_deviceParams.Commands[_deviceParams.Commands.Count - 1]);
                for (int i = _deviceParams.Commands.Count - 2; i >= 0; i--)    //Удаляем команды с самым низким приоритетом
                    if (GetPriority(_deviceParams.Commands[i]) != priority)
                    {
                        index = i + 1;
                        break;
                    }
                _deviceParams.Commands.RemoveAt(index);
            }

            // Inserts before the first command whose priority value is less than the new one's, so
            // the new command goes after every command of equal or greater value.
            int index2 = _deviceParams.Commands.Count;
            for (int i = 0; i < _deviceParams.Commands.Count; i++)
                if (GetPriority(_deviceParams.Commands[i]) < GetPriority(commandParams))
                {
                    index2 = i;
                    break;
                }

            _deviceParams.Commands.Insert(index2, commandParams);
            // Every insert restarts the save watchdog, as RemoveCommand does on removal.
            _processProtocol.ProcessCommand.RestartSaveWatchdog();

            Common.Log($"Device.AddModbusCommand - OK, DeviceID={_deviceParams.DeviceID}, CommandParams=({Common.CommandParamsToStr(commandParams)}), Index={index2}, CountCommands={_deviceParams.Commands.Count}", watchDog);
        }

        /// <summary>
        /// Returns true to hold back a cyclic command whose last send got no answer, until
        /// RestartPeriod has passed since that send. Any other command is never held back here.
        /// </summary>
        private bool IsCmndWaitTimeout(CommandParams commandParams)
        {
            // Циклический опрос, команда была отправлена, ответа нет
            if (commandParams.PermanentPoll &&
                commandParams.ProcessData.SendTimeout.IsRunning &&
                commandParams.ProcessData.SendTimeout.ElapsedMilliseconds < Settings.AppParams.RestartPeriod &&    //Если была смена настроек, то AnswerTimeout могут быть увеличены
                commandParams.ProcessData.StateModbus.ResultCode == AnswerResultCode.NotAnswer)
                return true;
            return false;
        }
        #endregion
    }
}
