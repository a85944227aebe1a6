/*
 * Carries out commands for one controlled device (UK) through three collaborators: a DriverUK
 * channel, a ProcessBackground poller built over that same driver, and the owning module's
 * ProcessProtocol, which sends events and replies upstream. The device configuration lives in
 * Settings and is read back through Common. InitDevice overwrites that configuration, saves it,
 * has the poller rebuild each signal group, refreshes the public parameter arrays and restarts
 * polling. DeinitDevice clears the configuration, and SynchronizeDevice chooses between the two.
 * Poll and control methods return results through out parameters or protocol messages, and most
 * catch their own exceptions, turning them into an error code plus a log entry. A watchdog object
 * is passed to every log call and is toggled before the long device steps in SynchronizeDevice.
 */
using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.UK
{
    // *********************************************************************
    // * Модуль       : ProcessCommand                                     *
    // * Предназначен : Для обработки команд от Driver'а                   *
    // *********************************************************************
    internal class ProcessCommand : IDisposable
    {
        /// <summary>
        /// Owning module; only its ProcessProtocol is used here, to send TS and TU events,
        /// contactor info and TU completion codes upstream.
        /// </summary>
        private readonly ModuleTK16L _module;
        /// <summary>
        /// Poller built in the constructor over the same _driver instance, so commands and
        /// background polling share one driver object.
        /// </summary>
        private readonly ProcessBackground _processBackground;
        /// <summary>
        /// Backing value for Debug; the setter also copies it to the driver and the poller.
        /// </summary>
        private bool _debug;
        private readonly DriverUK _driver;

        // массив параметров дискретных сигналов
        public ParamsTS[] ParamsTS = new ParamsTS[0];

        // массив параметров входов импульсов
        public ParamsTIR[] ParamsTIR = new ParamsTIR[0];

        // массив параметров сигналов ТИТ
        public ParamsTIT[] ParamsTIT = new ParamsTIT[0];

        // массив параметров выходов ТУ
        public ParamsTU[] ParamsTU = new ParamsTU[0];
        
        // *********************************************************************
        // * Конструктор                                                       *
        // *********************************************************************
        public ProcessCommand(ModuleTK16L module)
        {
            _module = module;
            // The driver is created and owned here, and Dispose releases it.
            _driver = new DriverUK(false);
            // Subscribed before the poller exists, so any driver log message raised while the
            // poller is being built is already forwarded to the common log.
            _driver.OnLog += OnLog;
            // The poller gets the module and this object's driver, which ties both to the same
            // device channel.
            _processBackground = new ProcessBackground(_module, _driver);
        }

        // *********************************************************************
        // * Метод: Dispose                                                    *
        // * Предназначен для освобождения ресурсов                            *
        // *********************************************************************
        public void Dispose()
        {
            // The driver is disposed first and the poller second.
            _driver.Dispose();
            _processBackground.Dispose();
        }

        // *********************************************************************
        // * Свойство: Driver                                                  *
        // * Предназначено для получения канала связи с УК                     *
        // *********************************************************************
        public DriverUK Driver
        {
            get { return _driver; }
        }

        // *********************************************************************
        // * Свойство: ProcessBackground                                       *
        // * Предназначено для получения процесса фонового опроса состояния УК *
        // *********************************************************************
        public ProcessBackground ProcessBackground
        {
            get { return _processBackground; }
        }

        // *********************************************************************
        // * Метод: Init                                                       *
        // * Предназначен для инициализации модуля                             *
        // *********************************************************************
        public void Init(ITK16_L_WatchDog watchdog)
        {
            // The poller is initialised with the watchdog before any stored configuration is
            // applied to it.
            _processBackground.Init(watchdog);
            InitResultCode resultCode;
            DeviceParams deviceParams = Settings.AppParams.DeviceParams;
            // Only a non-empty stored configuration is applied at startup. InitDevice writes its
            // own outcome to the log and to the saved State.
            if (!deviceParams.IsEmpty)
            {
                InitDevice(deviceParams, out resultCode, watchdog);
            }
            // Replays the TU command saved by an earlier ControlTU call that carried RestoreTU.
            // This runs whether or not InitDevice ran. The replayed flags still contain RestoreTU,
            // so ControlTU saves the same record again.
            if (deviceParams.InitStateTU != null)
            {
                ControlTU(deviceParams.InitStateTU.Value.Number, deviceParams.InitStateTU.Value.FlagControlTU,
                          deviceParams.InitStateTU.Value.HoldTimeOn, deviceParams.InitStateTU.Value.HoldTimeOff,
                          watchdog);
            }
            Common.Log("Init - OK", watchdog);
        }

        // *********************************************************************
        // * Метод: InitDevice                                                 *
        // * Предназначен для инициализации УК передаваемыми параметрами       *
        // *********************************************************************
        public void InitDevice(DeviceParams deviceParams, out InitResultCode resultCode, ITK16_L_WatchDog watchdog)
        {
            // resultCode starts as OK and changes only in the catch block.
            resultCode = InitResultCode.OK;
            // Built before the try so that both the success log and the catch block can include
            // the requested parameters.
            string strDeviceParams = Common.DeviceParamsToStr(deviceParams);
            try
            {
                // The current TIR and TIT sets are captured before they are overwritten. InitTIR
                // and InitTIT receive them after the new sets have been saved.
                ParamsTIR[] oldParamsTIR = Common.GetParamsTIR();
                ParamsTIT[] oldParamsTIT = Common.GetParamsTIT();
                // The stored parameters are updated field by field rather than replaced. Fields
                // not assigned here, such as InitStateTU, keep their saved values.
                DeviceParams devicePrms = Common.GetDeviceParams();
                devicePrms.DeviceID = deviceParams.DeviceID;
                devicePrms.ParamsTS = deviceParams.ParamsTS;
                devicePrms.ParamsTIR = deviceParams.ParamsTIR;
                devicePrms.ParamsTU = deviceParams.ParamsTU;
                devicePrms.ParamsTIT = deviceParams.ParamsTIT;
                devicePrms.State = DeviceState.OK;
                // Saved before the poller is reinitialised. If a later step throws, the new
                // parameters stay saved, and the catch block only changes State to Fail.
                Settings.Save();
                // Each signal group is set up in the poller first, and then the matching public
                // array is refreshed from Common. The order is TS, TIR, TIT, TU.
                _processBackground.InitTS(watchdog);
                ParamsTS = Common.GetParamsTS();
                _processBackground.InitTIR(oldParamsTIR, watchdog);
                ParamsTIR = Common.GetParamsTIR();
                _processBackground.InitTIT(oldParamsTIT, watchdog);
                ParamsTIT = Common.GetParamsTIT();
                _processBackground.InitTU(watchdog);
                ParamsTU = Common.GetParamsTU();
                // SendContactorInfo and SendTSState catch their own exceptions, so a failure in
                // either still leaves resultCode as OK.
                SendContactorInfo(watchdog);
                SendTSState(watchdog);
                // Background polling starts only after all four groups are set up and the initial
                // reports have been sent.
                _processBackground.Start();
                Common.Log(string.Format("InitDevice - {0}, {1}", resultToStr(resultCode), strDeviceParams), watchdog);
            }
            catch (Exception e)
            {
                Common.LogException(string.Format("InitDevice, {0}", strDeviceParams), e, watchdog);
                // Any exception from reading, saving or poller setup ends here. The result becomes
                // Fail, and the stored State is marked Fail and saved again.
                resultCode = InitResultCode.Fail;
                Common.GetDeviceParams().State = DeviceState.Fail;
                Settings.Save();
                // The parameters passed in are marked Fail as well as the stored copy.
                deviceParams.State = DeviceState.Fail;                 
            }
        }

        // *********************************************************************
        // * Метод: DeinitDevice                                               *
        // * Предназначен для деинициализации УК                               *
        // *********************************************************************
        public void DeinitDevice(ITK16_L_WatchDog watchdog)
        {
            // The stored record is kept but emptied: the ID becomes an empty string and all four
            // groups become null. The Deinit state makes GetInitializedDevice report no device.
            DeviceParams deviceParams = Common.GetDeviceParams();
            deviceParams.State = DeviceState.Deinit;
            deviceParams.DeviceID = string.Empty;
            deviceParams.ParamsTS = null;
            deviceParams.ParamsTIR = null;
            deviceParams.ParamsTIT = null;
            deviceParams.ParamsTU = null;
            Settings.Save();
            // The poller is stopped only when Common reports the device empty after the save;
            // otherwise it keeps running.
            if (Common.IsDeviceEmpty())
            {
                _processBackground.Stop();
            }
        }

        // *********************************************************************
        // * Метод: SynchronizeDevice                                          *
        // * Предназначен для синхронизации состояния УК на передаваемое        *
        // *********************************************************************
        public void SynchronizeDevice(List<DeviceParams> devicesParams, ref List<DeviceParamsResult> devicesParamsResult, ITK16_L_WatchDog watchdog)
        {
            // A null result list is replaced before the null check on devicesParams, so the ref
            // argument comes back non-null even when nothing is processed.
            if (devicesParamsResult == null)
                devicesParamsResult = new List<DeviceParamsResult>();
            if (devicesParams == null) 
                return;
            // A non-empty list initialises and reports only its first entry. An empty list means
            // deinitialise, and a null list does nothing.
            if (devicesParams.Count > 0)
            {
                // Toggled before InitDevice, which saves settings and sets up every signal group.
                watchdog.ToggleWatchDog();
                InitResultCode resultCode;
                InitDevice(devicesParams[0], out resultCode, watchdog);
                DeviceParamsResult deviceParamsResult;
                deviceParamsResult.DeviceID = devicesParams[0].DeviceID;
                deviceParamsResult.Operation = SychronizeDescriptionOperation2.Initialization;
                // Maps the init outcome to a protocol code. For example, an exception while
                // setting up TIT gives InitResultCode.Fail and so ErrorCode.Fail.
                deviceParamsResult.ErrorCode = resultCode == InitResultCode.OK? ErrorCode.OK : ErrorCode.Fail;
                devicesParamsResult.Add(deviceParamsResult);
            }
            else
            {
                watchdog.ToggleWatchDog();
                DeinitDevice(watchdog);
                DeviceParamsResult deviceParamsResult;
                // The ID is read through Common after DeinitDevice has run. Deinitialisation is
                // always reported as OK because DeinitDevice has no failure result.
                deviceParamsResult.DeviceID = Common.GetDeviceID();
                deviceParamsResult.Operation = SychronizeDescriptionOperation2.DeInitialization;
                deviceParamsResult.ErrorCode = ErrorCode.OK;
                devicesParamsResult.Add(deviceParamsResult);
            }
        }

        // *********************************************************************
        // * Метод: GetInitializedDevice                                       *
        // * Предназначен для получения инициализированных устройств           *
        // *********************************************************************
        public ModuleInitialized[] GetInitializedDevice(ITK16_L_WatchDog watchdog)
        {
            DeviceParams deviceParams = Common.GetDeviceParams();
            // Both Deinit and None count as not initialised. Any other state, including Fail,
            // yields exactly one entry.
            if (deviceParams.State == DeviceState.Deinit || deviceParams.State == DeviceState.None)
                return new ModuleInitialized[0];
            ModuleInitialized[] modulesInitialized = new ModuleInitialized[1];
            int index = 0;
            // Copies DeviceID into the entry's DeviceID field through StringToData, with the ref
            // index starting at 0.
            DataUtils.StringToData(deviceParams.DeviceID, ref modulesInitialized[0].DeviceID, ref index);
            // InitCRC is always reported as 0.
            modulesInitialized[0].InitCRC = 0;
            return modulesInitialized;
        }
        
        // *********************************************************************
        // * Метод: PollTIR                                                    *
        // * Предназначен для опроса ТИ с импульсного входа                    *
        // *********************************************************************
        public void PollTIR(byte number, out DateTime dateTime, out ushort measureTime, out uint countImpulse, out QualityTIR qualityTIR, ITK16_L_WatchDog watchdog)
        {
            // Outputs get defaults first, so the finally log has values even when the method
            // returns early.
            dateTime = DataUtils.DateTimeUtcNow;
            measureTime = 0;
            countImpulse = 0;
            qualityTIR = QualityTIR.Poll;
            string strParams = string.Format("Number={0}", number);
            try
            {
                ParamsTIR? paramsTIR = Common.GetParamsTIR(number);
                StateTIR stateTIR = _processBackground.GetStateTIR(number);
                // Reports NotInit when the number has no configured parameters or the poller keeps
                // no state for it.
                if (!paramsTIR.HasValue || stateTIR == null)
                {
                    qualityTIR = QualityTIR.NotInit; 
                    return;
                }
                // A configured input whose measurement is not running reports CalcNotRun, with
                // zero impulses.
                if (!stateTIR.IsMeasure)
                {
                    qualityTIR = QualityTIR.CalcNotRun;
                    return;
                }
                dateTime = DataUtils.DateTimeUtcNow;
                ushort measureTimeCounter;
                // The impulse count is the poller's delta for this input, requested with true. The
                // measureTimeCounter output is not part of the result.
                countImpulse = _processBackground.GetTIRDelta(stateTIR, true, out measureTimeCounter);
                // The measure time is computed from stateTIR.LastTimePoll as it stands after the
                // GetTIRDelta call.
                measureTime = _processBackground.GetMeasureTIR(stateTIR.LastTimePoll);
                qualityTIR = QualityTIR.Poll;
            }
            catch (Exception e)
            {
                Common.LogException(string.Format("PollTIR, {0}", strParams), e, watchdog);
                // Any exception replaces the quality with ErrorUK, keeping whatever counts were
                // already assigned.
                qualityTIR = QualityTIR.ErrorUK;
            }
            finally
            {
                // Runs on every exit path, including the NotInit and CalcNotRun returns. The
                // quality is logged both as OK or FAIL text and as its raw byte.
                Common.Log(string.Format("PollTIR - {0}, {1}, DateTime={2:dd.MM.yy HH:mm:ss.fff}, MeasureTime={3}, CountImpulse={4}, QualityTIR={5}",
                                resultToStr(qualityTIR), strParams, dateTime, measureTime, countImpulse, (byte) qualityTIR), watchdog);
            }
        }

        // *********************************************************************
        // * Метод: ControlTU                                                  *
        // * Предназначен для управления ТУ                                    *
        // *********************************************************************
        public void ControlTU(byte number, FlagControlTU flagControlTU, ushort holdTimeOn, ushort holdTimeOff, ITK16_L_WatchDog watchdog)
        {
            // Stays OK unless a check or an exception changes it. Only a non-OK result sends a
            // completion code from finally.
            CompleteCodeControlTU result = CompleteCodeControlTU.OK;
            // The On flag is decoded for the log only; the flag byte is logged raw beside it.
            string strParams = string.Format("Number={0}, On={1}, FlagControlTU={2}, HoldTimeOn={3}, HoldTimeOff={4}",
                number, (flagControlTU & FlagControlTU.On) == FlagControlTU.On, (byte) flagControlTU, holdTimeOn, holdTimeOff);
            try
            {
                DeviceParams deviceParams = Common.GetDeviceParams();
                ParamsTU? paramsTU = Common.GetParamsTU(number);
                // An unconfigured TU number returns IncorrectNumber before any setting is changed.
                // The finally block still sends the completion code and logs.
                if (!paramsTU.HasValue)
                {
                    result = CompleteCodeControlTU.IncorrectNumber;
                    return;
                }
                // Cyclic mode needs both hold times to be non-zero. This check runs on the times
                // as received, before the UseHoldTime rule below.
                if ((flagControlTU & FlagControlTU.CyclicSwitch) == FlagControlTU.CyclicSwitch)
                {
                    if (holdTimeOn == 0 || holdTimeOff == 0)
                    {
                        result = CompleteCodeControlTU.IncorrectTimeOnOff;
                        return;
                    }
                }
                // Without the UseHoldTime flag, both hold times are forced to zero before they are saved
                // or passed to the driver.
                if ((flagControlTU & FlagControlTU.UseHoldTime) == 0)
                {
                    holdTimeOn = 0;
                    holdTimeOff = 0;
                }

                //Запись начального состояния ТУ
                if ((flagControlTU & FlagControlTU.RestoreTU) == FlagControlTU.RestoreTU)
                {
                    ParamsControlTU paramsControlTU;
                    paramsControlTU = new ParamsControlTU
                                          {
                                              Number = number,
                                              FlagControlTU = flagControlTU,
                                              HoldTimeOn = holdTimeOn,
                                              HoldTimeOff = holdTimeOff
                                          };
                    deviceParams.InitStateTU = paramsControlTU;
                    Settings.Save();
                }
                else
                {
                    // Without RestoreTU, any saved startup command is removed. Settings are saved
                    // only when there was something to remove.
                    if (deviceParams.InitStateTU != null)
                    {
                        deviceParams.InitStateTU = null;
                        Settings.Save();
                    }
                }
                
                //Управление ТУ
                bool on = (flagControlTU & FlagControlTU.On) == FlagControlTU.On;
                bool cyclic = (flagControlTU & FlagControlTU.CyclicSwitch) == FlagControlTU.CyclicSwitch;
                // For cyclic control the off state is passed to SendStateTU. For example,
                // CyclicSwitch on TU 3 while TU 3 is clear in the poller's mask sends a mask
                // event, and sends nothing if TU 3 is set.
                if (cyclic)
                    SendStateTU(number, false, watchdog);
                else
                    SendStateTU(number, on, watchdog);
                // Cyclic control uses both times. Otherwise On uses holdTimeOn and Off uses
                // holdTimeOff. For example, On|UseHoldTime with 30 and 50 calls SetTU(number,
                // true, 30), while the same request without UseHoldTime passes 0.
                if (cyclic)
                    _driver.SetTUCyclic(number, holdTimeOn, holdTimeOff);
                else
                if (on)
                    _driver.SetTU(number, true, holdTimeOn);
                else
                    _driver.SetTU(number, false, holdTimeOff);
            }
            catch (Exception e)
            {
                Common.LogException(string.Format("ControlTU, {0}", strParams), e, watchdog);
                // Driver or settings exceptions become ErrorUK, which the finally block reports
                // upstream.
                result = CompleteCodeControlTU.ErrorUK;
            }
            finally
            {
                // Successful commands send no completion code from here; only IncorrectNumber,
                // IncorrectTimeOnOff or ErrorUK are sent.
                if (result != CompleteCodeControlTU.OK)
                    SendCompleteCodeControlTU(result, watchdog);
                Common.Log(string.Format("ControlTU - {0}, {1}",
                                resultToStr(result), strParams), watchdog);
            }
        }

        // *********************************************************************
        // * Метод: SetTUMask                                                  *
        // * Предназначен для управления ТУ                                    *
        // *********************************************************************
        public void SetTUMask(uint tuMask, out CompleteCodeControlTU сompleteCodeControlTU, ITK16_L_WatchDog watchdog)
        {
            // No range check is made on the mask. Only an exception from the driver changes the
            // result, to ErrorUK.
            сompleteCodeControlTU = CompleteCodeControlTU.OK;
            // The mask is logged in hex with at least two digits; for example, 5 is logged as 05
            // and 0x1F3 as 1F3.
            string strParams = string.Format("Mask={0:X2}", tuMask);
            try
            {
                _driver.SetTUMask(tuMask);
            }
            catch (Exception e)
            {
                Common.LogException(string.Format("SetTUMask, {0}", strParams), e, watchdog);
                сompleteCodeControlTU = CompleteCodeControlTU.ErrorUK;
            }
            finally
            {
                Common.Log(string.Format("SetTUMask - {0}, {1}",
                                resultToStr(сompleteCodeControlTU), strParams), watchdog);
            }
        }

        // *********************************************************************
        // * Метод: ReadCpuId                                                  *
        // * Предназначен для чтения Cpu Id                                    *
        // *********************************************************************
        public void ReadCpuId(out EReadCpuIdErrorCode readCpuIdErrorCode, out string cpuId, ITK16_L_WatchDog watchdog)
        {
            readCpuIdErrorCode = EReadCpuIdErrorCode.OK;
            cpuId = string.Empty;
            try
            {
                // The version is read from the device on each call to decide whether CPU ID
                // reading is available.
                ContactorInfo contactorInfo = _driver.GetContactorInfo();
                // Version and modification are combined as 100*version+modification. For example,
                // version 2 modification 1 gives 201 and returns NotSupported, while version 2
                // modification 2 gives 202 and reads the ID.
                if (100*contactorInfo.ContactorVersion + contactorInfo.ContactorModification < 202)
                {
                    readCpuIdErrorCode = EReadCpuIdErrorCode.NotSupported;
                }
                else
                {
                    // The driver fills a 50-byte buffer and reports how many bytes it used. Only
                    // those bytes are turned into a hex string with no separator.
                    byte[] buff = new byte[50];
                    int length;
                    _driver.ReadCpuId(buff, out length);
                    cpuId = DataUtils.DataToStrHex(buff, 0, length, "");
                }
            }
            catch (Exception e)
            {
                Common.LogException("ReadCpuId", e, watchdog);
                readCpuIdErrorCode = EReadCpuIdErrorCode.ErrorUK;
            }
            finally
            {
                Common.Log(string.Format("ReadCpuId - {0}", resultToStr(readCpuIdErrorCode)), watchdog);
            }
        }

        // *********************************************************************
        // * Метод: SetTITValueMask                                            *
        // * Предназначен для установки значения для всех ТИТ                  *
        // *********************************************************************
        public void SetTITValueMask(ushort adcValue, ushort adcMask, out ESetTitValueErrorCode errorCode, ITK16_L_WatchDog watchdog)
        {
            errorCode = ESetTitValueErrorCode.OK;
            string strParams = string.Format("AdcValue={0}; AdcMask={1:X2}", adcValue, adcMask);
            try
            {
                // Values above 6600 are rejected without calling the driver; 6600 itself is
                // accepted.
                if (adcValue > 6600)
                {
                    errorCode = ESetTitValueErrorCode.ExceedMaxValue;
                    return;
                }
                // adcValue goes to the driver together with adcMask.
                _driver.SetTITValueMask(adcValue, adcMask);
            }
            catch (Exception e)
            {
                Common.LogException(string.Format("SetTITValueMask, {0}", strParams), e, watchdog);
                errorCode = ESetTitValueErrorCode.ErrorUK;
            }
            finally
            {
                Common.Log(string.Format("SetTITValueMask - {0}, {1}",
                                resultToStr(errorCode), strParams), watchdog);
            }
        }

        // *********************************************************************
        // * Метод: PollTIT                                                    *
        // * Предназначен для опроса значения ТИТ                              *
        // *********************************************************************
        public void PollTIT(byte number, out DateTime dateTime, out ushort valueADC, out QualityTIT qualityTIT, ITK16_L_WatchDog watchdog)
        {
            dateTime = DataUtils.DateTimeUtcNow;
            valueADC = 0;
            qualityTIT = QualityTIT.Poll;
            string strParams = string.Format("Number={0}", number);
            try
            {
                // A number with no configured TIT parameters returns NotInit with value 0.
                ParamsTIT? paramsTIT = Common.GetParamsTIT(number);
                if (!paramsTIT.HasValue)
                {
                    qualityTIT = QualityTIT.NotInit;
                    return;
                }
                dateTime = DataUtils.DateTimeUtcNow;
                // Reads the value through GetBufferTITValue, passing true.
                valueADC = _driver.GetBufferTITValue(number, true);
                // The range check runs only when MinADC or MaxADC is non-zero. For example, with
                // Min 100 and Max 500, a reading of 50 or 600 adds OutOfRange, while 0 and 0
                // disables the check.
                if (paramsTIT.Value.MinADC != 0 || paramsTIT.Value.MaxADC != 0)
                {
                    if (valueADC < paramsTIT.Value.MinADC || valueADC > paramsTIT.Value.MaxADC)
                    {
                        // OutOfRange is OR-ed onto the Poll quality rather than replacing it. The
                        // value is still returned.
                        qualityTIT |= QualityTIT.OutOfRange;
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(string.Format("PollTIT, {0}", strParams), e, watchdog);
                // Any exception replaces the whole quality with ErrorUK.
                qualityTIT = QualityTIT.ErrorUK;
            }
            finally
            {
                Common.Log(string.Format("PollTIT - {0}, {1}, DateTime={2:dd.MM.yy HH:mm:ss.fff}, ValueADC={3}, QualityTIT={4}",
                                resultToStr(qualityTIT), strParams, dateTime, valueADC, (byte) qualityTIT), watchdog);
            }
        }

        // *********************************************************************
        // * Метод: PollTS                                                     *
        // * Предназначен для опроса ТЕЛЕСИГНАЛИЗАЦИИ                          *
        // *********************************************************************
        public void PollTS(ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log("ProcessCommand.PollTS", watchdog);
                // SendTSState handles its own exceptions, so the OK line is written after it
                // returns either way.
                SendTSState(watchdog);
                Common.Log("ProcessCommand.PollTS - OK", watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.PollTS", e, watchdog);
            }
        }

        // *********************************************************************
        // * Метод: PollResourceTK                                             *
        // * Предназначен для опроса ресуров ТК                                *
        // *********************************************************************
        public void PollResourceTK(ITK16_L_WatchDog watchdog)
        {
            try
            {
                Common.Log("ProcessCommand.PollResourceTK", watchdog);
                // SendContactorInfo catches its own errors, so this method logs OK even when the
                // send inside it failed.
                SendContactorInfo(watchdog);
                Common.Log("ProcessCommand.PollResourceTK - OK", watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.PollResourceTK", e, watchdog);
            }
        }

        // *********************************************************************
        // * Метод: PollStateUK                                                *
        // * Предназначен для опроса состааяния УК                             *
        // *********************************************************************
        public void PollStateUK(ITK16_L_WatchDog watchdog, out DateTime dateTime, out StateUK stateUK)
        {
            // The timestamp is taken once at entry. stateUK is created before the try so that a
            // failure still returns an object, with StateDeviceUK set to Fail.
            dateTime = DataUtils.DateTimeUtcNow;
            stateUK = new StateUK();
            try
            {
                Common.Log("ProcessCommand.PollStateUK", watchdog);
                // The channel counts from ContactorInfo size the TS, TIT and TU arrays that
                // follow.
                stateUK.ContactorInfo = _driver.GetContactorInfo();
                stateUK.StateDeviceUK = StateDeviceUK.OK;
                // Within each group, only the first channel passes true to the driver and the rest
                // pass false. Channels are numbered from 1; for example, a CountTS of 4 reads TS 1
                // to 4.
                bool isReadAll = true;
                stateUK.ValuesTS = new ValueTS[stateUK.ContactorInfo.CountTS];
                for (int i = 0; i < stateUK.ValuesTS.Length; i++)
                {
                    stateUK.ValuesTS[i].Number = (byte) (i + 1);
                    stateUK.ValuesTS[i].Value = _driver.GetBufferTS(stateUK.ValuesTS[i].Number, isReadAll);
                    isReadAll = false;
                }
                isReadAll = true;
                stateUK.ValuesTIT = new ValueTIT[stateUK.ContactorInfo.CountTIT];
                for (int i = 0; i < stateUK.ValuesTIT.Length; i++)
                {
                    stateUK.ValuesTIT[i].Number = (byte) (i + 1);
                    stateUK.ValuesTIT[i].Value = _driver.GetBufferTITValue(stateUK.ValuesTIT[i].Number, isReadAll);
                    isReadAll = false;
                }
                // TU values are read one by one with no read-all flag.
                stateUK.ValuesTU = new ValueTU[stateUK.ContactorInfo.CountTU];
                for (int i = 0; i < stateUK.ValuesTU.Length; i++)
                {
                    stateUK.ValuesTU[i].Number = (byte) (i + 1);
                    stateUK.ValuesTU[i].Value = _driver.GetTUValue(stateUK.ValuesTU[i].Number);
                }
                isReadAll = true;
                // TIR entries follow the configured TIR parameters and their numbers, not a count
                // from ContactorInfo.
                ParamsTIR[] paramsTIRs = Common.GetParamsTIR();
                stateUK.ValuesTIR = new ValueTIR[DataUtils.Length(paramsTIRs)];
                for (int i = 0; i < stateUK.ValuesTIR.Length; i++)
                {
                    stateUK.ValuesTIR[i].Number = paramsTIRs[i].Number;
                    stateUK.ValuesTIR[i].Value = 0;
                    ushort measureCounter;
                    StateTIR stateTIR = _processBackground.GetStateTIR(paramsTIRs[i].Number);
                    // An input that has no poller state is reported with value 0 instead of
                    // failing the whole poll.
                    if (stateTIR != null) 
                        stateUK.ValuesTIR[i].Value = _processBackground.GetTIRDelta(stateTIR, isReadAll, out measureCounter);
                    isReadAll = false;
                }
                Common.Log(string.Format("ProcessCommand.PollStateUK - OK, StateUK=({0})",
                                Common.StateUKToStr(stateUK)), watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.PollStateUK", e, watchdog);
                // Arrays filled before the exception stay in stateUK. No success log is written on
                // this path.
                stateUK.StateDeviceUK = StateDeviceUK.Fail;
            }
        }

        // *********************************************************************
        // * Метод: GetContactorInfo                                           *
        // * Предназначен для чтения свойств                                   *
        // *********************************************************************
        public void GetContactorInfo(ITK16_L_WatchDog watchdog, out ContactorInfo contactorInfo)
        {
            // On failure the caller receives a default ContactorInfo and the error is only logged.
            contactorInfo = new ContactorInfo();
            try
            {
                Common.Log("ProcessCommand.GetContactorInfo", watchdog);
                contactorInfo = _driver.GetContactorInfo();
                Common.Log(string.Format("ProcessCommand.GetContactorInfo - OK, ContactorInfo=({0})", Common.ContactorInfoToStr(contactorInfo)), watchdog);
            }
            catch (Exception e)
            {
                Common.LogException("ProcessCommand.GetContactorInfo", e, watchdog);
            }            
        }        

        // *********************************************************************
        // * Свойство Debug                                                    *
        // *********************************************************************
        public bool Debug
        {
            get { return _debug; }
            set
            {
                // The flag is copied to the driver and the poller, so a single setting controls
                // the debug state of all three objects.
                _debug = value;
                _driver.Debug = value;
                _processBackground.Debug = value;
            }
        }

        // *********************************************************************
        // * Метод: OnLog                                                      *
        // * Предназначен для обработки события на запись в лог                *
        // *********************************************************************
        private void OnLog(string message)
        {
            // Driver log messages are written with a null watchdog because the event supplies no
            // watchdog.
            Common.Log(message, null);
        }

        // *********************************************************************
        // * Метод: SendStateTU                                                *
        // * Предназначен для предачи изменения состояния ТУ                   *
        // *********************************************************************
        private void SendStateTU(byte number, bool on, ITK16_L_WatchDog watchdog)
        {
            // A TU counts as currently set when its number is among the enabled TUs decoded from
            // the poller's current mask.
            StateTU stateTU = _processBackground.GetStateTU();
            EnabledTU[] enabledTUs = ProtocolCommon.GetEnabledTU(stateTU.Mask);
            bool current = false;
            for (int i = 0; i < enabledTUs.Length; i++)
                if (enabledTUs[i].Number == number)
                {
                    current = true;
                    break;
                }
            // An event is sent only when the requested state already matches the poller's mask.
            // For example, an On request for a TU that is already set sends the unchanged mask; a
            // request that differs sends nothing here.
            if (on && current || !on && !current)
            {
                EventTUData[] eventDatas = new EventTUData[1];
                eventDatas[0].DateTime = DataUtils.DateTimeUtcNow;
                eventDatas[0].Mask = stateTU.Mask;
                // Only the single-event array containing the current mask is sent. Unlike the
                // other sends in this class, it goes to the DeviceCommands buffer.
                _module.ProcessProtocol.SendEventTUData(Common.GetDeviceID(), eventDatas, BufferType.DeviceCommands, watchdog);
            }
        }

        // *********************************************************************
        // * Метод: SendTSState                                                *
        // * Предназначен для передачи событий ТС                              *
        // *********************************************************************
        private void SendTSState(ITK16_L_WatchDog watchdog)
        {
            try
            {
                // The driver supplies the TS event array, which is forwarded unchanged with
                // BufferType.None.
                EventTSData[] tsDatas = _driver.ReadTSState();
                _module.ProcessProtocol.SendEventTSData(Common.GetDeviceID(), tsDatas, BufferType.None, watchdog);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so InitDevice and PollTS continue
                // after a failed TS report.
                Common.LogException(string.Format("sendTSEvents"), e, watchdog);
            }
        }

        // *********************************************************************
        // * Метод: resultToStr                                                *
        // *********************************************************************
        private string resultToStr(QualityTIT qualityTIT)
        {
            // Returns OK only when qualityTIT has no flag outside those of Poll. OutOfRange or
            // ErrorUK give FAIL.
            if ((qualityTIT | QualityTIT.Poll) == QualityTIT.Poll)
                return "OK";
            else
                return "FAIL";
        }

        // *********************************************************************
        // * Метод: resultToStr                                                *
        // *********************************************************************
        private string resultToStr(EReadCpuIdErrorCode readCpuIdErrorCode)
        {
            // NotSupported gets its own text, so a device version too old for CPU ID reading is
            // told apart from a driver error.
            if (readCpuIdErrorCode == EReadCpuIdErrorCode.OK)
                return "OK";
            else
                if (readCpuIdErrorCode == EReadCpuIdErrorCode.NotSupported)
                    return "NOT SUPPORTED";
                else
                    return "FAIL";
        }

        // *********************************************************************
        // * Метод: resultToStr                                                *
        // *********************************************************************
        private string resultToStr(CompleteCodeControlTU completeCodeControlTU)
        {
            // Every non-OK completion code, including IncorrectNumber and IncorrectTimeOnOff, is
            // logged as FAIL.
            if (completeCodeControlTU == CompleteCodeControlTU.OK)
                return "OK";
            else
                return "FAIL";
        }

        // *********************************************************************
        // * Метод: resultToStr                                                *
        // *********************************************************************
        private string resultToStr(ESetTitValueErrorCode errorCode)
        {
            // OK, ErrorUK and ExceedMaxValue each have their own text, and any other code gives
            // FAIL.
            if (errorCode == ESetTitValueErrorCode.OK)
                return "OK";
            else
                if (errorCode == ESetTitValueErrorCode.ErrorUK)
                    return "ERROR UK";
                else
                    if (errorCode == ESetTitValueErrorCode.ExceedMaxValue)
                        return "EXCEED MAX VALUE";
                    else
                        return "FAIL";
        }

        // *********************************************************************
        // * Метод: resultToStr                                                *
        // *********************************************************************
        private string resultToStr(QualityTIR qualityTIR)
        {
            // Same flag test as the TIT overload. NotInit, CalcNotRun or ErrorUK give FAIL
            // whenever they carry bits outside Poll.
            if ((qualityTIR | QualityTIR.Poll) == QualityTIR.Poll)
                return "OK";
            else
                return "FAIL";
        }

        // *********************************************************************
        // * Метод: resultToStr                                                *
        // *********************************************************************
        private string resultToStr(InitResultCode code)
        {

                // Anything other than OK is logged as FAIL.
                if (code == InitResultCode.OK)
                    return "OK";
                else
                    return "FAIL";
        }
 
        // *********************************************************************
        // * Метод: SendCompleteCodeControlTU                                  *
        // *********************************************************************
        private void SendCompleteCodeControlTU(CompleteCodeControlTU completeCodeControlTU, ITK16_L_WatchDog watchdog)
        {
            // Sends the completion code stamped with the current UTC time and the stored device
            // ID, through BufferType.None.
            _module.ProcessProtocol.SendCompleteControlTU(Common.GetDeviceID(), DataUtils.DateTimeUtcNow,
                                                          completeCodeControlTU, BufferType.None, watchdog);
        }

        // *********************************************************************
        // * Метод: SendContactorInfo                                          *
        // * Предназначен для передачи ресурсов ТК                             *
        // *********************************************************************
        private void SendContactorInfo(ITK16_L_WatchDog watchdog)
        {
            try
            {
                // Reads the contactor info from the device on each call and sends it under the
                // stored device ID. Any exception is only logged.
                ContactorInfo contactorInfo = _driver.GetContactorInfo();
                _module.ProcessProtocol.SendContactorInfo(Common.GetDeviceID(), contactorInfo, BufferType.None, watchdog);
            }
            catch (Exception e)
            {
                Common.LogException(string.Format("SendContactorInfo"), e, watchdog);
            }
        }
    }
}
