/*
 * Runs a background worker thread that, once per wall-clock second, forwards TS, TU and TIT event
 * data read from the driver, polls analog (TIT) inputs, and measures counter (TIR) deltas on
 * phase/period schedules. Each pass queues its values into the DeviceCommands buffer and then
 * flushes that buffer. State that changed during the pass is written to an XML file when the
 * SaveState flag is set. Init must run before Start: it decides whether persistence is enabled,
 * loads the saved state and marks in-progress TIR measurements as power-failed. The
 * InitTU/InitTIR/InitTS/InitTIT methods rebuild per-input state from the current configuration and
 * keep entries whose configuration did not change. Shared state is guarded by lock(this), and
 * SaveState links the configuration and measurement methods to the loop that writes the file.
 */
#region

using System;
using System.IO;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;

#endregion

namespace Quarerio.DM.UK
{
    /// <summary>
    /// Owns the worker thread and the in-memory StateParams. Dispose only stops the thread and does
    /// not save state.
    /// </summary>
    public class ProcessBackground : IDisposable
    {
        #region Constants

        /// <summary>
        /// Name under which the worker thread registers its module watchdog in ThreadProcess.
        /// </summary>
        private const string _watchdogName = "Quarerio_DM_UK_ProcessBackground";
        /// <summary>
        /// Watchdog period of 60,000 ms. The loop toggles the watchdog on every iteration, about
        /// once per millisecond plus the time taken by that second's work.
        /// </summary>
        private const int _watchdogPeriod = 60 * 1000;
        /// <summary>
        /// Second schedule of 1,800,000 ms (30 minutes) on which an active TIR input is read
        /// between sends, so counter wraps are counted. It uses the input's own phase.
        /// </summary>
        private const int _periodCheckOverflow = 30 * 60 * 1000;

        #endregion

        #region Fields

        /// <summary>
        /// When Debug is true, MeasureTIR runs only if this flag is also set. When Debug is false,
        /// the flag has no effect.
        /// </summary>
        public bool DebugMeasureTIR = false;
        /// <summary>
        /// When Debug is true, PollTIT runs only if this flag is also set.
        /// </summary>
        public bool DebugPollTIT = false;

        private readonly ModuleTK16L _module;
        private readonly DriverUK _driver;
        /// <summary>
        /// Set by Init from IsResetAfterWatchdog. When false, state is never loaded and the loop
        /// skips saving, but Init still writes the file once.
        /// </summary>
        private bool _enableSaveState = false;

        /// <summary>
        /// Non-null from Start until Stop, which makes a second Start a no-op.
        /// </summary>
        private Thread _thread = null;
        /// <summary>
        /// Read and written only through IsAlive, under the lock. The worker sets it to true itself
        /// once its watchdog exists.
        /// </summary>
        private bool _isAlive = false;
        /// <summary>
        /// Backing field for Debug. When it is true, the TIR and TIT work is gated by the two
        /// public debug flags.
        /// </summary>
        private bool _debug = false;
        /// <summary>
        /// Dirty flag set by every state-changing path and consumed once per second by the loop.
        /// Accessed only through SaveState.
        /// </summary>
        private bool _saveState = false;

        /// <summary>
        /// Set in Init to state37.xml inside the archive directory. Both Save and Load use it.
        /// </summary>
        private string _fileName = String.Empty;
        /// <summary>
        /// Holds the TU mask and the TIR and TIT state arrays. Load replaces it as a whole; InitTIR
        /// and InitTIT replace only their own arrays.
        /// </summary>
        private StateParams _stateParams = new StateParams();

        #endregion

        #region Constructors

        //---------------------------------------------------
        public ProcessBackground(ModuleTK16L module, DriverUK driver)
        {
            _module = module;
            _driver = driver;
        }

        #endregion

        #region IDisposable Members

        //-------------------------------------------
        public void Dispose()
        {
            Stop();
        }

        #endregion

        #region Init

        //-------------------------------------------
        public void Init(ITK16_L_WatchDog watchdog)
        {
            // Must be called before Start. It loads the previous state and adjusts it for the
            // reason of the last reboot.
            Common.Log("ProcessBackground.Init", watchdog);

            _fileName = Path.Combine(Common.ArchiveDir, "state37.xml");

            // Persistence stays enabled off Windows CE. On Windows CE it is enabled only when
            // IsResetAfterWatchdog reports false, e.g. BSP version 0x71 with revision 0x05 gives
            // true and disables it.
            _enableSaveState = !IsResetAfterWatchdog();

            if (_enableSaveState)
            {
                Load();
            }

            // If the reboot was not watchdog-triggered, or persistence is off, every TIR input
            // that was mid-measurement restarts from zero with PowerFail set. The result is
            // written at once.
            bool isPowerFail = IsPowerFail();
            if (isPowerFail || !_enableSaveState)
            {
                SetPowerFail();
                Save();
            }

            Common.Log("ProcessBackground.Init - OK", watchdog);
        }

        #endregion

        #region Thread Methods
        //-------------------------------------------

        public void Start()
        {
            // Start is idempotent while a thread exists. After Stop clears _thread, Start can
            // create a new one.
            if (_thread != null)
            {
                return;
            }

            // A background thread, so it does not keep the process alive on exit.
            _thread = new Thread(ThreadProcess) { IsBackground = true };
            _thread.Start();
        }

        //-------------------------------------------
        public void Stop()
        {
            // Only a thread that has reached its loop (IsAlive true) is signalled and joined;
            // otherwise the reference is simply cleared.
            if ((_thread != null) && IsAlive)
            {
                IsAlive = false;

                // The loop checks IsAlive between iterations, so a pass that takes longer than 1 s
                // is aborted. The ThreadAbortException is caught inside ThreadProcess.
                if (!_thread.Join(1000))
                {
                    _thread.Abort();
                    _thread.Join(1000);
                }
            }

            _thread = null;
        }

        //-------------------------------------------

        private bool IsAlive
        {
            // Both accessors lock on this, the same monitor that guards the state, so Stop and the
            // loop see a consistent flag.
            get
            {
                bool bResult;
                lock (this)
                {
                    bResult = _isAlive;
                }
                return bResult;
            }
            set
            {
                lock (this)
                {
                    _isAlive = value;
                }
            }
        }

        //---------------------------------------------------
        // Основной процесс

        //-------------------------------------------
        private void ThreadProcess()
        {
            try
            {
                Common.Log("Start thread process", null);

                ITK16_L_WatchDog watchDog;
                // The watchdog is created on the worker thread itself. On failure the thread ends
                // before the loop and IsAlive stays false.
                if (!_module.StartWatchdog(_watchdogName, _watchdogPeriod, out watchDog) || (watchDog == null))
                {
                    Common.LogError(String.Format("Failed create watchdog, Name={0}, Period={1}",
                        _watchdogName, _watchdogPeriod), null);
                    return;
                }

                // Starting from -1 makes the very first iteration run the once-per-second work
                // immediately.
                int prevSecond = -1;
                IsAlive = true;
                while (IsAlive)
                {
                    // Sleeping 1 ms and toggling every iteration keeps the watchdog fed even while
                    // no second boundary is crossed.
                    Thread.Sleep(1);
                    watchDog.ToggleWatchDog();

                    //-------------------------------------------
                    int second = DataUtils.DateTimeNow.Second;
                    // The work runs once per change of the seconds field. If a pass takes longer
                    // than a second, the skipped seconds are not replayed.
                    if (prevSecond != second)
                    {
                        prevSecond = second;

                        try
                        {
                            // Each driver event flag triggers a read of the buffered events and
                            // forwards them into the DeviceCommands buffer.
                            if (_driver.IsOnTSEvent())
                            {
                                SendTSEvents(watchDog);
                            }

                            if (_driver.IsOnTUEvent())
                            {
                                SendTUEvents(watchDog);
                            }

                            if (_driver.IsOnTITEvent())
                            {
                                Common.Log("Event TIT - On", watchDog);
                                SendTITEvents(watchDog);
                            }

                            // With Debug false, TIR measurement and TIT polling always run; in
                            // debug mode each needs its own flag.
                            if (!_debug || DebugMeasureTIR)
                            {
                                MeasureTIR(watchDog);
                            }

                            if (!_debug || DebugPollTIT)
                            {
                                PollTIT(watchDog);
                            }

                            // All the Send* calls above queue into DeviceCommands, so this flush
                            // sends the values gathered in the same pass.
                            if (_module.ProcessProtocol.CountBufferCommands(BufferType.DeviceCommands) > 0)
                            {
                                _module.ProcessProtocol.SendBuffer(BufferType.DeviceCommands, watchDog);
                            }

                            // The flag is cleared before saving, so a change flagged by another
                            // thread after this point causes another save on the next second.
                            if (SaveState)
                            {
                                SaveState = false;
                                if (_enableSaveState)
                                {
                                    Save();
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort during the work ends the thread at once. Any other
                            // exception is logged and the loop continues on the next second.
                            return;
                        }
                        catch (Exception e)
                        {
                            Common.LogException("BackgroundProcess", e, watchDog);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // Reached only for failures outside the per-second work, such as an exception
                // while starting the watchdog.
                Common.LogException("ThreadProcess", e, null);
            }
        }

        #endregion

        #region Public Methods
        //---------------------------------------------------
        // Запрос параметров устройства

        //-------------------------------------------
        public void InitTU(ITK16_L_WatchDog watchdog)
        {
            // Raises the TU event flag on the driver and rebuilds the TU mask from the current
            // outputs, then marks the state for saving.
            lock (this)
            {
                _driver.SetTUEvent();

                ReadStateTU();
                SaveState = true;

                Common.Log(String.Format("InitTU - OK, StateMaskTU={0}", _stateParams.StateTU.Mask), watchdog);
            }
        }

        //-------------------------------------------
        public void InitTIR(ParamsTIR[] oldParamsTIR, ITK16_L_WatchDog watchdog)
        {
            // Rebuilds StateTIR from the current configuration. Entries whose configuration did
            // not change keep their running measurement.
            lock (this)
            {
                ParamsTIR[] paramsTIR = Common.GetParamsTIR();

                var newStateTIR = new StateTIR[paramsTIR.Length];
                for (int i = 0; i < paramsTIR.Length; i++)
                {
                    newStateTIR[i] = new StateTIR();

                    // Matching is by position: an entry is reused only if index i exists in both
                    // the old parameters and the saved state, all three Numbers agree, and the
                    // four compared fields are equal. Swapping two inputs' order therefore
                    // reinitialises both.
                    if ((oldParamsTIR != null) && (i < oldParamsTIR.Length) && (_stateParams.StateTIR != null)
                        && (i < _stateParams.StateTIR.Length)
                        && (_stateParams.StateTIR[i].Number == paramsTIR[i].Number
                            && _stateParams.StateTIR[i].Number == oldParamsTIR[i].Number)
                        && (EqualParamsTIR(paramsTIR[i], oldParamsTIR[i])))
                    {
                        // конфигурация входа не менялась, не требуется переинициализация
                        newStateTIR[i] = _stateParams.StateTIR[i];
                    }
                    else
                    {
                        newStateTIR[i].Init(paramsTIR[i]);
                        Common.Log(String.Format(
                            "Init TIR, Number={0}, PollPeriod={1}, PollPhase={2}, UseAbsoluteTime={3}",
                            newStateTIR[i].Number, newStateTIR[i].PollPeriod, newStateTIR[i].PollPhase,
                            paramsTIR[i].UseAbsoluteTime), watchdog);
                    }
                }

                // Reused entries are the same objects as before, so their counters and timestamps
                // carry over. Inputs that were removed are dropped.
                _stateParams.StateTIR = newStateTIR;
                SaveState = true;

                Common.Log(String.Format("InitTIR - OK, OldParamsTIR=({0})", ParamsTIRToStr(oldParamsTIR)), watchdog);
            }
        }

        //-------------------------------------------
        public void InitTS(ITK16_L_WatchDog watchdog)
        {
            // TS has no per-input state here: the driver receives the combined mask and an event
            // flag, and nothing is marked for saving.
            lock (this)
            {
                ParamsTS[] paramsTS = Common.GetParamsTS();

                _driver.SetTSMask(ProtocolCommon.GetMaskTS(paramsTS));
                _driver.SetTSEvent();

                Common.Log(String.Format("InitTS - OK, MaskTS={0}", ProtocolCommon.GetMaskTS(paramsTS)), watchdog);
            }
        }

        //-------------------------------------------
        public void InitTIT(ParamsTIT[] oldParamsTIT, ITK16_L_WatchDog watchdog)
        {
            lock (this)
            {
                // Raises the TIT event flag before the inputs are processed. The ADC presets are
                // sent to the driver for every input, unchanged ones included.
                _driver.SetTITEvent();

                ParamsTIT[] paramsTIT = Common.GetParamsTIT();

                var newStateTIT = new StateTIT[paramsTIT.Length];
                for (int i = 0; i < paramsTIT.Length; i++)
                {
                    newStateTIT[i] = new StateTIT();

                    _driver.SetTITPresets(paramsTIT[i].Number,
                        paramsTIT[i].MinADC, paramsTIT[i].MaxADC);

                    if ((oldParamsTIT != null) && (i < oldParamsTIT.Length) && (_stateParams.StateTIT != null)
                        && (i < _stateParams.StateTIT.Length)
                        && (_stateParams.StateTIT[i].Number == paramsTIT[i].Number
                            && _stateParams.StateTIT[i].Number == oldParamsTIT[i].Number)
                        && (EqualParamsTIT(paramsTIT[i], oldParamsTIT[i])))
                    {
                        // конфигурация входа не менялась, не требуется переинициализация
                        newStateTIT[i] = _stateParams.StateTIT[i];
                    }
                    else
                    {
                        newStateTIT[i].Number = paramsTIT[i].Number;
                        // The configuration is in minutes and the state in milliseconds, e.g. a
                        // PollPeriod of 15 gives 900,000 ms and a ShiftTime of 5 gives 300,000 ms.
                        newStateTIT[i].PollPeriod = paramsTIT[i].PollPeriod * 60 * 1000;
                        newStateTIT[i].PollPhase = paramsTIT[i].ShiftTime * 60 * 1000;
                        // MinValue marks the input as never polled, which IsTimeForPoll treats
                        // specially on its first call.
                        newStateTIT[i].LastTimePoll = DateTime.MinValue;
                        newStateTIT[i].ParamsTIT = paramsTIT[i];

                        // For relative timing the configured shift is discarded and the phase is
                        // derived from the current time, modulo the period. For example, 3,700,000
                        // from ShiftTime with a 900,000 ms period gives a phase of 100,000.
                        if (!paramsTIT[i].UseAbsoluteTime)
                        {
                            DateTime curTime = DataUtils.DateTimeNow;
                            long begTime = Common.ShiftTime(curTime);
                            newStateTIT[i].PollPhase = 0;
                            // A zero period leaves the phase at 0 and avoids the modulo by zero.
                            // PollTIT then skips the input.
                            if (newStateTIT[i].PollPeriod > 0)
                            {
                                newStateTIT[i].PollPhase = (int) (begTime%newStateTIT[i].PollPeriod);
                            }
                        }

                        Common.Log(String.Format(
                            "Init TIT, Number={0}, PollPeriod={1}, PollPhase={2}, UseAbsoluteTime={3}, MinADC={4}, MaxADC={5}",
                            newStateTIT[i].Number, newStateTIT[i].PollPeriod, newStateTIT[i].PollPhase,
                            paramsTIT[i].UseAbsoluteTime, paramsTIT[i].MinADC, paramsTIT[i].MaxADC), watchdog);
                    }
                }

                // Replaces the whole TIT array. Reused entries keep LastTimePoll, so their
                // schedule continues without a gap.
                _stateParams.StateTIT = newStateTIT;
                SaveState = true;

                Common.Log(String.Format("InitTIT - OK, OldParamsTIT=({0})", ParamsTITToStr(oldParamsTIT)), watchdog);
            }
        }

        #endregion

        #region Public Methods
        //---------------------------------------------------
        // Операции с состоянием

        //-------------------------------------------
        public StateTIR GetStateTIR(byte number)
        {
            // Linear search by Number that returns the live state object, so callers that change
            // it change the stored state. If Numbers repeat, the first match wins; null means no
            // such input.
            lock (this)
            {
                if (_stateParams.StateTIR != null)
                {
                    for (int i = 0; i < _stateParams.StateTIR.Length; i++)
                    {
                        if (_stateParams.StateTIR[i].Number == number)
                        {
                            return _stateParams.StateTIR[i];
                        }
                    }
                }
                return null;
            }
        }

        //-------------------------------------------
        public StateTU GetStateTU()
        {
            StateTU result;
            lock (this)
            {
                // Read under the lock so the value is consistent with SendTUEvents and InitTU,
                // which update the mask.
                result = _stateParams.StateTU;
            }
            return result;
        }

        //---------------------------------------------------
        // Операции с тарифными измерениями

        //-------------------------------------------
        public UInt16 GetMeasureTIR(DateTime lastTimePoll)
        {
            // Whole minutes elapsed since lastTimePoll, truncated: 14 min 59 s gives 14. It is 0
            // for a never-polled input or when the clock is not past lastTimePoll.
            UInt16 measureTIR = 0;
            if ((lastTimePoll != DateTime.MinValue) && (DataUtils.DateTimeNow > lastTimePoll))
            {
                measureTIR = (UInt16) (DataUtils.DateTimeNow - lastTimePoll).TotalMinutes;
            }
            return measureTIR;
        }

        //-------------------------------------------
        public uint GetTIRDelta(StateTIR stateTIR, bool force, out UInt16 endValue)
        {
            // The driver counter is 16-bit. The raw reading is returned through endValue so the
            // caller can use it as the next StartValue.
            lock (this)
            {
                endValue = _driver.GetBufferTIRValue(stateTIR.Number, force);

                uint tirValue;
                // Wrap handling: with StartValue 65,000 and endValue 500 the delta is 65,535 -
                // 65,000 + 500 + 1 = 1,036.
                if (endValue < stateTIR.StartValue)
                {
                    tirValue = (uint) (UInt16.MaxValue - stateTIR.StartValue + endValue + 1);
                }
                else
                {
                    tirValue = (uint) (endValue - stateTIR.StartValue);
                }

                // A delta smaller than the previous one means the counter has passed StartValue
                // again. For example, LastValue 60,000 and a new delta of 1,000 add 65,536 to
                // BufferValue, giving 66,536. Only one such pass between calls can be detected,
                // which is why the 30-minute overflow check exists.
                if (tirValue < stateTIR.LastValue)
                {
                    stateTIR.BufferValue += UInt16.MaxValue + 1;
                }

                // LastValue keeps the raw 16-bit delta and BufferValue keeps the accumulated
                // wraps. The return value is their sum.
                stateTIR.LastValue = (UInt16) tirValue;
                tirValue += stateTIR.BufferValue;

                return tirValue;
            }
        }
        
        //-------------------------------------------
        public bool Debug
        {
            // Setting this to true stops MeasureTIR and PollTIT from running in the loop unless
            // their debug flags are set.
            get { return _debug; }
            set { _debug = value; }
        }

        #endregion

        #region Private Methods
        //---------------------------------------------------
        // Операции с сохранением состояния

        //-------------------------------------------
        private bool EqualParamsTIR(ParamsTIR params1, ParamsTIR params2)
        {
            // Decides in InitTIR whether a running measurement may be kept. Only Number,
            // MeasureTime, UseAbsoluteTime and ShiftTime are compared.
            if (params1.Number != params2.Number)
            {
                return false;
            }

            if (params1.MeasureTime != params2.MeasureTime)
            {
                return false;
            }

            if (params1.UseAbsoluteTime != params2.UseAbsoluteTime)
            {
                return false;
            }

            if (params1.ShiftTime != params2.ShiftTime)
            {
                return false;
            }

            return true;
        }

        //-------------------------------------------
        private bool EqualParamsTIT(ParamsTIT params1, ParamsTIT params2)
        {
            // Decides in InitTIT whether the poll schedule is kept. All six fields, including the
            // ADC limits, must match.
            if (params1.Number != params2.Number)
            {
                return false;
            }

            if (params1.PollPeriod != params2.PollPeriod)
            {
                return false;
            }

            if (params1.MaxADC != params2.MaxADC)
            {
                return false;
            }

            if (params1.MinADC != params2.MinADC)
            {
                return false;
            }

            if (params1.UseAbsoluteTime != params2.UseAbsoluteTime)
            {
                return false;
            }

            if (params1.ShiftTime != params2.ShiftTime)
            {
                return false;
            }

            return true;
        }

        //-------------------------------------------
        private string ParamsTIRToStr(ParamsTIR[] paramsTIR)
        {
            // Formats the previous TIR configuration for the InitTIR log line, separated by "; ".
            // Null gives an empty string.
            string result = String.Empty;
            if (paramsTIR == null)
            {
                return result;
            }

            for (int i = 0; i < paramsTIR.Length; i++)
            {
                if (i > 0)
                {
                    result += "; ";
                }

                result +=
                    String.Format(
                        "Number={0}, MeasureTime={1}, UseAbsoluteTime={2}, ShiftTime={3}",
                        paramsTIR[i].Number, paramsTIR[i].MeasureTime, paramsTIR[i].UseAbsoluteTime,
                        paramsTIR[i].ShiftTime);
            }

            return result;
        }

        //-------------------------------------------
        private string ParamsTITToStr(ParamsTIT[] paramsTIT)
        {
            // Same format for the TIT configuration as used in InitTIT's log line. Null gives an
            // empty string.
            string result = String.Empty;
            if (paramsTIT == null)
            {
                return result;
            }

            for (int i = 0; i < paramsTIT.Length; i++)
            {
                if (i > 0)
                {
                    result += "; ";
                }

                result +=
                    String.Format(
                        "Number={0}, PollPeriod={1}, MaxADC={2}, MinADC={3}, UseAbsoluteTime={4}, ShiftTime={5}",
                        paramsTIT[i].Number, paramsTIT[i].PollPeriod, paramsTIT[i].MaxADC, paramsTIT[i].MinADC,
                        paramsTIT[i].UseAbsoluteTime, paramsTIT[i].ShiftTime);
            }

            return result;
        }

        //-------------------------------------------
        private void SetStateTU(EventTUData[] eventTUData)
        {
            // Takes the mask of the event with the latest DateTime. When timestamps tie, the first
            // one wins. Null, an empty array, or only MinValue timestamps leave the mask
            // unchanged.
            var dateTime = DateTime.MinValue;
            if (eventTUData != null)
            {
                for (int i = 0; i < eventTUData.Length; i++)
                {
                    if (eventTUData[i].DateTime > dateTime)
                    {
                        dateTime = eventTUData[i].DateTime;
                        _stateParams.StateTU.Mask = eventTUData[i].Mask;
                    }
                }
            }
        }

        //-------------------------------------------
        private void ReadStateTU()
        {
            // The mask is rebuilt from scratch: only configured TU numbers whose driver output
            // reads true are set. Null configuration yields the mask of an empty list.
            _stateParams.StateTU.Mask = 0;
            ParamsTU[] paramsTU = Common.GetParamsTU();
            var enabledTU = new System.Collections.Generic.List<EnabledTU>();
            if (paramsTU != null)
            {
                for (int i = 0; i < paramsTU.Length; i++)
                {
                    if (_driver.GetTUValue(paramsTU[i].Number))
                    {
                        var tuValue = new EnabledTU { Number = paramsTU[i].Number };
                        enabledTU.Add(tuValue);
                    }
                }
            }
            _stateParams.StateTU.Mask = ProtocolCommon.GetMaskTU(enabledTU.ToArray());
        }

        //---------------------------------------------------
        // Опрос телеметрий

        //-------------------------------------------
        private void PollTIT(ITK16_L_WatchDog watchdog)
        {
            // Walks every TIT input under the lock. A value is sent only when IsTimeForPoll
            // reports a new boundary, and it then advances LastTimePoll through the ref.
            lock (this)
            {
                if (_stateParams.StateTIT == null)
                {
                    return;
                }

                // Only the first driver read in a pass gets firstAccess true; later inputs in the
                // same pass get false.
                bool firstAccess = true;
                for (int i = 0; i < _stateParams.StateTIT.Length; i++)
                {
                    ushort adcValue = 0;
                    StateTIT stateTIT = _stateParams.StateTIT[i];
                    try
                    {
                        // A zero period disables polling. continue also skips the LastAccess
                        // update below.
                        if (stateTIT.PollPeriod == 0)
                        {
                            continue;
                        }

                        if (IsTimeForPoll(stateTIT.PollPhase, stateTIT.PollPeriod, ref stateTIT.LastTimePoll))
                        {
                            Common.Log(String.Format(
                                "PollTIT, SendValueTIT, Number={0}, Now={1:dd.MM.yy HH:mm:ss.fff}, LastTimePoll={2:dd.MM.yy HH:mm:ss.fff}, LastAccess={3:dd.MM.yy HH:mm:ss.fff}",
                                stateTIT.Number, DataUtils.DateTimeNow, stateTIT.LastTimePoll, stateTIT.LastAccess), watchdog);

                            var time = DataUtils.DateTimeUtcNow;
                            // Absolute-time inputs are stamped with the scheduled boundary in UTC
                            // instead of the moment of the read.
                            if (stateTIT.ParamsTIT.UseAbsoluteTime)
                            {
                                time = stateTIT.LastTimePoll.ToUniversalTime();
                            }

                            adcValue = _driver.GetBufferTITValue(stateTIT.Number, firstAccess);
                            firstAccess = false;

                            var qualityTIT = QualityTIT.Poll;
                            // The range check applies only when at least one limit is non-zero,
                            // and both bounds are inclusive. For example, with limits 0..4000 a
                            // reading of 4,095 is sent as OutOfRange.
                            if ((stateTIT.ParamsTIT.MinADC != 0) || (stateTIT.ParamsTIT.MaxADC != 0))
                            {
                                if ((adcValue < stateTIT.ParamsTIT.MinADC) || (adcValue > stateTIT.ParamsTIT.MaxADC))
                                {
                                    qualityTIT = QualityTIT.OutOfRange;
                                }
                            }

                            _module.ProcessProtocol.SendValueTIT(Common.GetDeviceID(), time, stateTIT.Number, adcValue,
                                qualityTIT, BufferType.DeviceCommands, watchdog);

                            SaveState = true;

                            Common.Log("PollTIT, SendValueTIT - OK", watchdog);
                        }

                        // Updated on every pass, whether or not a value was sent. It appears only
                        // in the log lines.
                        stateTIT.LastAccess = DataUtils.DateTimeNow;
                    }
                    catch (Exception e)
                    {
                        Common.LogException(String.Format("PollTIT"), e, watchdog);

                        // The failure is still reported with ErrorUK quality. adcValue is 0 unless
                        // the read succeeded before the exception.
                        _module.ProcessProtocol.SendValueTIT(Common.GetDeviceID(), DataUtils.DateTimeUtcNow,
                            stateTIT.Number, adcValue, QualityTIT.ErrorUK, BufferType.DeviceCommands, watchdog);
                    }
                }
            }
        }

        //---------------------------------------------------
        // Опрос тарифных измерителей

        //-------------------------------------------
        private void MeasureTIR(ITK16_L_WatchDog watchdog)
        {
            // Each TIR input runs a two-phase cycle. When idle it is started; when measuring it
            // either sends its delta at a period boundary and restarts, or it refreshes the wrap
            // count on the 30-minute schedule.
            lock (this)
            {
                if (_stateParams.StateTIR == null)
                {
                    return;
                }

                // force is true only for the first driver read in this pass. StartMeasureTIR and
                // each read below clear it.
                bool force = true;
                for (int i = 0; i < _stateParams.StateTIR.Length; i++)
                {
                    ushort measureTIR = 0, startValue = 0;
                    StateTIR stateTIR = _stateParams.StateTIR[i];
                    try
                    {
                        // Captured before IsTimeForPoll moves LastTimePoll forward, so the
                        // reported duration runs from the previous boundary to now.
                        DateTime curLastTimePoll = stateTIR.LastTimePoll;

                        if (!stateTIR.IsMeasure)
                        {
                            StartMeasureTIR(stateTIR, ref force, watchdog);

                            // Marked for saving even when an absolute-time input is still waiting
                            // for its first boundary.
                            SaveState = true;
                        }
                        else
                        {
                            // Если интервал опроса истек, то отсылаем вычисленное значение

                            if (IsTimeForPoll(stateTIR.PollPhase, stateTIR.PollPeriod, ref stateTIR.LastTimePoll))
                            {
                                // Reached once per period boundary. The delta accumulated since
                                // StartValue is sent.
                                Common.Log(String.Format(
                                    "MeasureTIR, SendValueTIR, Number={0}, Now={1:dd.MM.yy HH:mm:ss.fff}, LastTimePoll={2:dd.MM.yy HH:mm:ss.fff}, LastAccess={3:dd.MM.yy HH:mm:ss.fff}",
                                    stateTIR.Number, DataUtils.DateTimeNow, stateTIR.LastTimePoll,
                                    stateTIR.LastAccess), watchdog);

                                var time = DataUtils.DateTimeUtcNow;
                                if (stateTIR.ParamsTIR.UseAbsoluteTime)
                                {
                                    time = stateTIR.LastTimePoll.ToUniversalTime();
                                }

                                // startValue receives the raw counter from GetTIRDelta and becomes
                                // the next period's start below, so no counts fall between
                                // periods.
                                uint tirValue = GetTIRDelta(stateTIR, force, out startValue);
                                force = false;

                                measureTIR = GetMeasureTIR(curLastTimePoll);

                                QualityTIR quality = QualityTIR.OK;
                                // PowerFail is set only by SetPowerFail during Init, for
                                // measurements that were interrupted by the reboot.
                                if (stateTIR.PowerFail)
                                {
                                    quality = QualityTIR.PowerFail;
                                }

                                // After the send, SetStartValue restarts the measurement from the
                                // raw reading just taken.
                                _module.ProcessProtocol.SendValueTIR(Common.GetDeviceID(), time, stateTIR.Number, measureTIR, tirValue,
                                    quality, BufferType.DeviceCommands, watchdog);

                                // новый старт
                                stateTIR.SetStartValue(startValue);
                                SaveState = true;

                                Common.Log("MeasureTIR, SendValueTIR - OK", watchdog);
                            }
                                // попутно проверяем на переполнение
                            else if (IsTimeForPoll(stateTIR.PollPhase, _periodCheckOverflow, ref stateTIR.LastCheckOverflow))
                            {
                                // The else-if runs only on passes that are not send boundaries,
                                // using its own LastCheckOverflow timestamp with the 30-minute
                                // period.
                                Common.Log(String.Format(
                                    "MeasureTIR, CheckOverflow, Number={0}, Now={1:dd.MM.yy HH:mm:ss.fff}, LastCheckOverflow={2:dd.MM.yy HH:mm:ss.fff}, LastAccess={3:dd.MM.yy HH:mm:ss.fff}",
                                    stateTIR.Number, DataUtils.DateTimeNow, stateTIR.LastCheckOverflow,
                                    stateTIR.LastAccess), watchdog);

                                // The sum is only logged. The purpose of the call is to update
                                // LastValue and BufferValue so that a wrap in the middle of a
                                // period is counted.
                                uint tirValue = GetTIRDelta(stateTIR, force, out startValue);
                                force = false;
                                SaveState = true;

                                Common.Log(String.Format(
                                    "MeasureTIR, CheckOverflow - OK, TirValue={0}, EndValue={1}, BufferValue={2}",
                                    tirValue, startValue, stateTIR.BufferValue), watchdog);
                            }
                        }

                        // Updated on every pass, for the log lines only.
                        stateTIR.LastAccess = DataUtils.DateTimeNow;
                    }
                    catch (Exception e)
                    {
                        Common.LogException(String.Format("MeasureTIR"), e, watchdog);

                        // The failure is reported with value 0 and ErrorUK quality.
                        _module.ProcessProtocol.SendValueTIR(Common.GetDeviceID(), DataUtils.DateTimeUtcNow,
                            stateTIR.Number, measureTIR, 0, QualityTIR.ErrorUK, BufferType.DeviceCommands, watchdog);

                        // The measurement restarts from startValue, which is the raw counter if
                        // GetTIRDelta already ran and 0 otherwise.
                        stateTIR.SetStartValue(startValue);
                        SaveState = true;
                    }
                }
            }
        }

        //-------------------------------------------
        private void StartMeasureTIR(StateTIR stateTIR, ref bool force, ITK16_L_WatchDog watchdog)
        {
            // Absolute-time inputs wait for the next schedule boundary before starting, so their
            // periods align with the schedule. Relative inputs start at once.
            if (stateTIR.ParamsTIR.UseAbsoluteTime)
            {
                if (IsTimeForPoll(stateTIR.PollPhase, stateTIR.PollPeriod, ref stateTIR.LastTimePoll))
                {
                    Common.Log(String.Format(
                        "StartMeasureTIR, UseAbsoluteTime=true, Number={0}, Now={1:dd.MM.yy HH:mm:ss.fff}, LastTimePoll={2:dd.MM.yy HH:mm:ss.fff}, LastAccess={3:dd.MM.yy HH:mm:ss.fff}",
                        stateTIR.Number, DataUtils.DateTimeNow, stateTIR.LastTimePoll, stateTIR.LastAccess), watchdog);
                    stateTIR.IsMeasure = true;
                }
            }
            else
            {
                stateTIR.IsMeasure = true;
            }

            if (stateTIR.IsMeasure)
            {
                // The raw counter at the moment of starting becomes the base for GetTIRDelta.
                stateTIR.SetStartValue(_driver.GetBufferTIRValue(stateTIR.Number, force));

                Common.Log(String.Format(
                    "StartMeasureTIR - OK, Number={0}, StartValue={1}, PollPhase={2}, PollPeriod={3}",
                    stateTIR.Number, stateTIR.StartValue, stateTIR.PollPhase, stateTIR.PollPeriod), watchdog);

                force = false;
            }
        }

        //-------------------------------------------
        private bool IsTimeForPoll(int pollPhase, int pollPeriod, ref DateTime lastTimePoll)
        {
            // A non-positive period never fires and leaves lastTimePoll untouched.
            if (pollPeriod <= 0)
            {
                return false;
            }

            // Both times are measured in milliseconds from the reference returned by
            // Common.BeginTime. A slot index is computed as (elapsed - phase) / period, and the
            // method fires when the current slot passes the slot of lastTimePoll.
            DateTime curTime = DataUtils.DateTimeNow;
            DateTime begTime = Common.BeginTime(curTime);

            long lastCount = -1;
            long count = -1;

            // Example: phase 300,000 and period 900,000 at 2,820,000 ms elapsed gives count
            // (2,820,000 - 300,000) / 900,000 = 2. Before the phase, count stays -1 and nothing
            // fires.
            long millisecondsBetween = Common.MilliSecondsBetween(curTime, begTime);
            if (millisecondsBetween >= pollPhase)
            {
                count = (millisecondsBetween - pollPhase)/pollPeriod;
            }

            // A lastTimePoll before the reference leaves lastCount at -1, so any slot of 0 or more
            // fires.
            if (lastTimePoll >= begTime)
            {
                long milliSecondsBetween = Common.MilliSecondsBetween(lastTimePoll, begTime);
                if (milliSecondsBetween >= pollPhase)
                {
                    lastCount = (milliSecondsBetween - pollPhase)/pollPeriod;
                }
            }

            // This branch covers a first call, or a lastTimePoll later than now. Off a boundary
            // the current slot is recorded without firing, so for example a first call at
            // 2,820,000 sets lastTimePoll to 2,100,000 and the first send comes at 3,000,000.
            // Exactly on a boundary it fires at once.
            if (lastTimePoll == DateTime.MinValue || count < lastCount)
            {
                lastCount = count - 1;
                if ((millisecondsBetween - pollPhase)%pollPeriod != 0)
                {
                    lastCount = count;
                    lastTimePoll = begTime.AddMilliseconds(pollPhase + count*pollPeriod);
                }
            }

            // On firing, lastTimePoll moves to the slot's boundary rather than to now. With
            // lastTimePoll at 1,200,000 (slot 1) and count 2, it becomes 2,100,000, so the
            // following seconds in slot 2 return false.
            if (count > lastCount)
            {
                lastTimePoll = begTime.AddMilliseconds(pollPhase + count*pollPeriod);
                return true;
            }

            return false;
        }

        //-------------------------------------------
        private void SendTITEvents(ITK16_L_WatchDog watchdog)
        {
            // Errors are logged and swallowed so the rest of the pass still runs. The read and the
            // queueing share one lock with the configuration methods.
            try
            {
                EventTITData[] eventsTITData;
                lock (this)
                {
                    eventsTITData = _driver.ReadTITData();
                    _module.ProcessProtocol.SendEventTITData(Common.GetDeviceID(), eventsTITData, BufferType.DeviceCommands, watchdog);
                }
            }
            catch (Exception e)
            {
                Common.LogException(String.Format("sendTITEvents"), e, watchdog);
            }
        }

        //-------------------------------------------
        private void SendTUEvents(ITK16_L_WatchDog watchdog)
        {
            // Besides forwarding the events, the TU mask is updated from the latest event before
            // queueing.
            try
            {
                EventTUData[] eventsTUData;
                lock (this)
                {
                    eventsTUData = _driver.ReadTUData();
                    SetStateTU(eventsTUData);

                    _module.ProcessProtocol.SendEventTUData(Common.GetDeviceID(), eventsTUData, BufferType.DeviceCommands, watchdog);
                }
            }
            catch (Exception e)
            {
                Common.LogException(String.Format("sendTUEvents"), e, watchdog);
            }
        }

        //-------------------------------------------
        private void SendTSEvents(ITK16_L_WatchDog watchdog)
        {
            // Reads the buffered TS events and queues them. Failures are logged only.
            try
            {
                EventTSData[] eventsTSData;
                lock (this)
                {
                    eventsTSData = _driver.ReadTSData();
                    _module.ProcessProtocol.SendEventTSData(Common.GetDeviceID(), eventsTSData, BufferType.DeviceCommands, watchdog);
                }
            }
            catch (Exception e)
            {
                Common.LogException(String.Format("sendTSEvents"), e, watchdog);
            }
        }

        //-------------------------------------------

        private bool SaveState
        {
            // Locked like IsAlive because measurement, configuration and the loop set or clear it
            // from different threads.
            get
            {
                bool result;
                lock (this)
                {
                    result = _saveState;
                }
                return result;
            }
            set
            {
                lock (this)
                {
                    _saveState = value;
                }
            }
        }

        //-------------------------------------------
        private void Save()
        {
            // Serializes the whole StateParams. A failure is logged only, and the flag is not set
            // again, so the file stays stale until the next change.
            lock (this)
            {
                try
                {
                    var serializator = new XMLSerializator(_fileName, _stateParams);
                    serializator.Serialize();
                }
                catch (Exception e)
                {
                    Common.LogException(String.Format("ProcessBackground.Save, FileName={0}", _fileName), e, null);
                }
            }
        }

        //-------------------------------------------
        private void Load()
        {
            // Replaces the state only when the file exists and deserializes to a StateParams.
            // Otherwise, and on any error, the current default state is kept.
            lock (this)
            {
                try
                {
                    Common.Log("ProcessBackground.Load", null);
                    if (File.Exists(_fileName))
                    {
                        var serializator = new XMLSerializator(_fileName, _stateParams);
                        var newStateParams = serializator.Deserialize() as StateParams;
                        if (newStateParams != null)
                        {
                            _stateParams = newStateParams;
                        }
                    }

                    Common.Log(String.Format("ProcessBackground.Load - OK, StateParams=({0})",
                        LogHelper.StateParamsToStr(_stateParams)), null);
                }
                catch (Exception e)
                {
                    Common.LogException(String.Format("ProcessBackground.Load, FileName={0}", _fileName), e, null);
                }
            }
        }

        //-------------------------------------------
        private bool IsResetAfterWatchdog()
        {
            // Off Windows CE the result is always false. On CE it is true for BSP version below
            // 0x71, or 0x71 with revision below 0x07.
            Common.Log("ProcessBackground.IsResetAfterWatchdog", null);

            bool result = false;
            if (API.IsWindowsCE())
            {
                int bspVersion = Shared_TK16L_Registry.GetTK16LBSPVersion();

                int bspRevision = Shared_TK16L_Registry.GetTK16LBSPrev();

                if (bspVersion < 0x71)
                {
                    result = true;
                }
                else if ((bspVersion == 0x71) && (bspRevision < 0x07))
                {
                    result = true;
                }

                Common.Log(String.Format("ProcessBackground.IsResetAfterWatchdog, BSPVersion=0x{0:X2}, BSPRevision=0x{1:X2}", 
                    bspVersion, bspRevision), null);
            }

            Common.Log(String.Format("ProcessBackground.IsResetAfterWatchdog - OK, Result={0}", result), null);
            return result;
        }

        //-------------------------------------------
        private bool IsPowerFail()
        {
            // True only when the reboot reason can be read and the watchdog was not the trigger. A
            // failed read counts as no power failure.
            Common.Log("ProcessBackground.IsPowerFail", null);
            bool isWDOGTriggered;
            if (!Shared_TK16L_Registry.GetRebootReason(out isWDOGTriggered))
            {
                Common.LogError("ProcessBackground.IsPowerFail, Error GetRebootReason", null);
                return false;
            }

            var result = !isWDOGTriggered;
            Common.Log(String.Format("ProcessBackground.IsPowerFail - OK, Result={0}", result), null);
            return result;
        }

        //-------------------------------------------
        private void SetPowerFail()
        {
            // Only inputs that were mid-measurement are reset to start value 0 and flagged
            // PowerFail. Idle inputs and a missing array are left unchanged.
            if (_stateParams.StateTIR == null)
            {
                return;
            }

            for (int i = 0; i < _stateParams.StateTIR.Length; i++)
            {
                StateTIR stateTIR = _stateParams.StateTIR[i];
                if (stateTIR.IsMeasure)
                {
                    stateTIR.SetStartValue(0);
                    stateTIR.PowerFail = true;
                }
            }
        }

        #endregion
    }
}
