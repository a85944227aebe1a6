/*
 * Implements the ITK16_L_KDSM_Server_Protocol_Support callbacks on top of a Modbus device layer.
 * Each callback decodes its byte payload with a ServerCommand, hands the decoded request to the
 * shared ProcessCommand, and encodes any reply with the same ServerCommand. When an Xbee module is
 * detected at construction, the Xbee assistant gets synchronisation data and device commands
 * first, and the normal path is skipped when it reports them handled. Devices marked remote by
 * ProcessCommand.ProcessRemote have their raw commands forwarded after local handling. Outgoing
 * frames go to ModuleTK16L.This._serverCallback as single-element ModuleCommands batches.
 */
namespace Quarerio.DM.ModbusUniversal
{
	using System;
	using System.Collections.Generic;
	using Quarerio.Common.Shared;
	using Quarerio.Public;
	using Quarerio.Public.TK_16L;

	//--------------------------------------------------------------
	public class ProcessProtocol : ITK16_L_KDSM_Server_Protocol_Support, IDisposable
	{
		//-------------------------------------------------------------- 
		readonly ProcessCommand						_processCommand;
		/// <summary>
		/// Stays null unless an Xbee module was detected in the constructor; every use below checks
		/// for null first, so without a module all traffic takes the Modbus path.
		/// </summary>
		readonly Xbee.Assistant.XbeeModuleAssistant _xbeeAssistant;

		/// <summary>
		/// Codec shared by every callback: it decodes server payloads into addresses and command
		/// parameters and builds the reply frames.
		/// </summary>
		readonly ServerCommand						_serverCommand = new ServerCommand();

		//-------------------------------------------------------------- 
		public ProcessProtocol()
		{
			// The single ProcessCommand owns the device state; it is also exposed through the
			// ProcessCommand property, so other code works on this same instance.
			_processCommand = new ProcessCommand();

			// The module check runs once here, so a module attached later is not picked up by this
			// instance.
			if (Xbee.Assistant.XbeeModuleAssistant.CheckXbeeModule())
			{
				_xbeeAssistant = new Xbee.Assistant.XbeeModuleAssistant(1500);
			}
		}
		//-------------------------------------------------------------- 
		public void Dispose()
		{
		}
		//-------------------------------------------------------------- 
		public void Init(ITK16_L_WatchDog watchdog)
		{
			// Only ProcessCommand receives the watchdog at initialisation; the Xbee assistant and
			// the codec take none.
			_processCommand.Init(watchdog);
		}
		//-------------------------------------------------------------- 
		public ProcessCommand ProcessCommand
		{
			get { return _processCommand; }
		}
		//-------------------------------------------------------------- 
		//-------------------------------------------------------------- 
		public void OnInitializeDevice(string serverName, byte[] deviceID, byte[] initializationData,
			out ErrorCode result, out byte[] initializationAnswer, ITK16_L_WatchDog watchdog)
		{
			// result reports only whether the init payload could be decoded; the device's own
			// InitResultCode, even when it is not OK, travels back encoded in
			// initializationAnswer.
			result = ErrorCode.OK;
			initializationAnswer = null;

			try
			{
				Common.LogWarning(String.Format("ProcessProtocol.OnInitializeDevice, DeviceID={0}, InitData={1}", 
					deviceID.DataToString(), BelrilixDiagnose.DataToStr(initializationData)), watchdog);

				LineAddress lineAddress;
				RemoteAddress resmoteAddress;

				// Decoding splits the init payload into a line address and a remote address; on
				// failure no device is touched and initializationAnswer stays null.
				if (!_serverCommand.DecodeInit(initializationData, out lineAddress, out resmoteAddress))
				{
					result = ErrorCode.ModuleCommandDecodeError;

					Common.LogError(String.Format("ProcessProtocol.OnInitializeDevice - Fail, Decode error, Result={0}", result.EnumToStr()), watchdog);
					return;
				}

				InitResultCode res;

				// Devices are identified by the string form from DataToString here and in every
				// other ProcessCommand call, so lookups must use the same conversion.
				_processCommand.InitDevice(deviceID.DataToString(), lineAddress, resmoteAddress, out res, watchdog);

				initializationAnswer = _serverCommand.CommandInit(res);

				Common.LogWarning(String.Format("ProcessProtocol.OnInitializeDevice - OK, Result={0}, InitAnswer={1}", 
                	(byte)result, BelrilixDiagnose.DataToStr(initializationAnswer)), watchdog);
			}
			catch (Exception e)
			{
				Common.LogException("ProcessProtocol.OnInitializeDevice", e, watchdog);
			}
		}
		//-------------------------------------------------------------- 
		public void OnDenitializeDevice(string serverName, byte[] deviceID, out ErrorCode result, ITK16_L_WatchDog watchdog)
		{
			result = ErrorCode.OK;

			try
			{
				Common.LogWarning(String.Format("ProcessProtocol.OnDenitializeDevice, DeviceID={0}", deviceID.DataToString()), watchdog);

				// The reported result stays OK whatever ProcessCommand does with the device; the
				// false flag is passed through unchanged.
				_processCommand.DeinitDevice(deviceID.DataToString(), false, watchdog);

				Common.LogWarning(String.Format("ProcessProtocol.OnDenitializeDevice - OK, Result={0}", (byte)result), watchdog);
			}
			catch (Exception e)
			{
				Common.LogException("ProcessProtocol.OnDenitializeDevice", e, watchdog);
			}
		}
		//-------------------------------------------------------------- 
		public void OnSynchronizeDescription(string serverName, SynchronizeDescription[] descript,
			out SynchronizeDescriptionResult[] descriptResult, ITK16_L_WatchDog watchdog)
		{
			descriptResult = null;

			try
			{
				Common.LogWarning(String.Format("ProcessProtocol.OnSynchronizeDescription, SynchronizeDescription=({0})", 
					SynchronizeDescriptionToStr(descript)), watchdog);

				// Passed by ref, so the Xbee assistant can alter or replace the description array
				// before the loop below decodes it.
				if (_xbeeAssistant != null)
				{
					_xbeeAssistant.SyncronizeDescription(serverName, ref descript);
				}

				List<DeviceParams>			deviceParams = new List<DeviceParams>();
				List<DeviceParamsResult>	deviceResult = new List<DeviceParamsResult>();

				// Entries with no initialisation data are left out of both lists. Entries that
				// fail to decode get an immediate EncorrectFormatCommand result and are not passed
				// to SynchronizeDevice; for example, one empty, one bad and one good entry yield
				// one DeviceParams and one prefilled result.
				for (int i = 0; i < DataUtils.Length(descript); i++)
				{
					DeviceParams deviceParam = new DeviceParams { DeviceID = descript[i].DeviceID.DataToString() };

					if (descript[i].InitializeData != null && descript[i].InitializeData.Length > 0)
					{
						if (!_serverCommand.DecodeInit(descript[i].InitializeData, out deviceParam.LineAddress, out deviceParam.RemoteAddress))
						{
							DeviceParamsResult deviceRes = new DeviceParamsResult
							{
								DeviceID = deviceParam.DeviceID,
								Operation = SychronizeDescriptionOperation2.Initialization,
								InitResult = InitResultCode.EncorrectFormatCommand
							};

							deviceResult.Add(deviceRes);
							continue;
						}

						deviceParams.Add(deviceParam);
					}
				}

				// deviceResult already holds the decode failures and is handed over as the same
				// list, so whatever SynchronizeDevice records ends up in one combined result
				// array.
				_processCommand.SynchronizeDevice(deviceParams, deviceResult, watchdog);

				// The result array is sized from deviceResult after synchronisation, so its length
				// follows that list, not the number of descriptions received.
				descriptResult = new SynchronizeDescriptionResult[deviceResult.Count];
				for (int i = 0; i < deviceResult.Count; i++)
				{
					descriptResult[i].DeviceID = deviceResult[i].DeviceID.StringToData();
					descriptResult[i].Operation = deviceResult[i].Operation;
					// Every InitResult other than OK collapses to InnerError. The detailed code
					// reaches the server only in AdditionalData, and only for Initialization
					// entries.
					descriptResult[i].Result = deviceResult[i].InitResult == InitResultCode.OK ? ErrorCode.OK : ErrorCode.InnerError;
					descriptResult[i].AdditionalData = null;

					if (descriptResult[i].Operation == SychronizeDescriptionOperation2.Initialization)
					{
						descriptResult[i].AdditionalData = _serverCommand.CommandInit(deviceResult[i].InitResult);
					}
				}

				// The remote layer receives the final server-facing results, including the encoded
				// InitResult data, only after local synchronisation.
				_processCommand.ProcessRemote.RemoteSynchronizeDevice(descriptResult, watchdog);

				Common.LogWarning(String.Format("ProcessProtocol.OnSynchronizeDescription - OK, SynchronizeDescriptionResult=({0})",
					SynchronizeDescriptionResultToStr(descriptResult)), watchdog);
			}
			catch (Exception e)
			{
				Common.LogException("ProcessProtocol.OnSynchronizeDescription", e, watchdog);
			}
		}
		//-------------------------------------------------------------- 
		public void OnRequestModulesState(string serverName, out string version, out uint size, out Module_State2 state, ITK16_L_WatchDog watchdog)
		{
			Common.Log("ProcessProtocol.OnRequestModulesState", watchdog);

			// No try block here: the version comes from Common, and state and size are fixed at
			// Running and 0 without asking ProcessCommand.
			version = Common.GetVersion();
			size = 0;
			state = Module_State2.Running;

			Common.Log(String.Format("ProcessProtocol.OnRequestModulesState - OK, Version={0}, Size={1}, State={2}", version, size, (byte)state), watchdog);
		}
		//-------------------------------------------------------------- 
		public void OnRequestInitializedDevice(string serverName, out ModuleInitialized[] initialized, ITK16_L_WatchDog watchdog)
		{
			initialized = null;
			try
			{
				Common.Log("ProcessProtocol.OnRequestInitializedDevice", watchdog);

				// initialized stays null if GetInitializedDevice throws; the exception is only
				// logged.
				initialized = _processCommand.GetInitializedDevice(watchdog);

				Common.Log(String.Format("ProcessProtocol.OnRequestInitializedDevice - OK, ModuleInitialized=({0})", 
                	ModuleInitializedToStr(initialized)), watchdog);
			}
			catch (Exception e)
			{
				Common.LogException("ProcessProtocol.OnRequestInitializedDevice", e, watchdog);
			}
		}
		//-------------------------------------------------------------- 
		public void OnDeviceTransaction(string serverName, byte[] deviceID, byte[] command,
			out ErrorCode errorCode, out byte[] answer, ITK16_L_WatchDog watchdog)
		{
			errorCode = ErrorCode.OK;
			answer = null;

			try
			{
				Common.Log(String.Format("ProcessProtocol.OnDeviceTransaction, DeviceID={0}, Command={1}", 
                	deviceID.DataToString(), BelrilixDiagnose.DataToStr(command)), watchdog);

				// When the Xbee assistant reports the transaction handled, its errorCode and
				// answer are returned as they are and OnCommand is not called.
				if (_xbeeAssistant != null && _xbeeAssistant.OnDeviceTranzaction(serverName, deviceID, command, watchdog, out errorCode, out answer))
				{
					return;
				}

				OnCommand(serverName, deviceID, command, out errorCode, out answer, watchdog);
			}
			catch (Exception e)
			{
				Common.LogException("ProcessProtocol.OnDeviceTransaction", e, watchdog);
			}
			finally
			{
				// The finally block logs the outcome on every exit path, including the early Xbee
				// return and exceptions.
				Common.Log(String.Format("ProcessProtocol.OnDeviceTransaction - Done, ErrorCode={0}, Answer={1}", errorCode, BelrilixDiagnose.DataToStr(answer)), watchdog);
			}
		}
		//-------------------------------------------------------------- 
		public void OnDeviceCommand(string serverName, byte[] deviceID, byte[] command, out ErrorCode errorCode, ITK16_L_WatchDog watchdog)
		{
			byte[] answer = null;
			errorCode = ErrorCode.OK;

			try
			{
				Common.Log(String.Format("ProcessProtocol.OnDeviceCommand, DeviceID={0}, Command={1}", 
                	deviceID.DataToString(), BelrilixDiagnose.DataToStr(command)), watchdog);

				// Unlike a transaction, a one-way command returns no reply to the caller; the Xbee
				// path yields only an error code.
				if (_xbeeAssistant != null && _xbeeAssistant.OnDeviceCommand(serverName, deviceID, command, out errorCode, watchdog))
				{
					return;
				}

				OnCommand(serverName, deviceID, command, out errorCode, out answer, watchdog);

				// Any answer OnCommand produced is pushed to the server as a separate
				// device-originated frame, time-critical and buffered with Save, instead of being
				// returned.
				if (DataUtils.Length(answer) > 0)
				{
					SendCommandFromDevice(deviceID, answer, Priority.TimeCritical, BufferMode.Save, watchdog);
				}
			}
			catch (Exception e)
			{
				Common.LogException("ProcessProtocol.OnDeviceCommand", e, watchdog);
			}
			finally
			{
				Common.Log(String.Format("ProcessProtocol.OnDeviceCommand - Done, ErrorCode={0}", errorCode.EnumToStr()), watchdog);
			}
		}
		//-------------------------------------------------------------- 
		public void DoWork(ITK16_L_WatchDog watchdog)
		{
			// Periodic work is delegated entirely to ProcessCommand; this class keeps no timed
			// state of its own.
			_processCommand.DoWork(watchdog);
		}
		//-------------------------------------------------------------- 
		public void SendCommandFromDevice(byte[] deviceID, byte[] command, Priority priority, BufferMode bufferMode, ITK16_L_WatchDog watchdog)
		{
			try
			{
				Common.Log(String.Format("ProcessProtocol.SendCommandFromDevice, DeviceID={0}, Command={1}, Priority={2}, BufferMode={3}",
					deviceID.DataToString(), BelrilixDiagnose.DataToStr(command), priority.EnumToStr(), bufferMode.EnumToStr()), watchdog);

				// The server callback takes a batch; a single-element array sends just this
				// device's frame.
				ModuleCommands[] sendCommands = new ModuleCommands[1];
				sendCommands[0].DeviceID = deviceID;
				sendCommands[0].Command = command;
				ModuleTK16L.This._serverCallback.CommandFromDevice(priority, bufferMode, sendCommands);

				Common.Log("ProcessProtocol.SendCommandFromDevice - OK", watchdog);
			}
			catch (Exception e)
			{
				Common.LogException("ProcessProtocol.SendCommandFromDevice", e, watchdog);
			}
		}
		//-------------------------------------------------------------- 
		public void SendAnswerCommand(string deviceID, ushort cmndID, Priority priority, BufferMode bufferMode,
			AnswerResultCode resultCode, DateTime? dateTime, byte[] cmndModbus, ITK16_L_WatchDog watchdog)
		{
			try
			{
				Common.Log(String.Format("ProcessProtocol.SendAnswerCommand, DeviceID={0}, CmndID={1}, Priority={2}, BufferMode={3}, ResultCode={4}, DateTime={5}, CmndModbus={6}",
					deviceID, cmndID, priority.EnumToStr(), bufferMode.EnumToStr(), resultCode.EnumToStr(), dateTime.DateTimeToStr(), BelrilixDiagnose.DataToStr(cmndModbus)), watchdog);

				// The reply frame packs the result code, optional timestamp, command ID and raw
				// Modbus bytes; deviceID arrives as a string and is turned back into bytes for the
				// server.
				byte[] command = _serverCommand.CommandCommandModbus(resultCode, dateTime, cmndID, cmndModbus);

				ModuleCommands[] sendCommands = new ModuleCommands[1];
				sendCommands[0].DeviceID = deviceID.StringToData();
				sendCommands[0].Command = command;

				ModuleTK16L.This._serverCallback.CommandFromDevice(priority, bufferMode, sendCommands);

				Common.Log(String.Format("ProcessProtocol.SendAnswerCommand - OK, Answer={0}", BelrilixDiagnose.DataToStr(command)), watchdog);
			}
			catch (Exception e)
			{
				Common.LogException(String.Format("ProcessProtocol.SendAnswerCommand, DeviceID={0}, CmndID={1}", deviceID, cmndID), e, watchdog);
			}
		}

		//--------------------------------------------------------------
		public void OnCommand(string serverName, byte[] deviceID, byte[] cmnd, out ErrorCode errorCode, out byte[] answer, ITK16_L_WatchDog watchdog)
		{
			errorCode = ErrorCode.OK;
			answer = null;

			CommandClient command;
			// This first decode only classifies the frame; each case below decodes the same bytes
			// again for its own fields.
			if (!_serverCommand.DecodeCommand(cmnd, out command))
			{
				errorCode = ErrorCode.ModuleCommandDecodeError;
				return;
			}

			// Remoteness is determined before the switch, so every case and the forwarding step
			// afterwards use the same answer.
			bool isRemoteDevice = _processCommand.ProcessRemote.IsRemoteDevice(deviceID.DataToString());

			switch (command)
			{
				case CommandClient.Command:
					{
						Common.LogWarning(String.Format("ProcessProtocol.OnCommand, Add command, DeviceID={0}, Cmnd=({1})", deviceID.DataToString(), 
							BelrilixDiagnose.DataToStr(cmnd)), watchdog);

						CmndParams cmndParam;
						if (!_serverCommand.DecodeCommandModbus(cmnd, out cmndParam))
						{
							errorCode = ErrorCode.ModuleCommandDecodeError;

							Common.LogError("ProcessProtocol.OnCommand - Fail, Decode error", watchdog);
							return;
						}

						// A Modbus command that is a check-value request is stored as value checks
						// instead of a queued Modbus command; both paths set errorCode through
						// ProcessCommand.
						if (_serverCommand.IsCheckValue(cmndParam.CmndModbus))
						{
							CheckValueParams2[] checkValueParams;
							if (!_serverCommand.DecodeCheckValue(cmndParam.CmndModbus, out checkValueParams))
							{
								errorCode = ErrorCode.ModuleCommandDecodeError;

								Common.LogError("ProcessProtocol.OnCommand - Fail, Decode error (check value)", watchdog);
								return;
							}

							_processCommand.AddCheckValue(deviceID.DataToString(), checkValueParams, out errorCode, watchdog);
						}
						else
						{
							_processCommand.AddModbusCommand(deviceID.DataToString(), cmndParam, out errorCode, watchdog);
						}

						Common.LogWarning(String.Format("ProcessProtocol.OnCommand - OK, Add command, ErrorCode={0}", errorCode.EnumToStr()), watchdog);
					}
					break;
				case CommandClient.PollState:
					{
						if (!_serverCommand.DecodePollState(cmnd))
						{
							errorCode = ErrorCode.ModuleCommandDecodeError;
							return;
						}

						// Poll state is answered locally only for local devices; for a remote
						// device answer stays null here and is filled by the forwarding step after
						// the switch.
						if (!isRemoteDevice)
						{
							DateTime? dateTime;
							StateModbus[] stateModbus;

							_processCommand.PollState(deviceID.DataToString(), out dateTime, out stateModbus, watchdog);

							answer = _serverCommand.CommandPollState(dateTime, stateModbus);
						}
					}
					break;
				case CommandClient.ClearCommands:
					{
						if (!_serverCommand.DecodeClearCommands(cmnd))
						{
							errorCode = ErrorCode.ModuleCommandDecodeError;
							return;
						}

						ResultDelete resultDelete;

						// Clearing and deleting run locally even for remote devices; the same
						// frame is then forwarded and the remote answer replaces the local one.
						_processCommand.ClearCommands(deviceID.DataToString(), out resultDelete, watchdog);

						answer = _serverCommand.CommandClearCommands(resultDelete);
					}
					break;
				case CommandClient.DeleteCommand:
					{
						ushort cmndID;

						if (!_serverCommand.DecodeDeleteCommand(cmnd, out cmndID))
						{
							errorCode = ErrorCode.ModuleCommandDecodeError;
							return;
						}

						ResultDelete resultDelete;

						_processCommand.DeleteCommand(deviceID.DataToString(), cmndID, out resultDelete, watchdog);

						answer = _serverCommand.CommandDeleteCommand(resultDelete);
					}
					break;
			}

			// Отправка команды удаленному устройству
			if (isRemoteDevice && errorCode == ErrorCode.OK)
			{
				// The flag is true only for CommandClient.Command frames, and errorCode and answer
				// are overwritten by the remote call. A command value that matches no case passes
				// the switch untouched and, for a remote device, is still forwarded.
				_processCommand.ProcessRemote.SendRemoteCommand(deviceID.DataToString(), cmnd, command == CommandClient.Command, out errorCode, out answer, watchdog);
			}
		}
		//--------------------------------------------------------------
		private string ModuleInitializedToStr(ModuleInitialized[] initialized)
		{
			// Builds a comma-separated log string; null or empty input gives an empty string, and
			// two devices yield "DeviceID=a, InitCRC=x, DeviceID=b, InitCRC=y".
			if (initialized == null || initialized.Length == 0)
			{
				return String.Empty;
			}

			string res = String.Empty;
			for (int i = 0; i < initialized.Length; i++)
			{
				if (i > 0)
				{
					res += ", ";
				}
				res += String.Format("DeviceID={0}, InitCRC={1}", initialized[i].DeviceID.DataToString(), initialized[i].InitCRC);
			}
			return res;

		}
		//--------------------------------------------------------------
		private string SynchronizeDescriptionToStr(SynchronizeDescription[] descript)
		{
			// Same joining pattern for the incoming descriptions, used only for logging.
			if (descript == null || descript.Length == 0)
			{
				return String.Empty;
			}

			string res = String.Empty;
			for (int i = 0; i < descript.Length; i++)
			{
				if (i > 0)
				{
					res += ", ";
				}
				res += String.Format("DeviceID={0}, InitData={1}", descript[i].DeviceID.DataToString(), BelrilixDiagnose.DataToStr(descript[i].InitializeData));
			}
			return res;
		}
		//--------------------------------------------------------------
		private string SynchronizeDescriptionResultToStr(SynchronizeDescriptionResult[] descriptResult)
		{
			if (descriptResult == null || descriptResult.Length == 0)
			{
				return String.Empty;
			}

			string res = String.Empty;
			for (int i = 0; i < descriptResult.Length; i++)
			{
				if (i > 0)
				{
					res += ", ";
				}
				// Operation and Result are logged as byte values, not as enum names.
				res += String.Format("DeviceID={0}, Operation={1}, Result={2}, AdditionalData={3}",
					descriptResult[i].DeviceID.DataToString(), (byte)descriptResult[i].Operation, (byte)descriptResult[i].Result, BelrilixDiagnose.DataToStr(descriptResult[i].AdditionalData));
			}
			return res;
		}
	}
}
//-------------------------------------------------------------- 
