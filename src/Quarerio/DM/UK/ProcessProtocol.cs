/*
 * Bridges a server-side device protocol and a device module, in both directions. Incoming calls
 * (initialize, deinitialize, synchronize, transaction, command) are decoded by a ServerCommand
 * codec and handed to a ProcessCommand, and the results are encoded back into reply bytes.
 * Outgoing device data (TS, TU, TIT and TIR values, contactor info, control completion, UK state)
 * is encoded the same way. Those commands are then sent at once through the module's server
 * callback or queued in buckets keyed by buffer type, priority and mode, which SendBuffer and
 * DoWork flush later. Almost every public method runs between Common.Lock and Common.Unlock and
 * logs any exception instead of rethrowing it.
 */
using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.UK
{
  internal class ProcessProtocol : ITK16_L_KDSM_Server_Protocol_Support, IDisposable
  {
    #region Fields
    
    /// <summary>
    /// Threshold on the number of queued AnswerCommands. OnCommand flushes that buffer before
    /// handling a new command once the count is above this value, so 101 queued commands trigger a
    /// flush and 100 do not.
    /// </summary>
    private const int _maxBufferCommands = 100;
    private readonly ModuleTK16L _module;
    /// <summary>
    /// Executes the decoded device operations. It is also passed to SharedItems, and its Debug flag
    /// is kept in step with this class's Debug flag.
    /// </summary>
    private readonly ProcessCommand _processCommand;
    /// <summary>
    /// Codec that turns server bytes into parameters (the Decode* methods) and parameters into
    /// reply or event bytes (the Command* methods).
    /// </summary>
    private readonly ServerCommand _serverCommand = new ServerCommand();

    private bool _debug;
    
    /// <summary>
    /// Pending outgoing commands, one entry per distinct (BufferType, Priority, BufferMode)
    /// combination. GetBufferCommands re-sorts the list by ascending Priority whenever it adds an
    /// entry. SendBuffer empties entries but never removes them, so each combination is created at
    /// most once.
    /// </summary>
    private readonly List<BufferCommands> _bufferCommands = new List<BufferCommands>();
    /// <summary>
    /// Receives copies of sent TS, TU, TIT and TIR data and contactor info through its SetItems*
    /// calls.
    /// </summary>
    private readonly SharedItems _sharedItems;

    #endregion

    #region Init
    /// <summary>
    /// Order matters here: _processCommand must exist before SharedItems is built, because
    /// SharedItems is given that instance.
    /// </summary>
    public ProcessProtocol(ModuleTK16L module)
    {
      _module = module;
      _processCommand = new ProcessCommand(module);
      _sharedItems = new SharedItems(_processCommand);
    }
    /// <summary>
    /// Disposes only the ProcessCommand; the buffers and SharedItems are left as they are.
    /// </summary>
    public void Dispose() 
    {
      _processCommand.Dispose();
    }
    /// <summary>
    /// Passes the watchdog, and for SharedItems the module's server callback, down to both
    /// collaborators.
    /// </summary>
    public void Init(ITK16_L_WatchDog watchdog)
    {
      _sharedItems.Init(_module._serverCallback, watchdog);
      _processCommand.Init(watchdog);
    }
    public bool Debug
    {
      get { return _debug; }
      // Setting Debug also sets it on ProcessCommand, so the two flags cannot drift apart through
      // this property.
      set 
      { 
        _debug = value;
        _processCommand.Debug = value;
      }
    }

    public ProcessCommand ProcessCommand
    {
      get { return _processCommand; }
    }
    #endregion

    #region Work

    /// <summary>
    /// The out values start as OK and null. A decode failure sets ModuleCommandDecodeError and
    /// returns with a null answer. An exception thrown after the lock is taken is only logged, so
    /// the caller still sees OK, and initializationAnswer stays null unless the exception came
    /// after CommandInit.
    /// </summary>
    public void OnInitializeDevice(string serverName, byte[] deviceID, byte[] initializationData, out ErrorCode result, out byte[] initializationAnswer, ITK16_L_WatchDog watchdog)
    {
      result = ErrorCode.OK;
      initializationAnswer = null;

      Common.Lock();
      try
      {
        Common.LogWarning(String.Format("ProcessProtocol.OnInitializeDevice, ServerName={0}, DeviceID={1}, InitData=({2})", serverName, DataUtils.DataToString(deviceID), BelrilixDiagnose.DataToStr(initializationData)), watchdog);

        // The binary device ID is kept in its string form; DeviceParams and the results identify
        // devices by that string.
        DeviceParams deviceParams = new DeviceParams { DeviceID = DataUtils.DataToString(deviceID) };
        // DecodeInit splits the initialization bytes into the four parameter groups, writing
        // straight into the new DeviceParams. On failure nothing is passed to ProcessCommand; the
        // early return still runs the finally block that unlocks.
        if (!_serverCommand.DecodeInit(initializationData, out deviceParams.ParamsTS, out deviceParams.ParamsTIR, out deviceParams.ParamsTU, out deviceParams.ParamsTIT))
        {
          result = ErrorCode.ModuleCommandDecodeError;
          return;
        }

        InitResultCode code;
        // ProcessCommand decides the init result code, and CommandInit encodes that code as the
        // reply bytes for the server.
        _processCommand.InitDevice(deviceParams, out code, watchdog);
        initializationAnswer = _serverCommand.CommandInit(code);
        Common.LogWarning(String.Format("ProcessProtocol.OnInitializeDevice - OK, Result={0}, InitializationAnswer=({1})", (byte)result, BelrilixDiagnose.DataToStr(initializationAnswer)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.OnInitializeDevice", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// result is always left as OK. A failure inside DeinitDevice shows up only in the exception
    /// log.
    /// </summary>
    public void OnDenitializeDevice(string serverName, byte[] deviceID, out ErrorCode result, ITK16_L_WatchDog watchdog)
    {
      result = ErrorCode.OK;

      Common.Lock();
      try
      {
        Common.LogWarning(String.Format("ProcessProtocol.OnDenitializeDevice, ServerName={0}, DeviceID={1}", serverName, DataUtils.DataToString(deviceID)), watchdog);
        _processCommand.DeinitDevice(watchdog);
        Common.LogWarning(String.Format("ProcessProtocol.OnDenitializeDevice - OK, Result={0}", (byte)result), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.OnDenitializeDevice", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Processes one initialization description per device. Descriptions whose InitializeData fails
    /// to decode go straight into the result list as Initialization/ModuleCommandDecodeError and
    /// are not passed on. The rest go to ProcessCommand.SynchronizeDevice, which receives the
    /// partly filled result list by ref. For example, three descriptions with one bad one give two
    /// DeviceParams and one result entry before that call. descriptResult stays null if an
    /// exception occurs.
    /// </summary>
    public void OnSynchronizeDescription(string serverName, SynchronizeDescription[] descript, out SynchronizeDescriptionResult[] descriptResult, ITK16_L_WatchDog watchdog)
    {
      descriptResult = null;
      
      Common.Lock();
      try
      {
        Common.LogWarning(String.Format("ProcessProtocol.OnSynchronizeDescription, ServerName={0}, SynchronizeDescription=({1})", serverName, SynchronizeDescriptionToStr(descript)), watchdog);

        List<DeviceParams> deviceParams = new List<DeviceParams>();
        List<DeviceParamsResult> deviceParamsResult = new List<DeviceParamsResult>();

        // A null descript array yields count 0, so SynchronizeDevice still runs, with an empty
        // device list.
        int count = 0;
        if (descript != null)
          count = descript.Length;
        for (int i = 0; i < count; i++)
        {
          if (descript == null)
            break;

          DeviceParams deviceParam = new DeviceParams {DeviceID = DataUtils.DataToString(descript[i].DeviceID)};

          ParamsTS[] paramsTS;
          ParamsTIR[] paramsTIR;
          ParamsTU[] paramsTU;
          ParamsTIT[] paramsTIT;
          DeviceParamsResult paramResult;
          if (!_serverCommand.DecodeInit(descript[i].InitializeData, out paramsTS, out paramsTIR, out paramsTU, out paramsTIT))
          {
            paramResult = new DeviceParamsResult
                {
                  DeviceID = deviceParam.DeviceID,
                  Operation = SychronizeDescriptionOperation2.Initialization,
                  ErrorCode = ErrorCode.ModuleCommandDecodeError
                };
            deviceParamsResult.Add(paramResult);
          }
          else
          {

            deviceParam.ParamsTS = paramsTS;
            deviceParam.ParamsTIR = paramsTIR;
            deviceParam.ParamsTU = paramsTU;
            deviceParam.ParamsTIT = paramsTIT;
            
            deviceParams.Add(deviceParam);
          }
        }
        // The result list already holds the decode failures; SynchronizeDevice works with it by
        // ref, and every entry it holds afterwards becomes one SynchronizeDescriptionResult.
        _processCommand.SynchronizeDevice(deviceParams, ref deviceParamsResult, watchdog);
        // The result array is sized from the final list count. Its elements are then filled field
        // by field in place.
        descriptResult = new SynchronizeDescriptionResult[deviceParamsResult.Count];
        for (int i = 0; i < deviceParamsResult.Count; i++)
        {
          descriptResult[i].DeviceID = DataUtils.StringToData(deviceParamsResult[i].DeviceID);
          descriptResult[i].Operation = deviceParamsResult[i].Operation;
          descriptResult[i].Result =deviceParamsResult[i].ErrorCode;
          descriptResult[i].AdditionalData = null;

          // Only successful Initialization entries get reply bytes, an encoded InitResultCode.OK
          // answer. Every other entry keeps AdditionalData null.
          if (deviceParamsResult[i].ErrorCode == ErrorCode.OK && descriptResult[i].Operation == SychronizeDescriptionOperation2.Initialization)
            descriptResult[i].AdditionalData = _serverCommand.CommandInit(InitResultCode.OK);
        }
        Common.LogWarning(String.Format("ProcessProtocol.OnSynchronizeDescription - OK, SynchronizeDescriptionResult=({0})", SynchronizeDescriptionResultToStr(descriptResult)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.OnSynchronizeDescription", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Answers without taking the lock or consulting ProcessCommand. It reports the build version
    /// from Common.GetVersion, size 0 and state Running.
    /// </summary>
    public void OnRequestModulesState(string serverName, out string version, out uint size, out Module_State2 state, ITK16_L_WatchDog watchdog)
    {
      Common.Log(String.Format("ProcessProtocol.OnRequestModulesState, ServerName={0}", serverName), watchdog);
      version = Common.GetVersion();
      size = 0;
      state = Module_State2.Running;
      Common.Log(String.Format("ProcessProtocol.OnRequestModulesState - OK, Version={0}, Size={1}, State={2}", version, size, (byte)state), watchdog);
    }

    /// <summary>
    /// initialized stays null if GetInitializedDevice throws; ModuleInitializedToStr prints a null
    /// array as "[0]".
    /// </summary>
    public void OnRequestInitializedDevice(string serverName, out ModuleInitialized[] initialized, ITK16_L_WatchDog watchdog)
    {
      initialized = null;
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.OnRequestInitializedDevice, ServerName={0}", serverName), watchdog);
        initialized = _processCommand.GetInitializedDevice(watchdog);
        Common.Log(String.Format("ProcessProtocol.OnRequestInitializedDevice - OK, ModuleInitialized=({0})", ModuleInitializedToStr(initialized)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.OnRequestInitializedDevice", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Synchronous request: the reply bytes produced by OnCommand go straight back to the caller
    /// through answer. deviceID is used only for logging; OnCommand decodes the command bytes
    /// alone.
    /// </summary>
    public void OnDeviceTransaction(string serverName, byte[] deviceID, byte[] command, out ErrorCode errorCode, out byte[] answer, ITK16_L_WatchDog watchdog)
    {
      errorCode = ErrorCode.OK;
      answer = null;
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.OnDeviceTransaction, ServerName={0}, DeviceID={1}, Command={2}", serverName, DataUtils.DataToString(deviceID), BelrilixDiagnose.DataToStr(command)), watchdog);
        CommandClient cmnd;
        OnCommand(command, out errorCode, out answer, out cmnd, watchdog);
        Common.Log(String.Format("ProcessProtocol.OnDeviceTransaction - OK, ErrorCode={0}, Answer=({1})", (int)errorCode, DataUtils.DataToStr(answer)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.OnDeviceTransaction", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Unlike OnDeviceTransaction, a reply here is not returned to the caller. It is queued into
    /// the AnswerCommands buffer with TimeCritical priority and Save mode, then sent later by
    /// DoWork, by SendBuffer, or by the overflow check in OnCommand.
    /// </summary>
    public void OnDeviceCommand(string serverName, byte[] deviceID, byte[] command, out ErrorCode errorCode, ITK16_L_WatchDog watchdog)
    {
      errorCode = ErrorCode.OK;
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.OnDeviceCommand, ServerName={0}, DeviceID={1}, Command=({2})", serverName, DataUtils.DataToString(deviceID), BelrilixDiagnose.DataToStr(command)), watchdog);
        byte[] answer;
        CommandClient cmnd;
        OnCommand(command, out errorCode, out answer, out cmnd, watchdog);
        if (answer != null && answer.Length > 0)
        {
          // This call takes Common.Lock again while this method already holds it.
          SendCommandFromDevice(deviceID, answer, Priority.TimeCritical, BufferMode.Save, BufferType.AnswerCommands, watchdog);
        }
        Common.Log(String.Format("ProcessProtocol.OnDeviceCommand - OK, ErrorCode={0}", (int)errorCode), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.OnDeviceCommand", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Periodic hook that flushes queued answer commands whenever at least one is pending. Other
    /// buffer types are flushed only through an explicit SendBuffer call.
    /// </summary>
    public void DoWork(ITK16_L_WatchDog watchdog)
    {
      if (CountBufferCommands(BufferType.AnswerCommands) > 0)
      {
        SendBuffer(BufferType.AnswerCommands, watchdog);
      }
    }

    /// <summary>
    /// Wraps a single command for one device. With BufferType.None it is sent at once; with any
    /// other type it is appended to the matching (type, priority, mode) bucket and waits for
    /// SendBuffer.
    /// </summary>
    public void SendCommandFromDevice(byte[] deviceID, byte[] command, Priority priority, BufferMode bufferMode, BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendCommandFromDevice, DeviceID={0}, Command={1}, Priority={2}, BufferMode={3}, Buffer={4}", DataUtils.DataToString(deviceID), BelrilixDiagnose.DataToStr(command), (int)priority, (int)bufferMode, (int)buffer), watchdog);

        ModuleCommands[] moduleCommands = new ModuleCommands[1];
        moduleCommands[0].DeviceID = deviceID;
        moduleCommands[0].Command = command;
        if (buffer != BufferType.None)
          BufferCommands(buffer, priority, bufferMode, moduleCommands); 
        else
          SendCommandFromDevice(priority, bufferMode, moduleCommands, watchdog);

        Common.Log(String.Format("ProcessProtocol.SendCommandFromDevice - OK"), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendCommandFromDevice", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Encodes the contactor resources (driver version and modification plus the TS, TIT and TU
    /// counts) into one command, always with Highest priority and BufferMode.None. It then
    /// refreshes SharedItems.
    /// </summary>
    public void SendContactorInfo(string deviceID, ContactorInfo contactorInfo, BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.LogWarning(String.Format("ProcessProtocol.SendContactorInfo, DeviceID={0}, ContactorInfo=({1}), Buffer={2}", deviceID, Common.ContactorInfoToStr(contactorInfo), (int)buffer), watchdog);

        // Each value is narrowed to a byte. For integer inputs outside 0–255, the default
        // unchecked cast keeps only the low 8 bits, so 300 becomes 44.
        byte[] command = _serverCommand.CommandResourceTK((byte)contactorInfo.DriverVersion, (byte)contactorInfo.DriverModification, (byte)contactorInfo.CountTS, (byte)contactorInfo.CountTIT, (byte)contactorInfo.CountTU);

        ModuleCommands[] moduleCommands = new ModuleCommands[1];
        moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
        moduleCommands[0].Command = command;

        // BufferMode.None is part of the bucket key, so these commands never share a bucket with
        // Highest/Save commands such as TU events.
        if (buffer != BufferType.None)
          BufferCommands(buffer, Priority.Highest, BufferMode.None, moduleCommands); 
        else
          SendCommandFromDevice(Priority.Highest, BufferMode.None, moduleCommands, watchdog);

        // SetItems runs after the command is sent or queued, and runs in both cases.
        _sharedItems.SetItems(watchdog);

        Common.LogWarning(String.Format("ProcessProtocol.SendContactorInfo - OK, Command=({0})", DataUtils.DataToStr(command)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendContactorInfo", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// dateTime may be null and is passed through to the encoder unchanged. The {1:…} format prints
    /// an empty string for a null value.
    /// </summary>
    public void SendCompleteControlTU(string deviceID, DateTime? dateTime, CompleteCodeControlTU completeCodeControlTU, BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendCompleteControlTU, DeviceID={0}, DateTime={1:dd.MM.yy HH:mm:ss.fff}, CompleteCodeControlTU={2}, Buffer={3}", deviceID, dateTime, completeCodeControlTU, (int)buffer), watchdog);

        byte[] command = _serverCommand.CommandCompleteControlTU(dateTime, completeCodeControlTU);

        ModuleCommands[] moduleCommands = new ModuleCommands[1];
        moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
        moduleCommands[0].Command = command;

        if (buffer != BufferType.None)
          BufferCommands(buffer, Priority.Highest, BufferMode.Save, moduleCommands); 
        else
          SendCommandFromDevice(Priority.Highest, BufferMode.Save, moduleCommands, watchdog);

        Common.Log(String.Format("ProcessProtocol.SendCompleteControlTU - OK, Command=({0})", DataUtils.DataToStr(command)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendCompleteControlTU", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Sends TS events only when the current device parameters define at least one TS; otherwise no
    /// command is built. In both cases the events are still passed to SharedItems.SetItemsTS, which
    /// can then receive null. With TS enabled, a null array returns early, skips SetItemsTS and
    /// still unlocks in finally.
    /// </summary>
    public void SendEventTSData(string deviceID, EventTSData[] eventTSData, BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendEventTSData, DeviceID={0}, EventTSData=({1}), Buffer={2}", deviceID, Common.EventDataToStr(eventTSData), (int)buffer), watchdog);
        
        byte[] command = null;
        if (IsSendTS())
        {
          if (eventTSData == null)
            return;
          // One command per event, each built from the set of TS enabled by that event's Mask. An
          // empty array produces an empty command array, which is still sent or buffered.
          ModuleCommands[] moduleCommands = new ModuleCommands[eventTSData.Length];
          for (int i = 0; i < eventTSData.Length; i++)
          {
            EnabledTS[] enabledTS = ProtocolCommon.GetEnabledTS(eventTSData[i].Mask);

            command = _serverCommand.CommandStateTS(eventTSData[i].DateTime, enabledTS);
            moduleCommands[i].DeviceID = DataUtils.StringToData(deviceID);
            moduleCommands[i].Command = command;
          }
          if (buffer != BufferType.None)
            BufferCommands(buffer, Priority.Higher, BufferMode.Save, moduleCommands); 
          else
            SendCommandFromDevice(Priority.Higher, BufferMode.Save, moduleCommands, watchdog);
        }
        _sharedItems.SetItemsTS(eventTSData, watchdog);
        // command holds only the last event's bytes, so the log shows one command even when
        // several were built.
        Common.Log(String.Format("ProcessProtocol.SendEventTSData - OK, Command={0}", DataUtils.DataToStr(command)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendEventTSData", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Mirrors SendEventTSData for TU events, but uses Highest priority. It is gated by IsSendTU,
    /// and its SetItemsTU call has the same null behaviour.
    /// </summary>
    public void SendEventTUData(string deviceID, EventTUData[] eventTUData, BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendEventTUData, DeviceID={0}, EventTUData=({1}), Buffer={2}", deviceID, Common.EventDataToStr(eventTUData), (int)buffer), watchdog);

        byte[] command = null;
        if (IsSendTU())
        {
          if (eventTUData == null)
            return;
          ModuleCommands[] moduleCommands = new ModuleCommands[eventTUData.Length];
          for (int i = 0; i < eventTUData.Length; i++)
          {
            EnabledTU[] enabledTU = ProtocolCommon.GetEnabledTU(eventTUData[i].Mask);
            
            command = _serverCommand.CommandStateTU(eventTUData[i].DateTime, enabledTU);
            moduleCommands[i].DeviceID = DataUtils.StringToData(deviceID);
            moduleCommands[i].Command = command;
          }

          if (buffer != BufferType.None)
            BufferCommands(buffer, Priority.Highest, BufferMode.Save, moduleCommands);
          else
            SendCommandFromDevice(Priority.Highest, BufferMode.Save, moduleCommands, watchdog);
        }
        _sharedItems.SetItemsTU(eventTUData, watchdog);
        Common.Log(String.Format("ProcessProtocol.SendEventTUData - OK, Command={0}", DataUtils.DataToStr(command)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendEventTUData", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// A null array returns before anything is sent or stored. Otherwise each event is filtered on
    /// its own: a command is built only when its Number appears among the configured TIT
    /// parameters. SetItemsTIT still gets the whole unfiltered array.
    /// </summary>
    public void SendEventTITData(string deviceID, EventTITData[] eventTITData, BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendEventTITData, DeviceID={0}, EventTITData=({1}), Buffer={2}", deviceID, Common.EventDataToStr(eventTITData), (int)buffer), watchdog);

        if (eventTITData == null)
          return;

        List<ModuleCommands> moduleCommandsList = new List<ModuleCommands>();

        for (int i = 0; i < eventTITData.Length; i++)
        {
          if (IsSendTIT(eventTITData[i].Number))
          {
            ModuleCommands moduleCommands = new ModuleCommands();
            // Quality starts as Poll, and the OutOfRange bit is ORed in for out-of-range readings,
            // so both flags can be set on one command.
            QualityTIT qualityTIT = QualityTIT.Poll;
            if (eventTITData[i].OutOfRange)
              qualityTIT = (QualityTIT)((byte)qualityTIT | (byte)(QualityTIT.OutOfRange));
            byte[] command = _serverCommand.CommandPollTIT(eventTITData[i].DateTime, eventTITData[i].Number, eventTITData[i].Value, qualityTIT);
            moduleCommands.DeviceID = DataUtils.StringToData(deviceID);
            moduleCommands.Command = command;
            moduleCommandsList.Add(moduleCommands);

            Common.Log(String.Format("ProcessProtocol.SendEventTITData, Command={0}", DataUtils.DataToStr(command)), watchdog);
          }
        }

        // Nothing is sent or buffered when every event was filtered out, so no empty
        // Lower-priority batch is produced.
        if (moduleCommandsList.Count > 0)
        {
          if (buffer != BufferType.None)
            BufferCommands(buffer, Priority.Lower, BufferMode.Save, moduleCommandsList.ToArray());
          else
            SendCommandFromDevice(Priority.Lower, BufferMode.Save, moduleCommandsList.ToArray(), watchdog);
        }
        _sharedItems.SetItemsTIT(eventTITData, watchdog);
        Common.Log(String.Format("ProcessProtocol.SendEventTITData - OK"), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendEventTITData", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Builds one TIR poll command at Normal priority, then records the same values in SharedItems,
    /// whichever path the command took.
    /// </summary>
    public void SendValueTIR(string deviceID, DateTime dateTime, byte number, ushort measureTime, uint countImpulse, QualityTIR qualityTIR, BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendValueTIR, DeviceID={0}, DateTime={1:dd.MM.yy HH:mm:ss.fff}, Number={2}, MeasureTime={3}, CountImpulse={4}, QualityTIR={5}, Buffer={6}", deviceID, dateTime, number, measureTime, countImpulse, (byte)qualityTIR, (int)buffer), watchdog);

        byte[] command = _serverCommand.CommandPollTIR(dateTime, number, measureTime, countImpulse, qualityTIR);

        ModuleCommands[] moduleCommands = new ModuleCommands[1];
        moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
        moduleCommands[0].Command = command;

        if (buffer != BufferType.None)
          BufferCommands(buffer, Priority.Normal, BufferMode.Save, moduleCommands); 
        else
          SendCommandFromDevice(Priority.Normal, BufferMode.Save, moduleCommands, watchdog);

        _sharedItems.SetItemTIR(dateTime, number, measureTime, countImpulse, qualityTIR, watchdog);
        
        Common.Log(String.Format("ProcessProtocol.SendValueTIR - OK, Command={0}", DataUtils.DataToStr(command)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendValueTIR", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Same flow as SendValueTIR but for a single TIT value. No TIT configuration check is made
    /// here, and nothing is written to _sharedItems.
    /// </summary>
    public void SendValueTIT(string deviceID, DateTime? dateTime, byte number, ushort valueADC, QualityTIT qualityTIT, BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendValueTIT, DeviceID={0}, DateTime={1:dd.MM.yy HH:mm:ss.fff}, Number={2}, ValueADC={3}, QualityTIT={4}, Buffer={5}", deviceID, dateTime, number, valueADC, (byte)qualityTIT, (int)buffer), watchdog);

        byte[] command = _serverCommand.CommandPollTIT(dateTime, number, valueADC, qualityTIT);

        ModuleCommands[] moduleCommands = new ModuleCommands[1];
        moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
        moduleCommands[0].Command = command;

        if (buffer != BufferType.None)
          BufferCommands(buffer, Priority.Normal, BufferMode.Save, moduleCommands); 
        else
          SendCommandFromDevice(Priority.Normal, BufferMode.Save, moduleCommands, watchdog);

        Common.Log(String.Format("ProcessProtocol.SendValueTIT - OK, Command={0}", DataUtils.DataToStr(command)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendValueTIT", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Takes no buffer argument: the UK state command is always sent immediately, at Normal
    /// priority and in Save mode.
    /// </summary>
    public void SendStateUK(string deviceID, DateTime? dateTime, StateUK stateUK, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendStateUK, DeviceID={0}, DateTime={1}, StateUK=({2})", deviceID, dateTime, Common.StateUKToStr(stateUK)), watchdog);

        byte[] command = _serverCommand.CommandPollStateUK(dateTime, stateUK);

        ModuleCommands[] moduleCommands = new ModuleCommands[1];
        moduleCommands[0].DeviceID = DataUtils.StringToData(deviceID);
        moduleCommands[0].Command = command;
        SendCommandFromDevice(Priority.Normal, BufferMode.Save, moduleCommands, watchdog);

        Common.Log(String.Format("ProcessProtocol.SendStateUK - OK, Command=({0})", BelrilixDiagnose.DataToStr(command)), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendStateUK", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Walks the buckets from the last to the first, which in the sorted list means from the
    /// largest Priority value to the smallest. Each bucket of the requested type is sent as one
    /// batch and then emptied; the bucket itself stays for reuse. The watchdog is toggled once per
    /// matching bucket. If a send throws, the loop stops, the exception is logged, and the
    /// remaining buckets keep their commands.
    /// </summary>
    public void SendBuffer(BufferType buffer, ITK16_L_WatchDog watchdog)
    {
      Common.Lock();
      try
      {
        Common.Log(String.Format("ProcessProtocol.SendBuffer, BufferType={0}", (int)buffer), watchdog);
        // Buckets with equal Priority may sit in any relative order, because List.Sort does not
        // keep insertion order for equal elements.
        for (int i = _bufferCommands.Count - 1; i >= 0; i--)
        {
          if (_bufferCommands[i].BufferType == buffer)
          {
            watchdog.ToggleWatchDog();
            if (_bufferCommands[i].ModuleCommands.Count > 0)
            {
              ModuleCommands[] moduleCommands = _bufferCommands[i].ModuleCommands.ToArray();
              SendCommandFromDevice(_bufferCommands[i].Priority, _bufferCommands[i].BufferMode, moduleCommands, watchdog);
            }
            _bufferCommands[i].ModuleCommands.Clear();
          }
        }

        Common.Log(String.Format("ProcessProtocol.SendBuffer - OK"), watchdog);
      }
      catch (Exception ex)
      {
        Common.LogException("ProcessProtocol.SendBuffer", ex, watchdog);
      }
      finally
      {
        Common.Unlock();
      }
    }

    /// <summary>
    /// Total across every bucket of this type, whatever its priority or mode. For example,
    /// AnswerCommands buckets holding 60 and 45 commands give 105.
    /// </summary>
    public int CountBufferCommands(BufferType buffer)
    {
      Common.Lock();
      try
      {
        int count = 0;
        for (int i = 0; i < _bufferCommands.Count; i++)
        {
          if (_bufferCommands[i].BufferType == buffer)
            count += _bufferCommands[i].ModuleCommands.Count;
        }
        return count;
      }
      finally
      {
        Common.Unlock();
      }
    }
    #endregion

    #region Private
    
    /// <summary>
    /// Central decoder for server commands. The first byte selects the command, and the whole
    /// array, that byte included, is handed to the matching Decode* method. Outputs start as OK,
    /// null and None. A null, empty or unreadable first byte, or a failed decode, gives
    /// ModuleCommandDecodeError with no answer. A first byte matching no case leaves errorCode OK
    /// and answer null.
    /// </summary>
    private void OnCommand(byte[] command, out ErrorCode errorCode, out byte[] answer, out CommandClient cmnd, ITK16_L_WatchDog watchdog)
    {
      errorCode = ErrorCode.OK;
      answer = null;
      cmnd = CommandClient.None;
      // Flushes the answer buffer before processing when it holds more than _maxBufferCommands
      // entries. Both calls take the lock again while the caller already holds it.
      if (CountBufferCommands(BufferType.AnswerCommands) > _maxBufferCommands)
      {
        SendBuffer(BufferType.AnswerCommands, watchdog);
      }

      byte cmndByte;
      int index = 0;
      if (command == null || command.Length < 1 || !DataUtils.DataToByte(command, ref index, out cmndByte))
      {
        errorCode = ErrorCode.ModuleCommandDecodeError;
        return;
      }
      cmnd = (CommandClient)cmndByte;
      switch (cmnd)
      {
        case CommandClient.PollTIR:
          {
            byte number;
            if (!_serverCommand.DecodePollTIR(command, out number))
            {
              errorCode = ErrorCode.ModuleCommandDecodeError;
              return;
            }

            DateTime dateTime;
            ushort measureTime;
            uint countImpulse;
            QualityTIR qualityTIR;
            // ProcessCommand supplies the current reading, and it is encoded back with the same
            // channel number that was requested.
            _processCommand.PollTIR(number, out dateTime, out measureTime, out countImpulse, out qualityTIR, watchdog);
            answer = _serverCommand.CommandPollTIR(dateTime, number, measureTime, countImpulse, qualityTIR);
          }
          break;
        case CommandClient.ControlTU:
          {
            byte number;
            FlagControlTU flagControlTU;
            ushort startTime;
            ushort finishTime;
            if (!_serverCommand.DecodeControlTU(command, out number, out flagControlTU, out startTime,  out finishTime))
            {
              errorCode = ErrorCode.ModuleCommandDecodeError;
              return;
            }

            // ControlTU produces no answer here; only errorCode reports a decode failure.
            _processCommand.ControlTU(number, flagControlTU, startTime, finishTime, watchdog);
          }
          break;
        case CommandClient.PollTIT:
          {
            byte number;

            if (!_serverCommand.DecodePollTIT(command, out number))
            {
              errorCode = ErrorCode.ModuleCommandDecodeError;
              return;
            }

            DateTime dateTime;
            ushort valueADC;
            QualityTIT qualityTIT;
            _processCommand.PollTIT(number, out dateTime, out valueADC, out qualityTIT, watchdog);
            answer = _serverCommand.CommandPollTIT(dateTime, number, valueADC, qualityTIT);
          }
          break;
        case CommandClient.PollTS:
          {
            if (!_serverCommand.DecodePollTS(command))
            {
              errorCode = ErrorCode.ModuleCommandDecodeError;
              return;
            }

            // PollTS and PollResourceTK only trigger work in ProcessCommand and leave answer null.
            _processCommand.PollTS(watchdog);
          }
          break;
        case CommandClient.PollResourceTK:
          {
            if (!_serverCommand.DecodePollResourceTK(command))
            {
              errorCode = ErrorCode.ModuleCommandDecodeError;
              return;
            }

            _processCommand.PollResourceTK(watchdog);
          }
          break;
        case CommandClient.PollStateUK:
          {
            if (!_serverCommand.DecodePollStateUK(command))
            {
              errorCode = ErrorCode.ModuleCommandDecodeError;
              return;
            }

            DateTime dateTime;
            StateUK stateUK;
            _processCommand.PollStateUK(watchdog, out dateTime, out stateUK);
            answer = _serverCommand.CommandPollStateUK(dateTime, stateUK);
          }
          break;
        case CommandClient.SetTuMask:
          {
            uint flag;
            if (!_serverCommand.DecodeSetTUMask(command, out flag))
            {
              errorCode = ErrorCode.ModuleCommandDecodeError;
              return;
            }

            CompleteCodeControlTU completeCodeControlTU;
            _processCommand.SetTUMask(flag, out completeCodeControlTU, watchdog);
            // The completion code is stamped with DataUtils.DateTimeUtcNow, not with a time from
            // the device.
            answer = _serverCommand.CommandCompleteControlTU(DataUtils.DateTimeUtcNow, completeCodeControlTU);
          }
          break;
        case CommandClient.SetTITValueMask:
          {
            ushort number;
            ushort value;
            if (!_serverCommand.DecodeSetTITValueMask(command, out number, out value))
            {
              errorCode = ErrorCode.ModuleCommandDecodeError;
              return;
            }

            ESetTitValueErrorCode eTitValueErrorCode;
            _processCommand.SetTITValueMask(number, value, out eTitValueErrorCode, watchdog);
            // As with SetTuMask, the reply carries DataUtils.DateTimeUtcNow and the error code
            // chosen by ProcessCommand.
            answer = _serverCommand.CommandSetTITValueMask(DataUtils.DateTimeUtcNow, eTitValueErrorCode);
          }
          break;
        case CommandClient.ReadCpuId:
        {
          if (!_serverCommand.DecodeReadCpuId(command))
          {
            errorCode = ErrorCode.ModuleCommandDecodeError;
            return;
          }

          EReadCpuIdErrorCode eReadCpuIdErrorCode;
          string cpuId;
          _processCommand.ReadCpuId(out eReadCpuIdErrorCode, out cpuId, watchdog);
          // The reply carries both the error code and the CPU id string from ProcessCommand.
          answer = _serverCommand.CommandReadCpuId(eReadCpuIdErrorCode, cpuId);
        }
          break;

      }
    }
    
    /// <summary>
    /// Low-level send that every immediate and buffered path ends in. It takes no lock and writes
    /// no log, so callers are expected to hold Common.Lock already.
    /// </summary>
    private void SendCommandFromDevice(Priority priority, BufferMode bufferMode, ModuleCommands[] commands, ITK16_L_WatchDog watchdog)
    {
      _module._serverCallback.CommandFromDevice(priority, bufferMode, commands);
    }

    /// <summary>
    /// Reads the current device parameters on each call. TS sending is on only when at least one TS
    /// parameter is configured.
    /// </summary>
    private bool IsSendTS()
    {
      DeviceParams deviceParams = Common.GetDeviceParams();
      if (deviceParams.ParamsTS != null && deviceParams.ParamsTS.Length > 0)
        return true;
      return false;
    }

    private bool IsSendTU()
    {
      DeviceParams deviceParams = Common.GetDeviceParams();
      if (deviceParams.ParamsTU != null && deviceParams.ParamsTU.Length > 0)
        return true;
      return false;
    }

    /// <summary>
    /// Linear search of the configured TIT parameters for the given channel number. A null
    /// ParamsTIT array means no TIT is sent.
    /// </summary>
    private bool IsSendTIT(byte number)
    {
      DeviceParams deviceParams = Common.GetDeviceParams();
      if (deviceParams.ParamsTIT != null)
      {
        for (int i = 0; i < deviceParams.ParamsTIT.Length; i++)
        {
          if (deviceParams.ParamsTIT[i].Number == number)
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Appends the commands to the bucket for this exact (type, priority, mode) combination,
    /// creating the bucket if needed. Nothing is sent here.
    /// </summary>
    private void BufferCommands(BufferType bufferType, Priority priority, BufferMode bufferMode, ModuleCommands[] moduleCommands)
    {
      BufferCommands commands = GetBufferCommands(bufferType, priority, bufferMode);
      commands.ModuleCommands.AddRange(moduleCommands);
    }

    /// <summary>
    /// Returns the existing bucket for the key when one exists. Otherwise it adds a new empty
    /// bucket and re-sorts the whole list by Priority, which SendBuffer relies on for its send
    /// order.
    /// </summary>
    private BufferCommands GetBufferCommands(BufferType bufferType, Priority priority, BufferMode bufferMode)
    {
      for (int i = 0; i < _bufferCommands.Count; i++)
      {
        if (_bufferCommands[i].BufferType == bufferType && _bufferCommands[i].Priority == priority && _bufferCommands[i].BufferMode == bufferMode)
          return _bufferCommands[i];
      }
      BufferCommands commands = new BufferCommands
        {
          BufferType = bufferType,
          Priority = priority,
          BufferMode = bufferMode,
          ModuleCommands = new List<ModuleCommands>()
        };
      _bufferCommands.Add(commands);
      _bufferCommands.Sort(CompareBufferCommands);
      return commands;
    }

    /// <summary>
    /// Compares by Priority alone; BufferType and BufferMode do not affect the order.
    /// </summary>
    private int CompareBufferCommands(BufferCommands x, BufferCommands y)
    {
      if (x.Priority < y.Priority)
        return -1;
      if (x.Priority > y.Priority)
        return 1;
      return 0;
    }

    /// <summary>
    /// Produces "[count]" followed directly by the entries, with "; " between entries. Two devices
    /// give "[2]DeviceID=…, InitCRC=…; DeviceID=…, InitCRC=…", and a null array gives "[0]".
    /// </summary>
    private string ModuleInitializedToStr(ModuleInitialized[] initialized)
    {
      int count = 0;
      if (initialized != null)
        count = initialized.Length;
      string str = String.Format("[{0}]", count);
      if (initialized == null)
        return str;
      for (int i = 0; i < count; i++)
      {
        if (i > 0)
          str += "; ";
        str += String.Format("DeviceID={0}, InitCRC={1}", DataUtils.DataToString(initialized[i].DeviceID), initialized[i].InitCRC);
      }
      return str;
    }

    /// <summary>
    /// Same layout as ModuleInitializedToStr, listing each description's device ID and raw
    /// initialization bytes.
    /// </summary>
    private string SynchronizeDescriptionToStr(SynchronizeDescription[] descript)
    {
      int count = 0;
      if (descript != null)
        count = descript.Length; 
      string str = String.Format("[{0}]", count);
      if (descript == null)
        return str;

      for (int i = 0; i < count; i++)
      {
        if (i > 0)
          str += "; ";
        str += String.Format("DeviceID={0}, InitData={1}", DataUtils.DataToString(descript[i].DeviceID), BelrilixDiagnose.DataToStr(descript[i].InitializeData));
      }
      return str;
    }

    /// <summary>
    /// Same layout again. Operation and Result are printed as byte values, and AdditionalData, null
    /// for every entry that is not a successful initialization, goes through
    /// BelrilixDiagnose.DataToStr.
    /// </summary>
    private string SynchronizeDescriptionResultToStr(SynchronizeDescriptionResult[] descriptResult)
    {
      int count = 0;
      if (descriptResult != null)
        count = descriptResult.Length;
      string str = String.Format("[{0}]", count);
      if (descriptResult == null)
        return str;

      for (int i = 0; i < count; i++)
      {
        if (i > 0)
          str += "; ";
        str += String.Format("DeviceID={0}, Operation={1}, Result={2}, AdditionalData={3}",
          DataUtils.DataToString(descriptResult[i].DeviceID), (byte)descriptResult[i].Operation, (byte)descriptResult[i].Result, BelrilixDiagnose.DataToStr(descriptResult[i].AdditionalData));
      }
      return str;
    }
    #endregion
  }
}
