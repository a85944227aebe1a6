using System;
using System.Collections.Generic;
using System.Threading;
using Quarerio.Common;
using Quarerio.Common.Shared;
using Quarerio.DM.RadioPort.ProtocolRP;
using BufferMode = Quarerio.Public.TK_16L.BufferMode;
using Priority = Quarerio.Public.TK_16L.Priority;
using ITK16_L_WatchDog = Quarerio.Public.TK_16L.ITK16_L_WatchDog;
using Stopwatch = Quarerio.Public.Stopwatch;

namespace Quarerio.DM.RadioPort
{
  /// <summary>Класс, реализует связь с устройством по RadioPort</summary>
  public class RadioPort: IDisposable
  {
    #region Константы

    /// <summary>
    /// Back-off in milliseconds before the link is touched again after repeated failures.
    /// </summary>
    private const int _periodReconnect = 20000;
    /// <summary>
    /// Failures in a row before the back-off starts; after the first failure the next pass retries
    /// at once.
    /// </summary>
    private const int _maxCountTryConnect = 2;
    /// <summary>
    /// Poll period in milliseconds. It is also used as the milliseconds-per-second factor when
    /// minute settings are converted.
    /// </summary>
    private const int _periodReadState = 1000;
    /// <summary>
    /// A periodic report made within 5000 ms after its slot boundary is stamped with the boundary
    /// time.
    /// </summary>
    private const int _periodRoundMeasure = 5 * 1000;
    /// <summary>
    /// Attempts per command, used only while the link state is Connected.
    /// </summary>
    private const int _maxCountTrySend = 3;
    /// <summary>
    /// Minimum TS impulse delay sent at init and given to every TS from a mask command.
    /// </summary>
    private const UInt16 _defaultMinDelayImpulseTS = 200;

    #endregion

    #region Переменные

    private DeviceParams _deviceParams;             // Параметры устройства
    private ProcessProtocol _processProtocol;       // Обработчик команд протокола ТК-16
    private ListThreadRP _listThread;               // Список потоков
    private List<CommandRP> _commands = new List<CommandRP>();    // Команды для отправки
    private ClientSocket _socket;                   // Сокет
    private ProtocolRP.ClientCommand _clientCommand = new ProtocolRP.ClientCommand();   // Команды протокола ТК-16-Р

    private StateTS[] _stateTS = new StateTS[0];    // Состояния ТС
    private StateTIT[] _stateTIT = new StateTIT[0]; // Состояния ТИТ
    private StateTIR[] _stateTIR = new StateTIR[0]; // Состояния ТИР
    private StateTU[] _stateTU = new StateTU[0];    // Состояния ТУ
    private bool _debug;                            // Отладка
    private byte[] _debugAnswer;                    // Ответ в отладке

    private StateDeviceRP _state = StateDeviceRP.None;   // Текущее состояние
    private BufferData _bufferWrite = new BufferData();  // Данные для записи, которые последний раз считали
    private BufferData _bufferRead = new BufferData();   // Данные, которые последний раз считали

    private Stopwatch _readState = new Stopwatch();           // Секундомер для времени опроса состояния устройства
    private Stopwatch _reconnect = new Stopwatch();           // Секундомер для времени переподключения
    private Stopwatch _answerTimeout = new Stopwatch();       // Секундомер для времени ожидания ответа

    private int _countTryConnect;                   // Текущее кол-во попыток соединиться
    #endregion

    #region Конструктор и деструктор

    /// <summary>Конструктор по умолчанию</summary>
    /// <param name="deviceParams">Параметры устройства</param>
    /// <param name="processProtocol">Обработчик команд протокола ТК-16</param>
    /// <param name="listThread">Список потоков</param>
    public RadioPort(DeviceParams deviceParams, ProcessProtocol processProtocol, ListThreadRP listThread)
    {
      _deviceParams = deviceParams;
      _processProtocol = processProtocol;
      _listThread = listThread;
      Init();
    }

    /// <summary>Метод высвобождает неуправляемые ресурсы, используемые объектом, и при необходимости освобождает управляемые ресурсы</summary>
    public void Dispose()
    {
      Stop(null);
    }

    #endregion

    #region Библиотечные функции

    /// <summary>Запустить обработку</summary>
    /// <param name="watchdog">Сторожевой таймер</param>
    public void Start(ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("RadioPort.Start, LineInfo={0}", _socket.LineInfo), watchdog);

      // The handler is removed and re-added with the reconnect timer stopped and the counter
      // cleared. This lets Start act as a restart that polls on the next pass without the back-off
      // wait.
      _listThread.RemoveHandler(GetIdent(), Process, watchdog);
      _reconnect.Stop();
      _countTryConnect = 0;
      _listThread.AddHandler(GetIdent(), Process, watchdog);

      Common.Log("RadioPort.Start - OK", watchdog);
    }

    /// <summary>Остановить обработку</summary>
    /// <param name="watchdog">Сторожевой таймер</param>
    public void Stop(ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("RadioPort.Stop, LineInfo={0}", _socket.LineInfo), watchdog);

      _listThread.RemoveHandler(GetIdent(), Process, watchdog);
      Disconnect(true, watchdog);

      Common.Log("RadioPort.Stop - OK", watchdog);
    }

    /// <summary>Добавить команду</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    public void AddCommand(CommandRP command, ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("RadioPort.AddCommand, LineInfo={0}, Command={1}", _socket.LineInfo, SettingsAttribute.EnumToStr(command.Command)), watchdog);

      // The queue is shared with the poll thread, and GetCommand takes the same lock. At most one
      // command of each kind is kept: a new one replaces a queued one of the same kind and goes to
      // the end.
      lock (_commands)
      {
        // Удаляем существующую команду
        for (int i = _commands.Count - 1; i >= 0; i--)
        {
          if (_commands[i].Command == command.Command)
            _commands.RemoveAt(i);
        }

        _commands.Add(command);
      }

      Common.Log("RadioPort.AddCommand - OK", watchdog);
    }

    #endregion

    #region Обработка

    /// <summary>Обработка устройства</summary>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void Process(ITK16_L_WatchDog watchdog)
    {
      CommandRP command = null;

      // Each pass handles at most one queued command, and it does so before the reconnect wait
      // check. Commands therefore still get answers from cached values and flags while the link is
      // in back-off. An exception from a command also ends up in the handler below.
      try
      {
        // Если есть команда
        if (GetCommand(out command))
          ProcessCommand(command, watchdog);

        // Если есть время переконнекта и оно еще не наступило
        if (_reconnect.IsRunning && _reconnect.ElapsedMilliseconds < _periodReconnect)
          return;

        // Если соединения нет, то надо соединиться
        if (!IsConnected)
          Connect(watchdog);

        // Получаем состояние, если время пришло
        if (!_readState.IsRunning || _readState.ElapsedMilliseconds >= _periodReadState)
        {
          // The timer restarts before the request, so the 1 s period runs from the start of each
          // poll, and a ReadState that throws is not repeated before the next period.
          _readState.Restart();
          ReadState(watchdog);
        }

        // Если ответ неправильный
        if (_state == StateDeviceRP.AnswerTimeout || _state == StateDeviceRP.AnswerNotCorrect)
        {
          // Чтобы перепослать команды
          Disconnect(true, watchdog);

          // Устанавливаем состояние - не подключено
          SetState(StateDeviceRP.NotConnected, watchdog);

          // Происходит переподключение
          _reconnect.Restart();
        }
        else
        {
          // Останавливаем секундомер
          _reconnect.Stop();
          // Any pass that ends in a state other than AnswerTimeout or AnswerNotCorrect clears the
          // back-off, including a pass that skipped ReadState. The check also sees a bad state
          // left by a command handled earlier in the same pass.
          _countTryConnect = 0;
        }
      }
      // При ошибке в работе закрываем сокет и пытаемся подключиться заново, но долго ждем при этом
      catch (Exception e)
      {
        // The socket is closed without logging. The failure is counted and logged only outside the
        // reconnect wait. So the first error after a good pass retries on the next pass, and the
        // second starts the 20 s wait. After a wait has run, each later failure restarts it
        // without logging, because only a pass that ends without a bad answer resets the counter.
        Disconnect(false, watchdog);

        if (!_reconnect.IsRunning)
        {
          _countTryConnect++;
          Common.LogException(String.Format("RadioPort.Process, LineInfo={0}, WSALastError={1}", _socket.LineInfo, API.WSAGetLastError()), e, watchdog);
        }

        if (_countTryConnect >= _maxCountTryConnect)
        {
          SetState(StateDeviceRP.NotConnected, watchdog);
          _reconnect.Restart();
        }
      }
    }
    #endregion

    #region Отладка

    /// <summary>Установить флаг отладки</summary>
    /// <param name="debug">Отладка</param>
    [System.Diagnostics.Conditional("QuarerioTests")]
    public void SetDebug(bool debug)
    {
      // Calls to these Conditional methods are compiled only where the QuarerioTests symbol is
      // defined. In test mode the socket is never used and IsConnected is always true.
      _debug = debug;
    }

    /// <summary>Установить ответ в отладке</summary>
    /// <param name="answer">Ответ</param>
    [System.Diagnostics.Conditional("QuarerioTests")]
    public void SetDebugAnswer(byte[] answer)
    {
      _debugAnswer = answer;
    }

    /// <summary>Обработка устройства в отладке</summary>
    [System.Diagnostics.Conditional("QuarerioTests")]
    public void DebugProcess()
    {
      Process(null);
    }

    #endregion

    #region Работа с протоколом

    /// <summary>Получить идентификатор для потока</summary>
    private string GetIdent()
    {
      // With AsyncPoll each IP:port pair gets its own ident; otherwise every port on one address
      // uses the same ident in ListThreadRP.
      if (Common.AsyncPoll)
        return String.Format("{0}:{1}", _deviceParams.IpAddress, _deviceParams.TcpPort);
      return String.Format("{0}", _deviceParams.IpAddress);
    }

    /// <summary>Получить состояние RadioPort</summary>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ReadState(ITK16_L_WatchDog watchdog)
    {
      // Команда
      byte[] cmnd = _clientCommand.CommandState();

      // Отправляем и получаем ответ
      byte[] data = SendCommand(cmnd, ProtocolRP.CommandServer.State, false, watchdog);

      // Если ответ не верный, выходим
      if (data == null)
        return;

      ProtocolRP.StateRP stateRP = ProtocolRP.StateRP.None;
      bool[] stateTS = null;
      UInt16[] tit = null;
      UInt32[] tir = null;

      // Декодируем ответ
      if (!_clientCommand.DecodeState(data, out stateRP, out stateTS, out tit, out tir))
      {
        Common.LogError(String.Format("RadioPort.ReadState, Decode error, LineInfo={0}, Cmnd={1}, Answer={2}", _socket.LineInfo, BelrilixDiagnose.DataToStr(cmnd), BelrilixDiagnose.DataToStr(data)), watchdog);
        return;
      }

      // ProcessState runs first, so a re-initialisation in this pass marks the counters before
      // ProcessTIR reads them. TS, TIT and TIR are still processed from this answer even when the
      // re-initialisation fails.
      ProcessState(stateRP, watchdog);
      ProcessTS(stateTS, watchdog);
      ProcessTIT(tit, watchdog);
      ProcessTIR(stateRP, tir, watchdog);
    }

    /// <summary>Обработать состояние RadioPort</summary>
    /// <param name="stateRP">Состояние RadioPort, полученное по протоколу</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessState(ProtocolRP.StateRP stateRP, ITK16_L_WatchDog watchdog)
    {
      // Если необходима переинициализация
      if ((stateRP & ProtocolRP.StateRP.PowerOff) != 0)
      {
        Common.Log("RadioPort.ProcessState, Power Off", watchdog);

        // The PowerOff bit is checked on every poll, so a failed init is tried again on a later
        // poll for as long as the device still reports the bit.
        int countPulse = 0;
        if (_deviceParams.ParamsTIT != null)
          countPulse = _deviceParams.ParamsTIT.Length;

        // Init carries the MinValue/MaxValue pair of each configured TIT in configuration order,
        // plus the fixed minimum TS impulse delay.
        ProtocolRP.ParamsTIT[] paramsTIT = new ProtocolRP.ParamsTIT[countPulse];
        for (int i = 0; i < countPulse; i++)
        {
          paramsTIT[i].MinValue = _deviceParams.ParamsTIT[i].MinValue;
          paramsTIT[i].MaxValue = _deviceParams.ParamsTIT[i].MaxValue;
        }

        // Формируем команду инициализации
        byte[] cmnd = _clientCommand.CommandInit(_defaultMinDelayImpulseTS, paramsTIT);

        // Отпарвляем эту команду
        byte[] data = SendCommand(cmnd, ProtocolRP.CommandServer.Init, true, watchdog);

        // Если ответ не верный, выходим
        if (data == null)
          return;

        // Once the answer decodes, the state becomes PowerReset, the counters are flagged and
        // permanent TU states are replayed, whatever InitResult says. PowerReset lasts only until
        // the next accepted reply sets Connected, which the first replayed switch already does.
        ProtocolRP.InitResult result = ProtocolRP.InitResult.OK;

        // Декодируем ответ
        if (!_clientCommand.DecodeInit(data, out result))
        {
          Common.LogError(String.Format("RadioPort.ProcessState, Decode error, LineInfo={0}, Cmnd={1}, Answer={2}", _socket.LineInfo, BelrilixDiagnose.DataToStr(cmnd), BelrilixDiagnose.DataToStr(data)), watchdog);
          return;
        }

        // Устанавливаем состояние
        SetState(StateDeviceRP.PowerReset, watchdog);

        // Устанавливаем значения для TIR
        for (int i = 0; i < _stateTIR.Length; i++)
          _stateTIR[i].PowerReset = true;

        // Восстанавливаем состояние ТУ
        RestoreTU(watchdog);

        // Выводим результат
        Common.LogWarning(String.Format("RadioPort.ProcessState, Power Off - OK, InitResult={0}", SettingsAttribute.EnumToStr(result)), watchdog);
      }
    }

    /// <summary>Обработать ТИР</summary>
    /// <param name="stateRP">Состояние RadioPort, полученное по протоколу</param>
    /// <param name="tirValue">Значение ТИР</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessTIR(ProtocolRP.StateRP stateRP, UInt32[] tirValue, ITK16_L_WatchDog watchdog)
    {
      // Если нет значений ТИР
      if (tirValue == null)
        return;

      // Numbers are 1-based indexes into the decoded counter array. An entry with 0 or with a
      // number beyond the array is skipped and keeps its old state.
      for (int i = 0; i < _stateTIR.Length; i++)
      {
        // Если нет такого ТИР
        if (_stateTIR[i].Params.Number - 1 < 0 || _stateTIR[i].Params.Number - 1 >= tirValue.Length)
          continue;

        // Saved before IsTimeForPoll moves LastTimePoll, so the measured time is the length of the
        // interval that has just closed.
        DateTime prevLastTimePoll = _stateTIR[i].LastTimePoll;

        // Пришло ли время опроса
        bool needSendValue = IsTimeForPoll(_stateTIR[i].PollPhase, _stateTIR[i].PollPeriod, ref _stateTIR[i].LastTimePoll);

        // Присваиваем значение
        _stateTIR[i].Value = tirValue[_stateTIR[i].Params.Number - 1];
        _stateTIR[i].DateTime = DateTime.UtcNow;

        // Если не установлено начальное значение
        if (!_stateTIR[i].StartValue.HasValue)
        {
          // Если не используем точное время, то сейчас сохраняем значение. Иначе ждем начала нового опроса
          if (!_stateTIR[i].Params.UseAbsoluteTime || needSendValue)
          {
            // With absolute time, the first reading waits for a slot boundary so that the first
            // reported interval is a whole one. Otherwise counting starts with the first reading.
            // With a period of 0 no boundary ever comes: an absolute-time counter never starts,
            // and a relative one starts but is never sent.
            _stateTIR[i].StartValue = _stateTIR[i].Value;
            Common.Log(String.Format("RadioPort.ProcessTIR, Start measure TIR, LineInfo={0}, Number={1}", _socket.LineInfo, _stateTIR[i].Params.Number), watchdog);
          }
        }
        else
        {
          if (needSendValue)
          {
            DateTime dtv = DateTime.UtcNow;

            // Если округление включено и подошло время опроса, то округляем время в прошлое
            if (needSendValue && _stateTIR[i].Params.UseAbsoluteTime && Common.MilliSecondsBetween(dtv, _stateTIR[i].LastTimePoll) < _periodRoundMeasure)
              dtv = _stateTIR[i].LastTimePoll;

            // Устанавливаем признак качества
            QualityTIR quality = QualityTIR.None;
            // ProcessState sets PowerReset earlier in the same ReadState pass, so the first value
            // sent after a re-initialisation carries the flag.
            if (_stateTIR[i].PowerReset)
              quality |= QualityTIR.PowerReset;

            // Дельта с прошлого значения
            UInt32 value = GetTIRDelta(_stateTIR[i].StartValue.Value, _stateTIR[i].Value.Value);

            // Измеренное значение, мин: Допустимы значения 0 – 65536 мин (45 дней)
            UInt16 measure = GetMeasureTIR(_stateTIR[i].DateTime, prevLastTimePoll);

            // Отсылаем значение
            _processProtocol.SendPollTIR(_deviceParams.DeviceID, dtv, _stateTIR[i].Params.Number, measure, value, quality, Priority.Normal, BufferMode.Save, watchdog);

            // Сбрасываем начальную точку
            _stateTIR[i].StartValue = _stateTIR[i].Value;
            // The next interval counts from the reading just sent. The flag is cleared so that
            // only one report carries PowerReset.
            _stateTIR[i].PowerReset = false;
          }
        }
      }
    }

    /// <summary>Обработать ТИТ</summary>
    /// <param name="titValue">Значение ТИТ</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessTIT(UInt16[] titValue, ITK16_L_WatchDog watchdog)
    {
      // Если нет значений ТИТ
      if (titValue == null)
        return;

      for (int i = 0; i < _stateTIT.Length; i++)
      {
        // Если нет такого ТИТ
        if (_stateTIT[i].Params.Number - 1 < 0 || _stateTIT[i].Params.Number - 1 >= titValue.Length)
          continue;

        // Проверяем, выходит ли ТИТ за границы
        bool prevOutOfRange = IsTITOutRange(_stateTIT[i].Params, _stateTIT[i].Value);
        // The previous value is tested before it is overwritten. A first reading (previous null)
        // that is out of range counts as a crossing and is sent at once. A crossing in either
        // direction sends a value.
        bool outOfRange = IsTITOutRange(_stateTIT[i].Params, titValue[_stateTIT[i].Params.Number - 1]);

        // Пришло ли время опроса
        bool timeForPoll = IsTimeForPoll(_stateTIT[i].PollPhase, _stateTIT[i].PollPeriod, ref _stateTIT[i].LastTimePoll);

        // Присваиваем значение
        _stateTIT[i].Value = titValue[_stateTIT[i].Params.Number - 1];
        _stateTIT[i].DateTime = DateTime.UtcNow;

        // Если изменились границы, или пришло время для отсылки показаний
        if (prevOutOfRange != outOfRange || timeForPoll)
        {
          // Если границы изменились, выводим в лог
          if (prevOutOfRange != outOfRange)
            Common.Log(String.Format("RadioPort.ProcessTIT, Cross border, PrevOutRange={0}, CurrOutRange={1}", prevOutOfRange, outOfRange), watchdog);

          DateTime dtv = DateTime.UtcNow;

          // Если округление включено и подошло время опроса, то округляем время в прошлое
          if (timeForPoll && _stateTIT[i].Params.UseAbsoluteTime && Common.MilliSecondsBetween(dtv, _stateTIT[i].LastTimePoll) < _periodRoundMeasure)
            dtv = _stateTIT[i].LastTimePoll;

          // Устанавливаем признак качества
          QualityTIT quality = QualityTIT.None;
          // Quality here is only None or OutOfRange; the Poll flag is used only in command
          // answers.
          if (outOfRange)
            quality = QualityTIT.OutOfRange;

          // Значение
          UInt16 value = _stateTIT[i].Value.Value;

          // Отсылаем значение
          _processProtocol.SendPollTIT(_deviceParams.DeviceID, dtv, _stateTIT[i].Params.Number, value, quality, Priority.Normal, BufferMode.Save, watchdog);
        }
      }
    }

    /// <summary>Обработать ТС</summary>
    /// <param name="tsValue">Значение ТС</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessTS(bool[] tsValue, ITK16_L_WatchDog watchdog)
    {
      if (tsValue == null)
        return;

      bool needSendState = false;

      // Получаем значения
      for (int i = 0; i < _stateTS.Length; i++)
      {
        // Если нет такого ТС
        if (_stateTS[i].Params.Number - 1 < 0 || _stateTS[i].Params.Number - 1 >= tsValue.Length)
          continue;

        // A null value (after InitTS, a PollTS or a Reinit command) differs from any reading, so
        // the next poll reports the full state.
        if (_stateTS[i].Value != tsValue[_stateTS[i].Params.Number - 1])
          needSendState = true;

        _stateTS[i].Value = tsValue[_stateTS[i].Params.Number - 1];
        _stateTS[i].DateTime = DateTime.UtcNow;
      }

      if (!needSendState)
        return;

      // The report lists every TS that is currently on, not only the changed ones; an empty list
      // means all are off. A TS whose number the device did not return stays null and is never
      // listed.
      List<EnabledTS> enabledTS = new List<EnabledTS>();

      for (int i = 0; i < _stateTS.Length; i++)
      {
        if (_stateTS[i].Value == true)
        {
          EnabledTS item = new EnabledTS();
          item.Number = _stateTS[i].Params.Number;
          enabledTS.Add(item);
        }
      }

      _processProtocol.SendStateTS(_deviceParams.DeviceID, DateTime.UtcNow, enabledTS.ToArray(), Priority.Normal, BufferMode.Save, watchdog);
    }
    #endregion

    #region Обработка команд

    /// <summary>Обработать команду</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommand(CommandRP command, ITK16_L_WatchDog watchdog)
    {
      try
      {
        Common.Log(String.Format("RadioPort.ProcessCommand, LineInfo={0}, Command={1}", _socket.LineInfo, SettingsAttribute.EnumToStr(command.Command)), watchdog);

        // A command is handled only when both its kind and its type match. One whose type does not
        // fit its kind is skipped but still completed.
        if (command.Command == CommandClient.MaskTS && command is CommandMaskTS)
          ProcessCommandMaskTS(command as CommandMaskTS, watchdog);
        else if (command.Command == CommandClient.PollTIR && command is CommandPollTIR)
          ProcessCommandPollTIR(command as CommandPollTIR, watchdog);
        else if (command.Command == CommandClient.PollTIT && command is CommandPollTIT)
          ProcessCommandPollTIT(command as CommandPollTIT, watchdog);
        else if (command.Command == CommandClient.StateRP)
          ProcessCommandStateRP(command, watchdog);
        else if (command.Command == CommandClient.SwitchTU && command is CommandSwitchTU)
          ProcessCommandSwitchTU(command as CommandSwitchTU, watchdog);
        else if (command.Command == CommandClient.Reinit)
          ProcessCommandReinit(command, watchdog);
        else if (command.Command == CommandClient.PollTS)
          ProcessCommandPollTS(command, watchdog);
        else if (command.Command == CommandClient.PollStateRP)
          ProcessCommandPollStateRP(command as CommandPollStateRP, watchdog);

        Common.Log("RadioPort.ProcessCommand - OK", watchdog);
      }
      finally
      {
        // Complete runs even when handling throws; the exception then goes on to Process.
        command.Complete();
      }
    }

    /// <summary>Обработать команду "запрос состояния RadioPort"</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommandPollStateRP(CommandPollStateRP command, ITK16_L_WatchDog watchdog)
    {
      Common.Log("RadioPort.ProcessCommandPollStateRP", watchdog);

      // Fills the command object with a snapshot instead of sending upstream. Readings not taken
      // yet are given as false or 0.
      command.DateTime = DateTime.UtcNow;

      // Состояние радиопорта
      command.StateRP.StateDeviceRP = _state;

      // Значения ТС
      command.StateRP.ValuesTS = new ValueTS[_stateTS.Length];
      for (int i = 0; i < command.StateRP.ValuesTS.Length; i++)
      {
        command.StateRP.ValuesTS[i].Number = _stateTS[i].Params.Number;
        command.StateRP.ValuesTS[i].Value = false;

        if (_stateTS[i].Value != null)
          command.StateRP.ValuesTS[i].Value = (bool)_stateTS[i].Value;
      }

      // Значения ТИТ
      command.StateRP.ValuesTIT = new ValueTIT[_stateTIT.Length];
      for (int i = 0; i < command.StateRP.ValuesTIT.Length; i++)
      {
        command.StateRP.ValuesTIT[i].Number = _stateTIT[i].Params.Number;
        command.StateRP.ValuesTIT[i].Value = 0;

        if (_stateTIT[i].Value != null)
          command.StateRP.ValuesTIT[i].Value = (UInt16)_stateTIT[i].Value;
      }

      // Значения ТУ
      command.StateRP.ValuesTU = new ValueTU[_stateTU.Length];
      for (int i = 0; i < command.StateRP.ValuesTU.Length; i++)
      {
        command.StateRP.ValuesTU[i].Number = _stateTU[i].Params.Number;
        command.StateRP.ValuesTU[i].Value = false;

        if (_stateTU[i].Value != null)
          command.StateRP.ValuesTU[i].Value = (bool)_stateTU[i].Value;
      }

      // Значения ТИР
      command.StateRP.ValuesTIR = new ValueTIR[_stateTIR.Length];
      for (int i = 0; i < command.StateRP.ValuesTIR.Length; i++)
      {
        command.StateRP.ValuesTIR[i].Number = _stateTIR[i].Params.Number;
        command.StateRP.ValuesTIR[i].Value = 0;

        if (_stateTIR[i].Value != null)
          command.StateRP.ValuesTIR[i].Value = (UInt32)_stateTIR[i].Value;
      }

      Common.Log("RadioPort.ProcessCommandPollStateRP - OK", watchdog);
    }

    /// <summary>Обработать команду "запрос состояния ТС"</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommandPollTS(CommandRP command, ITK16_L_WatchDog watchdog)
    {
      Common.Log("RadioPort.ProcessCommandPollTS", watchdog);

      // Clearing the values makes the next ReadState report the full TS state.
      for (int i = 0; i < _stateTS.Length; i++)
        _stateTS[i].Value = null;

      Common.Log("RadioPort.ProcessCommandPollTS - OK", watchdog);
    }

    /// <summary>Обработать команду "переинициализация порта"</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommandReinit(CommandRP command, ITK16_L_WatchDog watchdog)
    {
      Common.LogWarning(String.Format("RadioPort.ProcessCommandReinit, LineInfo={0}", _socket.LineInfo), watchdog);

      // Only the current link state is sent and a full TS report is forced; nothing goes to the
      // device here.
      _processProtocol.SendStateRP(_deviceParams.DeviceID, DateTime.UtcNow, _state, Priority.Normal, BufferMode.Save, watchdog);

      for (int i = 0; i < _stateTS.Length; i++)
        _stateTS[i].Value = null;

      Common.Log("RadioPort.ProcessCommandReinit - OK", watchdog);
    }

    /// <summary>Обработать команду "управлять ТУ"</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommandSwitchTU(CommandSwitchTU command, ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("RadioPort.ProcessCommandSwitchTU, LineInfo={0}, Number={1}, FlagControlTU={2}, HoldTimeOn={3}, HoldTimeOff={4}", _socket.LineInfo, command.Number, SettingsAttribute.EnumToStr(command.FlagSwitchTU), command.HoldTimeOn, command.HoldTimeOff), watchdog);

      // An unknown number is answered with IncorrectNumber without sending anything to the device.
      StateTU stateTU = GetStateTU(command.Number);
      // Если ТУ нет
      if (stateTU == null)
      {
        Common.LogError(String.Format("RadioPort.ProcessCommandSwitchTU - Fail, TU not found, LineInfo={0}, Number={1}", _socket.LineInfo, command.Number), watchdog);
        _processProtocol.SendSwitchTU(_deviceParams.DeviceID, DateTime.UtcNow, SwitchTUResult.IncorrectNumber, Priority.Normal, BufferMode.Save, watchdog);
        return;
      }

      // Формируем команду
      byte[] cmnd = _clientCommand.CommandSwitchTU(command.Number, FlagSwitchTUToFlagControlTU(command.FlagSwitchTU), command.HoldTimeOn, command.HoldTimeOff);
      // Отпарвляем эту команду
      byte[] data = SendCommand(cmnd, ProtocolRP.CommandServer.SwitchTU, true, watchdog);

      // Если ответ не верный, выходим
      ControlTUResult result = ControlTUResult.OK;
      // No reply, or one that does not decode, is reported as LinkError, and the restore list is
      // left untouched.
      if (data == null || !_clientCommand.DecodeSwitchTU(data, out result))
      {
        Common.Log(String.Format("RadioPort.ProcessCommandSwitchTU, Answer not correct, LineInfo={0}", _socket.LineInfo), watchdog);
        _processProtocol.SendSwitchTU(_deviceParams.DeviceID, DateTime.UtcNow, SwitchTUResult.LinkError, Priority.Normal, BufferMode.Save, watchdog);
        return;
      }

      // The device's own result is passed upstream; the restore list is updated only once the
      // device has answered.
      _processProtocol.SendSwitchTU(_deviceParams.DeviceID, DateTime.UtcNow, ControlTUResultToSwitchTUResult(result), Priority.Normal, BufferMode.Save, watchdog);

      // Устанавливаем признак восстановления состояния ТУ
      SetRestoreTU(command);

      Common.Log("RadioPort.ProcessCommandSwitchTU - OK", watchdog);
    }

    /// <summary>Обработать команду "запрос состояния радиопорта"</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommandStateRP(CommandRP command, ITK16_L_WatchDog watchdog)
    {
      Common.LogWarning(String.Format("RadioPort.ProcessCommandStateRP, LineInfo={0}", _socket.LineInfo), watchdog);

      _processProtocol.SendStateRP(_deviceParams.DeviceID, DateTime.UtcNow, _state, Priority.Normal, BufferMode.Save, watchdog);

      Common.Log("RadioPort.ProcessCommandStateRP - OK", watchdog);
    }

    /// <summary>Обработать команду "опрос ТИТ"</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommandPollTIT(CommandPollTIT command, ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("RadioPort.ProcessCommandPollTIT, LineInfo={0}, Number={1}", _socket.LineInfo, command.Number), watchdog);

      StateTIT stateTIT = GetStateTIT(command.Number);
      // Если ТИТ нет
      if (stateTIT == null)
      {
        Common.LogError(String.Format("RadioPort.ProcessCommandPollTIT - Fail, TIT not found, Number={0}", command.Number), watchdog);
        _processProtocol.SendPollTIT(_deviceParams.DeviceID, DateTime.UtcNow, command.Number, 0, QualityTIT.NotInit, Priority.Normal, BufferMode.Save, watchdog);
        return;
      }

      // Дата/время
      DateTime dateTime = DateTime.UtcNow;
      // The time of the last reading is reported when there is one; otherwise the current time is
      // used.
      if (stateTIT.DateTime != DateTime.MinValue)
        dateTime = stateTIT.DateTime;

      // Признак качества для ТИТ
      QualityTIT quality = QualityTIT.Poll;
      if (IsTITOutRange(stateTIT.Params, stateTIT.Value))
        quality |= QualityTIT.OutOfRange;
      // Only the NotConnected state sets the flag; AnswerTimeout and AnswerNotCorrect do not.
      if (_state == StateDeviceRP.NotConnected)
        quality |= QualityTIT.NotConnected;

      // Измеренное значение
      UInt16 value = 0;
      if (stateTIT.Value != null)
        value = (UInt16)stateTIT.Value;

      // Отсылаем значение
      _processProtocol.SendPollTIT(_deviceParams.DeviceID, dateTime, stateTIT.Params.Number, value, quality, Priority.Normal, BufferMode.Save, watchdog);

      Common.Log("RadioPort.ProcessCommandPollTIT - OK", watchdog);
    }

    /// <summary>Обработать команду "опрос ТИР"</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommandPollTIR(CommandPollTIR command, ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("RadioPort.ProcessCommandPollTIR, LineInfo={0}, Number={1}", _socket.LineInfo, command.Number), watchdog);

      StateTIR stateTIR = GetStateTIR(command.Number);
      // Если ТИР-ов нет
      if (stateTIR == null)
      {
        Common.LogError(String.Format("RadioPort.ProcessCommandPollTIR - Fail, TIR not found, Number={0}", command.Number), watchdog);
        _processProtocol.SendPollTIR(_deviceParams.DeviceID, DateTime.UtcNow, command.Number, 0, 0, QualityTIR.NotInit, Priority.Normal, BufferMode.Save, watchdog);
        return;
      }

      // Дата/время
      DateTime dateTime = DateTime.UtcNow;
      if (stateTIR.DateTime != DateTime.MinValue)
        dateTime = stateTIR.DateTime;

      // Признак качества для ТИР
      QualityTIR quality = QualityTIR.Poll;
      // CalcNotRun means counting has not started: there is no reading yet, or an absolute-time
      // counter is still waiting for its first boundary.
      if (stateTIR.StartValue == null)
        quality |= QualityTIR.CalcNotRun;
      if (stateTIR.PowerReset)
        quality |= QualityTIR.PowerReset;
      if (_state == StateDeviceRP.NotConnected)
        quality |= QualityTIR.NotConnected;

      // Измеренное значение
      UInt32 value = 0;
      // The value is the count since the start of the current interval, and measure is the minutes
      // since the last boundary, so a poll reports a partial interval.
      if (stateTIR.StartValue != null && stateTIR.Value != null)
        value = GetTIRDelta((UInt32)stateTIR.StartValue, (UInt32)stateTIR.Value);

      // Измеренное значение, мин: Допустимы значения 0 – 65536 мин (45 дней)
      UInt16 measure = GetMeasureTIR(stateTIR.DateTime, stateTIR.LastTimePoll);

      // Отсылаем значение
      _processProtocol.SendPollTIR(_deviceParams.DeviceID, dateTime, stateTIR.Params.Number, measure, value, quality, Priority.Normal, BufferMode.Save, watchdog);

      Common.Log("RadioPort.ProcessCommandPollTIR - OK", watchdog);
    }

    /// <summary>Обработать команду "опрашивать ТС"</summary>
    /// <param name="command">Команда</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void ProcessCommandMaskTS(CommandMaskTS command, ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("RadioPort.ProcessCommandMaskTS, LineInfo={0}, EnabledTS=({1})", _socket.LineInfo, Common.EnabledTSToStr(command.EnabledTS)), watchdog);

      // Параметры ТС
      _deviceParams.ParamsTS = new ParamsTS[0];
      // The TS set is replaced, not merged. A null list leaves no TS polled, every entry gets the
      // default impulse delay, and InitTS clears all values so the next poll reports the full
      // state.
      if (command.EnabledTS != null)
      {
        _deviceParams.ParamsTS = new ParamsTS[command.EnabledTS.Length];
        for (int i = 0; i < command.EnabledTS.Length; i++)
        {
          _deviceParams.ParamsTS[i].Number = command.EnabledTS[i].Number;
          _deviceParams.ParamsTS[i].MinDelayImpulse = _defaultMinDelayImpulseTS;
        }
      }

      // Инициализируем
      InitTS();

      Common.Log("RadioPort.ProcessCommandMaskTS - OK", watchdog);
    }
    #endregion

    #region Работа с транспортом

    /// <summary>Записать данные в транспорт</summary>
    /// <param name="data">Данные</param>
    /// <param name="showTrace">Выдавать трассировку</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void Write(byte[] data, bool showTrace, ITK16_L_WatchDog watchdog)
    {
      if (showTrace)
        Common.Log(String.Format("RadioPort.Write, LineInfo={0}, LineInfo={1},  Data=({2})", _socket.LineInfo, _socket.LineInfo, BelrilixDiagnose.DataToStr(data)), watchdog);

      if (!_debug)
        _socket.Write(data);

      if (showTrace)
      {
        // A traced exchange clears the remembered answer, so the next silent read is logged again.
        // BufferData is a struct, so its fields are changed through the field itself; a local copy
        // would leave the stored flag as it was.
        _bufferRead.IsSet = false;
      }
      else
      {
        // Если новые данные на запись, то устанавливаем флаг, что данные на чтение еще не запрашивались
        // Если даже данные на запись не новые, сбрасываем опять флаг на чтение, чтобы прочитать новый ответ
        // Такое может быть, когда например данные на том порту по другим группам идут на изменение
        if (_bufferRead.IsSet && !DataUtils.IsEqual(data, _bufferWrite.Data))
          _bufferRead.IsSet = false;

        // Сохраняем, что писали
        _bufferWrite.Data = data;
        // Only silent writes are remembered, so the Tx shown next to a new answer is the last
        // polled command.
        _bufferWrite.IsSet = true;
      }

      if (showTrace)
        Common.Log("RadioPort.Write - OK", watchdog);
    }

    /// <summary>Прочитать данные из транспорта</summary>
    /// <param name="showTrace">Выдавать трассировку</param>
    /// <param name="command">Команда для ответа</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private byte[] Read(bool showTrace, out ProtocolRP.CommandServer command, ITK16_L_WatchDog watchdog)
    {
      if (showTrace)
        Common.Log(String.Format("RadioPort.Read, LineInfo={0}, LineInfo={1}", _socket.LineInfo, _socket.LineInfo), watchdog);

      byte[] data = null;
      command = ProtocolRP.CommandServer.None;
      // Measures how long the read took; the result is logged as Timeout.
      _answerTimeout.Restart();

      if (!_debug)
      {
        data = _socket.Read(Settings.AppParams.AnswerTimeout, out command);
      }
      else
      {
        data = _debugAnswer;
        // In test mode the answer kind is taken from the first byte of the canned answer; an empty
        // answer leaves None.
        if (_debugAnswer != null && _debugAnswer.Length > 0)
          command = (ProtocolRP.CommandServer)_debugAnswer[0];
      }

      if (showTrace)
      {
        _bufferRead.IsSet = false;
      }
      else
      {
        // Если новый ответ, то выводим в лог
        if (!_bufferRead.IsSet || !DataUtils.IsEqual(data, _bufferRead.Data))
          Common.Log(String.Format("RadioPort.Read, New answer, LineInfo={0}, LineInfo={1}, Tx=({2}), Rx=({3}), Timeout={4}", _socket.LineInfo, _socket.LineInfo, BelrilixDiagnose.DataToStr(_bufferWrite.Data), BelrilixDiagnose.DataToStr(data), _answerTimeout.ElapsedMilliseconds), watchdog);

        // A silent read is logged only when it differs from the previous answer, or after a traced
        // exchange or a changed command. This keeps the 1 s poll out of the log while nothing
        // changes.
        _bufferRead.Data = data;
        _bufferRead.IsSet = true;
      }

      if (showTrace)
        Common.Log(String.Format("RadioPort.Read - OK, Command={0}, Data=({1}), Timeout={2}", SettingsAttribute.EnumToStr(command), BelrilixDiagnose.DataToStr(data), _answerTimeout.ElapsedMilliseconds), watchdog);

      return data;
    }

    /// <summary>Подключиться к Radioport</summary>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void Connect(ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("RadioPort.Connect, LineInfo={0}", _socket.LineInfo), watchdog);

      try
      {
        if (!_debug)
          _socket.Connect();

        Common.Log("RadioPort.Connect - OK", watchdog);
      }
      catch (Exception e)
      {
        Common.LogError(String.Format("RadioPort.Connect - Fail, LineInfo={0}, WSALastError={1}", _socket.LineInfo, API.WSAGetLastError()), watchdog);
        // Rethrown so that Process counts the failure and handles the back-off.
        throw e;
      }
    }

    /// <summary>Отключиться от транспорта</summary>
    /// <param name="log">Выдать в лог сообщение о начале и конце работы метода</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void Disconnect(bool log, ITK16_L_WatchDog watchdog)
    {
      if (log)
        Common.Log(String.Format("RadioPort.Disconnect, LineInfo={0}", _socket.LineInfo), watchdog);

      if (!_debug)
        _socket.Disconnect();

      if (log)
        Common.Log("RadioPort.Disconnect - OK", watchdog);
    }

    /// <summary>Подключен ли Radioport</summary>
    private bool IsConnected
    {
      get
      {
        if (_debug)
          return true;
        return _socket.Connected;
      }
    }
    #endregion

    #region Работа с командами

    /// <summary>Получить команду из списка</summary>
    /// <param name="command">Команда</param>
    private bool GetCommand(out CommandRP command)
    {
      lock (_commands)
      {
        command = null;

        if (_commands.Count == 0)
          return false;

        // Commands are taken oldest first.
        command = _commands[0];
        _commands.RemoveAt(0);
        return true;
      }
    }
    #endregion

    #region Работа с данными порта
    /// <summary>Инициализация</summary>
    private void Init()
    {
      // The socket is created once per instance, and later Start and Stop calls reuse it.
      _socket = new ClientSocket(_deviceParams.IpAddress, _deviceParams.TcpPort);

      _bufferWrite.Data = null;
      _bufferWrite.IsSet = false;
      _bufferRead.Data = null;
      _bufferRead.IsSet = false;

      InitTS();
      InitTIT();
      InitTIR();
      InitTU();
    }

    /// <summary>Инициализировать список ТИТ</summary>
    private void InitTIT()
    {
      // Параметры
      int count = 0;
      if (_deviceParams.ParamsTIT != null)
        count = _deviceParams.ParamsTIT.Length;
      _stateTIT = new StateTIT[count];

      for (int i = 0; i < _stateTIT.Length; i++)
      {
        _stateTIT[i] = new StateTIT();
        _stateTIT[i].Params = _deviceParams.ParamsTIT[i];
        // Converts minutes to milliseconds, using _periodReadState as 1000: 15 minutes gives 15 *
        // 60 * 1000 = 900000.
        _stateTIT[i].PollPeriod = _deviceParams.ParamsTIT[i].PollPeriod * 60 * _periodReadState;
        _stateTIT[i].PollPhase = _deviceParams.ParamsTIT[i].ShiftTime * 60 * _periodReadState;
        _stateTIT[i].LastTimePoll = DateTime.MinValue;
        _stateTIT[i].Value = null;

        // Without absolute time, the configured shift is discarded and the phase is recomputed
        // from Common.ShiftTime at initialisation, modulo the period. A period of 0 leaves the
        // phase at 0 and disables periodic sends.
        if (!_deviceParams.ParamsTIT[i].UseAbsoluteTime)
        {
          DateTime utcNow = DateTime.UtcNow;
          long absoluteShift = Common.ShiftTime(utcNow);
          _stateTIT[i].PollPhase = 0;
          if (_stateTIT[i].PollPeriod > 0)
            _stateTIT[i].PollPhase = (int)(absoluteShift % _stateTIT[i].PollPeriod);
        }
      }
    }

    /// <summary>Инициализировать список ТИР</summary>
    private void InitTIR()
    {
      // Параметры
      int count = 0;
      if (_deviceParams.ParamsTIR != null)
        count = _deviceParams.ParamsTIR.Length;
      _stateTIR = new StateTIR[count];

      for (int i = 0; i < _stateTIR.Length; i++)
      {
        _stateTIR[i] = new StateTIR();
        _stateTIR[i].Params = _deviceParams.ParamsTIR[i];
        // Same conversion as for TIT; for TIR the slot length is MeasureTime, the counting
        // interval.
        _stateTIR[i].PollPeriod = _deviceParams.ParamsTIR[i].MeasureTime * 60 * _periodReadState;
        _stateTIR[i].PollPhase = _deviceParams.ParamsTIR[i].ShiftTime * 60 * _periodReadState;
        _stateTIR[i].LastTimePoll = DateTime.MinValue;

        _stateTIR[i].Value = null;
        _stateTIR[i].StartValue = null;
        _stateTIR[i].PowerReset = false;

        // Если время не точное
        if (!_deviceParams.ParamsTIR[i].UseAbsoluteTime)
        {
          DateTime utcNow = DateTime.UtcNow;
          long absoluteShift = Common.ShiftTime(utcNow);

          _stateTIR[i].PollPhase = 0;
          if (_stateTIR[i].PollPeriod > 0)
            _stateTIR[i].PollPhase = (int)(absoluteShift % _stateTIR[i].PollPeriod);
        }
      }
    }

    /// <summary>Инициализировать список ТС</summary>
    private void InitTS()
    {
      // Параметры
      int count = 0;
      if (_deviceParams.ParamsTS != null)
        count = _deviceParams.ParamsTS.Length;
      _stateTS = new StateTS[count];

      for (int i = 0; i < _stateTS.Length; i++)
      {
        _stateTS[i] = new StateTS();
        _stateTS[i].Params = _deviceParams.ParamsTS[i];
        _stateTS[i].Value = null;
      }
    }

    /// <summary>Инициализировать список ТУ</summary>
    private void InitTU()
    {
      // Параметры
      int count = 0;
      if (_deviceParams.ParamsTU != null)
        count = _deviceParams.ParamsTU.Length;
      _stateTU = new StateTU[count];

      for (int i = 0; i < _stateTU.Length; i++)
      {
        _stateTU[i] = new StateTU();
        _stateTU[i].Params = _deviceParams.ParamsTU[i];
        _stateTU[i].Value = null;
      }
    }
    #endregion

    #region Вспомогательные методы

    /// <summary>Определить, что пришло время опроса</summary>
    /// <param name="pollPhase">Фаза опроса</param>
    /// <param name="pollPeriod">Период опроса</param>
    /// <param name="lastTimePoll">Время последнего опроса</param>
    /// <returns>True - пришло время опроса, при этом проставляется текущее время опроса; False - еще не время опроса</returns>
    private bool IsTimeForPoll(int pollPhase, int pollPeriod, ref DateTime lastTimePoll)
    {
      // Если опрос отключен
      if (pollPeriod <= 0)
        return false;

      // Сейчас
      DateTime dtNow = DateTime.UtcNow;

      // Время начала
      DateTime dtBegin = Common.BeginTime(dtNow);

      // Количество фаз в текущее время
      long countPhaseNow = -1;
      // Количество фаз во время последнего измерения
      long countPhasePrev = -1;

      // Период опроса
      long diff = Common.MilliSecondsBetween(dtNow, dtBegin);
      // The day is counted from Common.BeginTime, shifted by pollPhase and cut into pollPeriod
      // slots. countPhaseNow is the slot that holds now, or -1 before the phase. Example: with
      // phase 300000 (5 min) and period 900000 (15 min), 20 minutes after the begin time gives
      // (1200000 - 300000) / 900000 = 1.
      if (diff >= pollPhase)
        countPhaseNow = (diff - pollPhase) / pollPeriod;

      // Если время опроса задано
      if (lastTimePoll >= dtBegin)
      {
        // Рассчитываем фазы
        long diffPrev = Common.MilliSecondsBetween(lastTimePoll, dtBegin);
        // The last poll counts only when it lies after the current begin time. An older one leaves
        // countPhasePrev at -1, so the first slot after each new begin time fires.
        if (diffPrev >= pollPhase)
          countPhasePrev = (diffPrev - pollPhase) / pollPeriod;
      }

      // Если это первый опрос, или наступила новая фаза опроса
      if (lastTimePoll == DateTime.MinValue || countPhaseNow < countPhasePrev)
      {
        // Устанавливаем предыдущую фазу, чтобы сейчас был опрос
        countPhasePrev = countPhaseNow - 1;

        // Если следующее время опроса должно установиться в будущее, устанавливаем текущую фазу
        if ((diff - pollPhase) % pollPeriod != 0)
        {
          // Off a slot boundary, the current slot is marked as done and lastTimePoll is set to its
          // start, so the first poll fires at the next whole boundary and not mid-slot. Example
          // with the numbers above: a first call at 12 minutes sets lastTimePoll to begin + 5
          // minutes and returns false, and the next true comes at 20 minutes. The same resync runs
          // when now falls in an earlier slot than the last poll.
          countPhasePrev = countPhaseNow;
          lastTimePoll = dtBegin.AddMilliseconds(pollPhase + countPhaseNow * pollPeriod);
        }
      }

      // Если наступила новая фаза, то устанавливаем новое время
      if (countPhaseNow > countPhasePrev)
      {
        // lastTimePoll gets the scheduled boundary, not the actual time, so late calls do not
        // drift the schedule. Several missed slots still give a single true, stamped with the
        // latest boundary.
        lastTimePoll = dtBegin.AddMilliseconds(pollPhase + countPhaseNow * pollPeriod);
        return true;
      }

      return false;
    }

    /// <summary>Проверяет, выходит ли значение ТИТ за границы</summary>
    /// <param name="paramsTIT">Параметры ТИТ</param>
    /// <param name="titValue">Значение ТИТ</param>
    /// <returns>True - за границы, False - не за границы</returns>
    private bool IsTITOutRange(ParamsTIT paramsTIT, UInt16? titValue)
    {
      // Нет значения - то считаем, что не выходим за границу
      if (titValue == null)
        return false;

      // Если верхняя и нижняя границы равны 0, то считаем, что границы не заданы
      if (paramsTIT.MinADC == 0 && paramsTIT.MaxADC == 0)
        return false;

      // Проверяем по значениям
      if (titValue > paramsTIT.MinADC && titValue < paramsTIT.MaxADC)
        return false;

      // The bounds are exclusive: with MinADC 100 and MaxADC 900, both 100 and 900 are out of
      // range and 101..899 are in. These are the ADC limits, not the MinValue/MaxValue pair sent
      // at init.
      return true;
    }

    /// <summary>Дельта между ТИР-ами, если идет переполнение, то считаем тоже нормально</summary>
    /// <param name="startValue">Начальное значение ТИР</param>
    /// <param name="endValue">Конечное значение ТИР</param>
    /// <returns>Дельта</returns>
    private UInt32 GetTIRDelta(UInt32 startValue, UInt32 endValue)
    {
      // A smaller end value is taken as one wrap of the 32-bit counter, whatever made it smaller.
      // Example: start 4294967290 and end 5 give 4294967295 - 4294967290 + 5 + 1 = 11.
      UInt32 delta = 0;

      // Если текущее значение меньше чем предыдущее - пришло переполнение
      if (endValue < startValue)
        delta = UInt32.MaxValue - startValue + endValue + 1;
      else
        delta = endValue - startValue;

      return delta;
    }

    /// <summary>Вычисляет фактически измеренное время</summary>
    /// <param name="dateTime">Дата/время измерения</param>
    /// <param name="lastTimePoll">Дата/время последней попытки измерения</param>
    private UInt16 GetMeasureTIR(DateTime dateTime, DateTime lastTimePoll)
    {
      // Convert.ToUInt16 rounds to the nearest minute (ties to even) and throws OverflowException
      // when the result falls outside 0..65535 minutes, about 45.5 days. If either time is unset,
      // the result is 0. Example: 12:00:00 to 12:15:01 gives 15.02, sent as 15.
      UInt16 measure = 0;

      // Измеренное значение, мин: Допустимы значения 0 – 65536 мин (45 дней)
      if (dateTime != DateTime.MinValue && lastTimePoll != DateTime.MinValue)
        measure = Convert.ToUInt16((dateTime - lastTimePoll).TotalMinutes);

      return measure;
    }
    #endregion

    #region Работа с протоколом и состоянием
    /// <summary>Отправить команду и получить ответ</summary>
    /// <param name="cmnd">Команда для отправки</param>
    /// <param name="waitCommand">Команда, которая должна прийти в ответ</param>
    /// <param name="showTrace">Выдавать трассировку</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    /// <returns>Ответ</returns>
    private byte[] SendCommand(byte[] cmnd, ProtocolRP.CommandServer waitCommand, bool showTrace, ITK16_L_WatchDog watchdog)
    {
      // Retries happen only while the state is Connected. In any other state (None at start, or
      // NotConnected right after a reconnect) a failed exchange gets one attempt. A reply of the
      // wrong kind still counts as an answer, so the failure ends as AnswerNotCorrect rather than
      // AnswerTimeout, and Process drops the link on either.
      bool hasAnswer = false;
      // Команды посылаем несколько раз с проверкой ответа
      for (int cur = 0; cur < _maxCountTrySend; cur++)
      {
        // Записываем команду
        Write(cmnd, showTrace, watchdog);

        // Получаем ответ
        ProtocolRP.CommandServer command = ProtocolRP.CommandServer.None;
        byte[] data = Read(showTrace, out command, watchdog);

        // Если получили ответ
        if (data != null && data.Length > 0)
        {
          hasAnswer = true;

          // Only a reply of the expected kind is accepted; checking its payload is left to the
          // caller's decoder. An accepted reply sets Connected even after PowerReset or
          // AnswerTimeout, and that change is sent upstream.
          if (command == waitCommand)
          {
            // Устанавливаем правильное состояние
            SetState(StateDeviceRP.Connected, watchdog);
            return data;
          }
        }

        Common.LogWarning(String.Format("RadioPort.SendCommand, Answer not correct, LineInfo={0}, Cmnd=({1}), Answer=({2})", _socket.LineInfo, BelrilixDiagnose.DataToStr(cmnd), BelrilixDiagnose.DataToStr(data)), watchdog);

        // Если соединение не установилось, то нет смысла посылать еще команды
        if (_state != StateDeviceRP.Connected)
          break;
      }

      // Если был ответ, но ответ не верен
      if (hasAnswer)
      {
        // Устанавливаем состояние - неверный ответ
        SetState(StateDeviceRP.AnswerNotCorrect, watchdog);
      }
      // Если не был ответ
      else
      {
        // Устанавливаем состояние - таймаут ответ
        SetState(StateDeviceRP.AnswerTimeout, watchdog);
      }

      return null;
    }

    /// <summary>Установить состояние и отослать его</summary>
    /// <param name="state">Состояние</param>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void SetState(StateDeviceRP state, ITK16_L_WatchDog watchdog)
    {
      // Only changes are sent upstream and logged, so repeated failures of the same kind produce a
      // single report.
      if (state == _state)
        return;

      _state = state;
      _processProtocol.SendStateRP(_deviceParams.DeviceID, DateTime.UtcNow, _state, Priority.Normal, BufferMode.Save, watchdog);
      Common.LogWarning(String.Format("RadioPort.SetState, LineInfo={0}, State={1}", _socket.LineInfo, SettingsAttribute.EnumToStr(state)), watchdog);
    }

    /// <summary>Получить состояние ТС по номеру</summary>
    /// <param name="number">Номер</param>
    private StateTS GetStateTS(byte number)
    {
      for (int i = 0; i < _stateTS.Length; i++)
      {
        if (_stateTS[i].Params.Number == number)
          return _stateTS[i];
      }

      return null;
    }

    /// <summary>Получить состояние ТИР по номеру</summary>
    /// <param name="number">Номер</param>
    private StateTIR GetStateTIR(byte number)
    {
      for (int i = 0; i < _stateTIR.Length; i++)
      {
        if (_stateTIR[i].Params.Number == number)
          return _stateTIR[i];
      }

      return null;
    }

    /// <summary>Получить состояние ТИТ по номеру</summary>
    /// <param name="number">Номер</param>
    private StateTIT GetStateTIT(byte number)
    {
      for (int i = 0; i < _stateTIT.Length; i++)
      {
        if (_stateTIT[i].Params.Number == number)
          return _stateTIT[i];
      }

      return null;
    }

    /// <summary>Получить состояние ТУ по номеру</summary>
    /// <param name="number">Номер</param>
    private StateTU GetStateTU(byte number)
    {
      for (int i = 0; i < _stateTU.Length; i++)
      {
        if (_stateTU[i].Params.Number == number)
          return _stateTU[i];
      }

      return null;
    }

    /// <summary>Преобразовать FlagSwitchTU во FlagControlTU</summary>
    /// <param name="flagSwitchTU">FlagSwitchTU</param>
    /// <returns>FlagControlTU</returns>
    private FlagControlTU FlagSwitchTUToFlagControlTU(FlagSwitchTU flagSwitchTU)
    {
      FlagControlTU flagControlTU = FlagControlTU.None;

      if ((flagSwitchTU & FlagSwitchTU.On) != 0)
        flagControlTU |= FlagControlTU.On;
      if ((flagSwitchTU & FlagSwitchTU.UseHoldTime) != 0)
        flagControlTU |= FlagControlTU.UseHoldTime;
      if ((flagSwitchTU & FlagSwitchTU.CyclicSwitch) != 0)
        flagControlTU |= FlagControlTU.CyclicSwitch;

      return flagControlTU;
    }

    /// <summary>Преобразовать ControlTUResult в SwitchTUResult</summary>
    /// <param name="controlTUResult">ControlTUResult</param>
    /// <returns>SwitchTUResult</returns>
    private SwitchTUResult ControlTUResultToSwitchTUResult(ControlTUResult controlTUResult)
    {
      if (controlTUResult == ControlTUResult.OK)
        return SwitchTUResult.OK;
      if (controlTUResult == ControlTUResult.IncorrectNumber)
        return SwitchTUResult.IncorrectNumber;
      if (controlTUResult == ControlTUResult.IncorrectTimeOnOff)
        return SwitchTUResult.IncorrectTimeOnOff;
      if (controlTUResult == ControlTUResult.HardwareError)
        return SwitchTUResult.HardwareError;
      // Any result not listed above maps to HardwareError.
      return SwitchTUResult.HardwareError;
    }

    /// <summary>Установить команду в список команд, предназначенных для восстановления состояния ТУ при перезагрузке устройства</summary>
    /// <param name="command">Команда</param>
    private void SetRestoreTU(CommandSwitchTU command)
    {
      // Надо ли восстанавливать состояние
      bool needRestore = (command.FlagSwitchTU & FlagSwitchTU.RestoreTU) != 0 ? true : false;

      // Формируем список
      List<CommandSwitchTU> listCommandSwitchTU = new List<CommandSwitchTU>();
      // The list keeps at most one entry per TU number. The newest command replaces any older one,
      // and a switch without Promanent removes an earlier permanent entry, so that entry is not
      // replayed after a power reset.
      if (_deviceParams.RestoreTU != null)
        listCommandSwitchTU.AddRange(_deviceParams.RestoreTU);

      // Удаляем команду с таким же номером ТУ
      for (int i = listCommandSwitchTU.Count - 1; i >= 0; i--)
      {
        if (listCommandSwitchTU[i].Number == command.Number)
          listCommandSwitchTU.RemoveAt(i);
      }

      // Если нужно восстанавливать состояние - добавляем команду в список
      if (needRestore)
        listCommandSwitchTU.Add(command);

      // A new array is stored and the settings are saved on every switch, including switches
      // replayed by RestoreTU.
      _deviceParams.RestoreTU = listCommandSwitchTU.ToArray();

      // Сохраняем настройки
      Settings.Save();
    }

    /// <summary>Восстановить состояния ТУ</summary>
    /// <param name="watchdog">Сторожевой таймер</param>
    private void RestoreTU(ITK16_L_WatchDog watchdog)
    {
      Common.Log("RadioPort.RestoreTU", watchdog);

      if (_deviceParams.RestoreTU == null)
      {
        Common.Log("RadioPort.RestoreTU - OK, Not exist TU for restore", watchdog);
        return;
      }

      // Each restored switch takes the same path as a remote command, so its result is also sent
      // upstream. SetRestoreTU stores a new array on each switch, so the saved one is walked.
      CommandSwitchTU[] restoreTU = _deviceParams.RestoreTU;
      for (int i = 0; i < restoreTU.Length; i++)
        ProcessCommandSwitchTU(restoreTU[i], watchdog);

      Common.Log("RadioPort.RestoreTU - OK", watchdog);
    }
    #endregion

    #region Внутренние классы
    /// <summary>Структура, хранящая данные о пакете и флаг, были ли они установлены. Понадобилась для отладки</summary>
    public struct BufferData
    {
      /// <summary>Данные в буфере</summary>
      public byte[] Data;
      /// <summary>Данные установлены</summary>
      public bool IsSet;
    }
    #endregion
  }
}
