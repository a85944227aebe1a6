/*
 * Runs one polling session against an energy meter through a meter-management object and a
 * serial-port client, and fills the caller's PollProcedureResult. PollMeter first validates its
 * settings and loads the meter's capability list. It then runs a fixed chain of stages, each
 * switched on by a flag in PollParams: configuration checks (serial number, season-switch rules,
 * profile period), clock displacement reading with optional correction, current readings, load
 * profile, event journal, monthly and daily totals, and finally session close. Each stage has its
 * own retry loop sharing the CoutRetries counter. Serial-port exceptions abort at once; other
 * failures close the session and retry until the counter exceeds NumReAskTries. Instance fields
 * carry values read in one stage into later checks, and MeterDateTime persists between PollMeter
 * calls on the same instance.
 */
using System;
using Quarerio.Public.SerialPorts;
using Quarerio.Public.Exceptions;
using System.Collections.Generic;

namespace Quarerio.Energy.Common
{
    /// <summary>
    /// Класс - процедура опроса прибора учета
    /// </summary>
    public class MeterPollProcedure
    {
        //публичные переменные
        public PollProcedureParams PollParams;

        //приватные переменные
        private int CoutRetries;
        /// <summary>
        /// Raw serial number as returned by the meter. It is compared only after trimming and
        /// stripping leading zeros, which happens after the read loop has finished.
        /// </summary>
        private String MeterSerial = "";
        /// <summary>
        /// Set true only once the serial read actually completed in the current attempt; reset at
        /// the top of each attempt so a failed try never counts as a read.
        /// </summary>
        private Boolean MeterSerialReaded = false;

        /// <summary>
        /// Season-switch parameters read from the meter; meaningful only while DstParamsReaded is
        /// true, which the rule check after the loop tests before touching them.
        /// </summary>
        private Energy_Meter_Parameter_SeasonTimeSwitch DstParams;
        private Boolean DstParamsReaded = false;

        /// <summary>
        /// Filled through the ref argument of GetMeterConfiguration. Null until the first
        /// configuration read, and the profile-period check looks only at its first element.
        /// </summary>
        private List<Energy_Meter_ProfileConfiguration> ProfilesConfig = null;

        /// <summary>
        /// Compared with PacketDelay_msec of the clock read. When the round trip is longer and the
        /// channel is not marked LowChannel, the displacement bands are not evaluated and no
        /// correction is made.
        /// </summary>
        private const UInt32 MaxGetTimePacketDelay_msec = 2000;
        //команда чтения в старой и новой спецификации ФСК в промежутке с 30.03.2010-12.06.2010 может занимать до 2 с

        private Energy_Meter_Parameter_MeterDateTimeNow MeterDateTime = null;

        /// <summary>
        /// Fetched once per PollMeter call; every stage below is gated on one of its flags, and
        /// IsMeterLibrarySupportParameter walks its MeterParameterCap array.
        /// </summary>
        private Energy_Meter_Capabilities MeterCapabilities;

        /// <summary>
        /// Static, so one value is shared by every MeterPollProcedure instance in the process; the
        /// public property below is the only reader that applies the expiry.
        /// </summary>
        private static Boolean _fskDstMeter = false;

        /// <summary>
        /// While true, a clock displacement above MaxClockDifference_sec does not abort the poll.
        /// The displacement is then left uncorrected and the clock stage ends normally.
        /// </summary>
        public static Boolean FskDstMeter
        {
            get
            {
                // Only a true value is re-checked. After the first read past _fskDstMeterValidToDt
                // the backing field is overwritten with false and stays false until the setter
                // assigns true again.
                if (_fskDstMeter)
                    _fskDstMeter = DateTime.Now < _fskDstMeterValidToDt;
                return _fskDstMeter;
            }
            // The setter stores the value as given; any expiry is applied lazily by the next get,
            // not here.
            set { _fskDstMeter = value; }
        }

        /// <summary>
        /// Cutoff moment for FskDstMeter, compared with DateTime.Now, so it is judged in the local
        /// time of the machine running the poll.
        /// </summary>
        private static DateTime _fskDstMeterValidToDt = new DateTime(2012, 4, 1);

        /// <summary>
        /// Only stores the parameters. PollMeter later writes the normalised serial number back
        /// into PollParams.MeterSerial, so the stored settings change after a poll with
        /// CheckMeterSerial.
        /// </summary>
        public MeterPollProcedure(PollProcedureParams PollParams)
        {
            this.PollParams = PollParams;
        }

        /// <summary>
        /// Returns nothing; every failure leaves as an exception, so a caller learns how far the
        /// poll got from the exception and from the flags and timestamps already written into
        /// PollResult. Stages run strictly in source order, and a stage whose flag is off is
        /// skipped entirely.
        /// </summary>
        public void PollMeter(ref PollProcedureResult PollResult, Manage_Energy_Meter man_meter,
            IClient_Serial_Port_Interface port)
        {
            // A null result is replaced by a new object, and because of ref the caller receives
            // that object even if a later stage throws.
            if (PollResult == null)
                PollResult = new PollProcedureResult();

            // Comparing serials needs an expected value, so null is rejected up front; an empty
            // string passes this test.
            if (PollParams.CheckMeterSerial && (PollParams.MeterSerial == null))
                throw new Energy_ModulePollProcedureException("Не задан серийный номер!", (int)enum_Energy_ModulePollProcedureErrorCode.NotSetSerial);
            // The meter object and port are used by every stage, so missing ones are rejected
            // before any I/O or log record.
            if (man_meter == null)
                throw new Energy_ModulePollProcedureException("Счетчик не инициализирован!", (int)enum_Energy_ModulePollProcedureErrorCode.NotInitMeter);
            if (port == null)
                throw new Energy_ModulePollProcedureException("Порт не создан!", (int)enum_Energy_ModulePollProcedureErrorCode.CreatePort);
            // With correction enabled and both thresholds zero, every non-zero displacement would
            // fall into the refusal band, so the combination is treated as a settings error.
            if (PollParams.DoMeterClockCorrection && PollParams.MaxAllowableClockDifference_sec == 0
                && PollParams.MaxClockDifference_sec == 0)
                throw new Energy_ModulePollProcedureException("Настройки коррекции времени не верны!", (int)enum_Energy_ModulePollProcedureErrorCode.BadClockCorrectionSettings);
            // Correction code sits inside the DoMeterDifferenceAnalyse branch of the clock stage,
            // so correction without analysis could never run.
            if (!PollParams.DoMeterDifferenceAnalyse && PollParams.DoMeterClockCorrection)
                throw new Energy_ModulePollProcedureException("Корректировка времени без анализа отклонений невозможна!", (int)enum_Energy_ModulePollProcedureErrorCode.BadClockCorrectionSettings);

            // Each stage resets CoutRetries to 1 before its loop, so one stage's failures do not
            // shorten the next stage's retry budget.
            CoutRetries = 1;
            // Stays null unless ReturnMeterWorkLogBook is set; every later use of WorkLogBook is
            // guarded by that same flag.
            EnergyServerEventLogBook WorkLogBook = null;
            if (PollParams.ReturnMeterWorkLogBook)
            {
                // An existing log book on the result is reused, so records from repeated polls
                // with the same result object accumulate in it.
                if (PollResult.MeterWorkLogBook == null)
                    PollResult.MeterWorkLogBook = new EnergyServerEventLogBook();
                WorkLogBook = PollResult.MeterWorkLogBook;
            }

            //загружаем указатели на функции метода класса
            //так как возможна перед опросом загрузки библиотеки, то все проверим потом
            try
            {
                // Any exception here becomes BadMeterLibrary, and the original exception is not
                // attached to the new one.
                MeterCapabilities = man_meter.GetMeterCapabilities();
            }
            catch (Exception)
            {
                // Same error code as the empty-capability test below, so callers cannot tell the
                // two cases apart by code.
                throw new Energy_ModulePollProcedureException("Библиотека счетчика некорректна",
                    (int)enum_Energy_ModulePollProcedureErrorCode.BadMeterLibrary);
            }

            // A null or empty parameter list also counts as a bad library; this guarantees
            // IsMeterLibrarySupportParameter always gets a non-null array.
            if ((MeterCapabilities.MeterParameterCap == null) || (MeterCapabilities.MeterParameterCap.Length == 0))
                throw new Energy_ModulePollProcedureException("Библиотека счетчика некорректна",
                    (int)enum_Energy_ModulePollProcedureErrorCode.BadMeterLibrary);

            // The connect record is written before any exchange with the meter, so it exists even
            // when the first read fails.
            if (PollParams.ReturnMeterWorkLogBook)
                WorkLogBook.AddConnectToMeterEventRecord();

            CoutRetries = 1;

            // Cleared here so a reused result object cannot report a correction or displacement
            // from an earlier poll; ClockDispReaded becomes true only after a successful clock
            // read.
            PollResult.TimeCorrectionFlag = false;
            PollResult.ClockDispReaded = false;

            // Configuration-read loop. The serial and season-switch reads need both the PollParams
            // flag and the parameter in the capability list; the profile configuration read
            // depends only on its flag.
            while (true)
            {
                try
                {
                    MeterSerialReaded = false;
                    // If the library does not list MeterSerialNumber, no read happens,
                    // MeterSerialReaded stays false, and the serial comparison after the loop is
                    // skipped without error.
                    if (PollParams.CheckMeterSerial && IsMeterLibrarySupportParameter(enum_Energy_Meter_Parameter_Type.MeterSerialNumber, MeterCapabilities))
                    {
                        if (PollParams.ShowMessageCallBack != null)
                            PollParams.ShowMessageCallBack.Invoke("Чтение серийного номера...");
                        // The returned parameter is cast to the concrete type; an
                        // InvalidCastException would land in the general catch below and be
                        // retried like any library error.
                        MeterSerial = ((Energy_Meter_Parameter_MeterSerialNumber)man_meter.ReturnMeterParameterByEnum(
                            enum_Energy_Meter_Parameter_Type.MeterSerialNumber, false, port))
                            .MeterSerial;
                        MeterSerialReaded = true;
                    }

                    DstParamsReaded = false;
                    // Same gating as the serial read: without SeasonTimeSwitch in the capability
                    // list the rule check later is silently skipped.
                    if (PollParams.CheckMeterDstParams && IsMeterLibrarySupportParameter(enum_Energy_Meter_Parameter_Type.SeasonTimeSwitch, MeterCapabilities))
                    {
                        if (PollParams.ShowMessageCallBack != null)
                            PollParams.ShowMessageCallBack.Invoke("Чтение параметров перехода зима-лето...");
                        DstParams = (Energy_Meter_Parameter_SeasonTimeSwitch)man_meter.ReturnMeterParameterByEnum(enum_Energy_Meter_Parameter_Type.SeasonTimeSwitch, false, port);
                        DstParamsReaded = true;
                    }

                    if (PollParams.CheckProfilePeriod)
                    {
                        if (PollParams.ShowMessageCallBack != null)
                            PollParams.ShowMessageCallBack.Invoke("Чтение параметров профиля нагрузки...");
                        // Emptied before GetMeterConfiguration receives it, so entries from an
                        // earlier attempt or an earlier poll on this instance are not left in the
                        // list.
                        if (ProfilesConfig != null && ProfilesConfig.Count > 0)
                            ProfilesConfig.Clear();
                        man_meter.GetMeterConfiguration(ref ProfilesConfig, null, false, port);
                    }

                    //если все проверки успешно пройдены завершаем цикл
                    break;
                }
                catch (Quarerio.Public.SerialPorts.ESerial_PortException ex)
                {
                    // Port failures are logged and rethrown at once with no retry and no session
                    // close.
                    if (PollParams.ReturnMeterWorkLogBook)
                        WorkLogBook.AddGetParametersConfigurationEventRecord(ex);
                    throw;
                    //выкидываем исключение в процедуру верхнего уровня
                    //возможно надо будет вернуть сведения по произошедшему
                }
                catch (Quarerio.Public.Exceptions.TMy_Exception ex)
                {
                    //если исчерпано кол.-во попыток выполнения
                    if (CoutRetries > PollParams.NumReAskTries)
                    {
                        // Reached when CoutRetries exceeds NumReAskTries. With NumReAskTries = 2,
                        // attempts 1 and 2 fail and retry, and attempt 3 fails with CoutRetries =
                        // 3 > 2 and propagates. A stage therefore runs at most NumReAskTries + 1
                        // times.
                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.AddGetParametersConfigurationEventRecord(ex);
                        throw;
                    }

                    //пытаемся вернуться в начальное состояние
                    try
                    {
                        // Best-effort reset: any failure of CloseMeterSession is swallowed so the
                        // next attempt can still run, and that attempt repeats every read in the
                        // block from the start.
                        man_meter.CloseMeterSession();
                    }
                    catch (Exception) { }
                }
                catch (Exception ex)
                {
                    //если исчерпано кол.-во попыток выполнения
                    if (CoutRetries > PollParams.NumReAskTries)
                    {
                        // Exceptions outside the library's own hierarchy are wrapped as
                        // INTERNAL_METER_ERROR, keeping the original as the inner exception, and
                        // the wrapper is both logged and thrown.
                        Energy_Meter_ProtocolException WorkException = new Energy_Meter_ProtocolException(" Внутренняя ошибка библиотеки ",
                            (int)enum_Energy_Meter_WarningCode.INTERNAL_METER_ERROR, ex);
                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.AddGetParametersConfigurationEventRecord(WorkException);

                        throw WorkException;
                    }

                    //пытаемся вернуться в начальное состояние
                    try
                    {
                        man_meter.CloseMeterSession();
                    }
                    catch (Exception) { }
                }

                // Reached only after a caught, retryable failure; a successful attempt leaves the
                // loop through break and never increments the counter.
                if (PollParams.ShowMessageCallBack != null)
                    PollParams.ShowMessageCallBack.Invoke("Повторная попытка...");
                CoutRetries++;
            }

            //проверим серийный номер и конфигурацию после проверок
            if (PollParams.CheckProfilePeriod || PollParams.CheckMeterSerial || PollParams.CheckMeterDstParams)
            {
                // One success record covers the whole configuration read and is written before the
                // comparisons; a mismatch found below adds a separate error record after it.
                if (PollParams.ReturnMeterWorkLogBook)
                    WorkLogBook.AddGetParametersConfigurationEventRecord(null);

                // Runs only when the serial was actually read in the last attempt, so a library
                // without serial support passes this check unconditionally.
                if (PollParams.CheckMeterSerial && MeterSerialReaded)
                {
                    //подредактируем введеный и считанный серийники
                    MeterSerial = MeterSerial.Trim();
                    while (MeterSerial.Length > 0 && MeterSerial[0] == '0') MeterSerial = MeterSerial.Remove(0, 1);
                    // Both sides get the same normalisation: trim, then drop leading zeros. "
                    // 00012345 " and "12345" both become "12345", and "000" becomes "". The
                    // entered value is written back into PollParams in its normalised form.
                    PollParams.MeterSerial = PollParams.MeterSerial.Trim();
                    while (PollParams.MeterSerial.Length > 0 && PollParams.MeterSerial[0] == '0') PollParams.MeterSerial = PollParams.MeterSerial.Remove(0, 1);

                    // Plain string equality, so case and inner spaces must match exactly after
                    // normalisation.
                    if (MeterSerial != PollParams.MeterSerial)
                    {
                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.AddErrorConfigEventRecord(enum_StandartError.ConfigErrorSerial, 
                                "Неверный серийный номер! Введен [" + PollParams.MeterSerial + "], считан [" + MeterSerial + "]");

                        // The message carries both normalised values, entered first and read
                        // second, the same text as the log record.
                        throw new Energy_ModulePollProcedureException("Неверный серийный номер! Введен [" + PollParams.MeterSerial + "], считан [" + MeterSerial + "]",
                            (int)enum_Energy_ModulePollProcedureErrorCode.BadMeterSerial);
                    }
                }

                // Rejects one exact rule set: summer switch on Saturday of week 5 of month 3 at
                // 2:00:00, change access on, InteralSwitch 1, and winter switch on Saturday of
                // week 5 of month 10 at 2:00:00 or 3:00:00. Any field differing lets the poll
                // continue.
                if (PollParams.CheckMeterDstParams && DstParamsReaded) 
                {
                    if ((DstParams.DateSummerTimeSwitching.dstDayWeek == DayOfWeek.Saturday) &&
                        (DstParams.DateSummerTimeSwitching.dstHour == 2) &&
                        (DstParams.DateSummerTimeSwitching.dstMin == 0) &&
                        (DstParams.DateSummerTimeSwitching.dstMonth == 3) &&
                        (DstParams.DateSummerTimeSwitching.dstSec == 0) &&
                        (DstParams.DateSummerTimeSwitching.dstWeekMonth == 5) &&
                        (DstParams.DstChangeAcess) &&
                        (DstParams.InteralSwitch == 1) && 
                        (DstParams.DateWinterTimeSwitching.dstDayWeek == DayOfWeek.Saturday)) 
                    {
                        // The winter hour is the only field with two accepted values; both 2 and 3
                        // lead to the same rejection.
                        if (DstParams.DateWinterTimeSwitching.dstHour == 2 ||
                           DstParams.DateWinterTimeSwitching.dstHour == 3)
                        {
                            if ((DstParams.DateWinterTimeSwitching.dstMin == 0) &&
                                 (DstParams.DateWinterTimeSwitching.dstMonth == 10) &&
                                 (DstParams.DateWinterTimeSwitching.dstSec == 0) &&
                                 (DstParams.DateWinterTimeSwitching.dstWeekMonth == 5)) 
                            {
                                // Logged with the season-switch rule error code before the
                                // exception, so the log book shows why the poll stopped.
                                if (PollParams.ReturnMeterWorkLogBook)
                                    WorkLogBook.AddErrorConfigEventRecord(enum_StandartError.ConfigErrorDstChangeRule);

                                throw new Energy_ModulePollProcedureException("Неверные правила перехода зима-лето!",
                                    (int)enum_Energy_ModulePollProcedureErrorCode.BadDstRules);
                            }
                        }
                    }
                }

                if (PollParams.CheckProfilePeriod)
                {
                    // Only the first profile entry is examined. A null or empty list fails the
                    // same way as a period other than 30, so a meter that returns no profile
                    // configuration cannot be polled with CheckProfilePeriod on.
                    if (ProfilesConfig == null || ProfilesConfig.Count == 0 || 
                        ProfilesConfig[0].PeriodIntegration != 30) 
                    {
                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.AddErrorConfigEventRecord(enum_StandartError.ConfigErrorProfileConfig);

                        throw new Energy_ModulePollProcedureException("Период основного профиля не равен 30 мин (или не сконфигурирован корректно)!",
                            (int)enum_Energy_ModulePollProcedureErrorCode.BadProfileConfigForPoll);
                    }
                }
            }

            //проверки отклонения часов устройства, корректировка часов устройства
            Boolean ConnectSuccess = false;
            // ConnectSuccess, declared just above, turns true after the first successful clock
            // read of this call; the error handlers use it to choose between a displacement-read
            // record and a clock-set record.
            PollResult.TimeCorrectionFlag = false;
            PollResult.AnyErrorOnSetDeviceClockCorrection = false;

            // The stage runs when either analysis or plain reading is requested; with only
            // DoReadClockDifference the displacement is stored but never compared or acted on.
            if (PollParams.DoMeterDifferenceAnalyse || PollParams.DoReadClockDifference)
            {
                CoutRetries = 1;
                while (true)
                {
                    try
                    {
                        // MeterDateTime survives between PollMeter calls, so the first call
                        // creates it through ReturnMeterParameterByEnum and later calls and
                        // retries refresh the same object through ReReadParameter.
                        if (MeterDateTime != null)
                        {
                            //повторно перечитать дату и время с устройства
                            Energy_Meter_Parameter TmpParam = MeterDateTime;
                            // A local of the base parameter type is needed because a ref argument
                            // must match the declared parameter type exactly.
                            man_meter.ReReadParameter(ref TmpParam, false, port);
                        }
                        else
                        {
                            //считать дату и время с устройства
                            MeterDateTime = (Energy_Meter_Parameter_MeterDateTimeNow)man_meter.ReturnMeterParameterByEnum(enum_Energy_Meter_Parameter_Type.MeterDateTimeNow, false, port);
                        }

                        // The displacement is logged only on the first successful read; retries
                        // after a later failure in this block reread the clock without a second
                        // record.
                        if (!ConnectSuccess && PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.AddGetClockDisplacementEventRecord(null, MeterDateTime.DisplacementMeterClockFromSystemClock);
                        ConnectSuccess = true;

                        PollResult.ClockDispReaded = true;
                        // Stores the displacement as read, before any correction, so the caller
                        // sees the initial offset even when a correction follows.
                        PollResult.ClockInitDisp_sec = MeterDateTime.DisplacementMeterClockFromSystemClock;

                        //проверим доп параметры если введены
                        if (PollParams.DoMeterDifferenceAnalyse)
                        {
                            // A slow response skips the comparison bands entirely.
                            // ClockSetOffset_sec = -1 marks this case, TimeCorrectionFlag stays
                            // false, and the loop ends as success.
                            if (!PollParams.LowChannel && MeterDateTime.PacketDelay_msec > MaxGetTimePacketDelay_msec)
                            {
                                // -1 here is a marker, not a real offset, as no correction is
                                // attempted on this path.
                                PollResult.ClockSetOffset_sec = -1;
                                break;
                            }

                            // Three bands by absolute value, with the limits also taken absolute.
                            // With MaxClockDifference_sec = 300 and
                            // MaxAllowableClockDifference_sec = 5, a displacement of -400 refuses
                            // work, 20 triggers correction if enabled, and 3 does nothing.
                            if (Math.Abs(MeterDateTime.DisplacementMeterClockFromSystemClock) > Math.Abs(PollParams.MaxClockDifference_sec))
                            {
                                // When FskDstMeter is true the huge-displacement case falls
                                // through: the else branch is not evaluated, so no correction
                                // happens and the loop ends at the final break as success.
                                if (!FskDstMeter)
                                {
                                    if (PollParams.ReturnMeterWorkLogBook)
                                        WorkLogBook.AddExceedMaxDisplacementEventRecord((int)MeterDateTime.DisplacementMeterClockFromSystemClock);

                                    throw new Energy_ModulePollProcedureException("Слишком большое отклонение часов счетчика от системного времени. Отказ в работе. " +
                                        MeterDateTime.DisplacementMeterClockFromSystemClock.ToString() + " с Максимально " + PollParams.MaxClockDifference_sec.ToString() + " с",
                                        (int)enum_Energy_ModulePollProcedureErrorCode.HugeClockDifference);
                                }
                            }
                            else if (Math.Abs(MeterDateTime.DisplacementMeterClockFromSystemClock) > Math.Abs(PollParams.MaxAllowableClockDifference_sec))
                            {
                                // The relative shift through CorrectMeterTime is preferred; an
                                // absolute set through SetMeterDateTime is used only when the
                                // first is not supported. With neither capability the loop simply
                                // ends with TimeCorrectionFlag still false.
                                if (PollParams.DoMeterClockCorrection)
                                {
                                    if (MeterCapabilities.CorrectMeterTimeAcess)
                                    {
                                        if (PollParams.ShowMessageCallBack != null)
                                            PollParams.ShowMessageCallBack.Invoke("Коррекция часов...");

                                        //счетчик может отставать - тогда прибавляем
                                        //а может ускорить - тогда вычитаем

                                        int CorrValue = (int)MeterDateTime.DisplacementMeterClockFromSystemClock;
                                        // For EPQS meters an odd correction is moved one second
                                        // away from zero to make it even: 7 becomes 8 and -7
                                        // becomes -8. Even values and 0 are unchanged, and other
                                        // meter types get the value as read.
                                        if ((man_meter.MeterType == enum_Energy_Meter_Type.EPQS) && (CorrValue % 2 != 0))
                                            CorrValue += (CorrValue > 0) ? 1 : -1;

                                        // A false return is turned into TimeCorrectionFail. That
                                        // exception is caught by the
                                        // Energy_ModulePollProcedureException handler below, which
                                        // marks the error and rethrows without retry.
                                        if (!man_meter.CorrectMeterTime(CorrValue, false, port))
                                        {
                                            if (PollParams.ReturnMeterWorkLogBook)
                                            {
                                                // The log sequence is always exceed record, then
                                                // clock-set record with before and after meter times
                                                // (meter time plus CorrValue), then a fail or
                                                // success marker.
                                                WorkLogBook.AddExceedMaxDisplacementEventRecord(MeterDateTime.Read_DateTime, CorrValue);
                                                WorkLogBook.AddClockSetEventRecord(MeterDateTime.Read_DateTime, null, MeterDateTime.MeterDateTime, MeterDateTime.MeterDateTime.AddSeconds(CorrValue));
                                                WorkLogBook.ClockSetFailEventRecord();
                                            }
                                            throw new Energy_ModulePollProcedureException("Коррекция времени не удалась",
                                                (int)enum_Energy_ModulePollProcedureErrorCode.TimeCorrectionFail);
                                        }

                                        if (PollParams.ReturnMeterWorkLogBook)
                                        {
                                            WorkLogBook.AddExceedMaxDisplacementEventRecord(MeterDateTime.Read_DateTime, CorrValue);
                                            WorkLogBook.AddClockSetEventRecord(MeterDateTime.Read_DateTime, null, MeterDateTime.MeterDateTime,
                                                MeterDateTime.MeterDateTime.AddSeconds(CorrValue));
                                            WorkLogBook.AddClockSetSuccessEventRecord();
                                        }

                                        //метка установки времени на приборе системного времени (не московского)
                                        PollResult.TimerLastSetTimeAction.Stop();
                                        // Stop, Reset, Start restarts the timer from zero, so it
                                        // measures time since this correction rather than adding
                                        // to earlier runs.
                                        PollResult.TimerLastSetTimeAction.Reset();
                                        PollResult.TimerLastSetTimeAction.Start();
                                        PollResult.TimeCorrectionFlag = true;
                                        // The applied shift is recorded after any EPQS rounding,
                                        // so a read displacement of 7 is stored as 8.
                                        PollResult.ClockSetOffset_sec = CorrValue;

                                        // A wall-clock stamp alongside the timer, so callers can
                                        // compare it with other DateTime values.
                                        PollResult.DtLastSetTimeAction = DateTime.Now;

                                        break;
                                    }
                                    else if (MeterCapabilities.SetMeterDateTimeAcess)
                                    {
                                        if (PollParams.ShowMessageCallBack != null)
                                            PollParams.ShowMessageCallBack.Invoke("Установка часов...");

                                        // Starts at 0 and is passed by ref; the value left after
                                        // the call is used for the log's after-time and for
                                        // ClockSetOffset_sec.
                                        int SetValueSec = 0;

                                        // Failure handling mirrors the relative-shift branch: log
                                        // records first, then TimeCorrectionFail, which is never
                                        // retried.
                                        if (!man_meter.SetMeterDateTime(ref SetValueSec, false, port))
                                        {
                                            if (PollParams.ReturnMeterWorkLogBook)
                                            {
                                                WorkLogBook.AddExceedMaxDisplacementEventRecord(MeterDateTime.Read_DateTime, (int)MeterDateTime.DisplacementMeterClockFromSystemClock);
                                                // On failure no applied offset exists, so the
                                                // expected after-time is built from the read
                                                // displacement instead of SetValueSec.
                                                WorkLogBook.AddClockSetEventRecord(null, MeterDateTime.MeterDateTime, MeterDateTime.MeterDateTime.AddSeconds((int)MeterDateTime.DisplacementMeterClockFromSystemClock));
                                                WorkLogBook.ClockSetFailEventRecord();
                                            }
                                            throw new Energy_ModulePollProcedureException("Коррекция времени не удалась",
                                                (int)enum_Energy_ModulePollProcedureErrorCode.TimeCorrectionFail);
                                        }

                                        if (PollParams.ReturnMeterWorkLogBook)
                                        {
                                            WorkLogBook.AddExceedMaxDisplacementEventRecord(MeterDateTime.Read_DateTime, (int)MeterDateTime.DisplacementMeterClockFromSystemClock);
                                            WorkLogBook.AddClockSetEventRecord(MeterDateTime.Read_DateTime, null, MeterDateTime.MeterDateTime,
                                                MeterDateTime.MeterDateTime.AddSeconds(SetValueSec));
                                            WorkLogBook.AddClockSetSuccessEventRecord();
                                        }

                                        //метка установки времени на приборе
                                        PollResult.TimerLastSetTimeAction.Stop();
                                        PollResult.TimerLastSetTimeAction.Reset();
                                        PollResult.TimerLastSetTimeAction.Start();
                                        PollResult.TimeCorrectionFlag = true;

                                        PollResult.DtLastSetTimeAction = DateTime.Now;

                                        PollResult.ClockSetOffset_sec = SetValueSec;

                                        // Ends the loop after a successful absolute set; the outer
                                        // break below covers the paths where no correction was
                                        // needed or possible.
                                        break;
                                    }
                                }
                            }
                        }
                        // Success exit for the no-correction paths: within tolerance, FskDstMeter
                        // suppression, correction disabled, or no correction capability.
                        break;
                    }
                    catch (Energy_ModulePollProcedureException)
                    {
                        //просто выкидываем подобные ошибки, для них нет перевыполнения
                        PollResult.AnyErrorOnSetDeviceClockCorrection = true;
                        // Procedure-level failures such as refusal or failed correction are never
                        // retried. They set the error flag and restart the error timer before
                        // propagating.
                        PollResult.TimerLastErrorSetTimeAction.Reset();
                        PollResult.TimerLastErrorSetTimeAction.Start();
                        throw;
                    }
                    catch (Quarerio.Public.SerialPorts.ESerial_PortException ex)
                    {
                        // No retry for port failures. Before any successful read the record is a
                        // displacement-read failure with 0; after one, it is exceed and clock-set
                        // records carrying the port exception. AnyErrorOnSetDeviceClockCorrection
                        // is not set on this path.
                        if (PollParams.ReturnMeterWorkLogBook)
                        {
                            if (!ConnectSuccess)
                                WorkLogBook.AddGetClockDisplacementEventRecord(ex, 0);
                            else if (PollParams.ReturnMeterWorkLogBook)
                            {
                                WorkLogBook.AddExceedMaxDisplacementEventRecord(MeterDateTime.Read_DateTime, (int)MeterDateTime.DisplacementMeterClockFromSystemClock);
                                WorkLogBook.AddClockSetEventRecord(ex, MeterDateTime.MeterDateTime, MeterDateTime.MeterDateTime.AddSeconds((int)MeterDateTime.DisplacementMeterClockFromSystemClock));
                            }
                        }

                        //выкидываем в процедуру верхнего уровня
                        throw;
                    }
                    catch (Quarerio.Public.Exceptions.TMy_Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // Exhausted retries log the same two record shapes as the port
                            // handler, chosen by ConnectSuccess, and additionally mark the
                            // clock-correction error on the result.
                            if (PollParams.ReturnMeterWorkLogBook)
                            {
                                if (!ConnectSuccess)
                                    WorkLogBook.AddGetClockDisplacementEventRecord(ex, 0);
                                else if (PollParams.ReturnMeterWorkLogBook)
                                {
                                    WorkLogBook.AddExceedMaxDisplacementEventRecord(MeterDateTime.Read_DateTime, (int)MeterDateTime.DisplacementMeterClockFromSystemClock);
                                    WorkLogBook.AddClockSetEventRecord(MeterDateTime.Read_DateTime, ex, MeterDateTime.MeterDateTime, MeterDateTime.MeterDateTime.AddSeconds((int)MeterDateTime.DisplacementMeterClockFromSystemClock));
                                }
                            }

                            PollResult.AnyErrorOnSetDeviceClockCorrection = true;
                            PollResult.TimerLastErrorSetTimeAction.Reset();
                            PollResult.TimerLastErrorSetTimeAction.Start();
                            throw;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            // Best-effort session reset before the next attempt. Because
                            // MeterDateTime is now set, that attempt uses ReReadParameter.
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }
                    catch (Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // Foreign exceptions are wrapped as INTERNAL_METER_ERROR, and the
                            // wrapper is what the log records and the caller receives.
                            Energy_Meter_ProtocolException WorkException = new Energy_Meter_ProtocolException(" Внутренняя ошибка библиотеки ",
                                (int)enum_Energy_Meter_WarningCode.INTERNAL_METER_ERROR, ex);

                            if (PollParams.ReturnMeterWorkLogBook)
                            {
                                if (!ConnectSuccess)
                                    WorkLogBook.AddGetClockDisplacementEventRecord(WorkException, 0);
                                else {
                                    if (PollParams.ReturnMeterWorkLogBook)
                                        WorkLogBook.AddExceedMaxDisplacementEventRecord(MeterDateTime.Read_DateTime, (int)MeterDateTime.DisplacementMeterClockFromSystemClock);
                                    WorkLogBook.AddClockSetEventRecord(MeterDateTime.Read_DateTime, WorkException, 
                                        MeterDateTime.MeterDateTime, MeterDateTime.MeterDateTime.AddSeconds((int)MeterDateTime.DisplacementMeterClockFromSystemClock));
                                }
                            }

                            PollResult.AnyErrorOnSetDeviceClockCorrection = true;
                            PollResult.TimerLastErrorSetTimeAction.Reset();
                            PollResult.TimerLastErrorSetTimeAction.Start();
                            throw WorkException;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }

                    // Shared retry tail for the clock stage; only the library and general handlers
                    // fall through to here, every other path has thrown or broken out.
                    if (PollParams.ShowMessageCallBack != null)
                        PollParams.ShowMessageCallBack.Invoke("Повторная попытка...");
                    CoutRetries++;
                }
            }

            //чтение значений текущих барабанов (необходимо будет перезаписать когда появятся параметры в MeterCAp)
            if (PollParams.ReadCurrentDrums)
            {
                // Current-readings stage. The read flag is cleared first so a failure leaves it
                // false for the caller.
                CoutRetries = 1;
                PollResult.CurrentDrumsReadFlag = false;
                while (true)
                {
                    try
                    {
                        // Without CurrentTotalEnergyReadSupported nothing is read and the
                        // container is left untouched, yet the stage still counts as finished.
                        if (MeterCapabilities.CurrentTotalEnergyReadSupported)
                        {
                            if (PollParams.ShowMessageCallBack != null)
                                PollParams.ShowMessageCallBack.Invoke("Чтение текущих барабанов...");

                            // Cleared before every attempt so the ref call starts from null and a
                            // failed attempt does not leave the previous poll's container in
                            // place.
                            PollResult.CurrentDrumsContainer = null;
                            man_meter.ReadCurrentEnergy_Meter_Drums(ref PollResult.CurrentDrumsContainer, false, port);
                            // The returned container is labelled DayDrum regardless of how the
                            // library built it.
                            if (PollResult.CurrentDrumsContainer != null)
                                PollResult.CurrentDrumsContainer.DrumType = enum_Energy_Meter_Drum_Type.DayDrum;
                        }

                        // True means the stage completed without an error, not that data was read;
                        // it is also set when the capability is missing.
                        PollResult.CurrentDrumsReadFlag = true;
                        break;
                    }
                    catch (Quarerio.Public.SerialPorts.ESerial_PortException)
                    {
                        // Rethrown with no log record and no retry, unlike the other stages, which
                        // log port failures.
                        throw;
                        //выкидываем исключение в процедуру верхнего уровня
                        //возможно надо будет вернуть сведения по произошедшему
                    }
                    catch (Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            if (PollParams.ReturnMeterWorkLogBook)
                            {
                                // This stage has one general handler. A TMy_Exception is logged as
                                // is, other exceptions are wrapped only for the log record, and
                                // the bare throw below rethrows the original exception, not the
                                // wrapper.
                                Quarerio.Public.Exceptions.TMy_Exception WorkException = ex as Quarerio.Public.Exceptions.TMy_Exception ??
                                    new Energy_Meter_ProtocolException(" Внутренняя ошибка библиотеки ", (int)enum_Energy_Meter_WarningCode.INTERNAL_METER_ERROR, ex);
                                WorkLogBook.GetCurrentDrumsEventRecord(WorkException, DateTime.Now);
                            }

                            throw;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            // Best-effort reset before retrying the current-readings request.
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }

                    if (PollParams.ShowMessageCallBack != null)
                        PollParams.ShowMessageCallBack.Invoke("Повторная попытка...");
                    CoutRetries++;
                }
            }

            //чтение массива профилей
            if (PollParams.ReadProfiles)
            {
                // Load-profile stage over the StartDateTime to EndDateTime range of
                // ProfilesParams; it is skipped without effect when the library lacks
                // ReadProfileLoadSupported.
                CoutRetries = 1;
                while (true)
                {
                    try
                    {
                        if (MeterCapabilities.ReadProfileLoadSupported)
                        {
                            // The range is shown with day precision only; the full DateTime values
                            // are what is passed to the meter.
                            if (PollParams.ShowMessageCallBack != null)
                                PollParams.ShowMessageCallBack.Invoke("Чтение профиля нагрузки с " + PollParams.ProfilesParams.StartDateTime.ToString("dd-MM-yyyy") + " по " +
                                    PollParams.ProfilesParams.EndDateTime.ToString("dd-MM-yyyy") + "...");

                            // Cleared before each attempt, and again in every handler below, so
                            // after any failure the caller never sees a container from a failed
                            // attempt.
                            PollResult.ProfilesContainer = null;
                            man_meter.Return_Profiles_Load_Container(ref PollResult.ProfilesContainer, PollParams.ProfilesParams.StartDateTime,
                                PollParams.ProfilesParams.EndDateTime, false, port);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetProfilesLoadEventRecord(null, PollParams.ProfilesParams.StartDateTime, PollParams.ProfilesParams.EndDateTime);

                            // Updated only after a successful read, so a stage skipped for lack of
                            // capability keeps the previous timestamp.
                            PollResult.DtLastReadProfiles = DateTime.Now;
                        }
                        break;
                    }
                    catch (Quarerio.Public.SerialPorts.ESerial_PortException ex)
                    {
                        // Port failures drop the container, log the range requested, and propagate
                        // without retry.
                        PollResult.ProfilesContainer = null;

                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.GetProfilesLoadEventRecord(ex, PollParams.ProfilesParams.StartDateTime, PollParams.ProfilesParams.EndDateTime);

                        throw;
                        //выкидываем исключение в процедуру верхнего уровня
                    }
                    catch (Quarerio.Public.Exceptions.TMy_Exception ex)
                    {
                        PollResult.ProfilesContainer = null;

                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // Exhausted retries log the library exception with the requested range
                            // and rethrow it unchanged.
                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetProfilesLoadEventRecord(ex, PollParams.ProfilesParams.StartDateTime, PollParams.ProfilesParams.EndDateTime);

                            throw;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }
                    catch (Exception ex)
                    {
                        PollResult.ProfilesContainer = null;

                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // Foreign exceptions become INTERNAL_METER_ERROR; the wrapper is both
                            // logged and thrown.
                            Energy_Meter_ProtocolException WorkException = new Energy_Meter_ProtocolException(" Внутренняя ошибка библиотеки ",
                                (int)enum_Energy_Meter_WarningCode.INTERNAL_METER_ERROR, ex);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetProfilesLoadEventRecord(WorkException, PollParams.ProfilesParams.StartDateTime, PollParams.ProfilesParams.EndDateTime);

                            throw WorkException;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }

                    if (PollParams.ShowMessageCallBack != null)
                        PollParams.ShowMessageCallBack.Invoke("Повторная попытка...");
                    CoutRetries++;
                }
            }

            //чтение журнала событий прибора
            if (PollParams.ReadLogBook)
            {
                // Event-journal stage over the LogBookParams range; same retry rules as the
                // profile stage. The container is nulled before each attempt but not inside the
                // handlers.
                CoutRetries = 1;
                while (true)
                {
                    try
                    {
                        if (MeterCapabilities.ReadEventLogSupported)
                        {
                            if (PollParams.ShowMessageCallBack != null)
                                PollParams.ShowMessageCallBack.Invoke("Чтение журнала событий с " + PollParams.LogBookParams.StartDateTime.ToString("dd-MM-yyyy") + " по " +
                                    PollParams.LogBookParams.EndDateTime.ToString("dd-MM-yyyy") + "...");

                            PollResult.LogBookContainer = null;
                            man_meter.Return_Energy_Meter_Profiles_events(ref PollResult.LogBookContainer, PollParams.LogBookParams.StartDateTime,
                                PollParams.LogBookParams.EndDateTime, false, port);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetLogBookEventRecord(null, PollParams.LogBookParams.StartDateTime, PollParams.LogBookParams.EndDateTime);

                            // Set only after a successful read, like the profile timestamp.
                            PollResult.DtLastReadLogBook = DateTime.Now;
                        }

                        break;
                    }
                    catch (Quarerio.Public.SerialPorts.ESerial_PortException ex)
                    {
                        // No retry for port failures; the log record carries the exception and the
                        // requested range.
                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.GetLogBookEventRecord(ex, PollParams.LogBookParams.StartDateTime, PollParams.LogBookParams.EndDateTime);

                        throw;
                        //выкидываем исключение в процедуру верхнего уровня
                    }
                    catch (Quarerio.Public.Exceptions.TMy_Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetLogBookEventRecord(ex, PollParams.LogBookParams.StartDateTime, PollParams.LogBookParams.EndDateTime);

                            throw;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            // Best-effort reset before retrying the journal request.
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }
                    catch (Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // Foreign exceptions become INTERNAL_METER_ERROR; the wrapper is
                            // logged and thrown.
                            Energy_Meter_ProtocolException WorkException = new Energy_Meter_ProtocolException(" Внутренняя ошибка библиотеки ",
                                (int)enum_Energy_Meter_WarningCode.INTERNAL_METER_ERROR, ex);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetLogBookEventRecord(WorkException, PollParams.LogBookParams.StartDateTime, PollParams.LogBookParams.EndDateTime);

                            throw WorkException;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }

                    if (PollParams.ShowMessageCallBack != null)
                        PollParams.ShowMessageCallBack.Invoke("Повторная попытка...");
                    CoutRetries++;
                }
            }

            //чтение барабанов
            if (PollParams.ReadDrums)
            {
                // Monthly totals are read first, then daily totals in a second, independent loop.
                // Both use the DrumsParams range and both write DtLastReadDrums, so after both
                // succeed it holds the daily read time.
                CoutRetries = 1;
                while (true)
                {
                    try
                    {
                        if (MeterCapabilities.TotalEnergyMonthReadSupported)
                        {
                            if (PollParams.ShowMessageCallBack != null)
                                PollParams.ShowMessageCallBack.Invoke("Чтение месячных барабанов с " + PollParams.DrumsParams.StartDateTime.ToString("dd-MM-yyyy") + " по " + 
                                    PollParams.DrumsParams.EndDateTime.ToString("dd-MM-yyyy") + "...");

                            // Nulled before each attempt so the ref call starts from an empty
                            // result.
                            PollResult.DrumsContainer = null;
                            man_meter.Return_Energy_Meter_Drums_Container(ref PollResult.DrumsContainer, enum_Energy_Meter_Drum_Type.MonthDrum, PollParams.DrumsParams.StartDateTime,
                                PollParams.DrumsParams.EndDateTime, false, port);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetMonthDrumsEventRecord(null, PollParams.DrumsParams.StartDateTime, PollParams.DrumsParams.EndDateTime);

                            PollResult.DtLastReadDrums = DateTime.Now;
                        }
                        break;
                    }
                    catch (Quarerio.Public.SerialPorts.ESerial_PortException ex)
                    {
                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.GetMonthDrumsEventRecord(ex, PollParams.DrumsParams.StartDateTime, PollParams.DrumsParams.EndDateTime);

                        // Port failures end the poll here, so the daily loop below never runs.
                        throw;
                        //выкидываем исключение в процедуру верхнего уровня
                    }
                    catch (Quarerio.Public.Exceptions.TMy_Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetMonthDrumsEventRecord(ex, PollParams.DrumsParams.StartDateTime, PollParams.DrumsParams.EndDateTime);

                            // The monthly loop ends the poll on exhaustion, unlike the daily loop,
                            // which only stops.
                            throw;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }
                    catch (Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // Foreign exceptions become INTERNAL_METER_ERROR; the wrapper is
                            // logged and thrown.
                            Energy_Meter_ProtocolException WorkException = new Energy_Meter_ProtocolException(" Внутренняя ошибка библиотеки ",
                                (int)enum_Energy_Meter_WarningCode.INTERNAL_METER_ERROR, ex);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetMonthDrumsEventRecord(WorkException, PollParams.DrumsParams.StartDateTime, PollParams.DrumsParams.EndDateTime);

                            throw WorkException;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }

                    if (PollParams.ShowMessageCallBack != null)
                        PollParams.ShowMessageCallBack.Invoke("Повторная попытка...");
                    CoutRetries++;
                }

                // Daily-totals loop with its own counter. Only port exceptions leave PollMeter
                // from here; library and foreign failures end the loop after retries so the poll
                // continues to session close.
                CoutRetries = 1;
                while (true)
                {
                    try
                    {
                        if (MeterCapabilities.TotalEnergyDayReadSupported)
                        {
                            if (PollParams.ShowMessageCallBack != null)
                                PollParams.ShowMessageCallBack.Invoke("Чтение суточных барабанов с " + PollParams.DrumsParams.StartDateTime.ToString("dd-MM-yyyy") + " по " + 
                                    PollParams.DrumsParams.EndDateTime.ToString("dd-MM-yyyy") + "...");

                            // Nulled before the ref call; if every attempt fails, the container
                            // holds whatever the last attempt left.
                            PollResult.DayDrumsContainer = null;
                            man_meter.Return_Energy_Meter_Drums_Container(ref PollResult.DayDrumsContainer, enum_Energy_Meter_Drum_Type.DayDrum, PollParams.DrumsParams.StartDateTime,
                                PollParams.DrumsParams.EndDateTime, false, port);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetDayDrumsEventRecord(null, PollParams.DrumsParams.StartDateTime, PollParams.DrumsParams.EndDateTime);

                            PollResult.DtLastReadDrums = DateTime.Now;
                        }
                        break;
                    }
                    catch (Quarerio.Public.SerialPorts.ESerial_PortException ex)
                    {
                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.GetDayDrumsEventRecord(ex, PollParams.DrumsParams.StartDateTime, PollParams.DrumsParams.EndDateTime);

                        throw;
                        //выкидываем исключение в процедуру верхнего уровня
                    }
                    catch (Quarerio.Public.Exceptions.TMy_Exception ex)
                    {
                        // This error code ends the loop at once with no log record and no retry,
                        // and the poll carries on as if the stage succeeded.
                        if (ex.ErrorCode == (int)enum_Energy_Meter_WarningCode.METER_TURNED_OFF)
                        {
                            //нет суточныйх барабанов так как не прошел ни одни сутки
                            break;
                        }
                        //если исчерпано кол.-во попыток выполнения
                        else if (CoutRetries > PollParams.NumReAskTries)
                        {
                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetDayDrumsEventRecord(ex, PollParams.DrumsParams.StartDateTime, PollParams.DrumsParams.EndDateTime);

                            // Exhausted retries are logged but not thrown, so a failing daily read
                            // does not fail the poll.
                            break;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }
                    catch (Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // The wrapper is built only for the log record; the loop then ends
                            // without throwing it.
                            Energy_Meter_ProtocolException WorkException = new Energy_Meter_ProtocolException(" Внутренняя ошибка библиотеки ",
                                (int)enum_Energy_Meter_WarningCode.INTERNAL_METER_ERROR, ex);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.GetDayDrumsEventRecord(WorkException, PollParams.DrumsParams.StartDateTime, PollParams.DrumsParams.EndDateTime);

                            break;
                        }

                        //пытаемся вернуться в начальное состояние
                        try
                        {
                            // Best-effort reset before retrying the daily request.
                            man_meter.CloseMeterSession();
                        }
                        catch (Exception) { }
                    }

                    if (PollParams.ShowMessageCallBack != null)
                        PollParams.ShowMessageCallBack.Invoke("Повторная попытка...");
                    CoutRetries++;
                }
            }

            //закрываем сессию
            if (PollParams.CloseMeterSessionAfterCommunication)
            {
                // Session-close stage. Retries here simply call CloseMeterSession again, with no
                // extra reset and no retry message.
                CoutRetries = 1;
                while (true)
                {
                    try
                    {
                        if (PollParams.ShowMessageCallBack != null)
                            PollParams.ShowMessageCallBack.Invoke("Закрытие сессии...");

                        // Success is logged only after the close returns, so a failed close leaves
                        // no success record.
                        man_meter.CloseMeterSession();

                        if (PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.CloseMeterSessionEventRecord();
                        break;
                    }
                    catch (Quarerio.Public.SerialPorts.ESerial_PortException ex)
                    {
                        // Port failures during close are logged and rethrown at once.
                        if (PollParams.ReturnMeterWorkLogBook &&
                           PollParams.ReturnMeterWorkLogBook)
                            WorkLogBook.CloseMeterSessionEventRecord(ex);
                        throw;
                        //выкидываем исключение в процедуру верхнего уровня
                    }
                    catch (Quarerio.Public.Exceptions.TMy_Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // Library failures are retried silently; after exhaustion the last
                            // exception is logged and rethrown unchanged.
                            if (PollParams.ReturnMeterWorkLogBook && PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.CloseMeterSessionEventRecord(ex);
                            throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        //если исчерпано кол.-во попыток выполнения
                        if (CoutRetries > PollParams.NumReAskTries)
                        {
                            // Foreign exceptions are wrapped only after exhaustion; earlier ones
                            // are swallowed and the close is tried again.
                            Energy_Meter_ProtocolException WorkException = new Energy_Meter_ProtocolException(" Внутренняя ошибка библиотеки ",
                                (int)enum_Energy_Meter_WarningCode.INTERNAL_METER_ERROR, ex);

                            if (PollParams.ReturnMeterWorkLogBook)
                                WorkLogBook.CloseMeterSessionEventRecord(WorkException);
                            throw WorkException;
                        }
                    }

                    // Every handler that does not throw falls through to this increment, so each
                    // failed close consumes one retry.
                    CoutRetries++;
                }
            }
        }

        /// <summary>
        /// Linear search of the capability array; returns false when the parameter is absent. It
        /// does not null-check the array, and PollMeter relies on its earlier BadMeterLibrary check
        /// for that.
        /// </summary>
        private Boolean IsMeterLibrarySupportParameter(enum_Energy_Meter_Parameter_Type ParType, Energy_Meter_Capabilities MeterCap)
        {
            for (int i = 0; i < MeterCap.MeterParameterCap.Length; i++)
                if (MeterCap.MeterParameterCap[i] == ParType)
                    return true;
            return false;
        }
    }
}
