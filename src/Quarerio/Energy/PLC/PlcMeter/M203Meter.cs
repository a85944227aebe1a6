/*
 * Translates between typed meter requests and the byte frames of one meter family, both for
 * reading values and for setting them. Read requests come from a static table of prebuilt frames
 * keyed by parameter type. CreateOutData hands these frames out, FromOutData maps a sent frame
 * back to its tariff, phase and parameter, and ReadAnswerData checks that the answer echoes the
 * request code before decoding its BCD fields into answer objects. Setting commands follow the
 * same path, but some are split into two frames: the second frame comes back through cmdpart2 or
 * is flagged by lookpart2, and what part one built is passed back in so part two can complete it.
 * Event-log, half-hour profile and daily register reads have their own builders and parsers, and
 * private static helpers expand event-log answers into log records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.PlcMeter.Commands;
using Quarerio.Energy.PLC.Common;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.Common;

namespace Quarerio.Energy.PLC.PlcMeter
{
    /// <summary>
    /// М203/1D/2D PLCIIMeter
    /// </summary>
    public class M203Meter : IPlcMeter
    {
        
        /// <summary>
        /// Runs once, before the type is first used. Static field initializers run before this
        /// body, so Cache and CacheReadEventLog already exist here even though they are declared at
        /// the end of the class. Each Cache entry is the complete request frame for one parameter
        /// type, keyed by that type's integer value.
        /// </summary>
        static M203Meter()
        {            
            M203Meter me = new M203Meter();
            
            // The first byte of each frame is also the code the meter echoes back. ReadAnswerData
            // rejects an answer whose first byte differs, so a code changed here must also change
            // in the matching branch there, for example 39 for Current and 99 for CurrUIP.
            Cache.Add((int)EPLCIIParamType.Current,   new byte[] { 39 });
            Cache.Add((int)EPLCIIParamType.CurrUIP, new byte[] { 99 });
            Cache.Add((int)EPLCIIParamType.CurrMeterDt, new byte[] { 33 });
            Cache.Add((int)EPLCIIParamType.PowerLimit, new byte[] { 34 });
            Cache.Add((int)EPLCIIParamType.EnergyMonthLimit, new byte[] { 35 });
            Cache.Add((int)EPLCIIParamType.EnergyMonthTariffsLimitsRest, new byte[] { 110 });
            Cache.Add((int)EPLCIIParamType.Frequency, new byte[] { 129 });            
            Cache.Add((int)EPLCIIParamType.ReadReleMode, new byte[] { 109 });
            // Month is the only two-byte read frame. FromOutData accepts it back only when it is
            // exactly two bytes with 0x0f in the second byte, so the two places must change
            // together.
            Cache.Add((int)EPLCIIParamType.Month, new byte[] { 50, 0x0f });
            Cache.Add((int)EPLCIIParamType.Day, new byte[] { 132 });
            // The generic event-book entry reuses the index-0 event-log frame, and
            // DynamicCmdLowCycle holds the same bytes as CurrMeterDt. In both cases ReadAnswerData
            // works out the real content from the frame that was actually sent.
            Cache.Add((int)EPLCIIParamType.DynamicCmdEventBook, InternalCreateEventBookCmdOutData(0));
            Cache.Add((int)EPLCIIParamType.DynamicCmdLowCycle, new byte[] { 33 });

            // Four zero bytes stand for setting the meter clock from the concentrator. FromOutData
            // recognises this frame only by its length of 4 and an Int32 value of zero.
            Cache.Add((int)EPLCIIParamType.SetMeterDtByConcentratorClock, new byte[4]);

            // Fills the event-log table by asking for index 0, 1, 2 and so on until the builder
            // returns null. With the builder as written, this stores six frames under keys 0 to 5,
            // and CreateEventBookCmdOutData serves them by the same index.
            int cacheIndex = 0;
            byte[] cmddata;
            while (true)
            {
                cmddata = InternalCreateEventBookCmdOutData(cacheIndex);
                if (cmddata == null)
                    break;

                CacheReadEventLog.Add(cacheIndex, cmddata);
                cacheIndex++;
            }

        }

        #region поддерживаемые команды
        /// <summary>
        /// Проверить поддерживаются ли данный параметр и фаза в текущем счетчике
        /// </summary>
        /// <param name="ptype"></param>
        /// <returns></returns>
        public bool CheckSupportedParameter(EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype)
        {
            // Each supported parameter is tied to one tariff selector: All for the tariff-split
            // values (Current, EnergyMonthTariffsLimitsRest, Day, Month) and NoTariff for single
            // values. Phase is ignored except in the last three checks, which demand NoPhase. Any
            // other combination returns false, including a supported parameter paired with the
            // other tariff selector.
            if (tarif == EPLCIITarif.All && ptype == EPLCIIParamType.Current)
                return true;

            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.CurrUIP)
                return true;

            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.CurrMeterDt)
                return true;

            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.PowerLimit)
                return true;

            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.EnergyMonthLimit)
                return true;

            if (tarif == EPLCIITarif.All && ptype == EPLCIIParamType.EnergyMonthTariffsLimitsRest)
                return true;

            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.Frequency)
                return true;

            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.ReadReleMode)
                return true;

            if (tarif == EPLCIITarif.All && ptype == EPLCIIParamType.Day)
                return true;

            if (tarif == EPLCIITarif.All && ptype == EPLCIIParamType.Month)
                return true;

            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.ReadHolyDays)
                return true;

            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.DynamicCmdEventBook)
                return true;

            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.DynamicCmdLowCycle)
                return true;

            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.SetMeterDtByConcentratorClock)
                return true;

            return false;
        }
        /// <summary>
        /// Создать исходящие данные команды чтения параметра
        /// </summary>
        /// <param name="tarif"></param>
        /// <param name="phase"></param>
        /// <param name="ptype"></param>
        /// <param name="cmdpart2"></param>
        /// <returns></returns>
        public byte[] CreateOutData(EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype, out byte[] cmdpart2)
        {
            // Tariff and phase are not used, because the frame depends only on the parameter type.
            // Read requests never need a second frame, so cmdpart2 is always null here. The shared
            // Cache array itself is returned, so every caller gets the same instance. An unknown
            // parameter type gives null.
            cmdpart2 = null;

            if (!Cache.ContainsKey((int)ptype))
                return null;

            return Cache[(int)ptype];
        }
        /// <summary>
        /// Узнать команду для данных, в случае успеха вернет true
        /// </summary>
        /// <param name="inBytes"></param>
        /// <returns></returns>
        public bool FromOutData(byte[] outdata, int outlength, out EPLCIITarif tarif, out EPLCIIPhase phase, out EPLCIIParamType ptype)
        {
            // The out values start at All, Agg and Current, and each branch overwrites only what
            // differs. So Current, Day and Month come back with tariff All and phase Agg, and
            // EnergyMonthTariffsLimitsRest keeps tariff All. These defaults are also what the
            // caller sees when false is returned.
            tarif = EPLCIITarif.All;
            phase = EPLCIIPhase.Agg;
            ptype = EPLCIIParamType.Current;

            if (outlength < 1)
                return false;

            enum_Energy_Meter_Event_Code evtCode;


            // The first byte selects the parameter. For most codes the length is not checked, so
            // any trailing bytes are ignored.
            EM203ParameterType meterParamType = (EM203ParameterType)outdata[0];
            switch (meterParamType)
            {
                // Value 0 is the four-byte clock frame from the static table. It is accepted only
                // as exactly four bytes whose Int32 value is zero; otherwise false is returned.
                case 0:
                    if (outlength != 4 || BitConverter.ToInt32(outdata, 0) != 0)
                        return false;
                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.SetMeterDtByConcentratorClock;
                    break;

                case EM203ParameterType.AllTariffsCurrent:
                    ptype = EPLCIIParamType.Current;
                    break;

                case EM203ParameterType.CurrUIP:
                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.All;
                    ptype = EPLCIIParamType.CurrUIP;
                    break;

                case EM203ParameterType.MeterDt:
                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.CurrMeterDt;
                    break;

                case EM203ParameterType.ReadHolyDaysList:
                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.ReadHolyDays;
                    break;
                case EM203ParameterType.ReadPowerLimit:
                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.PowerLimit;
                    break;
                case EM203ParameterType.ReadEnergyMonthLimit:
                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.EnergyMonthLimit;
                    break;

                case EM203ParameterType.ReadTariffsLimitsRests:
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.EnergyMonthTariffsLimitsRest;
                    break;

                case EM203ParameterType.ReadReleMode:
                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.ReadReleMode;
                    break;
                // Only the exact two-byte frame stored in Cache for Month is accepted. A frame
                // with the same first byte but another second byte is not treated as a month read.
                case EM203ParameterType.ReadMonthTariffsValues:
                    if (outlength != 2 || outdata[1] != 0x0f)
                        return false;
                    ptype = EPLCIIParamType.Month;
                    break;
                case EM203ParameterType.ReadDayTariffsValues:
                    ptype = EPLCIIParamType.Day;
                    break;

                case EM203ParameterType.Frequency:
                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.Frequency;
                    break;
                // Any other first byte counts as an event-log read if ExtractEventCode knows it.
                // The event code is not kept here, because ParseEventBookCmdAnswer computes it
                // again from the frame.
                default:
                    if (!ExtractEventCode(outdata, outlength, out evtCode))
                        return false;

                    tarif = EPLCIITarif.NoTariff;
                    phase = EPLCIIPhase.NoPhase;
                    ptype = EPLCIIParamType.DynamicCmdEventBook;

                    break;
            }

            return true;
        }
        /// <summary>
        /// Интерпретация ответа, возвращается сформированный объект ответа, если не получилось - null
        /// </summary>
        /// <param name="tarif"></param>
        /// <param name="phase"></param>
        /// <param name="ptype"></param>
        /// <param name="outdata"></param>
        /// <param name="answer"></param>
        /// <param name="answerlength"></param>
        /// <returns></returns>
        public PlcMeterCommandAnswerBase ReadAnswerData(PlcMeterCommandAnswerBase cmd, EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype, byte[] outdata, byte[] answer, int answerlength)
        {
            if (answer == null || answerlength < 2)
                return null;


            // Current, Day and Month answers share one 17-byte layout: the echoed code, then four
            // 4-byte BCD counters, one per tariff. Each decoded counter is multiplied by 10, and
            // the products are summed into AggValues after it is cleared. For example, decoded
            // values 1200, 300, 0 and 0 give tariff values 12000, 3000, 0 and 0 and a total of
            // 15000.
            if (tarif == EPLCIITarif.All && ( ptype == EPLCIIParamType.Current || ptype == EPLCIIParamType.Day || ptype == EPLCIIParamType.Month ))
            {
                if (answerlength != 17 || (ptype == EPLCIIParamType.Current && answer[0] != 39 || ptype == EPLCIIParamType.Day && answer[0] != 132 || ptype == EPLCIIParamType.Month && answer[0] != 50))
                    return null;

                PlcMeterCommandAnswerTariffsData ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerTariffsData>(cmd);
                ansdata.AggValues.Clear();

                uint intval;
                for (int i = 0; i < 4; i++)
                {
                    // The counter for tariff i starts at byte 1 + 4*i, so the tariffs occupy bytes
                    // 1–4, 5–8, 9–12 and 13–16. A bad BCD digit in any of them makes the result
                    // null, even though earlier tariffs were already written into ansdata.
                    if (!DataConverter.BCDUINT32(answer, 1 + 4 * i, 4, out intval))
                        return null;

                    ansdata.TariffsValues[i].AI = intval * 10;
                    ansdata.AggValues.AI += ansdata.TariffsValues[i].AI;
                }

                return ansdata;
            }


            // The 8-byte answer holds voltage in bytes 1–2 in tenths (decoded 2305 gives 230.5)
            // and current in bytes 3–4 in hundredths (decoded 512 gives 5.12). Power is the three
            // bytes 5–7 taken as a whole number, without scaling.
            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.CurrUIP)
            {
                if (answerlength != 8 || answer[0] != 99)
                    return null;

                PlcMeterCommandAnswerCurrUIPData ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrUIPData>(cmd);

                //напряжение
                ushort shortval;
                if (!DataConverter.BCDUINT16(answer, 1, out shortval))
                    return null;

                ansdata.U_Value = shortval / 10.0f;

                // ток
                if (!DataConverter.BCDUINT16(answer, 3, out shortval))
                    return null;

                ansdata.I_Value = shortval / 100.0f;

                //мощность
                uint intval;
                if (!DataConverter.BCDUINT32(answer, 5, 3, out intval))
                    return null;

                ansdata.P_Value = intval;

                return ansdata;
            }

            // Bytes 1–7 carry the meter's time and date and are decoded by TimeDateToDateTime from
            // offset 1. The same helper reads event timestamps in ParseEventBookCmdAnswer.
            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.CurrMeterDt)
            {
                if (answerlength != 8 || answer[0] != 33)
                    return null;

                PlcMeterCommandAnswerCurrMeterDt ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrMeterDt>(cmd);

                DateTime dt;
                if (!DataConverter.TimeDateToDateTime(answer, 1, out dt))
                    return null;
                ansdata.MeterDt = dt;

                return ansdata;
            }

            // The power limit answer is 3 bytes holding one 2-byte BCD value in units of ten,
            // which is multiplied back by 10, so decoded 150 gives 1500. CreateOutData divides by
            // 10 before encoding, so a limit of 1505 is sent as 150 and reads back as 1500.
            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.PowerLimit)
            {
                if (answerlength != 3 || answer[0] != 34)
                    return null;

                PlcMeterCommandAnswerCurrParameterData ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrParameterData>(cmd);

                ushort shortval;
                if (!DataConverter.BCDUINT16(answer, 1, out shortval))
                    return null;

                ansdata.Value = 10 * shortval;

                return ansdata;
            }

            // Uses the same 3-byte layout and ×10 scaling as the power limit; only the echoed code
            // differs.
            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.EnergyMonthLimit)
            {
                if (answerlength != 3 || answer[0] != 35)
                    return null;

                PlcMeterCommandAnswerCurrParameterData ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrParameterData>(cmd);

                ushort shortval;
                if (!DataConverter.BCDUINT16(answer, 1, out shortval))
                    return null;

                ansdata.Value = 10 * shortval;

                return ansdata;
            }

            // After the code come four 4-byte groups: three BCD bytes of energy, scaled by 10,
            // then a status byte at offset 1 + 4*i + 3 cast straight to EEnergyLimitMode. For i =
            // 2, the value comes from bytes 9–11 and the status from byte 12. AggValues is not
            // filled here.
            if (tarif == EPLCIITarif.All && ptype == EPLCIIParamType.EnergyMonthTariffsLimitsRest)
            {
                if (answerlength != 17 || answer[0] != 110)
                    return null;

                PlcMeterCommandAnswerTariffsLimitsData ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerTariffsLimitsData>(cmd);

                uint intval;
                for (int i = 0; i < 4; i++)
                {
                    if (!DataConverter.BCDUINT32(answer, 1 + 4 * i, 3, out intval))
                        return null;

                    ansdata.TariffsValues[i].AI = intval * 10;
                    ansdata.LimitsStatus[i] = (PlcMeterCommandAnswerTariffsLimitsData.EEnergyLimitMode)answer[1 + 4 * i + 3];
                }

                return ansdata;
            }

            // Frequency needs more than 3 bytes and reads a 2-byte BCD value in hundredths, so
            // decoded 5000 gives 50.0. Bytes after index 2 are not read.
            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.Frequency)
            {
                if (answerlength <= 3 || answer[0] != 129)
                    return null;

                PlcMeterCommandAnswerCurrParameterData ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrParameterData>(cmd);

                ushort shortval;
                if (!DataConverter.BCDUINT16(answer, 1, out shortval))
                    return null;

                ansdata.Value = shortval / 100.0f;

                return ansdata;
            }

            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.ReadReleMode)
            {
                if (answerlength < 2 || answer[0] != 109)
                    return null;

                PlcMeterCommandAnswerReadReleMode ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerReadReleMode>(cmd);

                ansdata.Mode = (EReleMode)answer[1];


                // A mode byte that is not a defined EReleMode member is reported as ReleOn.
                if (!Enum.IsDefined(typeof(EReleMode), (int)answer[1]))
                    ansdata.Mode = EReleMode.ReleOn;

                // ByLimits is not passed on as a relay mode. It becomes ReleOn with LimitMode On,
                // and every other mode comes back with LimitMode Off.
                if (ansdata.Mode == EReleMode.ByLimits)
                {
                    ansdata.LimitMode = ELimitMode.On;
                    ansdata.Mode = EReleMode.ReleOn;
                }
                else
                {
                    ansdata.LimitMode = ELimitMode.Off;
                }

                return ansdata;
            }

            // Holiday answers are 17 bytes: the code, then eight day/month BCD pairs. If cmd is
            // already a holiday answer, its list is kept, so pairs from successive answers build
            // up in one list; otherwise the list starts empty.
            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.ReadHolyDays)
            {
                if (answerlength != 17 || answer[0] != 48)
                    return null;

                PlcMeterCommandAnswerReadHolyDays ansdata;
                if (cmd is PlcMeterCommandAnswerReadHolyDays)
                {
                    ansdata = cmd as PlcMeterCommandAnswerReadHolyDays;
                }
                else
                { 
                    ansdata = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerReadHolyDays>(cmd);
                    ansdata.HolyDaysList.Clear();
                }

                byte day, month;
                bool find;
                // Pairs are read at bytes 1–2, 3–4 and so on up to 15–16. A pair is skipped when
                // either byte is not valid BCD or when the day or month is zero, so zero-filled
                // slots produce no holidays. A day/month already in the list is not added again.
                for(int i = 1; i < answerlength; i += 2)
                {
                    if (DataConverter.BCD2Byte(answer[i], out day) && DataConverter.BCD2Byte(answer[i + 1], out month) && day > 0 && month > 0)
                    {
                        find = false;
                        foreach(HolyDay hd in ansdata.HolyDaysList)
                        {
                            if (hd.Day == day && hd.Month == month)
                            {
                                find = true;
                                break;
                            }
                        }

                        if (!find)
                            ansdata.HolyDaysList.Add(new HolyDay() { Day = day, Month = month });
                    }
                }

                return ansdata;
            }

            // Any records already in the answer are cleared, then ParseEventBookCmdAnswer decodes
            // the answer against the frame that was sent. outdata is needed here because the event
            // type is taken from its first byte.
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.DynamicCmdEventBook)
            {
                PlcMeterCommandAnswerReadLogBook logBookAnswer = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerReadLogBook>(cmd);
                logBookAnswer.LogBookRecords.Clear();

                if (ParseEventBookCmdAnswer(outdata, outdata.Length, answer, answerlength, ref logBookAnswer.LogBookRecords))
                    return logBookAnswer;

                return null;
            }

            // The low-cycle type has no layout of its own. The frame that was sent is mapped back
            // with FromOutData, and the method calls itself with the resulting tariff, phase and
            // type. FromOutData never yields DynamicCmdLowCycle, so the recursion goes at most one
            // level deep.
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.DynamicCmdLowCycle)
            {
                if (outdata == null)
                    return null;

                if (!FromOutData(outdata, outdata.Length, out tarif, out phase, out ptype))
                    return null;

                return ReadAnswerData(cmd, tarif, phase, ptype, outdata, answer, answerlength);
            }

            return null;
        }
        #endregion



        #region поддерживаемые команды выставления реле и времени
        /// <summary>
        /// Проверить команду на поддержку
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public bool CheckSupportedCommand(PlcMeterCommandBase cmd)
        {
            // Null, and every type not listed, gives false. CreateOutData checks this first, so a
            // type added to CreateOutData must also be added here.
            if (cmd == null)
                return false;


            switch (cmd.cmdType)
            {
                case EPlcMeterDirectCommandType.SetMeterDt:
                case EPlcMeterDirectCommandType.SetPowerLimit:
                case EPlcMeterDirectCommandType.SetEnergyMonthLimit:
                case EPlcMeterDirectCommandType.SetReleMode:
                case EPlcMeterDirectCommandType.SetDstOnOff:
                case EPlcMeterDirectCommandType.SetTariffTable:
                case EPlcMeterDirectCommandType.SetTariffTable16:
                case EPlcMeterDirectCommandType.SetTariffsCount:
                case EPlcMeterDirectCommandType.SetHolyDays:
                case EPlcMeterDirectCommandType.SetTariffsEnergyLimits:
                case EPlcMeterDirectCommandType.DirectCmd:
                    return true;

                default:
                    return false;

            }
        }
        /// <summary>
        /// Создать исходящие данные команды текущего параметра
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public byte[] CreateOutData(PlcMeterCommandBase cmd, out byte[] cmdpart2)
        {
            // A two-frame command returns its first frame and puts the second in cmdpart2, and
            // ReadAnswerData and FromOutData expect the frames in that order. Each case casts cmd
            // with as, so cmdType has to match the concrete command class.
            cmdpart2 = null;

            if (!CheckSupportedCommand(cmd))
                return null;

            byte[] outdata;

            switch (cmd.cmdType)
            {
                // Eight-byte frame: the set code, then BCD day of week, hour, minute, second, day,
                // month and the last two digits of the year. The day of week is the .NET DayOfWeek
                // value, 0 for Sunday through 6 for Saturday, and for 2024 the year byte holds 24
                // in BCD.
                case EPlcMeterDirectCommandType.SetMeterDt:
                    {
                        PlcMeterCommandSetMeterDt tcmd = cmd as PlcMeterCommandSetMeterDt;

                        outdata = new byte[8];

                        outdata[0] = (byte)EM203ParameterType.SetMeterDt;
                        outdata[1] = DataConverter.Byte2BCD((int)tcmd.newMeterDt.DayOfWeek);
                        outdata[2] = DataConverter.Byte2BCD(tcmd.newMeterDt.Hour);
                        outdata[3] = DataConverter.Byte2BCD(tcmd.newMeterDt.Minute);
                        outdata[4] = DataConverter.Byte2BCD(tcmd.newMeterDt.Second);
                        outdata[5] = DataConverter.Byte2BCD(tcmd.newMeterDt.Day);
                        outdata[6] = DataConverter.Byte2BCD(tcmd.newMeterDt.Month);
                        outdata[7] = DataConverter.Byte2BCD(tcmd.newMeterDt.Year % 100);
                    }
                    break;

                case EPlcMeterDirectCommandType.SetPowerLimit:
                    {
                        PlcMeterCommandSetPowerLimit tcmd = cmd as PlcMeterCommandSetPowerLimit;

                        // The limit is sent in units of ten: 1500 becomes 150 before BCD encoding.
                        // Shifting by 8 and casting split the encoded value into a high byte and a
                        // low byte.
                        int tval = DataConverter.Int2BCD(tcmd.PowerLimit / 10);

                        // The frame order depends on PowerMode. With limiting On, the limit frame
                        // goes first and the relay frame with 0x55 second; otherwise the relay
                        // frame with 0x00 goes first and the limit frame second. Inside each
                        // branch the ternary always yields the same byte, and ReadAnswerData works
                        // out the expected echo order from PowerMode the same way.
                        if (tcmd.PowerMode == ELimitMode.On)
                        {
                            outdata = new byte[3] { (byte)EM203ParameterType.SetPowerLimit, (byte)(tval >> 8), (byte)tval };
                            cmdpart2 = new byte[] { (byte)EM203ParameterType.SetReleMode, (tcmd.PowerMode == ELimitMode.On ? (byte)0x55 : (byte)0x00) };
                        }
                        else
                        {
                            outdata = new byte[] { (byte)EM203ParameterType.SetReleMode, (tcmd.PowerMode == ELimitMode.On ? (byte)0x55 : (byte)0x00) };
                            cmdpart2 = new byte[3] { (byte)EM203ParameterType.SetPowerLimit, (byte)(tval >> 8), (byte)tval };
                        }

                    }
                    break;

                case EPlcMeterDirectCommandType.SetEnergyMonthLimit:
                    {
                        PlcMeterCommandSetEnergyMonthLimit tcmd = cmd as PlcMeterCommandSetEnergyMonthLimit;

                        // Uses the same units-of-ten BCD encoding as the power limit, but in a
                        // single frame with no relay part.
                        int tval = DataConverter.Int2BCD(tcmd.EnergyLimit / 10);

                        outdata = new byte[3] { (byte)EM203ParameterType.SetEnergyMonthLimit, (byte)(tval >> 8), (byte)tval };
                    }
                    break;

                case EPlcMeterDirectCommandType.SetReleMode:
                    {
                        PlcMeterCommandSetReleMode tcmd = cmd as PlcMeterCommandSetReleMode;

                        if (tcmd.Mode == EReleMode.ByLimits || tcmd.Mode == EReleMode.PressButtonsEmulation)
                        {
                            // ByLimits and button emulation are sent as two relay-mode frames: 0
                            // first, then 0x5a.
                            outdata = new byte[] { (byte)EM203ParameterType.SetReleMode, 0 };
                            cmdpart2 = new byte[] { (byte)EM203ParameterType.SetReleMode, 0x5a };
                        }
                        else
                        {
                            // Every other mode is sent in one frame whose mode byte is the enum
                            // value itself.
                            outdata = new byte[] { (byte)EM203ParameterType.SetReleMode, (byte)tcmd.Mode };
                        }
                    }
                    break;

                case EPlcMeterDirectCommandType.SetDstOnOff:
                    {
                        PlcMeterCommandSetDstMode tcmd = cmd as PlcMeterCommandSetDstMode;
                        outdata = new byte[2] { (byte)EM203ParameterType.SetDstOnOff, (byte)(tcmd.DstOn ? 1 : 0) };

                    }
                    break;

                case EPlcMeterDirectCommandType.SetTariffTable:
                case EPlcMeterDirectCommandType.SetTariffTable16:
                    {
                        PlcMeterCommandSetTariffsTable tcmd = cmd as PlcMeterCommandSetTariffsTable;

                        // The plain table sends 8 intervals and the 16 variant sends 16. The list
                        // is first trimmed to 7 or 15 entries, then padded while Count <= max,
                        // which leaves exactly max + 1 entries. Both loops change the command's
                        // own list, and padding reads the first entry, so the list must not be
                        // empty.
                        int max_interval_cnt = 7;

                        if (cmd.cmdType == EPlcMeterDirectCommandType.SetTariffTable16)
                        {
                            max_interval_cnt = 15;
                        }

                        while (tcmd.TariffIntervalsList.Count > max_interval_cnt)
                            tcmd.TariffIntervalsList.RemoveAt(tcmd.TariffIntervalsList.Count - 1);

                        while (tcmd.TariffIntervalsList.Count <= max_interval_cnt)
                        {
                            TariffInterval ti = new TariffInterval();
                            // Padding entries start and end at 24:00 and repeat the first entry's
                            // tariff number. Their hour is encoded as 24.
                            ti.EndTime = new TimeSpan(24, 0, 0);
                            ti.StartTime = new TimeSpan(24, 0, 0);
                            ti.TariffNum = tcmd.TariffIntervalsList[0].TariffNum;
                            tcmd.TariffIntervalsList.Add(ti);
                        }


                        // Frame size is 1 byte, plus 2 per interval, plus 3. That gives 20 bytes
                        // for 8 intervals and 36 for 16, the two lengths FromOutData accepts for
                        // the compact table.
                        outdata = new byte[1 + 2 * tcmd.TariffIntervalsList.Count + 3];
                        outdata[0] = 0x78;

                        for (int i = 0; i < tcmd.TariffIntervalsList.Count; i++)
                        {
                            // Each interval takes two bytes: the minutes, then the hour in the low
                            // five bits with the tariff number shifted into the top three. A start
                            // of 07:30 on tariff number 2 gives 30, then 7 | 64 = 71.
                            outdata[1 + 2 * i] = (byte)tcmd.TariffIntervalsList[i].StartTime.Minutes;
                            outdata[1 + 2 * i + 1] = (byte)((int)tcmd.TariffIntervalsList[i].StartTime.TotalHours | ((int)tcmd.TariffIntervalsList[i].TariffNum << 5));
                        }

                        // The trailer holds TariffsMonths as two bytes, low byte first, followed
                        // by TariffsDays in the last byte. FromOutData reads them back from the
                        // same three positions.
                        outdata[outdata.Length - 3] = (byte)((int)tcmd.TariffsMonths & 0xFF);
                        outdata[outdata.Length - 2] = (byte)(((int)tcmd.TariffsMonths >> 8) & 0xFF);

                        outdata[outdata.Length - 1] = (byte)tcmd.TariffsDays;
                    }
                    break;

                case EPlcMeterDirectCommandType.SetTariffsCount:
                    {
                        // The count byte is fixed at 4; none of the command's fields are read.
                        outdata = new byte[2] { (byte)EM203ParameterType.SetTariffsCount, 4 };
                    }
                    break;

                case EPlcMeterDirectCommandType.SetHolyDays:
                    {
                        PlcMeterCommandSetHolyDays tcmd = cmd as PlcMeterCommandSetHolyDays;

                        // Holidays are split into two 18-byte frames of eight day/month pairs
                        // each. The last byte marks the part: 0 for the first frame and 1 for the
                        // second. Slots past the end of the list stay zero, and any holidays after
                        // the sixteenth are not sent.
                        outdata = new byte[18];
                        cmdpart2 = new byte[18];

                        outdata[0] = (byte)EM203ParameterType.SetHolyDaysList;
                        outdata[17] = 0;

                        cmdpart2[0] = (byte)EM203ParameterType.SetHolyDaysList;
                        cmdpart2[17] = 1;


                        byte day, month;

                        int cHoliDaysInElement = 0;
                        for (int i = 0; i < 16; i++)
                        {
                            day = 0;
                            month = 0;

                            if (cHoliDaysInElement < tcmd.HolyDaysList.Count)
                            {
                                day = DataConverter.Byte2BCD(tcmd.HolyDaysList[cHoliDaysInElement].Day);
                                month = DataConverter.Byte2BCD(tcmd.HolyDaysList[cHoliDaysInElement].Month);
                                ++cHoliDaysInElement;
                            }

                            // Slots 0–7 go into the first frame and slots 8–15 into the second at
                            // the same offsets. Slot 9, for example, lands in cmdpart2 bytes 3 and
                            // 4.
                            if (i >= 8)
                            {
                                cmdpart2[1 + 2 * (i % 8)] = day;
                                cmdpart2[1 + 2 * (i % 8) + 1] = month;
                            }
                            else
                            {
                                outdata[1 + 2 * i] = day;
                                outdata[1 + 2 * i + 1] = month;
                            }
                        }
                    }
                    break;
                case EPlcMeterDirectCommandType.SetTariffsEnergyLimits:
                    {
                        PlcMeterCommandSetEnergyTariffsLimits tcmd = cmd as PlcMeterCommandSetEnergyTariffsLimits;

                        outdata = new byte[1 + 4 * 4];

                        outdata[0] = (byte)EM203ParameterType.SetEnergyTariffsLimits;


                        int lvalue;

                        // Each limit takes four bytes: three BCD bytes, most significant first,
                        // then a mode byte. The mode byte is 0x55 only for SetNewLimits and 0x5a
                        // for AddNewLimits or any other mode.
                        for (int i = 0; i < tcmd.TariffsenergyLimits.Length; i++)
                        {
                            if (tcmd.LimitsMode == PlcMeterCommandSetEnergyTariffsLimits.ESetEnergyLimitMode.AddNewLimits)
                                outdata[1 + 4 * i + 3] = 0x5a;
                            else if (tcmd.LimitsMode == PlcMeterCommandSetEnergyTariffsLimits.ESetEnergyLimitMode.SetNewLimits)
                                outdata[1 + 4 * i + 3] = 0x55;
                            else
                                outdata[1 + 4 * i + 3] = 0x5a;

                            // The AI value is encoded without scaling. An lvalue of 0x012345 is
                            // written as 0x01, 0x23, 0x45.
                            lvalue = DataConverter.Int2BCD((int)tcmd.TariffsenergyLimits[i].AI);

                            outdata[1 + 4 * i] = (byte)((lvalue >> 16) & 0xFF);
                            outdata[1 + 4 * i + 1] = (byte)((lvalue >> 8) & 0xFF);
                            outdata[1 + 4 * i + 2] = (byte)(lvalue & 0xFF);
                        }
                    }
                    break;
                case EPlcMeterDirectCommandType.DirectCmd:
                    {
                        PlcMeterCommandDirectCmd tcmd = cmd as PlcMeterCommandDirectCmd;
                        // The raw bytes are sent unchanged, and the command's own array instance
                        // is returned.
                        outdata = tcmd.outData;
                    }
                    break;

                default:
                    return null;
            }



            return outdata;
        }
        /// <summary>
        /// Rebuilds a command from a frame that was sent. lookpart2 = true tells the caller that
        /// the next frame belongs to the same command; that frame is then passed in with the partly
        /// built command as cmdPart1. A null or empty frame, or a failed length, BCD or date check,
        /// gives false.
        /// </summary>
        public bool FromOutData(byte[] outdata, int outlength, out PlcMeterCommandBase cmd, out bool lookpart2, PlcMeterCommandBase cmdPart1)
        {
            cmd = null;
            lookpart2 = false;

            if (outdata == null || outlength < 1)
                return false;

            EM203ParameterType meterParamType = (EM203ParameterType)outdata[0];

            byte hour, minute, second, day, month, year;
            int ofs;

            switch (meterParamType)
            {
                case EM203ParameterType.SetMeterDt:
                    {
                        if (outlength != 8)
                            return false;

                        // Byte 1, the day of week, is skipped, and the date is rebuilt from hour,
                        // minute, second, day, month and year. Year digits above 50 are taken as
                        // 19xx, so 75 gives 1975 and 24 gives 2024.
                        ofs = 2;

                        if (!DataConverter.BCD2Byte(outdata[ofs++], out hour) || !DataConverter.BCD2Byte(outdata[ofs++], out minute) || !DataConverter.BCD2Byte(outdata[ofs++], out second))
                            return false;

                        if (!DataConverter.BCD2Byte(outdata[ofs++], out day) || !DataConverter.BCD2Byte(outdata[ofs++], out month) || !DataConverter.BCD2Byte(outdata[ofs++], out year))
                            return false;

                        // An impossible date, such as day 31 of month 2, makes the DateTime
                        // constructor throw, and that is turned into false.
                        try
                        {
                            cmd = new PlcMeterCommandSetMeterDt()
                            {
                                newMeterDt = new DateTime(year > 50 ? 1900 + year : 2000 + year, month, day, hour, minute, second)                        
                            };
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    break;

                case EM203ParameterType.SetPowerLimit:
                    {
                        if (outlength != 3)
                            return false;

                        uint intval;

                        if (!DataConverter.BCDUINT32(outdata, 1, 2, out intval))
                            return false;

                        // Multiplying by 10 undoes the division in CreateOutData. PowerMode is
                        // left as constructed, and lookpart2 asks for the relay frame, which sets
                        // it.
                        cmd = new PlcMeterCommandSetPowerLimit()
                        {
                            PowerLimit = (int)intval * 10
                        };
                        lookpart2 = true;

                    }
                    break;

                case EM203ParameterType.SetEnergyMonthLimit:
                    {
                        if (outlength != 3)
                            return false;

                        uint intval;

                        if (!DataConverter.BCDUINT32(outdata, 1, 2, out intval))
                            return false;

                        cmd = new PlcMeterCommandSetEnergyMonthLimit()
                        {
                            EnergyLimit = (int)intval * 10
                        };
                    }
                    break;

                case EM203ParameterType.SetDstOnOff:
                    {
                        if (outlength != 2)
                            return false;

                        cmd = new PlcMeterCommandSetDstMode()
                        {
                            DstOn = outdata[1] > 0
                        };
                    }
                    break;

                case EM203ParameterType.SetTariffsCount:
                    {
                        if (outlength != 2)
                            return false;

                        // TariffsCount is whatever the frame holds, although CreateOutData always
                        // writes 4.
                        cmd = new PlcMeterCommandSetTariffsCount()
                        {
                            TariffsCount = outdata[1]
                        };
                    }
                    break;

                // What a relay frame means depends on the frame before it. After a power-limit
                // frame, it completes that command: 0x55 gives limiting On and any other byte Off.
                // With no earlier part, it starts a relay command, turns an undefined mode byte
                // into ReleOn, and asks for a second frame only when the mode is ReleOn. After an
                // earlier relay command, it returns that command unchanged.
                case EM203ParameterType.SetReleMode:
                    {
                        if (outlength != 2)
                            return false;

                        if (cmdPart1 != null && cmdPart1 is PlcMeterCommandSetPowerLimit)
                        {
                            cmd = cmdPart1;

                            if (outdata[1] == 0x55)
                                (cmdPart1 as PlcMeterCommandSetPowerLimit).PowerMode = ELimitMode.On;
                            else 
                                (cmdPart1 as PlcMeterCommandSetPowerLimit).PowerMode = ELimitMode.Off;
                        }
                        else if (cmdPart1 == null)
                        {
                            cmd = new PlcMeterCommandSetReleMode()
                            {
                                Mode = (EReleMode)outdata[1]
                            };

                            if (!Enum.IsDefined(typeof(EReleMode), (int)outdata[1]))
                                (cmd as PlcMeterCommandSetReleMode).Mode = EReleMode.ReleOn;

                            lookpart2 = (cmd as PlcMeterCommandSetReleMode).Mode == EReleMode.ReleOn;
                        }
                        else if (cmdPart1 != null && cmdPart1 is PlcMeterCommandSetReleMode)
                        {
                            cmd = cmdPart1;
                        }
                    }
                    break;

                // The compact tariff table is accepted only at 20 or 36 bytes, the sizes
                // CreateOutData produces for 8 or 16 intervals, and the constructor flag tells the
                // two apart. Minutes above 60 or hours above 24 reject the frame.
                case EM203ParameterType.SetTariffsTableCompact:
                    {
                        if (outdata[0] != 0x78)
                            return false;

                        PlcMeterCommandSetTariffsTable c;

                        if (outlength == 20)
                            c = new PlcMeterCommandSetTariffsTable(false);
                        else if (outlength == 36)
                            c = new PlcMeterCommandSetTariffsTable(true);
                        else
                            return false;

                        int min, hours, num_tariff;

                        // Pairs are read from byte 1 up to the three trailer bytes: the hour from
                        // the low five bits and the tariff from the top three. So 30, 71 gives
                        // 07:30 on tariff number 2.
                        for (int i = 1; i < outlength - 3; i += 2)
                        {
                            min = outdata[i];
                            hours = (outdata[i + 1] & 0x1f);
                            num_tariff = (outdata[i + 1] >> 5);

                            if (min > 60 || hours > 24)
                                return false;

                            c.TariffIntervalsList.Add(new TariffInterval()
                                {
                                    StartTime = new TimeSpan(hours, min, 0),
                                    TariffNum = (ETariffNum)num_tariff
                                });
                        }

                        // End times are not in the frame: each interval ends where the next one
                        // starts, and the last gets 00:00. Each element is read, changed and
                        // written back, so the update holds whether TariffInterval is a class or a
                        // struct.
                        if (c.TariffIntervalsList.Count > 0)
                        {
                            TariffInterval b;

                            b = c.TariffIntervalsList[c.TariffIntervalsList.Count - 1];
                            b.EndTime = new TimeSpan(0, 0, 0);
                            c.TariffIntervalsList[c.TariffIntervalsList.Count - 1] = b;

                            for (int i = c.TariffIntervalsList.Count - 2; i >= 0; i--)
                            {
                                b = c.TariffIntervalsList[i];
                                b.EndTime = c.TariffIntervalsList[i + 1].StartTime;
                                c.TariffIntervalsList[i] = b;
                            }
                        }


                        // Months are rebuilt low byte first, in the order CreateOutData writes
                        // them.
                        c.TariffsMonths = (ETariffMonths)(outdata[outlength - 3] | (outdata[outlength - 2] << 8));

                        c.TariffsDays = (ETariffDaysOfWeek)outdata[outlength - 1];

                        cmd = c;
                    }
                    break;

                case EM203ParameterType.SetEnergyTariffsLimits:
                    {
                        if (outlength != 1 + 4 * 4)
                            return false;

                        PlcMeterCommandSetEnergyTariffsLimits c = new PlcMeterCommandSetEnergyTariffsLimits();

                        uint lval;
                        // The four 3-byte BCD values start at bytes 1, 5, 9 and 13, and i / 4 maps
                        // those offsets to indexes 0–3. The mode byte after each value is not read
                        // back.
                        for (int i = 1; i < outlength; i += 4)
                        {
                            if (!DataConverter.BCDUINT32(outdata, i, 3, out lval))
                                return false;

                            c.TariffsenergyLimits[i / 4].AI = lval;
                        }

                        cmd = c;
                    }
                    break;

                case EM203ParameterType.SetHolyDaysList:
                    {
                        PlcMeterCommandSetHolyDays c;

                        // A holiday frame must be 1 + 2*16 + 1 bytes, and its last byte names the
                        // part. 0 starts a new command and asks for the next frame, while 1
                        // continues an earlier holiday command passed as cmdPart1. Any other
                        // value, or 1 without such a command, is rejected.
                        if (outlength != 1 + 2 * 16 + 1)
                            return false;

                        if (cmdPart1 != null && cmdPart1 is PlcMeterCommandSetHolyDays && outdata[outlength - 1] == 1)
                        {
                            c = cmdPart1 as PlcMeterCommandSetHolyDays;
                        }
                        else if (outdata[outlength - 1] == 0)
                        {
                            lookpart2 = true;
                            c = new PlcMeterCommandSetHolyDays();
                        }
                        else
                        {
                            return false;
                        }

                        bool find;
                        // Pairs with invalid BCD or a zero day or month are skipped, and a
                        // day/month already in the list is not added twice. This lets both parts
                        // merge into one list.
                        for (int i = 1; i < outlength - 1; i += 2)
                        {
                            if (DataConverter.BCD2Byte(outdata[i], out day) && DataConverter.BCD2Byte(outdata[i + 1], out month) && day > 0 && month >0)
                            {
                                find = false;
                                foreach (HolyDay hd in c.HolyDaysList)
                                {
                                    if (hd.Day == day && hd.Month == month)
                                    {
                                        find = true;
                                        break;
                                    }
                                }

                                if (!find)
                                    c.HolyDaysList.Add(new HolyDay() { Day = day, Month = month });                                
                            }
                        }
                        
                        cmd = c;
                    }
                    break;

                default:
                    // An unknown first byte is kept as a DirectCmd holding the given array itself,
                    // not a copy trimmed to outlength.
                    cmd = new PlcMeterCommandDirectCmd() { outData = outdata };
                    break;

            }


            return true;
        }
        /// <summary>
        /// Прочитать результат выполнения команды
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="answer"></param>
        /// <param name="answerlength"></param>
        public PlcMeterCommandAnswerBase ReadAnswerData(PlcMeterCommandBase cmd, PlcMeterCommandAnswerBase cmdpart1, byte[] answer, int answerlength)
        {
            // For set commands, the answer is judged only by whether its first byte echoes the set
            // code. A two-frame command is read twice: the first answer creates the result, and
            // the second, with that result passed as cmdpart1, ANDs its own check into it, so one
            // wrong echo makes the whole command false. DirectCmd also accepts a null or empty
            // answer.
            if (cmd.cmdType != EPlcMeterDirectCommandType.DirectCmd && (answer == null || answerlength < 1))
                return null;

            PlcMeterDirectCommandAnswerResult ans = null;
            switch (cmd.cmdType)
            {
                case EPlcMeterDirectCommandType.SetMeterDt:
                    ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);
                    ans.Result = answer[0] == (byte)EM203ParameterType.SetMeterDt;
                    break;

                case EPlcMeterDirectCommandType.SetPowerLimit:
                    // releFirst is true when limiting is not On, which is when CreateOutData put
                    // the relay frame first. The first answer must then echo the relay code and
                    // the second the limit code; when limiting is On, the order is reversed.
                    bool releFirst = cmd is PlcMeterCommandSetPowerLimit && (cmd as PlcMeterCommandSetPowerLimit).PowerMode != ELimitMode.On;
                    if (cmdpart1 != null && cmdpart1 is PlcMeterDirectCommandAnswerResult)
                    {
                        (cmdpart1 as PlcMeterDirectCommandAnswerResult).Result &=  answer[0] == (byte)(releFirst ? EM203ParameterType.SetPowerLimit : EM203ParameterType.SetReleMode);
                        return cmdpart1 as PlcMeterDirectCommandAnswerResult;
                    }
                    else
                    {
                        ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);
                        ans.Result = answer[0] == (byte)(releFirst ? EM203ParameterType.SetReleMode : EM203ParameterType.SetPowerLimit);
                    }
                    break;

                case EPlcMeterDirectCommandType.SetEnergyMonthLimit:
                    ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);
                    ans.Result = answer[0] == (byte)EM203ParameterType.SetEnergyMonthLimit;
                    break;

                case EPlcMeterDirectCommandType.SetReleMode:
                    if (cmdpart1 != null && cmdpart1 is PlcMeterDirectCommandAnswerResult)
                    {
                        (cmdpart1 as PlcMeterDirectCommandAnswerResult).Result &= answer[0] == (byte)EM203ParameterType.SetReleMode;

                        return cmdpart1 as PlcMeterDirectCommandAnswerResult;
                    }
                    else
                    {
                        ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);

                        ans.Result = answer[0] == (byte)EM203ParameterType.SetReleMode;
                    }
                    break;

                case EPlcMeterDirectCommandType.SetDstOnOff:
                    ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);
                    ans.Result = answer[0] == (byte)EM203ParameterType.SetDstOnOff;
                    break;

                case EPlcMeterDirectCommandType.SetTariffTable:
                case EPlcMeterDirectCommandType.SetTariffTable16:
                    ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);

                    ans.Result = answer[0] == (byte)EM203ParameterType.SetTariffsTableCompact;
                    break;

                case EPlcMeterDirectCommandType.SetTariffsCount:
                    ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);
                    ans.Result = answer[0] == (byte)EM203ParameterType.SetTariffsCount;
                    break;

                case EPlcMeterDirectCommandType.SetHolyDays:
                    if (cmdpart1 != null && cmdpart1 is PlcMeterDirectCommandAnswerResult)
                    {
                        (cmdpart1 as PlcMeterDirectCommandAnswerResult).Result &= answer[0] == (byte)EM203ParameterType.SetHolyDaysList;

                        return cmdpart1 as PlcMeterDirectCommandAnswerResult;
                    }
                    else
                    {
                        ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);
                        ans.Result = answer[0] == (byte)EM203ParameterType.SetHolyDaysList;
                    }
                    break;

                case EPlcMeterDirectCommandType.SetTariffsEnergyLimits:
                    ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmdpart1);
                    ans.Result = answer[0] == (byte)EM203ParameterType.SetEnergyTariffsLimits;
                    break;

                case EPlcMeterDirectCommandType.DirectCmd:
                    // The raw answer is copied into indata. The existing buffer is reused when its
                    // length already equals answerlength; otherwise a new one is allocated. With a
                    // null answer nothing is copied, so indata holds zeros if it was just
                    // allocated, or its earlier contents if it was reused.
                    PlcMeterDirectCommandAnswerDirectCmd anscmd = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerDirectCmd>(cmdpart1);
                    if (anscmd.indata == null || anscmd.indata.Length != answerlength)
                        anscmd.indata = new byte[answerlength];
                    if (answer != null)
                        Buffer.BlockCopy(answer, 0, anscmd.indata, 0, anscmd.indata.Length);
                    return anscmd;

                default:
                    break;
            }



            return ans;
        }
        #endregion




        #region special read commands
        /// <summary>
        /// Тип счетчика
        /// </summary>
        public EPLCIIMeterType MeterType { get { return EPLCIIMeterType.M20X; } }
        /// <summary>
        /// команда чтения типа и калибровочного коэффициента
        /// </summary>
        /// <returns></returns>
        public byte[] ЧтениеТипаПрофиля()
        {
            // A fixed five-byte request starting with 0x37. The parser below accepts any answer of
            // at least two bytes that echoes 0x37, and takes byte 1 as MeterConstant.
            return new byte[] { 0x37, 0xe0, 0, 0, 0 };
        }
        /// <summary>
        /// разбор ответа чтения типа и калибровочного коэффициента
        /// </summary>
        /// <param name="inBytes"></param>
        /// <param name="inCount"></param>
        /// <returns></returns>
        public PlcMeterCommandAnswerMeterVariantData ОтветЧтениеТипаПрофиля(byte[] inBytes, int inCount)
        {
            if (inCount < 2 || inBytes[0] != 0x37)
                return null;

            return new PlcMeterCommandAnswerMeterVariantData() { MeterConstant = inBytes[1] };
        }
        /// <summary>
        /// команда чтения получасовых мощностей
        /// </summary>
        /// <param name="день"></param>
        /// /// <param name="месяц"></param>
        /// /// <param name="год"></param>
        /// <returns></returns>
        public byte[] ЧтениеПолучасовыхМощностей(byte номерПорции, byte день, byte месяц, byte год)
        {
            // Request frame: 0x37, the portion number as given, then day, month and year converted
            // to BCD. The answer parser uses the low four bits of the portion number to place the
            // answer's eight records within the day.
            return new byte[] { 0x37, номерПорции, DataConverter.Byte2BCD(день), DataConverter.Byte2BCD(месяц), DataConverter.Byte2BCD(год) };
        }
        /// <summary>
        /// разбор ответа чтения получасовых мощностей
        /// </summary>
        /// <param name="inBytes"></param>
        /// <param name="inCount"></param>
        /// <returns></returns>
        public PlcMeterCommandAnswerProfileData ОтветЧтениеПолучасовыхМощностей(byte[] inBytes, int inCount, byte[] outBytes)
        {
            // The day comes from the request, not the answer: bytes 2–4 of outBytes are decoded
            // from BCD, and the year is 2000 plus the two digits. An invalid date throws and gives
            // null.
            if (inBytes == null || outBytes == null || inCount < 25 || outBytes.Length < 5 || inBytes[0] != 0x37)
                return null;

            DateTime dt;
            try
            {
                dt = new DateTime(DataConverter.BCD2Byte(outBytes[4]) + 2000, DataConverter.BCD2Byte(outBytes[3]), DataConverter.BCD2Byte(outBytes[2]));
            }
            catch
            {
                return null;
            }

            PlcMeterCommandAnswerProfileData ansdata = new PlcMeterCommandAnswerProfileData() { RecInterval = 30 };


            // Answers longer than 32 bytes carry eight 4-byte records, shorter ones eight 3-byte
            // records. In both forms, the first two bytes of a record are a little-endian count
            // scaled by 0.2 and rounded to one decimal, so 0x10, 0x02 gives 528 × 0.2 = 105.6. The
            // pair 0xff, 0xff marks a missing value.
            if (inCount > 32)
            {

                // Record i of portion p is stamped 30 × (i + 1 + 8p) minutes after midnight. So
                // portion 0 runs from 00:30 to 04:00, and record 0 of portion 2 is 08:30.
                for (int i = 0; i < 8; i++)
                {
                    ansdata.RecList.Add
                    (
                        new PlcMeterProfileRecValue()
                        {
                            AI = Math.Round(0.2 * (inBytes[1 + 4 * i] | (inBytes[1 + 4 * i + 1] << 8)), 1),
                            RecDt = dt.AddMinutes(ansdata.RecInterval * (i + 1 + 8 * (outBytes[1] & 0x0f))),
                            NoData = (inBytes[1 + 4 * i] == 0xff && inBytes[1 + 4 * i + 1] == 0xff)
                        }
                    );
                }
            }
            else
            {
                // The 3-byte records start at bytes 1, 4, 7 and so on. A nonzero third byte also
                // marks a record as missing.
                for (int i = 0; i < 8; i++)
                {
                    ansdata.RecList.Add
                    (
                        new PlcMeterProfileRecValue()
                        {
                            AI = Math.Round(0.2 * (inBytes[1 + 3 * i] | (inBytes[1 + 3 * i + 1] << 8)), 1),
                            RecDt = dt.AddMinutes(ansdata.RecInterval * (i + 1 + 8 * (outBytes[1] & 0x0f))),
                            NoData = (inBytes[1 + 3 * i + 2] != 0) || (inBytes[1 + 3 * i] == 0xff && inBytes[1 + 3 * i + 1] == 0xff)
                        }
                    );
                }
            }


            return ansdata;
        }



        /// <summary>
        /// Команда чтения событий по номеру команды
        /// </summary>
        /// <param name="cmdIndex"></param>
        /// <returns></returns>
        public byte[] CreateEventBookCmdOutData(int cmdIndex)
        {
            // Indexes 0–5 return the shared frames built in the static constructor, and any other
            // index gives null. A caller can therefore step through indexes until null to get
            // every event-log request.
            if (!CacheReadEventLog.ContainsKey(cmdIndex))
                return null;

            return CacheReadEventLog[cmdIndex];
        }

        public byte[] ReadMonthDrumsHistory(byte month)
        {
            // The month goes into byte 1 as given, without BCD conversion.
            return new byte[2] { 0x32, month };
        }

        public byte[] ReadDayDrumsHistory(DateTime dt)
        {
            // Five-byte request: 0x37, byte 1 left at zero from allocation, then BCD day, month
            // and last two year digits. DecodeReadDayDrumsHistory later compares these three date
            // bytes with the answer.
            byte[] outData = new byte[5];
            outData[0] = 0x37;


            outData[2] = DataConverter.Byte2BCD(dt.Day);
            outData[3] = DataConverter.Byte2BCD(dt.Month);
            outData[4] = DataConverter.Byte2BCD(dt.Year % 100);

            return outData;
        }

        public PlcMeterCommandAnswerTariffsDataAtDate DecodeReadDayDrumsHistory(byte[] outBytes, int outlength, byte[] inBytes, int inCount)
        {
            // Only 25-byte answers that echo 0x37 are accepted. If bytes 1–20 are all 0xff, the
            // record counts as empty and only its date, decoded from the request's bytes 2–4, is
            // filled. Otherwise, four 4-byte BCD counters at bytes 1–16 are scaled by 10 and
            // summed, as in ReadAnswerData.
            if (inBytes == null || outBytes == null || outlength < 5 || inCount != 25 || inBytes[0] != 0x37)
                return null;

            PlcMeterCommandAnswerTariffsDataAtDate ansdata = new PlcMeterCommandAnswerTariffsDataAtDate();

            ansdata.AggValues.Clear();
            ansdata.Empty = true;

            for (int i = 0; i < 20; i++)
            {
                if (inBytes[1 + i] != 0xff)
                {
                    ansdata.Empty = false;
                    break;
                }
            }

            DateTime tvaldt;
            if (ansdata.Empty)
            {
                if (!DataConverter.DateToDateTime(outBytes, 2, out tvaldt))
                    return null;

                ansdata.DrmDt = tvaldt;

                return ansdata;
            }


            uint intval;
            for (int i = 0; i < 4; i++)
            {
                if (!DataConverter.BCDUINT32(inBytes, 1 + 4 * i, 4, out intval))
                    return null;

                ansdata.TariffsValues[i].AI = intval * 10;
                ansdata.AggValues.AI += ansdata.TariffsValues[i].AI;
            }


            // Bytes 17–19 of the answer must repeat bytes 2–4 of the request, and any difference
            // gives null. The date is then decoded from the answer itself.
            for (int i = 0; i < 3; i++)
            {
                if (outBytes[2 + i] != inBytes[17 + i])
                    return null;
            }


            if (!DataConverter.DateToDateTime(inBytes, 17, out tvaldt))
                return null;

            ansdata.DrmDt = tvaldt;

            return ansdata;
        }
        #endregion







        #region LocalFunctions
        /// <summary>
        /// Создать исходящие данные команды
        /// </summary>
        /// <param name="cmdIndex"></param>
        /// <returns></returns>
        private static byte[] InternalCreateEventBookCmdOutData(int cmdIndex)
        {
            // Fixed event-log request frames by index: one-byte frames for 0–3, and two-byte
            // frames with a zero second byte for 4 and 5. Every other index returns null, which
            // ends the filling loop in the static constructor.
            if (cmdIndex == 0)
            {
                return new byte[] { 0x2b };
            }
            else if (cmdIndex == 1)
            {
                return new byte[] { 0x2c };
            }
            else if (cmdIndex == 2)
            {
                return new byte[] { 0x61 };
            }
            else if (cmdIndex == 3)
            {
                return new byte[] { 0x62 };
            }
            else if (cmdIndex == 4)
            {
                return new byte[] { 0x36, 0 };
            }
            else if (cmdIndex == 5)
            {
                return new byte[] { 0x35, 0 };
            }


            return null;
        }
        /// <summary>
        /// Распознать ответ
        /// </summary>
        /// <param name="outData"></param>
        /// <param name="outlength"></param>
        /// <param name="indata"></param>
        /// <param name="indatalength"></param>
        /// <param name="logbook"></param>
        /// <returns></returns>
        private static bool ParseEventBookCmdAnswer(byte[] outData, int outlength, byte[] indata, int indatalength, ref List< ConsumerMeterEventRecord > logbook)
        {
            // An answer is accepted only if it has at least 7 bytes and its first byte equals the
            // request's. The event type comes from the request's first byte through
            // ExtractEventCode. Records are appended to logbook, which ReadAnswerData clears
            // before the call.
            if (outData == null || outlength < 1 || indata == null || indatalength < 7 || indata[0] != outData[0])
                return false;

            enum_Energy_Meter_Event_Code cmdEvtCode;

            if (!ExtractEventCode(outData, outlength, out cmdEvtCode))
                return false;


            // For a request that maps to TerminalCoverOpen, answer byte 1 picks the actual event.
            // 0 and 1 give cover opening and closing, 2 and 3 terminal cover open and closed, and
            // any other value rejects the answer.
            if (cmdEvtCode == enum_Energy_Meter_Event_Code.TerminalCoverOpen)
            {
                switch (indata[1])
                {
                    case 0: cmdEvtCode = enum_Energy_Meter_Event_Code.CoverOpening; break;
                    case 1: cmdEvtCode = enum_Energy_Meter_Event_Code.CoverClosing; break;
                    case 2: cmdEvtCode = enum_Energy_Meter_Event_Code.TerminalCoverOpen; break;
                    case 3: cmdEvtCode = enum_Energy_Meter_Event_Code.TerminalCoverClosed; break;

                    default:
                        return false;

                }
            }


            ConsumerMeterEventRecord evt = new ConsumerMeterEventRecord()
            {
                eventCode = cmdEvtCode,
                MeterSpecificEventCode = 0

            };


            byte day, month, year;
            // Parametrization answers need 9 bytes. Bytes 1–5 are bit masks that
            // ExtractParametrizationCodes expands, and bytes 6–8 are a BCD day, month and year,
            // with year digits above 50 taken as 19xx. No record is added for evt itself; one
            // record is added per set bit instead.
            if (cmdEvtCode == enum_Energy_Meter_Event_Code.MeterParametrization)
            {
                if (indatalength < 9)
                    return false;

                if (!DataConverter.BCD2Byte(indata[6], out day))
                    return false;

                if (!DataConverter.BCD2Byte(indata[7], out month))
                    return false;

                if (!DataConverter.BCD2Byte(indata[8], out year))
                    return false;

                try
                {
                    evt.eventDt = new DateTime(year > 50 ? 1900 + year : 2000 + year, month, day);
                }
                catch
                {
                    return false;
                }
                
                ExtractParametrizationCodes(logbook, evt.eventDt, indata[1], indata[2], indata[3], indata[4], indata[5]);
            }
            else
            {
                // Every other event carries a time and date from byte 1. It becomes a single
                // record whose MeterSpecificEventCode is the event code's integer value.
                evt.MeterSpecificEventCode = (int)evt.eventCode;
                if(!DataConverter.TimeDateToDateTime(indata, 1, out evt.eventDt))
                    return false;

                logbook.Add(evt);
            }
            return true;
        }
        /// <summary>
        /// Детализация журнала настроек
        /// </summary>
        /// <param name="logbook"></param>
        /// <param name="evtDt"></param>
        /// <param name="ev3"></param>
        /// <param name="ev4"></param>
        /// <param name="ev5"></param>
        /// <param name="ev6"></param>
        /// <param name="ev7"></param>
        private static void ExtractParametrizationCodes(List< ConsumerMeterEventRecord > logbook, DateTime evtDt, byte ev3, byte ev4, byte ev5, byte ev6, byte ev7)
        {
            // The masks are expanded into command codes in a fixed order: ev6 and ev7 give codes
            // 0x00–0x0F, ev5 gives 0x10–0x17, and ev3 and ev4 give 0x70–0x7F. Each code becomes
            // one record carrying the given date and the code as MeterSpecificEventCode.
            List< byte > cmdList = new List<byte>();

            ExtractCmdCodes(0x00, cmdList, ev6, ev7);
            ExtractCmdCodes(0x10, cmdList, ev5);
            ExtractCmdCodes(0x70, cmdList, ev3, ev4);

            ConsumerMeterEventRecord rrec;

            foreach (byte cmd in cmdList)
            {
                rrec = new ConsumerMeterEventRecord() { eventDt = evtDt, MeterSpecificEventCode = cmd, eventCode = enum_Energy_Meter_Event_Code.MeterParametrization };

                logbook.Add(rrec);

                // Known setter codes get a more specific event code; codes not listed keep
                // MeterParametrization.
                switch ((EM203ParameterType)cmd)
                {
                    case EM203ParameterType.SetMeterDt:
                        rrec.eventCode = enum_Energy_Meter_Event_Code.SyncTime; 
                        break;

                    case EM203ParameterType.SetPowerLimit:
                        rrec.eventCode = enum_Energy_Meter_Event_Code.ChangePowerLimit; 
                        break;

                    case EM203ParameterType.SetReleMode:
                        rrec.eventCode = enum_Energy_Meter_Event_Code.ChangeReleMode; 
                        break;

                    case EM203ParameterType.SetEnergyMonthLimit:
                    case EM203ParameterType.SetEnergyTariffsLimits:
                        rrec.eventCode = enum_Energy_Meter_Event_Code.ChangeLimits; 
                        break;

                    case EM203ParameterType.SetTariffTable:
                    case EM203ParameterType.SetTariffsTableCompact:
                        rrec.eventCode = enum_Energy_Meter_Event_Code.ChangeTariffTable; 
                        break;

                    case EM203ParameterType.SetTariffsCount:
                        rrec.eventCode = enum_Energy_Meter_Event_Code.ChangeTariffCount; 
                        break;

                    case EM203ParameterType.SetLcdParams:
                    case EM203ParameterType.SetLcdTimeOut:
                    case EM203ParameterType.SetAddLcdParams: 
                        rrec.eventCode = enum_Energy_Meter_Event_Code.ChangeLcdParams; 
                        break;
                }
            }
        }
        /// <summary>
        /// Детализация кодов журнала настроек
        /// </summary>
        /// <param name="baseCmdCode"></param>
        /// <param name="cmdCodesList"></param>
        /// <param name="evcodes"></param>
        private static void ExtractCmdCodes(byte baseCmdCode, List< byte > cmdCodesList, params byte[] evcodes)
        {
            // Bits are numbered starting from the last mask and working backwards, and from bit 0
            // upwards within each mask, with the bit number added to baseCmdCode. With base 0x70,
            // ev3 = 0x01 and ev4 = 0x04, bit 2 of ev4 gives 0x72 and bit 0 of ev3 gives 0x78.
            // Codes are appended in that bit order.
            int curBit = 0;
            for (int i = evcodes.Length - 1; i >= 0; i--)
            {
                for (int j = 0; j < 8; j++)
                {
                    if ((evcodes[i] >> j & 0x01) > 0)
                    {
                        cmdCodesList.Add((byte)(baseCmdCode + curBit));
                    }

                    curBit++;
                }
            }
        }
        /// <summary>
        /// вычислить код события исходя из первого байта входящей команды
        /// </summary>
        /// <param name="outData"></param>
        /// <param name="outlength"></param>
        /// <param name="evtCode"></param>
        /// <returns></returns>
        private static bool ExtractEventCode(byte[] outData, int outlength, out enum_Energy_Meter_Event_Code evtCode)
        {
            // Maps the first byte of an event-log request to an event code. Any other byte gives
            // false and leaves evtCode at VoltageLossL1, which both callers ignore when false is
            // returned.
            evtCode = enum_Energy_Meter_Event_Code.VoltageLossL1;

            if (outData == null || outlength < 1)
                return false;


            EM203ParameterType cmdType = (EM203ParameterType)outData[0];
            switch (cmdType)
            {
                case EM203ParameterType.ReadLastPowerOff:
                    evtCode = enum_Energy_Meter_Event_Code.PowerFail;
                    break;
                case EM203ParameterType.ReadLastPowerOn:
                    evtCode = enum_Energy_Meter_Event_Code.PowerRestore;
                    break;
                case EM203ParameterType.ReadLastCoverOpen:
                    evtCode = enum_Energy_Meter_Event_Code.CoverOpening;
                    break;
                case EM203ParameterType.ReadBufferOpenClose:
                    evtCode = enum_Energy_Meter_Event_Code.TerminalCoverOpen;
                    break;
                case EM203ParameterType.ReadLastCoverClose:
                    evtCode = enum_Energy_Meter_Event_Code.CoverClosing;
                    break;
                case EM203ParameterType.ReadBufferParametrization:
                    evtCode = enum_Energy_Meter_Event_Code.MeterParametrization;
                    break;

                default:
                    return false;
            }

            return true;
        }
        #endregion




        #region Вспомогательные приватные поля
        /// <summary>
        /// Read request frames keyed by the integer value of EPLCIIParamType. Only the static
        /// constructor fills it, and every instance shares it.
        /// </summary>
        private static readonly SortedList<int, byte[]> Cache = new SortedList<int, byte[]>();
        /// <summary>
        /// Event-log request frames under keys 0–5, filled by the static constructor from
        /// InternalCreateEventBookCmdOutData.
        /// </summary>
        private static readonly SortedList<int, byte[]> CacheReadEventLog = new SortedList<int, byte[]>();
        #endregion
    }
}
