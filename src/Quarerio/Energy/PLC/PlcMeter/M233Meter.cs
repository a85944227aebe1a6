/*
 * Builds outgoing request byte frames for one meter type and turns the meter's answer bytes back
 * into typed answer objects. Requests for standard parameters and event-journal reads are built
 * once into two static tables and handed out by key. The parameter path runs CreateOutData, then
 * FromOutData to map a sent frame back to its tariff, phase and parameter, then ReadAnswerData to
 * decode the reply. Write commands follow the same path but may be split into two frames, with the
 * first part's command or answer passed back in while handling the second. MeterVariant and
 * MeterSoftVer on an instance change how event journals are requested and labelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.Common;
using Quarerio.Energy.PLC.PlcMeter.Commands;

namespace Quarerio.Energy.PLC.PlcMeter {
    public class M233Meter : IPlcMeter {

        /// <summary>
        /// Request frame for each supported parameter, keyed by the int value of EPLCIIParamType;
        /// filled once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly SortedList<int, byte[]> cache;
        /// <summary>
        /// Event-journal request frames keyed by a running index from 0; CreateEventBookCmdOutData
        /// looks them up here.
        /// </summary>
        private static readonly SortedList<int, byte[]> cacheReadEventLog;

        /// <summary>
        /// Runs once per process before first use; both tables are static, so entries added here
        /// are the only ones that ever exist.
        /// </summary>
        static M233Meter() {
            cache = new SortedList<int, byte[]>();
            cacheReadEventLog = new SortedList<int, byte[]>();
            M233Meter meter = new M233Meter();
            cache.Add((int)EPLCIIParamType.Current, new byte[] { 0x05/*Идентификатор п/п в МС-60*/, 0x00/*Тек. значения энергии и ГДМ, тек. дата и время*/, 6/*Пакет*/ });
            cache.Add((int)EPLCIIParamType.Day, new byte[] { 5/*Идентификатор п/п в МС-60*/, 205/*Однотарифные сутки, доп. данные*/, 6/*Пакет*/ });
            cache.Add((int)EPLCIIParamType.Month, new byte[] { 5/*Идентификатор п/п в МС-60*/, 189/*Однотарифный месяц, доп. данные*/, 6/*Пакет*/ });
            cache.Add((int)EPLCIIParamType.CurrMeterDt, new byte[] { 0x04, 0x00 });
            cache.Add((int)EPLCIIParamType.PowerLimit, new byte[] { 8, 0x19 });
            cache.Add((int)EPLCIIParamType.EnergyMonthTariffsLimitsRest, new byte[] { 8, 0x1A, 6 });
            cache.Add((int)EPLCIIParamType.Frequency, new byte[] { 0x08, 0x16, 0x40 });
            cache.Add((int)EPLCIIParamType.CurrU, new byte[] { 0x08, 0x16, 0x11 });
            cache.Add((int)EPLCIIParamType.CurrI, new byte[] { 0x08, 0x16, 0x21 });
            cache.Add((int)EPLCIIParamType.CurrP, new byte[] { 0x08, 0x16, 0x00 });
            cache.Add((int)EPLCIIParamType.CurrQ, new byte[] { 0x08, 0x16, 0x04 });
            cache.Add((int)EPLCIIParamType.CurrS, new byte[] { 0x08, 0x16, 0x08 });
            cache.Add((int)EPLCIIParamType.ReadReleMode, new byte[] { 8, 0x18 });
            // The event-book entry is the same frame as journal index 0, so a plain parameter
            // request for the event book always asks for that first journal.
            cache.Add((int)EPLCIIParamType.DynamicCmdEventBook, internalCreateEventBookCmdOutData(0));
            // This frame is byte-for-byte equal to the CurrMeterDt one; ReadAnswerData relies on
            // that when it resolves DynamicCmdLowCycle back through FromOutData.
            cache.Add((int)EPLCIIParamType.DynamicCmdLowCycle, new byte[] { 0x04, 0x00 });
            // Four zero bytes; FromOutData recognises exactly this shape (first byte 0, length 4,
            // all bytes zero) as SetMeterDtByConcentratorClock.
            cache.Add((int)EPLCIIParamType.SetMeterDtByConcentratorClock, new byte[4]);
            byte[] cmdOut = null;
            int idx = 0;
            // Fills indexes upward until internalCreateEventBookCmdOutData returns null; with the
            // builder below that yields indexes 0 to 9, ten entries.
            while (true) {
                cmdOut = internalCreateEventBookCmdOutData(idx);
                if (cmdOut == null)
                    break;
                cacheReadEventLog.Add(idx, cmdOut);
                ++idx;
            }
        }

        #region ManualCmd
        
        /// <summary>
        /// First byte of each frame; FromOutData and the command parser switch on it to pick the
        /// decoding branch.
        /// </summary>
        private enum EM233ParameterType {
            EnergyRegisters = 0x05,
            ReadMemory = 0x06,
            ReadJournal = 0x04,
            ReadParameter = 0x08,
            WriteParameter = 0x03,
            ReadProfileRelative = 0x16
        }

        /// <summary>
        /// Second byte of a journal-read frame, selecting which journal to read;
        /// ParseEventBookCmdAnswer switches on the same byte of the sent frame.
        /// </summary>
        internal enum EM233EventsArrayIdx {
            CurrentDateTime = 0x00,
            LostPowerRecord = 0x01,
            AdjustDateTimeRecord = 0x02,
            AdjustHolidayRecord = 0x08,
            AdjustTariffRecord = 0x07,
            ResetValuesRecord = 0x09,
            InitProfileRecord = 0x0A,
            LostPowerP1Record = 0x03,
            LostPowerP2Record = 0x04,
            LostPowerP3Record = 0x05,
            OpenCoverRecord = 0x12,
            ParametrizeMeter = 0x13,
            MagneticFieldAffect = 0x1A,
            PowerExceed = 0x06
        }

        /// <summary>
        /// Third byte of a journal-read frame, choosing between the last record and all records.
        /// </summary>
        internal enum EM233EventBookReadMode {
            LastRec = 0xFF,
            AllRecs = 0xFE
        }

        /// <summary>
        /// The month sits in the low four bits of the second byte, e.g. month 3 gives 0xB3.
        /// </summary>
        public byte[] ЧтениеПоказанийНаНачалоМесяца(byte month) {
            return new byte[] { 5, (byte)(0xB0 | month), 6 };
        }
        
        /// <summary>
        /// Upper bound on intervals per profile request; ЧтениеПрофиляНагрузки clamps larger counts
        /// to it.
        /// </summary>
        public const int ProfileReadOneRequestRecsCount = 8;

        /// <summary>
        /// The offset is written big-endian in two bytes and the count is clamped, so offset 300
        /// with 20 intervals gives 0x16, 0x03, 0x01, 0x2C, 8.
        /// </summary>
        public byte[] ЧтениеПрофиляНагрузки(ushort смещениеОтПослИнтервала, byte числоИнтервалов) {
            byte cntInt = числоИнтервалов;
            int ofsInt = смещениеОтПослИнтервала;
            if (cntInt > ProfileReadOneRequestRecsCount)
                cntInt = ProfileReadOneRequestRecsCount;
            return new byte[] {
                0x16/*профиль*/,
                0x03/*относительное смещение - 2 байта - от времени последнего интегрированного интервала*/,
                (byte)((ofsInt >> 8) & 0xFF), (byte)(ofsInt & 0xFF), cntInt
            };
        }

        /// <summary>
        /// Uses the whole array length as the payload size, so it throws on a null array rather
        /// than returning null like the sized overload.
        /// </summary>
        public PlcMeterCommandAnswerProfileData ОтветЧтениеПрофиляНагрузки(byte[] вхДанные, int постояннаяСч, int defPeriodMin) {
            return ОтветЧтениеПрофиляНагрузки(вхДанные, вхДанные.Length, постояннаяСч, defPeriodMin);
        }

        /// <summary>
        /// Decodes consecutive 15-byte profile blocks; a payload that is empty or not a whole
        /// number of blocks returns null before any parsing.
        /// </summary>
        public PlcMeterCommandAnswerProfileData ОтветЧтениеПрофиляНагрузки(byte[] вхДанные, int вхРазмер, int постояннаяСч, int defPeriodMin) {
            byte[] buf = вхДанные;
            if (buf == null || вхРазмер <= 0 || вхРазмер % ProfileDataBlock.BlockSize != 0)
                return null;
            // RecInterval starts at the caller's default and is overwritten by each accepted
            // block, so the last block with a nonzero period wins.
            PlcMeterCommandAnswerProfileData ans = new PlcMeterCommandAnswerProfileData() {
                RecInterval = defPeriodMin };
            // The loop bound idx*15 <= size-15 lets every block start that still has 15 bytes
            // after it run; a 45-byte payload gives blocks 0, 1 and 2.
            for (int idxRec = 0; idxRec * ProfileDataBlock.BlockSize <= вхРазмер - ProfileDataBlock.BlockSize; ++idxRec) {
                ProfileDataBlock blk = new ProfileDataBlock(buf, idxRec * ProfileDataBlock.BlockSize);
                // Blocks with a zero period are skipped entirely and add no record.
                if (blk.Period_min > 0) {
                    ans.RecInterval = blk.Period_min;
                    PlcMeterProfileRecValue val = new PlcMeterProfileRecValue();
                    // Counts become energy by count*1000/(2*constant); with a constant of 5000 a
                    // raw 500 gives 500*1000/10000 = 50.
                    val.AI = blk.actimp * 1000.0 / (2 * постояннаяСч);
                    // An all-ones 16-bit value marks a missing channel and becomes null; active
                    // import has no such check and is always converted.
                    val.AO = blk.actexp == UInt16.MaxValue ? null : (double?)(blk.actexp * 1000.0 / (2 * постояннаяСч));
                    
                    val.RI = blk.reactimp == UInt16.MaxValue ? null : (double?)(blk.reactimp * 1000.0 / (2 * постояннаяСч));
                    val.RO = blk.reactexp == UInt16.MaxValue ? null : (double?)(blk.reactexp * 1000.0 / (2 * постояннаяСч));
                    
                    val.RecDt = blk.RecDt;
                    ans.RecList.Add(val);
                }
            }
            // Returns null when no block was accepted and the default period was zero or negative.
            if (ans.RecInterval > 0)
                return ans;
            return null;
        }

        /// <summary>
        /// One 15-byte profile record: state byte, five date bytes, period in minutes, then four
        /// little-endian 16-bit counters.
        /// </summary>
        internal struct ProfileDataBlock {
            [Flags]
            public enum State {
                OverFlow = 0x01,
                NotFullRec = 0x02,
                MemReset = 0x04,
                DstOff = 0x08,
                /// <summary>
                /// State flags are single bits, so several can be set in one state byte at once.
                /// </summary>
                mem17Bit = 0x10
            };
            public const int BlockSize = 15;
            public State RecState;
            public DateTime RecDt;
            public byte Period_min;
            public ushort actimp, actexp, reactimp, reactexp;

            /// <summary>
            /// Reads from index onward without bounds checks; the caller guarantees that 15 bytes
            /// remain.
            /// </summary>
            public ProfileDataBlock(byte[] buf, int index) {
                RecState = (State)buf[index++];
                // The date converter's success flag is ignored, so RecDt holds whatever it wrote
                // out even when conversion fails.
                DataConverter.ProfileTimeDateToDateTimeM233(buf, index, out RecDt);
                index += 5;
                Period_min = buf[index++];
                // Low byte first: bytes 0x34, 0x12 give 0x1234.
                actimp = (ushort)(buf[index++] | (buf[index++] << 8));
                actexp = (ushort)(buf[index++] | (buf[index++] << 8));
                reactimp = (ushort)(buf[index++] | (buf[index++] << 8));
                reactexp = (ushort)(buf[index++] | (buf[index++] << 8));
            }
        }

        public byte[] ЧтениеВерсииПО() {
            return new byte[] { 0x08/*параметрирование*/, 0x03/*считать версию ПО*/ };
        }

        /// <summary>
        /// Exactly three bytes are required; they pack big-endian into one int, so 09 00 00 gives
        /// 0x90000, the same packing CreateEventBookCmdOutData compares MeterSoftVer against.
        /// </summary>
        public PlcMeterCommandAnswerMeterSoftVerData ОтветЧтениеВерсииПО(byte[] вхДанные, int вхРазмер) {
            if (вхДанные == null || вхРазмер != 3)
                return null;
            PlcMeterCommandAnswerMeterSoftVerData ans = new PlcMeterCommandAnswerMeterSoftVerData() {
                Version = (вхДанные[0] << 16) | (вхДанные[1] << 8) | вхДанные[2],
            };
            return ans;
        }

        public byte[] ЧтениеВариантаИсполнения() {
            return new byte[] { 0x08/*параметрирование*/, 0x12/*считать варианту исполнения*/}; 
        }

        /// <summary>
        /// Passes the array length as the size, so a null array throws here instead of reaching the
        /// null check.
        /// </summary>
        public PlcMeterCommandAnswerMeterVariantData ОтветЧтениеВариантаИсполнения(byte[] вхДанные) {
            return ОтветЧтениеВариантаИсполнения(вхДанные, вхДанные.Length);
        }

        
        /// <summary>
        /// Requires exactly six bytes; the low nibble of the second byte selects the meter
        /// constant, and any nibble above 5 rejects the whole answer with null.
        /// </summary>
        public PlcMeterCommandAnswerMeterVariantData ОтветЧтениеВариантаИсполнения(byte[] вхДанные, int вхРазмер) {
            if (вхДанные == null || вхРазмер != 6)
                return null;
            PlcMeterCommandAnswerMeterVariantData ans = new PlcMeterCommandAnswerMeterVariantData();
            switch (вхДанные[1] & 0x0F) {
                case 0:
                    ans.MeterConstant = 5000;
                    break;
                case 1:
                    ans.MeterConstant = 25000;
                    break;
                case 2:
                    ans.MeterConstant = 1250;
                    break;
                case 3:
                    ans.MeterConstant = 500;
                    break;
                case 4:
                    ans.MeterConstant = 1000;
                    break;
                case 5:
                    ans.MeterConstant = 250;
                    break;
                default:
                    return null;
            }
            // The six bytes are packed little-endian into a long; byte 4 lands in bits 32 to 39,
            // which the event-journal parser tests through MeterVariant.
            ans.MeterVariant = вхДанные[0] | ((long)вхДанные[1] << 8) | ((long)вхДанные[2] << 16) | ((long)вхДанные[3] << 24) |
                ((long)вхДанные[4] << 32) | ((long)вхДанные[5] << 40);
            return ans;
        }

        #endregion

        #region IPLCMeter
        
        /// <summary>
        /// Tested bit-wise in ParseEventBookCmdAnswer to relabel cover events; zero after
        /// construction.
        /// </summary>
        public long MeterVariant { get; set; }

        /// <summary>
        /// Compared with 0x90000 to decide whether journal indexes 8 and above may be requested.
        /// </summary>
        public int MeterSoftVer { get; set; }

        /// <summary>
        /// Start offsets of five 16-byte groups in an energy answer; five groups of 16 cover the
        /// 80-byte answer length that ReadAnswerData accepts.
        /// </summary>
        private readonly byte[] _drumsMemoryShifts = new byte[] { 0, 16, 32, 48, 64 };

        public M233Meter() {
            MeterVariant = 0;
        }

        /// <summary>
        /// Each accepted parameter needs a specific tariff and, except Frequency, a specific phase;
        /// Frequency is accepted for any phase when the tariff is NoTariff.
        /// </summary>
        public bool CheckSupportedParameter(EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype) {
            if (tarif == EPLCIITarif.All && phase == EPLCIIPhase.Agg && ptype == EPLCIIParamType.Current)
                return true;
            if (tarif == EPLCIITarif.All && phase == EPLCIIPhase.Agg && ptype == EPLCIIParamType.Day)
                return true;
            if (tarif == EPLCIITarif.All && phase == EPLCIIPhase.Agg && ptype == EPLCIIParamType.Month)
                return true;
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.CurrMeterDt)
                return true;
            if (tarif == EPLCIITarif.NoTariff && ptype == EPLCIIParamType.Frequency)
                return true;
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.All && ptype == EPLCIIParamType.CurrU)
                return true;
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.All && ptype == EPLCIIParamType.CurrI)
                return true;
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.All && ptype == EPLCIIParamType.CurrP)
                return true;
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.All && ptype == EPLCIIParamType.CurrQ)
                return true;
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.All && ptype == EPLCIIParamType.CurrS)
                return true;
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.PowerLimit)
                return true;
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.ReadReleMode)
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
        /// Returns the shared cached array itself rather than a copy, so a caller that writes into
        /// it changes the frame for every later request; tariff and phase are ignored and cmdpart2
        /// is always null here.
        /// </summary>
        public byte[] CreateOutData(EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype, out byte[] cmdpart2) {
            cmdpart2 = null;
            if (!cache.ContainsKey((int)ptype))
                return null;
            return cache[(int)ptype];
        }

        /// <summary>
        /// Reverses CreateOutData: the out values get defaults first so they are assigned on every
        /// return path, and false means the frame is not a known parameter request.
        /// </summary>
        public bool FromOutData(byte[] outdata, int outlength, out EPLCIITarif tarif, out EPLCIIPhase phase, out EPLCIIParamType ptype) {
            tarif = EPLCIITarif.All; phase = EPLCIIPhase.Agg; ptype = EPLCIIParamType.Current;
            if (outdata == null || outlength < 1)
                return false;
            switch ((EM233ParameterType)outdata[0]) {
                // Only the four-zero-byte frame matches here; any other frame starting with 0 is
                // rejected.
                case 0:
                    if (outlength == 4 && BitConverter.ToInt32(outdata, 0) == 0) {
                        tarif = EPLCIITarif.NoTariff;
                        phase = EPLCIIPhase.NoPhase;
                        ptype = EPLCIIParamType.SetMeterDtByConcentratorClock;
                    } else {
                        return false;
                    }
                    break;
                case EM233ParameterType.EnergyRegisters:
                    // Needs at least three bytes so both selector bytes can be read.
                    if (outlength <= 2)
                        return false;
                    if (outdata[1] == 0x00 && outdata[2] == 0x06)//"Тек. значения энергии и ГДМ, тек. дата и время"
                        ptype = EPLCIIParamType.Current;
                    else if (outdata[1] == 0xCD && outdata[2] == 0x06)//"Однотарифные сутки, доп. данные"
                        ptype = EPLCIIParamType.Day;
                    else if (outdata[1] == 0xBD && outdata[2] == 0x06)//"Однотарифный месяц, доп. данные"
                        ptype = EPLCIIParamType.Month;
                    else
                        return false;
                    break;
                case EM233ParameterType.ReadJournal:
                    // A journal frame whose second byte is 0 is the meter date-time read; any
                    // other second byte, or a frame of length 1, is treated as an event-book read.
                    if (outlength > 1 && outdata[1] == 0x00) {
                        tarif = EPLCIITarif.NoTariff;
                        phase = EPLCIIPhase.NoPhase;
                        ptype = EPLCIIParamType.CurrMeterDt;
                    } else {
                        tarif = EPLCIITarif.NoTariff;
                        phase = EPLCIIPhase.NoPhase;
                        ptype = EPLCIIParamType.DynamicCmdEventBook;
                    }
                    break;
                case EM233ParameterType.ReadParameter:
                    // Needs a second byte; the 0x16 sub-case additionally demands exactly three
                    // bytes so the third selector byte exists.
                    if (outlength <= 1)
                        return false;
                    byte param = outdata[1];
                    switch (param) {
                        case 0x19:
                            tarif = EPLCIITarif.NoTariff;
                            phase = EPLCIIPhase.NoPhase;
                            ptype = EPLCIIParamType.PowerLimit;
                            break;
                        case 0x1A:
                            tarif = EPLCIITarif.All;
                            phase = EPLCIIPhase.Agg;
                            ptype = EPLCIIParamType.EnergyMonthTariffsLimitsRest;
                            break;
                        case 0x16:
                            if (outlength != 3)
                                return false;
                            switch (outdata[2]) {
                                case 0x40:
                                    tarif = EPLCIITarif.NoTariff;
                                    phase = EPLCIIPhase.NoPhase;
                                    ptype = EPLCIIParamType.Frequency;
                                    break;
                                case 0x11:
                                    tarif = EPLCIITarif.NoTariff;
                                    phase = EPLCIIPhase.All;
                                    ptype = EPLCIIParamType.CurrU;
                                    break;
                                case 0x21:
                                    tarif = EPLCIITarif.NoTariff;
                                    phase = EPLCIIPhase.All;
                                    ptype = EPLCIIParamType.CurrI;
                                    break;
                                case 0x00:
                                    tarif = EPLCIITarif.NoTariff;
                                    phase = EPLCIIPhase.All;
                                    ptype = EPLCIIParamType.CurrP;
                                    break;
                                case 0x04:
                                    tarif = EPLCIITarif.NoTariff;
                                    phase = EPLCIIPhase.All;
                                    ptype = EPLCIIParamType.CurrQ;
                                    break;
                                case 0x08:
                                    tarif = EPLCIITarif.NoTariff;
                                    phase = EPLCIIPhase.All;
                                    ptype = EPLCIIParamType.CurrS;
                                    break;
                                default:
                                    return false;
                            }
                            break;
                        case 0x18:
                            tarif = EPLCIITarif.NoTariff;
                            phase = EPLCIIPhase.NoPhase;
                            ptype = EPLCIIParamType.ReadReleMode;
                            break;
                        default:
                            return false;
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Picks a decoder from the tariff, phase and parameter triple, checks the exact answer
        /// length it expects, and reuses cmd as the answer object when DataConverter can cast it;
        /// any mismatch returns null.
        /// </summary>
        public PlcMeterCommandAnswerBase ReadAnswerData(PlcMeterCommandAnswerBase cmd, EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype, 
                byte[] outdata, byte[] answer, int answerlength) {
            if (answer == null || answerlength < 2)
                return null;
            if (tarif == EPLCIITarif.All && phase == EPLCIIPhase.Agg && (ptype == EPLCIIParamType.Current || ptype == EPLCIIParamType.Day || ptype == EPLCIIParamType.Month)) {
                // Only 80 bytes are decoded even when 96 arrive; the extra 16 bytes are accepted
                // but unread.
                if (answerlength != 80 && answerlength != 96)//расширяемый формат
                    return null;
                PlcMeterCommandAnswerTariffsData ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerTariffsData>(cmd);
                // Group i fills TariffsValues[i]; any index at or past the length of TariffsValues
                // fills AggValues instead.
                for (int i = 0; i < _drumsMemoryShifts.Length; ++i) {
                    PlcMeterValue val;
                    if (i >= ans.TariffsValues.Length)
                        val = ans.AggValues;
                    else
                        val = ans.TariffsValues[i];
                    int shift = _drumsMemoryShifts[i];
                    // Active import is stored as read; the other three channels are left untouched
                    // when the meter sends all ones.
                    val.AI = DataConverter.GetUInt32(answer, shift);
                    UInt32 x = DataConverter.GetUInt32(answer, 4 + shift);
                    if (x != UInt32.MaxValue)
                        val.AO = x;
                    x = DataConverter.GetUInt32(answer, 8 + shift);
                    if (x != UInt32.MaxValue)
                        val.RI = x;
                    x = DataConverter.GetUInt32(answer, 12 + shift);
                    if (x != UInt32.MaxValue)
                        val.RO = x;
                }
                return ans;
            } else if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.CurrMeterDt) {
                // A date-time answer must be exactly eight bytes; a failed conversion returns null
                // rather than a partly filled answer.
                if (answerlength != 8)
                    return null;
                PlcMeterCommandAnswerCurrMeterDt ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrMeterDt>(cmd);
                DateTime dt;
                if (!DataConverter.TimeDateToDateTimeM233(answer, 0, out dt))
                    return null;
                ans.MeterDt = dt;
                return ans;
            } else if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && (ptype == EPLCIIParamType.PowerLimit || ptype == EPLCIIParamType.Frequency)) {
                if (answerlength != 3)
                    return null;
                PlcMeterCommandAnswerCurrParameterData ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrParameterData>(cmd);
                // Three bytes are ordered high, low, middle: bytes 00 88 13 give 0x001388 = 5000,
                // divided by 100 to 50.00.
                ans.Value = ((answer[0] << 16) | (answer[2] << 8) | (answer[1])) / 100f;
                return ans;

            }
            if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.All && (ptype == EPLCIIParamType.CurrI || ptype == EPLCIIParamType.CurrU)) {
                if (answerlength != 9)
                    return null;
                PlcMeterCommandAnswerCurrPhasesParameterData ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrPhasesParameterData>(cmd);
                // Same three-byte order as the single value per phase; current is divided by 1000
                // and voltage by 100.
                int mnog = 100;
                if (ptype == EPLCIIParamType.CurrI)
                    mnog = 1000;
                ans.ValueL1 = ((answer[0] << 16) | (answer[2] << 8) | (answer[1])) / (float)mnog;
                ans.ValueL2 = ((answer[3] << 16) | (answer[5] << 8) | (answer[4])) / (float)mnog;
                ans.ValueL3 = ((answer[6] << 16) | (answer[8] << 8) | (answer[7])) / (float)mnog;
                return ans;
            } if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.All && (ptype == EPLCIIParamType.CurrP || ptype == EPLCIIParamType.CurrQ || 
                    ptype == EPLCIIParamType.CurrS)) {
                if (answerlength != 12)
                    return null;
                PlcMeterCommandAnswerCurrPhasesPowerData ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerCurrPhasesPowerData>(cmd);
                // The top two bits of each group's first byte are masked off the magnitude and
                // used below as direction flags.
                ans.PValueLAgg = (((answer[0] & 0x3F) << 16) | (answer[2] << 8) | (answer[1])) / 100f;
                ans.PValueL1 = (((answer[3] & 0x3F) << 16) | (answer[5] << 8) | (answer[4])) / 100f;
                ans.PValueL2 = (((answer[6] & 0x3F) << 16) | (answer[8] << 8) | (answer[7])) / 100f;
                ans.PValueL3 = (((answer[9] & 0x3F) << 16) | (answer[11] << 8) | (answer[10])) / 100f;
                // Bit 7 sets the sign for active power and bit 6 for reactive power; apparent
                // power is never negated.
                if (ptype == EPLCIIParamType.CurrP) {
                    if (((answer[0] >> 7) & 1) > 0)
                        ans.PValueLAgg *= -1;
                    if (((answer[3] >> 7) & 1) > 0)
                        ans.PValueL1 *= -1;
                    if (((answer[6] >> 7) & 1) > 0)
                        ans.PValueL2 *= -1;
                    if (((answer[9] >> 7) & 1) > 0)
                        ans.PValueL3 *= -1;
                } else if (ptype == EPLCIIParamType.CurrQ) {
                    if (((answer[0] >> 6) & 1) > 0)
                        ans.PValueLAgg *= -1;
                    if (((answer[3] >> 6) & 1) > 0)
                        ans.PValueL1 *= -1;
                    if (((answer[6] >> 6) & 1) > 0)
                        ans.PValueL2 *= -1;
                    if (((answer[9] >> 6) & 1) > 0)
                        ans.PValueL3 *= -1;
                }
                return ans;
            } else if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.ReadReleMode) {
                if (answerlength != 2)
                    return null;
                PlcMeterCommandAnswerReadReleMode ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerReadReleMode>(cmd);
                // Bit 1 of the first byte gives the limit mode and bit 1 of the second byte gives
                // the relay state, where a set bit means off.
                if (((answer[0] >> 1) & 1) > 0)
                    ans.LimitMode = ELimitMode.On;
                else
                    ans.LimitMode = ELimitMode.Off;
                if (((answer[1] >> 1) & 1) > 0)
                    ans.Mode = EReleMode.ReleOFF;
                else
                    ans.Mode = EReleMode.ReleOn;
                return ans;
            } else if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && ptype == EPLCIIParamType.DynamicCmdEventBook) {
                PlcMeterCommandAnswerReadLogBook ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterCommandAnswerReadLogBook>(cmd);
                // The record list is cleared so a reused answer object holds only this reply's
                // events; outdata is read for its length with no null check on this path.
                ans.LogBookRecords.Clear();
                if (!ParseEventBookCmdAnswer(outdata, outdata.Length, answer, answerlength, ref ans.LogBookRecords))
                    return null;
                return ans;
            } else if (tarif == EPLCIITarif.NoTariff && phase == EPLCIIPhase.NoPhase && 
                    ptype == EPLCIIParamType.DynamicCmdLowCycle) {
                // The low-cycle frame equals the date-time frame, so FromOutData resolves it to
                // CurrMeterDt and the recursive call decodes it; FromOutData never returns
                // DynamicCmdLowCycle, so the recursion goes only one level.
                if (outdata == null)
                    return null;
                EPLCIITarif xtarif; EPLCIIPhase xphase; EPLCIIParamType xptype;
                if (!FromOutData(outdata, outdata.Length, out xtarif, out xphase, out xptype))
                    return null;
                return ReadAnswerData(cmd, xtarif, xphase, xptype, outdata, answer, answerlength);
            }
            return null;
        }

        /// <summary>
        /// Exactly seven command types are accepted; every other type, and null, gives false.
        /// </summary>
        public bool CheckSupportedCommand(PlcMeterCommandBase cmd) {
            if (cmd == null)
                return false;
            if (cmd.cmdType == EPlcMeterDirectCommandType.SetTariffTable ||
                cmd.cmdType == EPlcMeterDirectCommandType.SetReleMode ||
                cmd.cmdType == EPlcMeterDirectCommandType.SetPowerLimit ||
                cmd.cmdType == EPlcMeterDirectCommandType.SetTariffsCount ||
                cmd.cmdType == EPlcMeterDirectCommandType.SetDstOnOff ||
                cmd.cmdType == EPlcMeterDirectCommandType.DirectCmd ||
                cmd.cmdType == EPlcMeterDirectCommandType.SetHolyDaysOfMonth)
                return true;
            return false;
        }
        
        /// <summary>
        /// Builds the first frame and, for commands that need two frames, sets cmdpart2 to the
        /// second; the caller must send both in that order.
        /// </summary>
        public byte[] CreateOutData(PlcMeterCommandBase cmd, out byte[] cmdpart2) {
            cmdpart2 = null;
            if (!CheckSupportedCommand(cmd))
                return null;
            byte[] outdata = null;
            switch (cmd.cmdType) {
                case EPlcMeterDirectCommandType.SetTariffTable:
                    // The command's interval list is trimmed to 15 and then padded to 16 in place,
                    // so the caller's object is changed; padding entries start at 24:00 and reuse
                    // the first interval's tariff.
                    PlcMeterCommandSetTariffsTable tab = cmd as PlcMeterCommandSetTariffsTable;
                    if (tab.TariffIntervalsList.Count <= 0)
                        return null;
                    while (tab.TariffIntervalsList.Count > 15)
                        tab.TariffIntervalsList.RemoveAt(tab.TariffIntervalsList.Count - 1);
                    while (tab.TariffIntervalsList.Count <= 15)
                        tab.TariffIntervalsList.Add(new TariffInterval() 
                            { EndTime = new TimeSpan(24, 0, 0), StartTime = new TimeSpan(24, 0, 0), TariffNum = tab.TariffIntervalsList[0].TariffNum });
                    ushort v = (ushort)tab.TariffsMonths;
                    byte vDays = (byte)tab.TariffsDays;
                    outdata = new byte[21];
                    outdata[0] = 0x03;
                    outdata[1] = 0x1D;
                    outdata[2] = (byte)(v>>8);
                    outdata[3] = (byte)(v & 0xFF);
                    outdata[4] = vDays;
                    // Bit 4 of the high month byte marks the second frame; FromOutData tests that
                    // bit to merge it into the first part and masks it off when reading the
                    // months.
                    v |= 0x1000;
                    cmdpart2 = new byte[21];
                    cmdpart2[0] = 0x03;
                    cmdpart2[1] = 0x1D;
                    cmdpart2[2] = (byte)(v >> 8);
                    cmdpart2[3] = (byte)(v & 0xFF);
                    cmdpart2[4] = vDays;
                    // Sixteen intervals at two bytes each fill bytes 5 to 20 of both 21-byte
                    // frames, intervals 0 to 7 in the first and 8 to 15 in the second.
                    for (int idxInt = 0; idxInt < tab.TariffIntervalsList.Count; ++idxInt) {
                        if (idxInt < 8) {
                            outdata[5 + 2 * idxInt] = (byte)tab.TariffIntervalsList[idxInt].StartTime.Minutes;
                            // Hours take the low five bits and tariff number plus one the top
                            // three: 07:30 on tariff 0 gives 30 and 7 | 32 = 39.
                            outdata[5 + 2 * idxInt + 1] = (byte)((byte)tab.TariffIntervalsList[idxInt].StartTime.TotalHours | (((byte)tab.TariffIntervalsList[idxInt].TariffNum + 1) << 5));
                        } else {
                            cmdpart2[5 + 2 * (idxInt - 8)] = (byte)tab.TariffIntervalsList[idxInt].StartTime.Minutes;
                            cmdpart2[5 + 2 * (idxInt - 8) + 1] = (byte)((byte)tab.TariffIntervalsList[idxInt].StartTime.TotalHours | (((byte)tab.TariffIntervalsList[idxInt].TariffNum + 1) << 5));
                        }
                    }
                    break;
                case EPlcMeterDirectCommandType.SetHolyDaysOfMonth:
                    {
                        PlcMeterCommandSetHolyDaysOfMonth hd = cmd as PlcMeterCommandSetHolyDaysOfMonth;
                        outdata = new byte[7];
                        outdata[0] = 0x03;
                        outdata[1] = 0x1E;
                        outdata[2] = (byte)hd.Month;
                        // Days map to bit j of byte 3+i as day 8i+j+1, e.g. day 10 sets bit 1 of
                        // byte 4; only 31 bits are written, so the top bit of the last byte stays
                        // clear.
                        for (int i = 0; i < 4; ++i)
                            for (int j = 0; j < 8; ++j)
                                if ((8 * i + j) < 31)
                                    outdata[3 + i] |= (byte)(((hd.HolyDaysList.Contains(8 * i + j + 1)) ? 1 : 0) << j);
                        break;
                    }
                case EPlcMeterDirectCommandType.SetReleMode:
                    // A relay-off request sends 1 and any other mode sends 0.
                    outdata = new byte[] { 0x03, 0x31, (byte)(((cmd as PlcMeterCommandSetReleMode).Mode == EReleMode.ReleOFF) ? 0x01 : 0x00) };
                    break;
                case EPlcMeterDirectCommandType.SetDstOnOff:
                    // The value is inverted: 0 when daylight saving is on, 1 when off.
                    outdata = new byte[] { 0x03, 0x18, (byte)(((cmd as PlcMeterCommandSetDstMode).DstOn) ? 0x00 : 0x01) };
                    break;
                case EPlcMeterDirectCommandType.SetPowerLimit:
                    // The limit is scaled by 100 and kept to 24 bits, then sent big-endian in
                    // three bytes; a limit of 50 becomes 5000, bytes 00 13 88.
                    int v0 = ((cmd as PlcMeterCommandSetPowerLimit).PowerLimit * 100) & 0xFFFFFF;
                    PlcMeterCommandSetPowerLimit ch = cmd as PlcMeterCommandSetPowerLimit;
                    // With limiting on, the value frame goes first and the mode frame second; with
                    // limiting off the order is reversed, so the mode change is sent before the
                    // value.
                    if (ch.PowerMode == ELimitMode.On) {
                        outdata = new byte[] { 0x03, 0x2C, (byte)((v0 >> 16) & 0xFF), (byte)((v0 >> 8) & 0xFF), (byte)((v0) & 0xFF & 0xFF) };
                        cmdpart2 = new byte[] { 0x03, 0x2D, (byte)((ch.PowerMode == ELimitMode.On) ? 0x01 : 0x00) };
                    } else {
                        outdata = new byte[] { 0x03, 0x2D, (byte)((ch.PowerMode == ELimitMode.On) ? 0x01 : 0x00) };
                        cmdpart2 = new byte[] { 0x03, 0x2C, (byte)((v0 >> 16) & 0xFF), (byte)((v0 >> 8) & 0xFF), (byte)((v0) & 0xFF & 0xFF) };
                    }
                    break;
                case EPlcMeterDirectCommandType.SetTariffsCount:
                    // Sends 0 for more than one tariff and 1 otherwise.
                    outdata = new byte[] { 0x03, 0x2A, (byte)(((cmd as PlcMeterCommandSetTariffsCount).TariffsCount > 1) ? 0x00 : 0x01) };
                    break;
                case EPlcMeterDirectCommandType.DirectCmd:
                    // The caller's raw bytes are sent as they are, without checks or a copy.
                    outdata = (cmd as PlcMeterCommandDirectCmd).outData;
                    break;
                default:
                    return null;
            }
            return outdata;
        }

        /// <summary>
        /// Turns a sent write frame back into a command object; lookpart2 asks the caller to pass
        /// the result back as cmdPart1 when the next frame arrives, and any frame matching no
        /// branch is returned as a direct command, so this method returns false only on null or
        /// empty input.
        /// </summary>
        public bool FromOutData(byte[] outdata, int outlength, out PlcMeterCommandBase cmd, out bool lookpart2, PlcMeterCommandBase cmdPart1) {
            cmd = null;
            lookpart2 = false;
            if (outdata == null || outlength < 1)
                return false;
            switch ((EM233ParameterType)outdata[0]) {
                case EM233ParameterType.WriteParameter:
                    if (outlength < 3)
                        return false;
                    if (outdata[1] == 0x1D/*Замена всех тарифных таблиц*/ && outlength == 21) {
                        PlcMeterCommandSetTariffsTable tab;
                        // A second tariff frame, with bit 4 set, appends to the first part's
                        // table; otherwise a new table is started and the caller is told to expect
                        // a second frame.
                        if (cmdPart1 != null && cmdPart1 is PlcMeterCommandSetTariffsTable && ((outdata[2] >> 4) & 1) > 0)
                            tab = cmdPart1 as PlcMeterCommandSetTariffsTable;
                        else {
                            tab = new PlcMeterCommandSetTariffsTable(false);
                            lookpart2 = true;
                        }
                        tab.TariffsMonths = (ETariffMonths)((outdata[2] & 0x0F) << 8 | (outdata[3]));
                        tab.TariffsDays = (ETariffDaysOfWeek)(outdata[4]);
                        // A 21-byte frame holds eight intervals, so one part yields 8 entries and
                        // two merged parts yield 16.
                        for (int idx = 5; idx < outlength; idx += 2) {
                            int minutes = outdata[idx];
                            int tariff = outdata[idx + 1] >> 5;
                            int hours = (outdata[idx + 1]) & 0x1F;
                            tab.TariffIntervalsList.Add(new TariffInterval() { StartTime = new TimeSpan(hours, minutes, 0), TariffNum = (ETariffNum)(tariff - 1) });
                        }
                        // End times are rebuilt from the next interval's start each time, so after
                        // a second part the end times of the whole merged list are recomputed.
                        for (int i = 0; i < tab.TariffIntervalsList.Count - 1; ++i) {
                            TariffInterval tint = tab.TariffIntervalsList[i];
                            tint.EndTime = tab.TariffIntervalsList[i + 1].StartTime;
                            tab.TariffIntervalsList[i] = tint;
                        }
                        if (tab.TariffIntervalsList.Count > 0) {
                            TariffInterval tint = tab.TariffIntervalsList[tab.TariffIntervalsList.Count - 1];
                            tint.EndTime = new TimeSpan(24, 0, 0);
                            tab.TariffIntervalsList[tab.TariffIntervalsList.Count - 1] = tint;
                        }
                        cmd = tab;
                        return true;
                    } else if (outdata[1] == 0x1E && outlength == 7) {
                        cmd = new PlcMeterCommandSetHolyDaysOfMonth() { Month = (PlcMeterCommandSetHolyDaysOfMonth.EMonth)outdata[2] };
                        for (int i = 0; i < 4; ++i)
                            for (int j = 0; j < 8; ++j)
                                if ((outdata[i + 3] & (1 << j)) > 0)
                                    (cmd as PlcMeterCommandSetHolyDaysOfMonth).HolyDaysList.Add(8 * i + j + 1);
                        return true;
                    } else if (outdata[1] == 0x31/*Реле*/ && outlength == 3) {
                        cmd = new PlcMeterCommandSetReleMode() {
                            Mode = (outdata[2] > 0) ? EReleMode.ReleOFF : EReleMode.ReleOn
                        };
                        return true;
                    } else if (outdata[1] == 0x18 && outlength == 3) {
                        // Reverses CreateOutData's inversion: a zero byte means daylight saving
                        // on.
                        cmd = new PlcMeterCommandSetDstMode() { DstOn = ((outdata[2] > 0) ? 0 : 1) > 0 };
                        return true;
                    } else if (outdata[1] == 0x2C || outdata[1] == 0x2D) {
                        if (outlength >= 3) {
                            // A mode frame after a power-limit first part updates that command in
                            // place; a mode frame with no such first part falls through to a
                            // direct command.
                            if (cmdPart1 != null && cmdPart1 is PlcMeterCommandSetPowerLimit && outdata[1] == 0x2D && outlength == 3) {
                                cmd = cmdPart1;
                                (cmdPart1 as PlcMeterCommandSetPowerLimit).PowerMode = (outdata[2] > 0) ? ELimitMode.On : ELimitMode.Off;
                                return true;
                            }
                            if (outdata[1] == 0x2C && outlength == 5) {
                                // Rebuilds the 24-bit big-endian value and divides by 100 with
                                // integer division, undoing the scaling in CreateOutData.
                                cmd = new PlcMeterCommandSetPowerLimit() { PowerLimit = ((outdata[2] << 16) | (outdata[3] << 8) + outdata[4]) / 100 };
                                return true;
                            }
                        }
                    } else if (outdata[1] == 0x2A && outlength == 3) {
                        // Reverses CreateOutData: a nonzero byte means one tariff, zero means two.
                        cmd = new PlcMeterCommandSetTariffsCount() { TariffsCount = ((outdata[2] > 0) ? 1 : 2) };
                        return true;
                    }
                    break;
            }
            cmd = new PlcMeterCommandDirectCmd() { outData = outdata };
            return true;
        }

        /// <summary>
        /// For write commands a first answer byte of zero means success; a direct command copies
        /// the raw answer.
        /// </summary>
        public PlcMeterCommandAnswerBase ReadAnswerData(PlcMeterCommandBase cmd, PlcMeterCommandAnswerBase cmdpart1, byte[] answer, int answerlength) {
            if (cmd.cmdType != EPlcMeterDirectCommandType.DirectCmd && (answer == null || answerlength < 1))
                return null;
            switch (cmd.cmdType) {
                case EPlcMeterDirectCommandType.SetPowerLimit:
                case EPlcMeterDirectCommandType.SetReleMode:
                case EPlcMeterDirectCommandType.SetDstOnOff:
                case EPlcMeterDirectCommandType.SetTariffTable:
                case EPlcMeterDirectCommandType.SetTariffsCount:
                case EPlcMeterDirectCommandType.SetHolyDaysOfMonth:
                    // When a first part's result is passed in, this part's outcome is ANDed into
                    // it, so the merged answer is true only if both frames succeeded.
                    if (cmdpart1 != null && cmdpart1 is PlcMeterDirectCommandAnswerResult) {
                        (cmdpart1 as PlcMeterDirectCommandAnswerResult).Result &= answer[0] == 0;
                        return cmdpart1;
                    }
                    PlcMeterDirectCommandAnswerResult ans = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerResult>(cmd);
                    ans.Result = answer[0] == 0;
                    return ans;
                case EPlcMeterDirectCommandType.DirectCmd:
                    PlcMeterDirectCommandAnswerDirectCmd ansDirCmd = DataConverter.TryCastObjOrCreateNewInstance<PlcMeterDirectCommandAnswerDirectCmd>(cmd);
                    // The existing buffer is reused only when its length already matches;
                    // otherwise a new one of the answer's length replaces it.
                    if (ansDirCmd.indata == null || ansDirCmd.indata.Length != answerlength)
                        ansDirCmd.indata = new byte[answerlength];
                    Buffer.BlockCopy(answer, 0, ansDirCmd.indata, 0, ansDirCmd.indata.Length);
                    return ansDirCmd;
            }
            return null;
        }

        public EPLCIIMeterType MeterType { 
            get { return EPLCIIMeterType.M23X; } 
        }

        #region EventBook

        /// <summary>
        /// Firmware below 0x90000 is refused indexes 8 and 9; any index outside 0 to 9 is absent
        /// from the table and returns null, which callers can use to stop iterating.
        /// </summary>
        public byte[] CreateEventBookCmdOutData(int cmdIndex) {
            if (cmdIndex >= 8 && MeterSoftVer < 0x90000)
                return null;
            if (!cacheReadEventLog.ContainsKey(cmdIndex))
                return null;
            return cacheReadEventLog[cmdIndex];
        }

        /// <summary>
        /// Maps indexes 0 to 9 to fixed journal requests; the static constructor stops at the first
        /// null, so the indexes must stay contiguous from 0.
        /// </summary>
        static private byte[] internalCreateEventBookCmdOutData(int cmdIndex) {
            if (cmdIndex == 0)
                return CreateEventBookCmd(EM233EventsArrayIdx.LostPowerRecord, EM233EventBookReadMode.AllRecs);
            else if(cmdIndex == 1)
                return CreateEventBookCmd(EM233EventsArrayIdx.AdjustDateTimeRecord, EM233EventBookReadMode.AllRecs);
            else if(cmdIndex == 2)
                return CreateEventBookCmd(EM233EventsArrayIdx.LostPowerP1Record, EM233EventBookReadMode.AllRecs);
            else if(cmdIndex == 3)
                return CreateEventBookCmd(EM233EventsArrayIdx.LostPowerP2Record, EM233EventBookReadMode.AllRecs);
            else if(cmdIndex == 4)
                return CreateEventBookCmd(EM233EventsArrayIdx.LostPowerP3Record, EM233EventBookReadMode.AllRecs);
            else if(cmdIndex == 5)
                return CreateEventBookCmd(EM233EventsArrayIdx.OpenCoverRecord, EM233EventBookReadMode.AllRecs);
            else if(cmdIndex == 6)
                return CreateEventBookCmd(EM233EventsArrayIdx.ParametrizeMeter, EM233EventBookReadMode.LastRec);
            else if(cmdIndex == 7)
                return CreateEventBookCmd(EM233EventsArrayIdx.AdjustTariffRecord, EM233EventBookReadMode.LastRec);
            else if(cmdIndex == 8)
                return CreateEventBookCmd(EM233EventsArrayIdx.MagneticFieldAffect, EM233EventBookReadMode.AllRecs);
            else if(cmdIndex == 9)
                return CreateEventBookCmd(EM233EventsArrayIdx.PowerExceed, EM233EventBookReadMode.AllRecs);
            return null;
        }

        /// <summary>
        /// Decodes a journal reply into records, picking the decoding from the journal id in the
        /// sent frame; it returns true only if the list holds at least one record afterward, so an
        /// empty journal reads as failure.
        /// </summary>
        private bool ParseEventBookCmdAnswer(byte[] outData, int outlength, byte[] indata, int indatalength, 
                ref List<ConsumerMeterEventRecord> logbook) {
            if (outData == null || outlength < 3 || outData[0] != 0x04/*Чтение журналов событий*/ || indata == null || indatalength < 7)
                return false;
            // Most journals store pairs of start and end times, and these two codes label the
            // first and second time of each pair.
            enum_Energy_Meter_Event_Code event1 = enum_Energy_Meter_Event_Code.VoltageLossL1;
            enum_Energy_Meter_Event_Code event2 = enum_Energy_Meter_Event_Code.VoltageLossL1;
            switch ((EM233EventsArrayIdx)outData[1]) {
                case EM233EventsArrayIdx.LostPowerRecord:
                    event1 = enum_Energy_Meter_Event_Code.PowerRestore;
                    event2 = enum_Energy_Meter_Event_Code.PowerFail;
                    break;
                case EM233EventsArrayIdx.LostPowerP1Record:
                    event1 = enum_Energy_Meter_Event_Code.VoltageRestoreL1;
                    event2 = enum_Energy_Meter_Event_Code.VoltageLossL1;
                    break;
                case EM233EventsArrayIdx.LostPowerP2Record:
                    event1 = enum_Energy_Meter_Event_Code.VoltageRestoreL2;
                    event2 = enum_Energy_Meter_Event_Code.VoltageLossL2;
                    break;
                case EM233EventsArrayIdx.LostPowerP3Record:
                    event1 = enum_Energy_Meter_Event_Code.VoltageRestoreL3;
                    event2 = enum_Energy_Meter_Event_Code.VoltageLossL3;
                    break;
                case EM233EventsArrayIdx.AdjustDateTimeRecord:
                    event1 = enum_Energy_Meter_Event_Code.ClockSyncStart;
                    event2 = enum_Energy_Meter_Event_Code.ClockSyncEnd;
                    break;
                case EM233EventsArrayIdx.OpenCoverRecord:
                    event1 = enum_Energy_Meter_Event_Code.CoverOpening;
                    event2 = enum_Energy_Meter_Event_Code.CoverClosing;
                    break;
                case EM233EventsArrayIdx.PowerExceed:
                    event1 = enum_Energy_Meter_Event_Code.ExceedPowerLimitStart;
                    event2 = enum_Energy_Meter_Event_Code.ExceedPowerLimitEnd;
                    break;
                case EM233EventsArrayIdx.ParametrizeMeter:
                    {
                        ConsumerMeterEventRecord item = new ConsumerMeterEventRecord();
                        item.eventCode = enum_Energy_Meter_Event_Code.MeterParametrization;
                        byte cyear, cmonth, cday;
                        // The first three bytes are BCD day, month and year; any byte that is not
                        // valid BCD rejects the whole reply.
                        if (!DataConverter.BCD2Byte(indata[0], out cday) || !DataConverter.BCD2Byte(indata[1], out cmonth) || !DataConverter.BCD2Byte(indata[2], out cyear))
                            return false;
                        item.MeterSpecificEventCode = indata[3] | (indata[4] << 8) | (indata[5] << 16) | (indata[6] << 24)
                            | indata[7] | (indata[8] << 8) | (indata[9] << 16) | (indata[10] << 24);
                        // Seven flag bytes from offset 4 give 56 bits numbered 8*byte+bit; each
                        // set bit in a listed group overwrites the event code, so the highest
                        // matching bit decides it.
                        for (int idx = 0; idx < 7; ++idx) {
                            byte x = indata[4 + idx];
                            for(int i = 0; i < 8; ++i) {
                                if ((x & (1 << i)) == 0)
                                    continue;
                                int cmd = 8 * idx + i;
                                switch (cmd) {
                                    case 1:
                                    case 2:
                                    case 3:
                                        //Установка секунд интегрирования (−1, −3, −5 минут)
                                        item.eventCode = enum_Energy_Meter_Event_Code.ChangeLcdParams;
                                        break;
                                    case 12:
                                    case 13:
                                        //Сброс показаний
                                        item.eventCode = enum_Energy_Meter_Event_Code.UnknownEvent;
                                        break;
                                    case 29:
                                    case 30:
                                        //Замена тарифной таблицы
                                        item.eventCode = enum_Energy_Meter_Event_Code.ChangeTariffTable;
                                        break;
                                    case 32:
                                    case 33:
                                        //Измерени цвета обложки
                                        item.eventCode = enum_Energy_Meter_Event_Code.ResetData;
                                        break;
                                    case 31:
                                        //Инициализация профиля
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        // Records left as UnknownEvent are dropped, and a date that the DateTime
                        // constructor rejects drops the record silently.
                        if (item.eventCode != enum_Energy_Meter_Event_Code.UnknownEvent) {
                            try {
                                item.eventDt = new DateTime(cyear, cmonth, cday);
                                logbook.Add(item);
                            } catch { }
                        }
                    }
                    break;
                case EM233EventsArrayIdx.AdjustTariffRecord:
                    {
                        ConsumerMeterEventRecord item = new ConsumerMeterEventRecord();
                        item.eventCode = enum_Energy_Meter_Event_Code.ChangeTariffTable;
                        // The tariff-change journal yields one record from the timestamp at offset
                        // 0; a conversion failure rejects the whole reply.
                        if (!DataConverter.M233EventDateTime(indata, 0, out item.eventDt))
                            return false;
                        logbook.Add(item);
                    }
                    break;
                case EM233EventsArrayIdx.MagneticFieldAffect:
                    event1 = enum_Energy_Meter_Event_Code.AffectDCFieldStart;
                    event2 = enum_Energy_Meter_Event_Code.AffectDCFieldEnd;
                    break;
                default:
                    return false;
            }
            if (outData[1] != (byte)EM233EventsArrayIdx.ParametrizeMeter && 
                    outData[1] != (byte)EM233EventsArrayIdx.AdjustTariffRecord) {
                // Each 12-byte slot holds two 6-byte timestamps; the do-while decodes the first
                // slot even if the reply is shorter than 12 bytes.
                int idx = 0;
                do {
                    ConsumerMeterEventRecord rec1 = new ConsumerMeterEventRecord();
                    ConsumerMeterEventRecord rec2 = new ConsumerMeterEventRecord();
                    rec1.eventCode = event1;
                    rec2.eventCode = event2;
                    // When bit 4 of MeterVariant byte 4 is set, the first five slots (offsets 0 to
                    // 48) are labelled as terminal-cover events instead of main-cover events.
                    if (event1 == enum_Energy_Meter_Event_Code.CoverOpening && (this.MeterVariant >> 32 & 0x10) > 0 && (idx/12) < 5) {
                        rec1.eventCode = enum_Energy_Meter_Event_Code.TerminalCoverOpen;
                        rec2.eventCode = enum_Energy_Meter_Event_Code.TerminalCoverClosed;
                    }
                    // A pair is kept even when only one of its two times is valid; the invalid one
                    // comes back null and is skipped.
                    if (ExtractEventsDt(indata, idx, ref rec1, ref rec2)) {
                        if (rec1 != null)
                            logbook.Add(rec1);
                        if (rec2 != null)
                            logbook.Add(rec2);
                    }
                    idx += 12;
                } while (idx < indatalength);
            } 
            return logbook.Count > 0;
        }

        /// <summary>
        /// Sets a record to null through its ref when its timestamp fails to convert, and reports
        /// whether either record survived.
        /// </summary>
        private static bool ExtractEventsDt(byte[] indata, int index, ref ConsumerMeterEventRecord rec1, ref ConsumerMeterEventRecord rec2) {
            if (!DataConverter.M233EventDateTime(indata, index, out rec1.eventDt))
                rec1 = null;
            if (!DataConverter.M233EventDateTime(indata, index + 6, out rec2.eventDt))
                rec2 = null;
            return rec1 != null || rec2 != null;
        }

        /// <summary>
        /// Journal request layout: journal-read code, journal id, read mode.
        /// </summary>
        private static byte[] CreateEventBookCmd(EM233EventsArrayIdx eid, EM233EventBookReadMode rmode) {
            return new byte[] { (byte)EM233ParameterType.ReadJournal, (byte)eid, (byte)rmode };
        }

        #endregion
        
        #endregion
    }
}
