/*
 * Wraps one TCP channel to a remote program and turns the event-driven TK client module into
 * blocking calls. Each request (connect, disconnect, write config, send command, set time) resets
 * its own ManualResetEvent, starts the operation on the TK client module, and then waits up to the
 * answer timeout for the matching IModuleReceive callback. That callback stores its outcome in the
 * shared _clientModuleResult under _lock and sets the event, and the waiting call reads the result
 * under the same lock. The TK stack is built only when an address is given and the port is 4660.
 * Without it, every request logs an error and returns false. Unsolicited device commands skip this
 * mechanism and go straight to the ProcessProtocol.
 */
namespace Quarerio.DM.ModbusUniversal {
	using System;
	using System.Threading;
	using ChannelCommon;
	using Quarerio.Common.Shared;
	using Quarerio.DM.Channel.TkClientModule;
	using Quarerio.Energy.TkClient;
	using Quarerio.Public;
	using Quarerio.Public.Exceptions;
	using Quarerio.Public.TK_16L;

	/// <summary>
	/// Модуль обмена для связи с программой по TCP/IP каналу
	/// </summary>
	public class ClientModule : IDisposable, IModuleReceive {
		/// <summary>
		/// The deviation limits and the delay are passed unchanged to TKClientModule.SetTime by
		/// SetTime.
		/// </summary>
		private const uint _setTimeMaxDeviation = uint.MaxValue;
		private const uint _setTimeMinDeviation = 1000;
		/// <summary>
		/// 30 * 1000 = 30000, which fits the ushort range (maximum 65535).
		/// </summary>
		private const ushort _setTimeMaxDelay = 30 * 1000;
		private const string _setTimePassword = "timecorrpassword"; // пароль корректировки времени
		/// <summary>
		/// 3,600,000 ms, one hour, measured from the most recent Connect call and checked by
		/// IsNeedReconnect.
		/// </summary>
		private const int _reconnectPeriod = 3600000;
		private readonly ProcessProtocol _processProtocol;
		private readonly ChannelClient _channelClient;
		private readonly string _address;
		private readonly ChannelTransfer _channelTransfer;
		private readonly TK16ClientModuleManager _clientTK;
		private readonly TKClientModule _tkClientModule;
		private readonly uint _timeoutAnswer;
		/// <summary>
		/// Changed only by AddReference and DeleteReference, and never decremented below zero.
		/// </summary>
		private uint _references;
		/// <summary>
		/// One result slot shared by all callbacks and read by whichever request is waiting, always
		/// under _lock. A field stays as the last callback left it until overwritten; for example,
		/// OnConnected writes only Exception, so ErrorCode keeps the value from an earlier command.
		/// </summary>
		private ClientModuleResult _clientModuleResult = new ClientModuleResult();
		/// <summary>
		/// There is one event per request kind, so a callback of one kind cannot release a wait of
		/// another kind. Each event is reset just before its request is sent.
		/// </summary>
		private readonly ManualResetEvent _waitConnect = new ManualResetEvent(false);
		private readonly ManualResetEvent _waitDisconnect = new ManualResetEvent(false);
		private readonly ManualResetEvent _waitWriteConfig = new ManualResetEvent(false);
		private readonly ManualResetEvent _waitSendCommand = new ManualResetEvent(false);
		private readonly ManualResetEvent _waitSetTime = new ManualResetEvent(false);
		private readonly object _lock = new object();
		private readonly string _lineInfo;
		/// <summary>
		/// Not running until the first Connect, so IsNeedReconnect stays false before then.
		/// </summary>
		private readonly Stopwatch _reconnectTimer = new Stopwatch();
		/// <summary>
		/// Both flags are cleared by Connect; StartData sets this one and SetTime sets _isSetTime.
		/// </summary>
		private bool _isStartData;
		private bool _isSetTime;

		/// <summary>
		/// Модуль обмена для связи с программой по TCP/IP каналу
		/// </summary>
		public ClientModule(ProcessProtocol processProtocol, ChannelClient channelClient, string address, ushort tcpPort, uint timeoutAnswer) {
			this._processProtocol = processProtocol;
			this._channelClient = channelClient;
			this._address = address;
			this._timeoutAnswer = timeoutAnswer;
			
			// With an empty or missing address there is no transfer channel, and therefore no TK
			// client either.
			this._channelTransfer = null;
			if (DataUtils.Length(address) > 0)
				this._channelTransfer = new ChannelTransfer(address, tcpPort, this._channelClient);
			this._clientTK = null;
			this._tkClientModule = null;
			// Any port other than 4660 leaves the TK fields null, so ExistTKClient is false and
			// all requests fail fast.
			if (this._channelTransfer != null && tcpPort == 4660) {
				this._clientTK = new TK16ClientModuleManager(this._channelTransfer, timeoutAnswer) { LowSpeedConnection = true };
				// Passing this as the receiver routes the answers to the IModuleReceive methods
				// below, which release the waits.
				this._tkClientModule = new TKClientModule(this._clientTK, 1500, this);
			}
			this.AddressState = ChannelCommon.ProtocolChannel.AddressState.None;
			// Built once for log messages; it dereferences channelClient, so a null client throws
			// here.
			this._lineInfo = string.Format("ChannelClient.LineInfo=({0}), Address={1}, TcpPort={2}", channelClient.LineInfo, address, tcpPort);
		}

		/// <summary>
		/// Уничтожить объект
		/// </summary>
		public void Dispose() {
			// The TK module is disposed before its manager, and the channel client is disposed
			// even when no TK stack exists.
			if (this._tkClientModule != null)
				this._tkClientModule.Dispose();
			if (this._clientTK != null)
				this._clientTK.Dispose();
			this._channelClient.Dispose();
		}

		/// <summary>
		/// Клиент провайдера
		/// </summary>
		public ChannelClient ChannelClient {
			get { return this._channelClient; }
		}

		/// <summary>
		/// Адрес для передачи данных
		/// </summary>
		public string Address {
			get { return this._address; }
		}

		/// <summary>
		/// Состояние адреса
		/// </summary>
		public ChannelCommon.ProtocolChannel.AddressState AddressState {
			get; 
			set;
		}

		/// <summary>
		/// Канал передачи
		/// </summary>
		public ChannelTransfer ChannelTransfer {
			get { return this._channelTransfer; }
		}

		/// <summary>
		/// Значения свойства отражает количество параметров, просматривающих данное свойство
		/// </summary>
		public uint References {
			get { return this._references; }
		}

		/// <summary>
		/// Добавить ссылку на провайдера (для отслеживания количества объектов, использующих провайдер)
		/// </summary>
		public void AddReference() {
			this._references++;
		}

		/// <summary>
		/// Удалить ссылку на провайдера (для отслеживания количества объектов, использующих провайдер)
		/// </summary>
		public void DeleteReference() {
			// The guard keeps the unsigned count from wrapping to uint.MaxValue when a delete has
			// no matching add.
			if (this._references > 0)
				this._references--;
		}

		/// <summary>
		/// Значение свойства показывает существует ли TKClient (exist)
		/// </summary>
		public bool ExistTKClient {
			get { return this._tkClientModule != null; }
		}

		/// <summary>
		/// Соединится
		/// </summary>
		public bool Connect(string serverName, string password, ITK16_L_WatchDog watchdog) {
			Common.Log(string.Format("ClientModule.Connect, LineInfo=({0}), ServerName={1}", this._lineInfo, serverName), watchdog);
			// Flags are cleared and the reconnect timer is restarted before any check, so even a
			// failed attempt resets the one-hour period.
			this._isSetTime = false;
			this._isStartData = false;
			this._reconnectTimer.Restart();
			if (this._tkClientModule == null) {
				Common.LogError(string.Format("ClientModule.Connect - Fail, Not exist TK client module, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			// Resetting before sending keeps a Set left over from an earlier connect from
			// satisfying this wait.
			this._waitConnect.Reset();
			if (!this._tkClientModule.Connect(serverName, password)) {
				Common.LogError(string.Format("ClientModule.Connect - Fail, Error connect, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			// Waits for OnConnected. With timeoutAnswer 5000, a callback arriving after 5 seconds
			// makes this return false.
			if (!this._waitConnect.WaitOne((int)(this._timeoutAnswer), false)) {
				Common.LogError(string.Format("ClientModule.Connect - Fail, Answer timeout, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			// The wait can succeed while the callback still reports failure, so success is decided
			// by the stored exception.
			Exception exception;
			lock (this._lock)
				exception = this._clientModuleResult.Exception;
			if (exception != null) {
				Common.LogError(string.Format("ClientModule.Connect - Fail, LineInfo=({0}), Exception=({1})", this._lineInfo, exception), watchdog);
				return false;
			}
			Common.Log("ClientModule.Connect - OK", watchdog);
			return true;
		}

		/// <summary>
		/// Разорвать соединение
		/// </summary>
		public bool Disconnect(ITK16_L_WatchDog watchdog) {
			Common.Log(string.Format("ClientModule.Disconnect, LineInfo=({0})", this._lineInfo), watchdog);
			if (this._tkClientModule == null) {
				Common.LogError(string.Format("ClientModule.Disconnect - Fail, Not exist TK client module, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			this._waitDisconnect.Reset();
			if (!this._tkClientModule.Disconnect()) {
				Common.LogError(string.Format("ClientModule.Disconnect - Fail, Error connect, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			// Waits for OnDisconnected with the same single answer timeout as Connect.
			if (!this._waitDisconnect.WaitOne((int)(this._timeoutAnswer), false)) {
				Common.LogError(string.Format("ClientModule.Disconnect - Fail, Answer timeout, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			Exception exception;
			lock (this._lock)
				exception = this._clientModuleResult.Exception;
			Common.Log(string.Format("ClientModule.Disconnect - OK, Exception=({0})", exception), watchdog);
			// Returns true only if OnDisconnected reported no exception; the exception appears in
			// the OK log line either way.
			return exception == null;
		}

		/// <summary>
		/// Подключен ли клиент
		/// </summary>
		public bool IsConnected {
			get { return this._tkClientModule != null && this._tkClientModule.Connected; }
		}

		/// <summary>
		/// Выполнена ли корректировка времени
		/// </summary>
		public bool IsSetTime {
			get { return this._isSetTime; }
		}

		/// <summary>
		/// Запущен ли цикл передачи архива и текущих данных
		/// </summary>
		public bool IsStartData {
			get { return this._isStartData; }
		}

		/// <summary>
		/// Пора ли делать обрыв для переинициализации прибора
		/// </summary>
		public bool IsNeedReconnect {
			// Example: after Connect, 3,599,999 elapsed ms gives false and 3,600,000 gives true.
			// Only Connect restarts the timer.
			get { return this._reconnectTimer.IsRunning && this._reconnectTimer.ElapsedMilliseconds >= _reconnectPeriod; }
		}

		/// <summary>
		/// Записать конфигурацию
		/// </summary>
		public bool WriteConfig(SynchronizeDescription[] config, out SynchronizeDescriptionResult[] writeResult, ITK16_L_WatchDog watchdog) {
			Common.Log(string.Format("ClientModule.WriteConfig, LineInfo=({0}), Config=({1})", this._lineInfo, DataUtils.ObjectArrayToStr<SynchronizeDescription>(config, LogHelper.SynchronizeDescriptionToStr)), watchdog);
			// Because this is an out parameter it must be set on every path; callers receive null
			// on any failure.
			writeResult = null;
			if (this._tkClientModule == null) {
				Common.LogError(string.Format("ClientModule.WriteConfig - Fail, Not exist TK client module, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			this._waitWriteConfig.Reset();
			if (!this._tkClientModule.WriteConfig(config)) {
				Common.LogError(string.Format("ClientModule.WriteConfig - Fail, Error write config, LineInfo=({0}), Config=({1})", this._lineInfo, DataUtils.ObjectArrayToStr<SynchronizeDescription>(config, LogHelper.SynchronizeDescriptionToStr)), watchdog);
				return false;
			}
			if (!this._waitWriteConfig.WaitOne((int)(this._timeoutAnswer), false)) {
				Common.LogError(string.Format("ClientModule.WriteConfig - Fail, Answer timeout, LineInfo=({0}), Config=({1})", this._lineInfo, DataUtils.ObjectArrayToStr<SynchronizeDescription>(config, LogHelper.SynchronizeDescriptionToStr)), watchdog);
				return false;
			}
			// Takes the per-device results from OnWriteConfig without checking that callback's
			// exception or error code, so callers judge success from the entries.
			lock (this._lock)
				writeResult = this._clientModuleResult.WriteResult;
			Common.Log(string.Format("ClientModule.WriteConfig - OK, WriteResult=({0})", DataUtils.ObjectArrayToStr<SynchronizeDescriptionResult>(writeResult, LogHelper.SynchronizeDescriptionResultToStr)), watchdog);
			return true;
		}

		/// <summary>
		/// Отправить команду
		/// </summary>
		public bool SendCommand(byte[] deviceID, byte[] cmnd, out ErrorCode errorCode, out byte[] answer, ITK16_L_WatchDog watchdog) {
			Common.Log(string.Format("ClientModule.SendCommand, LineInfo=({0}), DeviceID=({1}), Cmnd=({2})", this._lineInfo, DataUtils.DataToString(deviceID), DataUtils.DataToStr(cmnd)), watchdog);
			// These defaults are returned on early failures. Only the timeout path changes
			// errorCode, to ModuleChannelAnswerTimeout.
			errorCode = ErrorCode.Fail;
			answer = null;
			if (this._tkClientModule == null) {
				Common.LogError(string.Format("ClientModule.SendCommand - Fail, Not exist TK client module, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			this._waitSendCommand.Reset();
			if (!this._tkClientModule.SendCommand(deviceID, cmnd)) {
				Common.LogError(string.Format("ClientModule.SendCommand - Fail, Error send command, LineInfo=({0}), DeviceID=({1}), Cmnd=({2})", this._lineInfo, DataUtils.DataToString(deviceID), DataUtils.DataToStr(cmnd)), watchdog);
				return false;
			}
			if (!this._waitSendCommand.WaitOne((int)(this._timeoutAnswer), false)) {
				Common.LogError(string.Format("ClientModule.SendCommand - Fail, Answer timeout, LineInfo={0}, DeviceID=({1}), Cmnd=({2})", this._lineInfo, DataUtils.DataToString(deviceID), DataUtils.DataToStr(cmnd)), watchdog);
				errorCode = ErrorCode.ModuleChannelAnswerTimeout;
				return false;
			}
			lock (this._lock) {
				// A link exception replaces the device error code with ModuleChannelLinkError. The
				// method still returns true, so an answered-but-failed exchange shows up only
				// through errorCode.
				errorCode = this._clientModuleResult.Exception != null ? ErrorCode.ModuleChannelLinkError : this._clientModuleResult.ErrorCode;
				answer = this._clientModuleResult.Answer;
			}
			Common.Log(string.Format("ClientModule.SendCommand - OK, ErrorCode={0}, Answer=({1})", DataUtils.EnumToStr(errorCode), DataUtils.DataToStr(answer)), watchdog);
			return true;
		}

		/// <summary>
		/// Выполнить корректировку времени
		/// </summary>
		public bool SetTime(ITK16_L_WatchDog watchdog) {
			Common.Log(string.Format("ClientModule.SetTime, LineInfo=({0})", this._lineInfo), watchdog);
			if (this._tkClientModule == null) {
				Common.LogError(string.Format("ClientModule.SetTime - Fail, Not exist TK client module, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			this._waitSetTime.Reset();
			if (!this._tkClientModule.SetTime(_setTimeMaxDeviation, _setTimeMinDeviation, _setTimeMaxDelay, _setTimePassword)) {
				Common.LogError(string.Format("ClientModule.SetTime - Fail, Error set time, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			// Waits twice the answer timeout; for example, timeoutAnswer 5000 gives 10000 ms.
			if (!this._waitSetTime.WaitOne((int)(this._timeoutAnswer*2), false)) {
				Common.LogError(string.Format("ClientModule.SetTime - Fail, Answer timeout, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			Exception exception;
			ErrorCode errorCode;
			lock (this._lock) {
				exception = this._clientModuleResult.Exception;
				errorCode = this._clientModuleResult.ErrorCode;
			}
			// Only an exception counts as failure. A non-success errorCode is logged, but the
			// method still returns true and sets IsSetTime.
			if (exception != null) {
				Common.LogError(string.Format("ClientModule.SetTime - Fail, LineInfo=({0}), Exception=({1}), ErrorCode={2}", this._lineInfo, exception, DataUtils.EnumToStr(errorCode)), watchdog);
				return false;
			}
			this._isSetTime = true;
			Common.Log(string.Format("ClientModule.SetTime - OK, ErrorCode={0}", DataUtils.EnumToStr(errorCode)), watchdog);
			return true;
		}

		/// <summary>
		/// Начать передачу архива и текущих данных
		/// </summary>
		public bool StartData(ITK16_L_WatchDog watchdog) {
			Common.Log(string.Format("ClientModule.StartData, LineInfo=({0})", this._lineInfo), watchdog);
			if (this._tkClientModule == null) {
				Common.LogError(string.Format("ClientModule.StartData - Fail, Not exist TK client module, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			// No callback is awaited here, so a successful send alone sets IsStartData.
			if (!this._tkClientModule.StartDataTransfer()) {
				Common.LogError(string.Format("ClientModule.StartData - Fail, Error send command, LineInfo=({0})", this._lineInfo), watchdog);
				return false;
			}
			this._isStartData = true;
			Common.Log("ClientModule.StartData - OK", watchdog);
			return true;
		}

		/// <summary>
		/// Обработать событие OnConnected
		/// </summary>
		void IModuleReceive.OnConnected(TKClientModule clientModule, TMy_Exception exception, ushort protocolVersion, string info) {
			BelrilixDiagnose.WriteLine("ClientModule.OnConnected, LineInfo=({0}), Exception=({1})", clientModule.Manager.LineInfo, exception);
			// The event is set inside the lock, so the woken caller, which reads under the same
			// lock, sees the stored exception.
			lock (this._lock) {
				this._clientModuleResult.Exception = exception;
				this._waitConnect.Set();
			}
			BelrilixDiagnose.WriteLine("ClientModule.OnConnected - OK");
		}

		/// <summary>
		/// Обработать событие OnDisconnected
		/// </summary>
		void IModuleReceive.OnDisconnected(TKClientModule clientModule, TMy_Exception exception) {
			BelrilixDiagnose.WriteLine("ClientModule.OnDisconnected, LineInfo=({0}), Exception=({1})", clientModule.Manager.LineInfo, exception);
			lock (this._lock) {
				this._clientModuleResult.Exception = exception;
				this._waitDisconnect.Set();
			}
			BelrilixDiagnose.WriteLine("ClientModule.OnDisconnected - OK");
		}

		/// <summary>
		/// Обработать событие OnReadConfig
		/// </summary>
		void IModuleReceive.OnReadConfig(TKClientModule clientModule, TMy_Exception exception, ErrorCode errorCode, byte[] config) {
			// Only logs; no request waits for this event, and the shared result is not touched.
			BelrilixDiagnose.WriteLine("ClientModule.OnReadConfig, LineInfo=({0}), Exception=({1}), ErrorCode={2}, Config=({3})", clientModule.Manager.LineInfo, exception, DataUtils.EnumToStr(errorCode), DataUtils.DataToStr(config));
			BelrilixDiagnose.WriteLine("ClientModule.OnReadConfig - OK");
		}

		/// <summary>
		/// Handles the answer to WriteConfig: stores the exception, the error code and the
		/// per-device results, then releases the WriteConfig wait.
		/// </summary>
		void IModuleReceive.OnWriteConfig(TKClientModule clientModule, TMy_Exception exception, ErrorCode errorCode, SynchronizeDescriptionResult[] writeResult) {
			BelrilixDiagnose.WriteLine("ClientModule.OnWriteConfig, LineInfo=({0}), Exception=({1}), ErrorCode={2}, WriteResult=({3})", clientModule.Manager.LineInfo, exception, DataUtils.EnumToStr(errorCode), DataUtils.ObjectArrayToStr<SynchronizeDescriptionResult>(writeResult, LogHelper.SynchronizeDescriptionResultToStr));
			lock (this._lock) {
				this._clientModuleResult.Exception = exception;
				this._clientModuleResult.ErrorCode = errorCode;
				this._clientModuleResult.WriteResult = writeResult;
				this._waitWriteConfig.Set();
			}
			BelrilixDiagnose.WriteLine("ClientModule.OnWriteConfig - OK");
		}

		/// <summary>
		/// Обработать событие OnCommand
		/// </summary>
		void IModuleReceive.OnCommand(TKClientModule clientModule, TMy_Exception exception, ErrorCode errorCode, byte[] command) {
			BelrilixDiagnose.WriteLine("ClientModule.OnCommand, LineInfo=({0}), Exception=({1}), ErrorCode={2}, Command=({3})", clientModule.Manager.LineInfo, exception, DataUtils.EnumToStr(errorCode), DataUtils.DataToStr(command));
			lock (this._lock) {
				this._clientModuleResult.Exception = exception;
				this._clientModuleResult.ErrorCode = errorCode;
				// The device's reply arrives in the command parameter and becomes the Answer
				// returned by SendCommand.
				this._clientModuleResult.Answer = command;
				this._waitSendCommand.Set();
			}
			BelrilixDiagnose.WriteLine("ClientModule.OnCommand - OK");
		}

		/// <summary>
		/// Обработать событие OnCommandAsync
		/// </summary>
		void IModuleReceive.OnCommandAsync(TKClientModule clientModule, byte[] deviceID, byte[] command) {
			BelrilixDiagnose.WriteLine("ClientModule.OnCommandAsync, LineInfo=({0}), DeviceID=({1}), Command=({2})", clientModule.Manager.LineInfo, DataUtils.DataToString(deviceID), DataUtils.DataToStr(command));
			// Unsolicited device commands bypass the result slot and the lock. They go to the
			// protocol at Normal priority with BufferMode.Save and a null last argument.
			this._processProtocol.SendCommandFromDevice(deviceID, command, Priority.Normal, BufferMode.Save, null);
			BelrilixDiagnose.WriteLine("ClientModule.OnCommandAsync - OK");
		}

		/// <summary>
		/// Обработать событие OnSetTime
		/// </summary>
		void IModuleReceive.OnSetTime(TKClientModule clientModule, TMy_Exception exception, ErrorCode errorCode, long timeDeviation, ushort channelDelay) {
			BelrilixDiagnose.WriteLine("ClientModule.OnSetTime, LineInfo=({0}), Exception=({1}), ErrorCode={2}, TimeDeviation={3}, ChannelDelay={4}", clientModule.Manager.LineInfo, exception, DataUtils.EnumToStr(errorCode), timeDeviation, channelDelay);
			// timeDeviation and channelDelay are only logged; SetTime sees just the exception and
			// the error code.
			lock (this._lock) {
				this._clientModuleResult.Exception = exception;
				this._clientModuleResult.ErrorCode = errorCode;
				this._waitSetTime.Set();
			}
			BelrilixDiagnose.WriteLine("ClientModule.OnSetTime - OK");
		}
	}
}
