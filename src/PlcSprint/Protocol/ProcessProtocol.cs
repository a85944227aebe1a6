/*
 * Runs request/response exchanges with a modem over an ITransfer. Each public operation bumps the
 * shared byte packet marker and asks ClientCommand to build one or more units tagged with it. It
 * wraps them in a command addressed to the modem and hands the bytes to the central SendCommand
 * loop. That loop writes, polls the transport in 10 ms reads, resends on timeout or error answers
 * up to three times, and stops at the first decoded answer that carries no SendData unit; SendData
 * frames go into a bounded queue that ReceiveDataAsync drains oldest first. Callers decode the
 * answer unit by unit with the markers they sent and throw ProtocolExceptionDecodeError when any
 * step returns false. The transport reports receive progress through ComleteReceive, which shares
 * the filter flag and received byte count with the send loop.
 */
namespace PlcSprint.Protocol {
  using System;
  using System.Collections.Generic;
  using Quarerio.Common.Shared;
  using Quarerio.Public;

  //-------------------------------------------------------------------------
  //
  // ProcessProtocol
  // 
  // Протокол обработки
  //
  //-------------------------------------------------------------------------
  public class ProcessProtocol {

    // Таймаут ответа по умолчанию
    private const int _timeout = 30000;

    // Количество повторных запросов при таймауте ответа
    private const byte _countTry = 3;

    // Таймаут приема ответа при запросе
    private const int _receiveDataTimeOutMs = 10;

    // Максимальное количество несвязанных ответов SendData
    private const int _maxCountReceiveCmnds = 100;

    // Транспорт
    private readonly ITransfer _transfer;

    // Объект протокола обмена
    private readonly ClientCommand _protocol = new ClientCommand();

    // Таймер ответа
    private readonly Stopwatch _timerAnswer = new Stopwatch();

    // Фильтровать ответ
    private bool _filterAnswer = false;

    // Маркер пакетирования
    private byte _packetMarker = 0;

    // Количество принятых байтов
    private int _receivedCount = 0;

    // список команд, принятых как ответы на запросы Модема
    // для последующего сравнения с запросами Хоста       
    private readonly List<byte[]> _receiveDataCmnds = new List<byte[]>();

    //-------------------------------------------------------------------------
    // public
    //-------------------------------------------------------------------------
    public ProcessProtocol(ITransfer transfer) {
      _transfer = transfer;
      // Hooks ComleteReceive into the transport before any exchange can run. Receive completion
      // then goes through ClientCommand with the current _filterAnswer value, and _receivedCount
      // is updated on each call. SendCommand compares that count between passes and pushes its
      // 30000 ms deadline forward while bytes keep arriving.
      _transfer.OnCompleteReceive = ComleteReceive;

    } // ProcessProtocol

    public string LineInfo {
      // Taken from the transport on every read and not cached. SendCommand's traces use it to tell
      // lines apart.
      get { return _transfer.LineInfo; }
    }

    public bool Connected {
      // Reflects only the transport's own state. Nothing in this class tracks or changes
      // connection state apart from Connect and Disconnect.
      get { return _transfer.Connected; }
    }

    public void Connect() {
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.Connect, Transfer.LineInfo=({0})", _transfer.LineInfo);
      }
      // An exception from the transport propagates out and skips the OK trace. The packet marker
      // and the queued SendData frames are not reset on connect.
      _transfer.Connect();
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.Connect - OK");
      }
    }

    public void Disconnect() {
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.Disconnect, Transfer.LineInfo=({0})", _transfer.LineInfo);
      }
      // Queued SendData frames in _receiveDataCmnds survive a disconnect and can still be dequeued
      // by ReceiveDataAsync after a reconnect.
      _transfer.Disconnect();
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.Disconnect - OK");
      }
    }

    public void PurgeBuffer() {
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.PurgeBuffer, Transfer.LineInfo=({0})", _transfer.LineInfo);
      }
      // Clears only the transport's buffer. The _receiveDataCmnds queue and _packetMarker are left
      // as they are, so frames queued before the purge are still returned by ReceiveDataAsync.
      _transfer.PurgeBuffer();
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.PurgeBuffer - OK");
      }
    }

    // Чтение серийного номера
    public void ReadSerialNumber(uint address, out uint serialNumber) {

      // Most single-value requests below repeat this shape: trace, bump the marker, build one
      // unit, send, decode, throw on mismatch, trace the result. Only the unit builder, its
      // decoder and the output types change between them.
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadSerialNumber, Address={0}", 
          LogHelper.HexToStr(address));
      }
      // The marker is a byte, so under default unchecked arithmetic it goes from 255 back to 0 and
      // values repeat after 256 requests. It is incremented before building, so the unit and the
      // command header both carry the new value.
      _packetMarker++;
      Unit[] units = new Unit[] { _protocol.ReadSerialNumber(_packetMarker) };
      // Every modem-directed request uses destination PlcIII and interface ExternalProgram with
      // the modem's own address. Only SendDataSync and SendDataAsync build commands aimed at a
      // remote node with destination Host.
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      // Waits up to 30000 ms per try and makes at most three tries. If no answer comes it throws
      // ProtocolExceptionNoAnswer, and if the last try gets an error answer it throws
      // ProtocolExceptionAnswerError, so nothing after this line runs on those paths. The answer
      // it returns has no SendData unit, because such frames are diverted to the queue.
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      // The || chain short-circuits in order. A packet that fails to decode never reaches the
      // length check, and the length check guards the Units[0] index. When an earlier check fails,
      // the unit decoder is never called and the method throws, so serialNumber needs no default
      // value.
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadSerialNumber(packet.Payload.Units[0], _packetMarker, out serialNumber)) {
        // The message embeds the raw answer as text. When the packet decoded but the unit did not,
        // this is the only record of what the modem sent.
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadSerialNumber, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      // Reached only after every check above passed. The serial number is then printed in hex with
      // at least four digits.
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadSerialNumber - OK, SerialNumber=0x{0:X4}", serialNumber);
      }

    } // ReadSerialNumber

    // Чтение режима модема
    public void ReadDeviceMode(uint address, out ModemMode modemMode) {

      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadDeviceMode, Address={0}",
          LogHelper.HexToStr(address));
      }
      // Same exchange as ReadSerialNumber. The decoded unit yields a ModemMode enum, printed
      // through EnumToStr rather than as a number.
      _packetMarker++;
      Unit[] units = new Unit[] { _protocol.ReadDeviceMode(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      // A read of the mode leaves it unchanged. WriteModemMode and InitMaster's decoded ModemMode
      // are the other places where the mode appears.
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;        
      if (!_protocol.DecodeCommand(answer, out packet)
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadDeviceMode(packet.Payload.Units[0], _packetMarker, out modemMode)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadDeviceMode, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadDeviceMode - OK, ModemMode={0}", 
          DataUtils.EnumToStr(modemMode));
      }

    } // ReadDeviceMode

    // Чтение размеров буферов
    public void ReadBuffersSize(uint address, out ushort sizeRx, out ushort sizeTx) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadBuffersSize, Address={0}",
          LogHelper.HexToStr(address));
      }
      _packetMarker++;
      // One request unit, but its decoder fills two outputs, receive size first and transmit size
      // second. InitMaster reads the same pair as part of its batch.
      Unit[] units = new Unit[] { _protocol.ReadBuffersSize(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadBuffersSize(packet.Payload.Units[0], _packetMarker, out sizeRx, out sizeTx)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadBuffersSize, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadBuffersSize - OK, SizeRx={0}, SizeTx={1}", 
          sizeRx, sizeTx);
      }

    } // ReadBuffersSize

    // Запись глобального фактора периода
    public void WriteGlobalScanFactor(uint address, uint scanPeriod) {
      
      // Unlike most methods here, the start and end of this write are traced without an IsTrace
      // check, so they are emitted at any trace level.
      BelrilixDiagnose.WriteLine("ProcessProtocol.WriteGlobalScanFactor, Address={0}, ScanPeriod={1}",
        LogHelper.HexToStr(address), scanPeriod);
      _packetMarker++;
      // A single value applies to all phases. WriteScanFactor sets one phase, and InitMaster
      // chooses between the two forms through UseOnlyPhaseA.
      Unit[] units = new Unit[] { _protocol.WriteGlobalScanFactor(_packetMarker, scanPeriod) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      // The write decoder returns only success or failure and gives back no value. The write
      // counts as done once the acknowledgement unit decodes with the marker it was sent with;
      // nothing reads the period back.
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeWriteGlobalScanFactor(packet.Payload.Units[0], _packetMarker)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WriteGlobalScanFactor, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      BelrilixDiagnose.WriteLine("ProcessProtocol.WriteGlobalScanFactor - OK");

    } // WriteGlobalScanFactor

    // Чтение фактора периода
    public void ReadScanFactor(uint address, PlcPhase phase, out uint scanPeriod) {

      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadScanFactor, Address={0}, Phase={1}",
          LogHelper.HexToStr(address), DataUtils.EnumToStr(phase));
      }
      _packetMarker++;
      // The phase is passed to both the builder and the decoder. The decoder therefore gets the
      // phase that was asked for as well as the marker.
      Unit[] units = new Unit[] { _protocol.ReadScanFactor(_packetMarker, phase) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadScanFactor(packet.Payload.Units[0], _packetMarker, phase, out scanPeriod)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadScanFactor, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadScanFactor - OK, ScanPeriod={0}", scanPeriod);
      }

    } // ReadScanFactor

    // Чтение рабочего времени
    public void ReadWorkTimer(uint address, out uint workTimerS) {  

      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadWorkTimer, Address={0}",
          LogHelper.HexToStr(address));
      }
      _packetMarker++;
      // Has the same shape as ReadSerialNumber. The decoded counter comes back as a uint in
      // workTimerS.
      Unit[] units = new Unit[] { _protocol.ReadWorkTimer(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadWorkTimer(packet.Payload.Units[0], _packetMarker, out workTimerS)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadWorkTimer, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadWorkTimer - OK, workTimerS={0}", workTimerS);
      }

    } // ReadWorkTimer

    // Чтение маркера перезапуска
    public void ReadRestartMarker(uint address, out uint restartMarker) {

      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadRestartMarker, Address={0}",
          LogHelper.HexToStr(address));
      }
      _packetMarker++;
      // Reads a single uint the same way as the other reads. Nothing here compares it with an
      // earlier value, so any restart check is left to the caller.
      Unit[] units = new Unit[] { _protocol.ReadRestartMarker(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadRestartMarker(packet.Payload.Units[0], _packetMarker, out restartMarker)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadRestartMarker, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadRestartMarker - OK, restartMarker={0}", restartMarker);
      }

    } // ReadRestartMarker

    // Запись фактора порога мощности
    public void WritePowerFactor(uint address, uint power) {
      
      // Like WriteGlobalScanFactor, this write is traced at any trace level rather than only under
      // Debug.
      BelrilixDiagnose.WriteLine("ProcessProtocol.WritePowerFactor, Address={0}, power={1}",
        LogHelper.HexToStr(address), power);
      _packetMarker++;
      // Sends the given power value in one unit. Only the acknowledgement is decoded afterwards.
      Unit[] units = new Unit[] { _protocol.WritePowerFactor(_packetMarker, power) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeWritePowerFactor(packet.Payload.Units[0], _packetMarker)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WritePowerFactor, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      BelrilixDiagnose.WriteLine("ProcessProtocol.WritePowerFactor - OK");

    } // WritePowerFactor

    // Запись фактора периода
    public void WriteScanFactor(uint address, PlcPhase phase, uint scanPeriod) {
      
      // Traced without an IsTrace check. Note that InitMaster with UseOnlyPhaseA set writes 0 for
      // phases B and C through the same unit builder.
      BelrilixDiagnose.WriteLine("ProcessProtocol.WriteScanFactor, Address={0}, Phase={1}, ScanPeriod={2}",
        LogHelper.HexToStr(address), DataUtils.EnumToStr(phase), scanPeriod);
      _packetMarker++;
      Unit[] units = new Unit[] { _protocol.WriteScanFactor(_packetMarker, phase, scanPeriod) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeWriteScanFactor(packet.Payload.Units[0], _packetMarker, phase)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WriteScanFactor, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      BelrilixDiagnose.WriteLine("ProcessProtocol.WriteScanFactor - OK");

    } // WriteScanFactor

    // Чтение таймаута обрыва связи
    public void ReadHostDeviceTimeout(uint address, out uint timeout) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadHostDeviceTimeout, Address={0}",
          LogHelper.HexToStr(address));
      }
      _packetMarker++;
      // Builds its own unit type and is separate from ReadHostDeviceTimeoutFin, which reads a
      // second timeout value through a different builder.
      Unit[] units = new Unit[] { _protocol.ReadHostDeviceTimeout(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadHostDeviceTimeout(packet.Payload.Units[0], _packetMarker, out timeout)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadHostDeviceTimeout, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadHostDeviceTimeout - OK, Timeout={0}", timeout);
      }

    } // ReadHostDeviceTimeout

    // Запись таймаута обрыва связи
    public void WriteHostDeviceTimeout(uint address, uint timeout) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteHostDeviceTimeout, Address={0}, Timeout={1}",
          LogHelper.HexToStr(address), timeout);
      }
      _packetMarker++;
      // Only the acknowledgement is checked. The value written is not read back.
      Unit[] units = new Unit[] { _protocol.WriteHostDeviceTimeout(_packetMarker, timeout) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1 
          || !_protocol.DecodeWriteHostDeviceTimeout(packet.Payload.Units[0], _packetMarker)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WriteHostDeviceTimeout, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteHostDeviceTimeout - OK");
      }

    } // WriteHostDeviceTimeout

    // Запись режима модема
    public void WriteModemMode(uint address, ModemMode mode) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        // The mode is formatted with its default string conversion here, while the read side uses
        // EnumToStr.
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteModemMode, Address={0}, mode={1}",
          LogHelper.HexToStr(address), mode);
      }
      _packetMarker++;
      // Changing the mode is sent as a single unit in its own command. InitMaster only reads the
      // mode and never writes it.
      Unit[] units = new Unit[] { _protocol.WriteModemMode(_packetMarker, mode) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeWriteModemMode(packet.Payload.Units[0], _packetMarker)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WriteModemMode, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteModemMode - OK");
      }

    } // WriteModemMode

    // Чтение таймаута обрыва связи окончание передачи
    public void ReadHostDeviceTimeoutFin(uint address, out uint timeout) {

      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadHostDeviceTimeoutFin, Address={0}",
          LogHelper.HexToStr(address));
      }
      _packetMarker++;
      // The Fin pair of timeout methods uses its own builders and decoders but the same one-unit
      // exchange as ReadHostDeviceTimeout.
      Unit[] units = new Unit[] { _protocol.ReadHostDeviceTimeoutFin(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadHostDeviceTimeoutFin(packet.Payload.Units[0], _packetMarker, out timeout)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadHostDeviceTimeoutFin, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadHostDeviceTimeoutFin - OK, Timeout={0}", timeout);
      }

    } // ReadHostDeviceTimeoutFin

    // Запись таймаута обрыва связи окончание передачи
    public void WriteHostDeviceTimeoutFin(uint address, uint timeout) {

      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteHostDeviceTimeoutFin, Address={0}, Timeout={1}",
          LogHelper.HexToStr(address), timeout);
      }
      _packetMarker++;
      // Mirrors WriteHostDeviceTimeout for the Fin value. As with the other writes, success means
      // only that the acknowledgement decoded.
      Unit[] units = new Unit[] { _protocol.WriteHostDeviceTimeoutFin(_packetMarker, timeout) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1 
          || !_protocol.DecodeWriteHostDeviceTimeoutFin(packet.Payload.Units[0], _packetMarker)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WriteHostDeviceTimeoutFin, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteHostDeviceTimeoutFin - OK");
      }

    } // WriteHostDeviceTimeoutFin

    // Чтение скорости
    public void ReadHostBaudRate(uint address, out uint baudrate) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadHostBaudRate, Address={0}", LogHelper.HexToStr(address));
      }
      _packetMarker++;
      // The rate is returned as a plain uint from the decoder.
      Unit[] units = new Unit[] { _protocol.ReadHostBaudRate(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadHostBaudRate(packet.Payload.Units[0], _packetMarker, out baudrate)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadHostBaudRate, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadHostBaudRate - OK, Baudrate={0}", 
          baudrate);
      }

    } // ReadHostBaudRate

    // Запись скорости
    public void WriteHostBaudRate(uint address, uint baudrate) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteHostBaudRate, Address={0}, Baudrate={1}",
          LogHelper.HexToStr(address), baudrate);
      }
      _packetMarker++;
      // Only sends the new rate to the modem. The transport's own line settings are not touched
      // here, so any matching change on this side is left to the caller.
      Unit[] units = new Unit[] { _protocol.WriteHostBaudRate(_packetMarker, baudrate) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1 
          || !_protocol.DecodeWriteHostBaudRate(packet.Payload.Units[0], _packetMarker)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WriteHostBaudRate, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteHostBaudRate - OK");
      }

    } // WriteHostBaudRate

    // Чтение маршрута
    public void ReadRoute(uint address, PlcPhase phase, out uint[] route) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadRoute, Address={0}, Phase={1}",
          LogHelper.HexToStr(address), DataUtils.EnumToStr(phase));
      }
      _packetMarker++;
      // The decoder allocates and returns the route array. Its length is whatever the answer
      // contains.
      Unit[] units = new Unit[] { _protocol.ReadRoute(_packetMarker, phase) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadRoute(packet.Payload.Units[0], _packetMarker, phase, out route)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadRoute, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadRoute - OK, Route=({0})", LogHelper.HexListToStr(route));
      }

    } // ReadRoute

    // Запись маршрута
    public void WriteRoute(uint address, PlcPhase phase, uint[] route) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteRoute, Address={0}, Phase={1}, Route=({2})",
          LogHelper.HexToStr(address), DataUtils.EnumToStr(phase), LogHelper.HexListToStr(route));
      }
      _packetMarker++;
      // The route array is passed to the builder as given, and the trace above prints it as a hex
      // list.
      Unit[] units = new Unit[] { _protocol.WriteRoute(_packetMarker, phase, route) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1 
          || !_protocol.DecodeWriteRoute(packet.Payload.Units[0], _packetMarker, phase)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WriteRoute, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteRoute - OK");
      }

    } // WriteRoute

    // Чтение списка узлов
    public void ReadNodeList(uint address, uint offset, uint count, out PhaseNodes[] phaseNodes) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadNodeList, Address={0}, Offset={1}, Count={2}", 
          LogHelper.HexToStr(address), offset, count);
      }
      // All three units share this one marker value. They are told apart by phase and by their
      // position in the payload, not by marker.
      _packetMarker++;
      Unit[] units = new Unit[] { 
        _protocol.ReadNodeList(_packetMarker, PlcPhase.PhaseA, offset, count),
        _protocol.ReadNodeList(_packetMarker, PlcPhase.PhaseB, offset, count),
        _protocol.ReadNodeList(_packetMarker, PlcPhase.PhaseC, offset, count)
      };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      uint readOffsetA, readOffsetB, readOffsetC;
      // Allocated before decoding because the decoder calls write straight into the elements'
      // TotalCount and SerialNumbers fields through out. Element i always holds phase A, B, C in
      // that order.
      phaseNodes = new PhaseNodes[3] { 
        new PhaseNodes() { Phase = PlcPhase.PhaseA },
        new PhaseNodes() { Phase = PlcPhase.PhaseB },
        new PhaseNodes() { Phase = PlcPhase.PhaseC }
      };
      // At least three units are required, and unit 0 is decoded as phase A, unit 1 as B and unit
      // 2 as C. An answer that has the phases in another order fails here.
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 3
          || !_protocol.DecodeReadNodeList(packet.Payload.Units[0], _packetMarker, 
              PlcPhase.PhaseA, out readOffsetA, out phaseNodes[0].TotalCount, out phaseNodes[0].SerialNumbers)
          || !_protocol.DecodeReadNodeList(packet.Payload.Units[1], _packetMarker, 
              PlcPhase.PhaseB, out readOffsetB, out phaseNodes[1].TotalCount, out phaseNodes[1].SerialNumbers)
          || !_protocol.DecodeReadNodeList(packet.Payload.Units[2], _packetMarker, 
              PlcPhase.PhaseC, out readOffsetC, out phaseNodes[2].TotalCount, out phaseNodes[2].SerialNumbers)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadNodeList, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      // Проверка смещений
      if (readOffsetA != offset || readOffsetB != offset || readOffsetC != offset) {
        // Each phase must echo the requested offset. For example, a request with offset 20 that
        // gets offsets 20, 0, 20 back throws ProtocolExceptionAnwerIncorrect here even though all
        // three units decoded, and the out array has already been filled.
        throw new ProtocolExceptionAnwerIncorrect(
        string.Format(
          "ProcessProtocol.ReadNodeList, Incorrect answer, Offset={0}, ReadOffsetA={1}, ReadOffsetB={2}, ReadOffsetC={3}", 
          offset, readOffsetA, readOffsetB, readOffsetC)
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadNodeList - OK, PhaseNodes=({0})", 
          LogHelper.PhaseNodesListToStr(phaseNodes));
      }

    } // ReadNodeList

    // Чтение списка узлов
    public void ReadNodeList(uint address, PlcPhase phase, uint offset, uint count, out uint totalCount, out uint[] serialNumbers) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadNodeList, Address={0}, Phase={1}, Offset={2}, Count={3}",
          LogHelper.HexToStr(address), DataUtils.EnumToStr(phase), offset, count);
      }
      _packetMarker++;
      // Single-phase form of the request above. It costs one unit instead of three and returns the
      // total count and serial numbers directly.
      Unit[] units = new Unit[] { _protocol.ReadNodeList(_packetMarker, phase, offset, count) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      uint readOffset;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadNodeList(packet.Payload.Units[0], _packetMarker, 
              phase, out readOffset, out totalCount, out serialNumbers)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadNodeList, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      // Проверка смещения
      if (readOffset != offset) {
        // The decode succeeded but the echoed offset differs from the requested one, so the list
        // is rejected instead of being returned for the wrong window.
        throw new ProtocolExceptionAnwerIncorrect(
        string.Format("ProcessProtocol.ReadNodeList, Incorrect answer, Offset={0}, ReadOffset={1}",
          offset, readOffset)
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadNodeList - OK, TotalCount={0}, SerialNumbers=({1})", 
          totalCount, LogHelper.HexListToStr(serialNumbers));
      }

    } // ReadNodeList

    // Инициализация мастера
    public void InitMaster(uint address, InitParamsInput initInput, out InitParamsOutput initOutput) {

      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.InitMaster, Address={0}, InitInput=({1})",
          LogHelper.HexToStr(address), LogHelper.InitParamsInputToStr(initInput));
      }
      // Created before the exchange so the decoders can write into its fields through out on every
      // retry pass. A later successful pass overwrites whatever an earlier failed pass filled in.
      initOutput = new InitParamsOutput();
      _packetMarker++;
      // Records the first marker of the batch. The decoders below must replay the same sequence of
      // markers that the builders consumed.
      byte packetMarkerBegin = _packetMarker;
      // Version and mode share the first marker, and each later unit pre-increments it. For
      // example, starting from _packetMarker 10 gives 11, 11, 12, 13, 14, 15, 16, 17, 18 for the
      // nine units.
      List<Unit> unitList = new List<Unit> {
        _protocol.ReadVersion(_packetMarker),
        _protocol.ReadDeviceMode(_packetMarker),
        _protocol.ReadBuffersSize(++_packetMarker),
        _protocol.WriteMaxHops(++_packetMarker, initInput.MaxHops),
        _protocol.WriteHighSpeed(++_packetMarker, initInput.HighSpeed),
        _protocol.WriteRdms(++_packetMarker, PlcPhase.PhaseA, initInput.RdmsParams),
        _protocol.WriteRdms(++_packetMarker, PlcPhase.PhaseB, initInput.RdmsParams),
        _protocol.WriteRdms(++_packetMarker, PlcPhase.PhaseC, initInput.RdmsParams),
        _protocol.WriteAlternating(++_packetMarker, initInput.Alternating)
      };
      // With UseOnlyPhaseA set, phase A gets the requested period and B and C get 0, which adds
      // three units (12 in total, markers 19 to 21 in the example). Otherwise one global write is
      // added (10 units, marker 19).
      if (initInput.UseOnlyPhaseA) {
        unitList.Add(_protocol.WriteScanFactor(++_packetMarker, PlcPhase.PhaseA, initInput.ScanPeriod));
        unitList.Add(_protocol.WriteScanFactor(++_packetMarker, PlcPhase.PhaseB, 0));
        unitList.Add(_protocol.WriteScanFactor(++_packetMarker, PlcPhase.PhaseC, 0));
      } else {
        unitList.Add(_protocol.WriteGlobalScanFactor(++_packetMarker, initInput.ScanPeriod));
      }
      Unit[] units = unitList.ToArray();
      // The command header carries the last marker used, 21 or 19 in the example, rather than the
      // first.
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // После отправки команды ответ возвращается не всегда корректный, 
      // поэтому если ответ не корректен, надо послать команду заново
      int countRepeat = 0;
      byte[] answer;
      Packet packet;
      // Saved so that every retry pass restarts the expected marker sequence from the batch's
      // first value. Without this reset, the second pass would expect markers that continue from
      // where the first pass stopped.
      byte packetMarkerFirst = packetMarkerBegin;
      do {
        // The same command bytes are resent on each pass. The markers inside the command do not
        // change between attempts.
        packetMarkerBegin = packetMarkerFirst;

        // Отправка команды
        SendCommand(cmnd, out answer);

        // Декодирование ответа
        bool error = false;
        // Checking the count against units.Length guarantees that indices 0 to 8 and the
        // scan-factor indices 9 to 11 (or 9) exist before they are read. The decoders must run in
        // this order because each ++ moves the expected marker forward.
        if (!_protocol.DecodeCommand(answer, out packet) 
            || DataUtils.Length(packet.Payload.Units) < units.Length
            || !_protocol.DecodeReadVersion(packet.Payload.Units[0], packetMarkerBegin, out initOutput.Version)
            || !_protocol.DecodeReadDeviceMode(packet.Payload.Units[1], packetMarkerBegin, out initOutput.ModemMode)
            || !_protocol.DecodeReadBuffersSize(packet.Payload.Units[2], ++packetMarkerBegin, out initOutput.SizeRx, out initOutput.SizeTx)
            || !_protocol.DecodeWriteMaxHops(packet.Payload.Units[3], ++packetMarkerBegin)
            || !_protocol.DecodeWriteHighSpeed(packet.Payload.Units[4], ++packetMarkerBegin)
            || !_protocol.DecodeWriteRdms(packet.Payload.Units[5], ++packetMarkerBegin, PlcPhase.PhaseA)
            || !_protocol.DecodeWriteRdms(packet.Payload.Units[6], ++packetMarkerBegin, PlcPhase.PhaseB)
            || !_protocol.DecodeWriteRdms(packet.Payload.Units[7], ++packetMarkerBegin, PlcPhase.PhaseC)
            || !_protocol.DecodeWriteAlternating(packet.Payload.Units[8], ++packetMarkerBegin)) {
          error = true;
        }

        // Декодирование ответа на запись фактора периода
        if (!error) {
          // The scan-factor answers are decoded the same way they were built: three phase-specific
          // acknowledgements or one global one.
          if (initInput.UseOnlyPhaseA) {
            if (!_protocol.DecodeWriteScanFactor(packet.Payload.Units[9], ++packetMarkerBegin, PlcPhase.PhaseA)
                || !_protocol.DecodeWriteScanFactor(packet.Payload.Units[10], ++packetMarkerBegin, PlcPhase.PhaseB)
                || !_protocol.DecodeWriteScanFactor(packet.Payload.Units[11], ++packetMarkerBegin, PlcPhase.PhaseC)) {
              error = true;
            }
          } else {
            if (!_protocol.DecodeWriteGlobalScanFactor(packet.Payload.Units[9], ++packetMarkerBegin)) {
              error = true;
            }
          }
        }
        // A pass counts as good only when every unit decoded. Any single mismatch makes the whole
        // batch resend.
        if (!error) {
          // Если все параметры успешно считаны, выходим из цикла
          break;
        }
      } while (++countRepeat < _countTry);
      // Success breaks out before the increment, so even a success on the third pass leaves
      // countRepeat at 2. It equals _countTry only after three failed passes. Exceptions thrown
      // inside SendCommand are not caught here, so a timeout ends the method without using the
      // remaining passes.
      if (countRepeat == _countTry) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.InitMaster, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.InitMaster - OK, InitOutput=({0})", 
          LogHelper.InitParamsOutputToStr(initOutput));
      }

    } // InitMaster

    // Чтение расстояния
    public void ReadNodeDistHops(uint address, uint nodeAddress, bool rev057, out int distHops) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadNodeDistHops, Address={0} nodeAddress={1} rev057={2}", 
          LogHelper.HexToStr(address), LogHelper.HexToStr(nodeAddress), rev057);
      }
      _packetMarker++;
      // The rev057 flag is passed to both builder and decoder, so both sides use the same unit
      // layout. The distance comes back signed.
      Unit[] units = new Unit[] { _protocol.ReadNodeDistance(_packetMarker, nodeAddress, rev057) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadNodeDistance(packet.Payload.Units[0], _packetMarker, rev057, out distHops)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadNodeDistHops, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadNodeDistHops - OK, distHops={0}", distHops);
      }

    } // ReadNodeDistHops

    // Чтение количества полетов
    public void ReadMaxHops(uint address, out uint maxHops) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadMaxHops, Address={0}",
          LogHelper.HexToStr(address));
      }
      _packetMarker++;
      // Reads back the value that WriteMaxHops or InitMaster sets.
      Unit[] units = new Unit[] { _protocol.ReadMaxHops(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadMaxHops(packet.Payload.Units[0], _packetMarker, out maxHops)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadMaxHops, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadMaxHops - OK, MaxHops={0}", maxHops);
      }

    } // ReadMaxHops

    // Запись количества полетов
    public void WriteMaxHops(uint address, uint maxHops) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteMaxHops, Address={0}, MaxHops={1}",
          LogHelper.HexToStr(address), maxHops);
      }
      _packetMarker++;
      // The same value can also be set in bulk through InitMaster's batch.
      Unit[] units = new Unit[] { _protocol.WriteMaxHops(_packetMarker, maxHops) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeWriteMaxHops(packet.Payload.Units[0], _packetMarker)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.WriteMaxHops, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.WriteMaxHops - OK");
      }

    } // WriteMaxHops

    // Отправка данных синхронная
    public void SendDataSync(uint address, uint remoteAddress, PlcPhase phase, byte[] data) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.SendDataSync, Address={0}, RemoteAddress={1}, Phase={2}, Data=({3})",
          LogHelper.HexToStr(address), LogHelper.HexToStr(remoteAddress), DataUtils.EnumToStr(phase), DataUtils.DataToStr(data));
      }
      // Any phase other than B or C, including PhaseA, maps to interface PlcA.
      FlagsDestination flagsDestination = FlagsDestination.Host;
      FlagsInterface flagsInterface = FlagsInterface.PlcA;
      if (phase == PlcPhase.PhaseB) {
        flagsInterface = FlagsInterface.PlcB;
      } else if (phase == PlcPhase.PhaseC) {
        flagsInterface = FlagsInterface.PlcC;
      }
      _packetMarker++;
      Unit[] units = new Unit[] { _protocol.SendData(_packetMarker, data) };
      // The inner command is addressed to the remote node with destination Host. It is then
      // carried as opaque bytes rather than being sent on its own.
      byte[] cmndServer = _protocol.Command(remoteAddress, flagsDestination, flagsInterface, _packetMarker, units);
      flagsDestination = FlagsDestination.PlcIII;
      flagsInterface = FlagsInterface.ExternalProgram;
      // Wraps the inner command in a WriteSendData unit for the modem. The inner and outer
      // commands share one marker value.
      units = new Unit[] { _protocol.WriteSendData(_packetMarker, phase, cmndServer) };
      byte[] cmnd = _protocol.Command(address, flagsDestination, flagsInterface, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      // Only the modem's acknowledgement of taking the data is checked. No reply from the remote
      // node is awaited here; such replies come back through ReceiveDataSync or the SendData
      // queue.
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeWriteSendData(packet.Payload.Units[0], _packetMarker, phase)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.SendDataSync, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.SendDataSync - OK");
      }

    } // SendDataSync

    // Прием данных синхронный
    public void ReceiveDataSync(uint address, PlcPhase phase, out bool receive, out uint remoteAddress, out byte[] data) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReceiveDataSync, Address={0}, Phase={1}",
          LogHelper.HexToStr(address), DataUtils.EnumToStr(phase));
      }
      // Defaults returned when the modem has nothing for this phase: receive false, address 0,
      // data null.
      remoteAddress = 0; 
      receive = false; 
      data = null;
      _packetMarker++;
      // Polls the modem's receive buffer for one phase. Nothing arrives unasked on this path,
      // unlike ReceiveDataAsync.
      Unit[] units = new Unit[] { _protocol.ReadReceiveData(_packetMarker, phase) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      byte[] cmndReceive;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1 
          || !_protocol.DecodeReadReceiveData(packet.Payload.Units[0], _packetMarker, phase, out cmndReceive)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReceiveDataSync, Decode error 1, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      // A zero-length payload means nothing is pending. The method then returns normally with the
      // defaults instead of throwing.
      if (DataUtils.Length(cmndReceive) > 0) {
        // The packet variable is reused for the inner command. DecodeSendData gets null instead of
        // a marker because the inner command was not built from this side's marker sequence.
        if (!_protocol.DecodeCommand(cmndReceive, out packet)
            || DataUtils.Length(packet.Payload.Units) < 1 
            || !_protocol.DecodeSendData(packet.Payload.Units[0], null, out data)) {
          throw new ProtocolExceptionDecodeError(
            string.Format(
              "ProcessProtocol.ReceiveDataSync, Decode error 2, CmndReceive=({0})",
              DataUtils.DataToStr(cmndReceive)
            )
          );
        }
        receive = true;
        // The sender's address comes from the inner command's header, not from the modem's answer.
        remoteAddress = packet.Header.Addr;
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReceiveDataSync - OK, Receive={0}, RemoteAddress={1}, Data=({2})",
          receive, LogHelper.HexToStr(remoteAddress), DataUtils.DataToStr(data));
      }

    } // ReceiveDataSync

    // Отправка Sprint данных
    public void SendSprintData(uint address, uint remoteAddress, PlcPhase phase, byte[] sprintData) {
      
      // Convenience form: a route of one address and no RDMS unit, which gives the two-unit batch
      // below.
      SendSprintData(
          address, 
          new uint[]{ remoteAddress },
          phase, 
          null,
          sprintData
        );
    }
    // Отправка Sprint данных маршрут и параметры RDMS
    public void SendSprintData(uint address, uint[] remoteAddressRoute, PlcPhase phase, RDMSParams? rdms, byte[] sprintData) {

      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.SendSprintData, Address={0}, RemoteAddress={1}, Phase={2}, Data=({3})",
          LogHelper.HexToStr(address), LogHelper.HexToStr(remoteAddressRoute), DataUtils.EnumToStr(phase), DataUtils.DataToStr(sprintData));
      }
      // Unlike the other methods, this one uses post-increment, so the first unit reuses the
      // current marker. For example, with _packetMarker at 5 and no RDMS, route gets 5, data gets
      // 6 and _packetMarker ends at 7.
      byte packetMarkerBegin = _packetMarker;
      Unit[] units;
      // Without RDMS parameters the batch is route then data. With them, an RDMS write comes first
      // and shifts the other units by one index and one marker.
      if (!rdms.HasValue) {
        units = new Unit[] {
          _protocol.WriteRoute(_packetMarker++, phase, remoteAddressRoute),
          _protocol.WriteSendData(_packetMarker++, phase, sprintData)
        };
      } else {
        units = new Unit[] {
          _protocol.WriteRdms(_packetMarker++, phase, rdms.Value),
          _protocol.WriteRoute(_packetMarker++, phase, remoteAddressRoute),
          _protocol.WriteSendData(_packetMarker++, phase, sprintData)
        };
      }
      // The header carries the marker after the last post-increment, 7 or 8 in the example, one
      // past the last unit marker.
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      // The decoders replay the build markers. With no RDMS, unit 0 is checked with 5 and unit 1
      // with 6; with RDMS, units 0, 1 and 2 are checked with 5, 6 and 7. The last unit uses
      // packetMarkerBegin without an increment, so it matches the last built marker.
      if(!rdms.HasValue) {
        if (!_protocol.DecodeCommand(answer, out packet) 
            || DataUtils.Length(packet.Payload.Units) < 2
            || !_protocol.DecodeWriteRoute(packet.Payload.Units[0], packetMarkerBegin++, phase) 
            || !_protocol.DecodeWriteSendData(packet.Payload.Units[1], packetMarkerBegin, phase)) {
          throw new ProtocolExceptionDecodeError(
            string.Format(
              "ProcessProtocol.SendSprintData, Decode error, Answer=({0})",
              DataUtils.DataToStr(answer)
            )
          );
        }
      } else {
        if (!_protocol.DecodeCommand(answer, out packet) 
            || DataUtils.Length(packet.Payload.Units) < 3
            || !_protocol.DecodeWriteRdms(packet.Payload.Units[0], packetMarkerBegin++, phase) 
            || !_protocol.DecodeWriteRoute(packet.Payload.Units[1], packetMarkerBegin++, phase) 
            || !_protocol.DecodeWriteSendData(packet.Payload.Units[2], packetMarkerBegin, phase)) {
          throw new ProtocolExceptionDecodeError(
            string.Format(
              "ProcessProtocol.SendSprintData, Decode error, Answer=({0})",
              DataUtils.DataToStr(answer)
            )
          );
        }
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.SendSprintData - OK");
      }

    } // SendSprintData

    // Прием Sprint данных
    public void ReceiveSprintData(uint address, PlcPhase phase, out uint remoteAddress, out byte[] sprintData) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReceiveSprintData, Address={0}, Phase={1}",
          LogHelper.HexToStr(address), DataUtils.EnumToStr(phase));
        }
      // remoteAddress is never set after this line, so it always returns 0 from this method.
      remoteAddress = 0; 
      sprintData = null;
      _packetMarker++;
      Unit[] units = new Unit[] { _protocol.ReadReceiveData(_packetMarker, phase) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      // The payload read from the modem is returned as sprintData as it is, without unwrapping an
      // inner command as ReceiveDataSync does.
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1 
          || !_protocol.DecodeReadReceiveData(packet.Payload.Units[0], _packetMarker, phase, out sprintData)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReceiveSprintData, Decode error 1, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReceiveSprintData - OK, cmndReceive=({1})",
          LogHelper.HexToStr(remoteAddress), DataUtils.DataToStr(sprintData));
      }

    } // ReceiveSprintData

    // Чтение статуса
    public void ReadPostBoxStatus(uint address, PlcPhase phase, bool log, out PostBoxStatus status) {
      
      // The log flag silences both this method's traces and, through the four-argument
      // SendCommand, the send loop's traces. It does not affect IsError's error output.
      if (log && BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadPostBoxStatus, Address={0}, Phase={1}",
          LogHelper.HexToStr(address), DataUtils.EnumToStr(phase));
      }
      _packetMarker++;
      Unit[] units = new Unit[] { _protocol.ReadPostBoxStatus(_packetMarker, phase) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      // Passing log through keeps the whole exchange quiet when log is false. Timeout and retry
      // count stay at their defaults.
      SendCommand(cmnd, log, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadPostBoxStatus(packet.Payload.Units[0], _packetMarker, phase, out status)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadPostBoxStatus, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (log && BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadPostBoxStatus - OK, Status={0}", 
          DataUtils.EnumToStr(status));
      }

    } // ReadPostBoxStatus

    // Отправка данных асинхронная
    public void SendDataAsync(uint address, uint remoteAddress, PlcPhase phase, byte[] data) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.SendDataAsync, Address={0}, RemoteAddress={1}, Phase={2}, Data=({3})",
            LogHelper.HexToStr(address), LogHelper.HexToStr(remoteAddress), DataUtils.EnumToStr(phase),
            DataUtils.DataToStr(data));
      }
      // The same phase-to-interface mapping as SendDataSync: anything but B or C becomes PlcA.
      FlagsInterface flagsInterface = FlagsInterface.PlcA;
      if (phase == PlcPhase.PhaseB) {
        flagsInterface = FlagsInterface.PlcB;
      } else if (phase == PlcPhase.PhaseC) {
        flagsInterface = FlagsInterface.PlcC;
      }
      _packetMarker++;
      Unit[] units = new Unit[] { _protocol.SendData(_packetMarker, data) };
      // Addressed straight to the remote node with destination Host and written to the transport
      // without a modem wrapper or acknowledgement decoding.
      byte[] cmnd = _protocol.Command(remoteAddress, FlagsDestination.Host, flagsInterface, _packetMarker, units);

      // Отправка команды
      SendCommand(cmnd);
      // Reached right after the write, because the fire-and-forget SendCommand overload breaks
      // before reading anything.
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.SendDataAsync - OK");
      }

    } // SendDataAsync

    // Прием данных асинхронный
    public void ReceiveDataAsync(bool log, out bool receive, out PlcPhase phase, out uint remoteAddress, out byte[] data) {
      
      if (log && BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReceiveDataAsync");
      }
      // Defaults describe the nothing-received case, which returns normally. PhaseA is only a
      // placeholder here while receive is false.
      receive = false; 
      phase = PlcPhase.PhaseA;
      remoteAddress = 0; 
      data = null;
      byte[] answer = null;
      // Makes one pass with no write and a zero timeout: one 10 ms read, then a filtered read if
      // that was empty. Any SendData frame found is queued by IsReceiveData. The answer returned
      // by this call is then discarded.
      SendCommand(out answer);
      // Takes at most one frame per call, oldest first. Frames queued by earlier request exchanges
      // are returned before the one just read.
      if (_receiveDataCmnds.Count > 0) {
        answer = _receiveDataCmnds[0];
        _receiveDataCmnds.RemoveAt(0);
        if (DataUtils.Length(answer) > 0) {
          Packet packet;
          // Queued frames are re-decoded from their raw bytes. A null marker is passed because
          // these frames were not produced by this side's requests.
          if (!_protocol.DecodeCommand(answer, out packet)
              || DataUtils.Length(packet.Payload.Units) < 1 
              || !_protocol.DecodeSendData(packet.Payload.Units[0], null, out data)) {
            throw new ProtocolExceptionDecodeError(
              string.Format(
                "ProcessProtocol.ReceiveDataAsync, Decode error, Answer=({0})",
                DataUtils.DataToStr(answer)
              )
            );
          }
          receive = true;
          // The phase is recovered from the interface flag in the frame's header. Any interface
          // other than PlcB or PlcC is reported as PhaseA.
          if (packet.Header.Options.Flags.Interface == FlagsInterface.PlcB) {
            phase = PlcPhase.PhaseB;
          } else if (packet.Header.Options.Flags.Interface == FlagsInterface.PlcC) {
            phase = PlcPhase.PhaseC;
          } else {
            phase = PlcPhase.PhaseA;
          }
          remoteAddress = packet.Header.Addr;
        }
      }
      if (log && BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReceiveDataAsync - OK, Receive={0}, Phase={1}, RemoteAddress=({2}), Data=({3})",
          receive, DataUtils.EnumToStr(phase), LogHelper.HexToStr(remoteAddress), DataUtils.DataToStr(data));
      }

    } // ReceiveDataAsync

    // Чтение кода профиля
    public void ReadProfileId(uint address, out uint profileId) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadProfileId, Address={0}",
          LogHelper.HexToStr(address));
      }
      // Preset so the out value is 0 before decoding. A failed decode still throws, so the caller
      // never sees that 0 as a result.
      profileId = 0;
      _packetMarker++;
      Unit[] units = new Unit[] { _protocol.ReadProfileId(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadProfileId(packet.Payload.Units[0], _packetMarker, out profileId)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadProfileId, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadProfileId - OK, Version=({0})", profileId);
      }

    } // ReadProfileId

    // Чтение версии прошивки
    public void ReadVersion(uint address, out VersionParams version) {
      
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadVersion, Address={0}",
          LogHelper.HexToStr(address));
      }
      _packetMarker++;
      // Single-unit version read. InitMaster reads the same unit as the first element of its
      // batch.
      Unit[] units = new Unit[] { _protocol.ReadVersion(_packetMarker) };
      byte[] cmnd = _protocol.Command(address, FlagsDestination.PlcIII, FlagsInterface.ExternalProgram, _packetMarker, units);

      // Отправка команды
      byte[] answer;
      SendCommand(cmnd, out answer);

      // Декодирование ответа
      Packet packet;
      if (!_protocol.DecodeCommand(answer, out packet) 
          || DataUtils.Length(packet.Payload.Units) < 1
          || !_protocol.DecodeReadVersion(packet.Payload.Units[0], _packetMarker, out version)) {
        throw new ProtocolExceptionDecodeError(
          string.Format(
            "ProcessProtocol.ReadVersion, Decode error, Answer=({0})",
            DataUtils.DataToStr(answer)
          )
        );
      }
      if (BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.ReadVersion - OK, Version=({0})", LogHelper.VersionParamsToStr(version));
      }

    } // ReadVersion

    // [Отправка и]прием команды
    public void SendCommand(out byte[] answer) {
      // Used for polling: no command, zero timeout and logging off, so the loop does one read pass
      // and never resends. An error answer on this path ends in ProtocolExceptionNoAnswer because
      // there is nothing to resend.
      SendCommand(null, true, 0, _countTry, false, out answer);
    } // SendCommand
    //-------------------------------------------------------------------------
    // private
    //-------------------------------------------------------------------------
    // Отправка и прием команды
    private void SendCommand(byte[] cmnd, out byte[] answer) {
      // The standard request form: wait for an answer, 30000 ms per try, three tries, with
      // tracing.
      SendCommand(cmnd, true, _timeout, _countTry, true, out answer);
    } // SendCommand

    // Отправка команды
    private void SendCommand(byte[] cmnd) {
      byte[] answer;
      // Fire-and-forget: waitAnswer false makes the loop break right after the write, so the
      // answer stays null and is dropped.
      SendCommand(cmnd, false, _timeout, _countTry, true, out answer);
    } // SendCommand

    // Отправка и прием команды
    private void SendCommand(byte[] cmnd, bool log, out byte[] answer) {
      // Same as the standard form, but the caller chooses whether the loop traces.
      SendCommand(cmnd, true, _timeout, _countTry, log, out answer);
    } // SendCommand

    // Отправка и прием команды
    private void SendCommand(byte[] cmnd, bool waitAnswer, int timeout, byte countTry, bool log, out byte[] answer) {
      
      // Drives one exchange. Each send attempt restarts the timer, reads are polled until a
      // decoded non-SendData answer, an error answer or the deadline, and timeouts lead to resends
      // until countTry writes have been made.
      if (log && BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        BelrilixDiagnose.WriteLine("ProcessProtocol.SendCommand, LineInfo={0}, Cmnd=({1}), WaitAnswer={2}, Timeout={3}, CountTry={4}",
          LineInfo, DataUtils.DataToStr(cmnd), waitAnswer, timeout, countTry);
      }
      answer = null;
      bool firstSend = true;
      int countTryCur = 0;
      // Snapshot of _receivedCount from the previous pass, used to tell whether new bytes arrived
      // since then.
      int receivedCountLast = 0;
      while (true) {
        if (firstSend) {
          firstSend = false;
          // Checked only on resend passes. For example, with countTry 3, the third timeout finds
          // countTryCur at 3 and throws ProtocolExceptionNoAnswer; with no command, the first
          // resend request throws at once.
          if (countTryCur > 0 && (countTryCur >= countTry || DataUtils.Length(cmnd) == 0)) {
            throw new ProtocolExceptionNoAnswer("ProcessProtocol.SendCommand, Answer timeout");
          }
          countTryCur++;
          // Only a non-empty command is written. The progress snapshot is zeroed with each write.
          if (DataUtils.Length(cmnd) > 0) {
            receivedCountLast = 0;
            _transfer.Write(cmnd, 0, cmnd.Length);
          }
          // The deadline is measured from the latest write, or from the start when there is no
          // command.
          _timerAnswer.Restart();
          if (!waitAnswer) {
            break;
          }
        }
        // A short 10 ms read, so the loop keeps checking the deadline between reads.
        answer = _transfer.Read(_receiveDataTimeOutMs);
        if (DataUtils.Length(answer) == 0) {
          // Falls back to a zero-timeout read taken with the filter flag set, which ComleteReceive
          // passes on to ClientCommand.
          answer = GetFilterAnswer();
        }
        Packet packet;
        // Bytes that fail to decode neither end the loop nor get queued. They stay in answer and
        // are overwritten by the next read.
        if (DataUtils.Length(answer) > 0 && _protocol.DecodeCommand(answer, out packet)) {
          if (log && BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
            BelrilixDiagnose.WriteLine("ProcessProtocol.SendCommand, Receive answer, LineInfo={0}, Packet=({1})",
              LineInfo, LogHelper.PacketToStr(packet));
          }
          // Проверка на ошибку
          if (IsError(answer)) {
            // An error answer is fatal only once countTry writes have been made. Before that the
            // command is resent; for example, an error on the first try leads to a second write.
            if (countTryCur >= countTry) {
              throw new ProtocolExceptionAnswerError(
                string.Format("ProcessProtocol.SendCommand, Error answer, Packet=({0}", 
                  LogHelper.PacketToStr(packet))
              );
            }
            // Forces the resend branch at the top of the loop. There the retry limit is checked
            // again before writing.
            firstSend = true;
            continue;
          }
          // A frame with a SendData unit has been queued and does not answer the request. The loop
          // keeps reading until another frame or the deadline arrives.
          if (!IsReceiveData(packet, answer)) {
            break;
          }
          // Cleared so that a queued SendData frame is not also returned to the caller when the
          // loop ends on the zero-timeout path.
          answer = null;
        }
        // Если не определен таймаут ответа, проверим только одну посылку
        if (timeout == 0) {
          // With a zero timeout, exactly one read pass is made, whatever it returned.
          break;
        }
        // Если принимаются байты, будем принимать пока не кончится таймаут вне зависимоти от присланного blockNumber
        if (receivedCountLast != _receivedCount) {
          // Bytes still coming in restart the timer, so a slow multi-read answer is not cut off at
          // 30000 ms from the write.
          _timerAnswer.Restart();
        }
        receivedCountLast = _receivedCount;
        // When the deadline passes without an answer, polling with no command just ends. Otherwise
        // a resend is requested, which also applies the retry limit.
        if (_timerAnswer.ElapsedMilliseconds >= timeout) {
          if (DataUtils.Length(cmnd) <= 0) {
            break;
          }
          firstSend = true;
        }
      }
      if (log && BelrilixDiagnose.IsTrace(TraceLevel.Debug)) {
        // Logs the answer the loop ended with, which may be null on the fire-and-forget and
        // polling paths.
        BelrilixDiagnose.WriteLine("ProcessProtocol.SendCommand - OK, Answer=({0})", 
          DataUtils.DataToStr(answer));
      }

    } // SendCommand

    // Проверка, является ли команда принятой как ответ на запрос от Хоста 
    private bool IsReceiveData(Packet packet, byte[] cmnd) {
      // A frame counts as SendData if any one of its units has the SendData VID, even when other
      // units are present.
      bool isSendData = false;
      for(int i = 0; i < DataUtils.Length(packet.Payload.Units); i++) {
        if (packet.Payload.Units[i].Header.Vid == _protocol.VidSendData) {
          isSendData = true;
          break;
        }
      }
      if(!isSendData) {
        return false;
      }
      // The raw bytes are kept, not the decoded packet, and ReceiveDataAsync decodes them again
      // later.
      _receiveDataCmnds.Add(cmnd);
      if(_receiveDataCmnds.Count > _maxCountReceiveCmnds) {
        // Caps the queue at 100 by dropping the oldest frames. For example, the 101st frame gives
        // RemoveRange(0, 1), which discards the first queued one.
        _receiveDataCmnds.RemoveRange(0, _receiveDataCmnds.Count - _maxCountReceiveCmnds);
      }
      return true;
    } // IsReceiveData

    // Проверка, является ли ответ ошибочным
    private bool IsError(byte[] answer) {
      // Empty input is never an error. The caller has already decoded the answer, and it is
      // decoded again here to inspect the op codes.
      if (DataUtils.Length(answer) == 0) {
        return false;
      }
      Packet packet;
      if (_protocol.DecodeCommand(answer, out packet)) {
        for (int i = 0; i < DataUtils.Length(packet.Payload.Units); i++) {
          byte opCode = packet.Payload.Units[i].Header.OpCode;
          // One unit with an error op code marks the whole answer as an error, even if the other
          // units are valid.
          if (Common.IsError(opCode)) {
            // Written through WriteError, so it appears even on the quiet polling paths that pass
            // log as false.
            BelrilixDiagnose.WriteError("ProcessProtocol.IsError, Answer error, OpCode=0x{0:X2}, Answer=({1})",
              opCode, DataUtils.DataToStr(answer));
            return true;
          }
        }
      }
      return false;
    } // IsError

    // Получение фильтруемых данных
    private byte[] GetFilterAnswer() {
      byte[] answer;
      // Set only for the length of this zero-timeout read. ComleteReceive passes it on to
      // ClientCommand for any receive completed during the read.
      _filterAnswer = true;
      try {
        answer = _transfer.Read(0);
      } finally {
        // The finally block resets the flag even if the read throws, so later ordinary reads are
        // not treated as filtered.
        _filterAnswer = false;
      }
      return answer;
    } // GetFilterAnswer

    // Функция завершении получения ответа
    public bool ComleteReceive(byte[] receivedData, ref int receivedCount, out int dataSize) {
      // Framing is left to ClientCommand. This method adds only the filter flag and records the
      // updated byte count for SendCommand's progress check.
      bool result = _protocol.ComleteReceive(receivedData, ref receivedCount, _filterAnswer, out dataSize);
      _receivedCount = receivedCount;
      return result;

    } // ComleteReceive
    
  } // ProcessProtocol

} // PlcSprint.Protocol
