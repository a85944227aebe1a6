/*
 * Builds request frames for the device (the УК named in the doc comments) and decodes its replies
 * for init, signal state, TIR and TIT polling, TU control, resource and state queries, CPU id and
 * TIT value setting. Each Command method writes a code byte and its fields into the shared
 * 100-byte _buffer from offset 0, then returns the written range through DataUtils.GetData. Each
 * Decode method walks a reply with a running index, first checking the leading response code.
 * Every method runs under lock(this), so no two calls overlap on the shared buffer. ProtocolCommon
 * turns channel lists into masks and back.
 */
namespace Quarerio.DM.UK
{
    using System;
    using Quarerio.Common.Shared;

    /// <summary>
    /// Stateless apart from _buffer, so one instance can serve any sequence of calls; each request
    /// is built fresh and no decoded value is kept between calls.
    /// </summary>
    public class ClientCommand
    {
        /// <summary>
        /// Passed as the byte-order flag to every multi-byte DataUtils read and write here, so
        /// requests and replies use one byte order; CommandSetTUMask and CommandSetTITValueMask
        /// pass the literal true, which is the same value.
        /// </summary>
        private const bool _firstHigh = true;

        // Buffer for creation commands.
        private byte[] _buffer = new byte[100];

        /// <summary>
        /// Сформировать команду инициализации.
        /// </summary>
        public byte[] CommandInit(ParamsTS[] paramsTS,
                                  ParamsTIR[] paramsTIR,
                                  ParamsTU[] paramsTU,
                                  ParamsTIT[] paramsTIT)
        {
            // The lock keeps a second Command call from writing into _buffer while this request is
            // being laid out.
            lock (this)
            {
                // Write position, advanced by each DataUtils.*ToData call; its final value is the
                // request length handed to GetData.
                int index = 0;
                // Установка масок.
                uint maskTS = ProtocolCommon.GetMaskTS(paramsTS);
                // Frame order: TS mask, TIR mask, per-TIR settings, TU mask byte, TIT mask byte,
                // per-TIT settings; no leading code byte, unlike the other requests.
                DataUtils.UInt32ToData(maskTS, ref _buffer, ref index, _firstHigh);
                // A null or empty paramsTIR gives mask 0, and the loop below then writes no TIR
                // settings.
                uint maskTIR = ProtocolCommon.GetMaskTIR(paramsTIR);
                DataUtils.UInt32ToData(maskTIR, ref _buffer, ref index, _firstHigh);
                // Настройка ТИР.
                if (paramsTIR != null)
                {
                    // Settings are written in array order, not sorted by Number, so the caller's
                    // order is the order on the wire; entries whose Number falls outside 1..32 add
                    // no mask bit but still write their settings.
                    for (int i = 0; i < paramsTIR.Length; i++)
                    {
                        DataUtils.UInt16ToData(paramsTIR[i].MeasureTime, ref _buffer, ref index, _firstHigh);
                        ushort shiftTime = paramsTIR[i].ShiftTime;
                        // The absolute-time flag rides in the top bit of the 16-bit shift field,
                        // leaving the low 15 bits for the time: ShiftTime 300 (0x012C) with
                        // UseAbsoluteTime goes out as 0x812C.
                        if (paramsTIR[i].UseAbsoluteTime) shiftTime += 0x8000;
                        DataUtils.UInt16ToData(shiftTime, ref _buffer, ref index, _firstHigh);
                    }
                }
                // Маска ТУ.
                byte maskTU = ProtocolCommon.GetMaskTU(paramsTU);
                // TU channels send only this mask byte, with no per-channel settings after it.
                DataUtils.ByteToData(maskTU, ref _buffer, ref index);
                // Аналого-входы.
                byte maskTIT = ProtocolCommon.GetMaskTIT(paramsTIT);
                DataUtils.ByteToData(maskTIT, ref _buffer, ref index);
                // Each TIT entry adds four 16-bit fields in this order: poll period, max ADC, min
                // ADC, shift time with the same top-bit flag as TIR.
                if (paramsTIT != null)
                {
                    for (int i = 0; i < paramsTIT.Length; i++)
                    {
                        DataUtils.UInt16ToData(paramsTIT[i].PollPeriod, ref _buffer, ref index, _firstHigh);
                        DataUtils.UInt16ToData(paramsTIT[i].MaxADC, ref _buffer, ref index, _firstHigh);
                        DataUtils.UInt16ToData(paramsTIT[i].MinADC, ref _buffer, ref index, _firstHigh);
                        ushort shiftTime = paramsTIT[i].ShiftTime;
                        if (paramsTIT[i].UseAbsoluteTime) shiftTime += 0x8000;
                        DataUtils.UInt16ToData(shiftTime, ref _buffer, ref index, _firstHigh);
                    }
                }
                // Only the first index bytes are returned, so leftover bytes in _buffer from a
                // longer earlier request never reach the output.
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Разобрать ответ от УК на команду инициализации 
        /// из массива байт.
        /// </summary>
        public bool DecodeInit(byte[] cmnd, out InitResultCode resultCode)
        {
            lock (this)
            {
                // Out values are set before any check, so a false result leaves them at these
                // defaults.
                resultCode = InitResultCode.OK;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // The byte is cast straight to the enum, so a value with no named member is still
                // passed through.
                resultCode = (InitResultCode)code;
                return true;
            }
        }

        /// <summary>
        /// Разобрать ответ от УК состояние телесигналов 
        /// из массива байт.
        /// </summary>
        public bool DecodeStateTS(byte[] cmnd, out DateTime ? dateTime, out EnabledTS[] enabledTS)
        {
            lock (this)
            {
                // On false, the outs keep these defaults or whatever was read before the failing
                // step; dateTime can be set while enabledTS stays null.
                dateTime = null;
                enabledTS = null;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // Replies are told apart by their first byte, so a reply given to the wrong Decode
                // method returns false instead of being misread.
                if (code != 0x81) return false;
                // Сеансовое время.
                if (!DataUtils.DataToDateTime1900(cmnd, ref index, _firstHigh, out dateTime)) return false;
                // Маска ТС.
                uint mask;
                // The 32-bit TS mask follows the session time and turns into one EnabledTS per set
                // bit: mask 0x06 gives numbers 2 and 3.
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out mask)) return false;
                enabledTS = ProtocolCommon.GetEnabledTS(mask);
                return true;
            }
        }

        /// <summary>
        /// Сформировать команду опроса ТИР.
        /// </summary>
        public byte[] CommandPollTIR(byte number)
        {
            lock (this)
            {
                int index = 0;
                // Two-byte request: code 0x01, then the TIR channel number as given, with no range
                // check.
                DataUtils.ByteToData(0x01, ref _buffer, ref index);
                DataUtils.ByteToData(number, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Разобрать ответ от УК состояние ТИР 
        /// из массива байт.
        /// </summary>
        public bool DecodePollTIR(byte[] cmnd, out DateTime ? dateTime, out byte number,
                                                out ushort measureTime,
                                                out uint countImpulse,
                                                out QualityTIR qualityTIR)
        {
            lock (this)
            {
                dateTime = null;
                number = 0;
                measureTime = 0;
                countImpulse = 0;
                // Every out is reset first, so none is left unassigned when the method leaves
                // early with false.
                qualityTIR = QualityTIR.OK;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // Reply layout after code 0x82: session time, channel number byte, 16-bit measure
                // time, 32-bit impulse count, quality byte.
                if (code != 0x82) return false;
                // Сеансовое время окончания измерения.
                if (!DataUtils.DataToDateTime1900(cmnd, ref index, _firstHigh, out dateTime)) return false;
                // Номер.
                if (!DataUtils.DataToByte(cmnd, ref index, out number)) return false;
                // Время измерения.
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out measureTime)) return false;
                // Кол-во импульсов.
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out countImpulse)) return false;
                // Качество.
                byte quality;
                if (!DataUtils.DataToByte(cmnd, ref index, out quality)) return false;
                // Cast without a range check, so unknown quality bytes come through as unnamed
                // QualityTIR values.
                qualityTIR = (QualityTIR)quality;
                return true;
            }
        }

        /// <summary>
        /// Сформировать команду управления ТУ.
        /// </summary>
        public byte[] CommandControlTU(byte number,
                                       FlagControlTU flagControlTU,
                                       ushort holdTimeOn, ushort holdTimeOff)
        {
            lock (this)
            {
                int index = 0;
                // Request layout: code 0x02, channel number, control flag as one byte, then 16-bit
                // on and off hold times.
                DataUtils.ByteToData(0x02, ref _buffer, ref index);
                DataUtils.ByteToData(number, ref _buffer, ref index);
                DataUtils.ByteToData((byte)flagControlTU, ref _buffer, ref index);
                DataUtils.UInt16ToData(holdTimeOn, ref _buffer, ref index, _firstHigh);
                DataUtils.UInt16ToData(holdTimeOff, ref _buffer, ref index, _firstHigh);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Разобрать ответ от УК состояние ТУ телесигналов 
        /// из массива байт.
        /// </summary>
        public bool DecodeStateTU(byte[] cmnd, out DateTime ? dateTime, out EnabledTU[] enabledTU)
        {
            lock (this)
            {
                dateTime = null;
                enabledTU = null;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // Reply after code 0x83: session time, then an 8-bit TU mask expanded like the TS
                // mask, bit i giving Number i+1.
                if (code != 0x83) return false;
                // Сеансовое время.
                if (!DataUtils.DataToDateTime1900(cmnd, ref index, _firstHigh, out dateTime)) return false;
                // Маска ТУ.
                byte mask;
                if (!DataUtils.DataToByte(cmnd, ref index, out mask)) return false;
                enabledTU = ProtocolCommon.GetEnabledTU(mask);
                return true;
            }
        }

        /// <summary>
        /// Сформировать команду опроса ТИТ.
        /// </summary>
        public byte[] CommandPollTIT(byte number)
        {
            lock (this)
            {
                int index = 0;
                // Two-byte request: code 0x07, then the TIT channel number.
                DataUtils.ByteToData(0x07, ref _buffer, ref index);
                DataUtils.ByteToData(number, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Разобрать ответ от УК состояние ТИТ 
        /// из массива байт.
        /// </summary>
        public bool DecodePollTIT(byte[] cmnd, out DateTime ? dateTime, out byte number,
                                               out ushort valueADC,
                                               out QualityTIT qualityTIT)
        {
            lock (this)
            {
                dateTime = null;
                number = 0;
                valueADC = 0;
                // QualityTIT.Poll is the default left in place when decoding fails.
                qualityTIT = QualityTIT.Poll;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // Reply after code 0x87: session time, channel number byte, 16-bit ADC value,
                // quality byte.
                if (code != 0x87) return false;
                // Сеансовое время.
                if (!DataUtils.DataToDateTime1900(cmnd, ref index, _firstHigh, out dateTime)) return false;
                // Номер.
                if (!DataUtils.DataToByte(cmnd, ref index, out number)) return false;
                // Значение АЦП.
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out valueADC)) return false;
                // Качество.
                byte quality;
                if (!DataUtils.DataToByte(cmnd, ref index, out quality)) return false;
                qualityTIT = (QualityTIT)quality;
                return true;
            }
        }

        /// <summary>
        /// Сформировать команду опроса ресурса УК.
        /// </summary>
        public byte[] CommandPollResourceTK()
        {
            lock (this)
            {
                int index = 0;
                // One-byte request with no parameters.
                DataUtils.ByteToData(0x09, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Разобрать ответ от УК ресурса УК 
        /// из массива байт.
        /// </summary>
        public bool DecodeResourceTK(byte[] cmnd, 
                                     out byte version, out byte modification, 
                                     out byte countTS, out byte countTIT, out byte countTU)
        {
            lock (this)
            {
                version = 0;
                modification = 0;
                countTS = 0;
                countTIT = 0;
                countTU = 0;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // This reply has no session time: after code 0x90 come five single bytes, read in
                // the order version, modification, TS count, TIT count, TU count.
                if (code != 0x90) return false;
                // Версия ПО.
                if (!DataUtils.DataToByte(cmnd, ref index, out version)) return false;
                // Модификация ПО.
                if (!DataUtils.DataToByte(cmnd, ref index, out modification)) return false;
                // Кол-во телесигналов.
                if (!DataUtils.DataToByte(cmnd, ref index, out countTS)) return false;
                // Кол-во телеизмерений с АЦП.
                if (!DataUtils.DataToByte(cmnd, ref index, out countTIT)) return false;
                // Кол-во телеуправлений.
                if (!DataUtils.DataToByte(cmnd, ref index, out countTU)) return false;
                return true;
            }
        }

        /// <summary>
        /// Разобрать ответ от УК на команду завершения работы ТУ.
        /// из массива байт.
        /// </summary>
        public bool DecodeCompleteControlTU(byte[] cmnd, 
                                            out DateTime? dateTime, out CompleteCodeControlTU completeCodeControlTU)
        {
            lock (this)
            {
                dateTime = null;
                completeCodeControlTU = CompleteCodeControlTU.OK;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // Reply after code 0x84: session time, then one completion code byte cast to
                // CompleteCodeControlTU.
                if (code != 0x84) return false;
                // Сеансовое время.
                if (!DataUtils.DataToDateTime1900(cmnd, ref index, _firstHigh, out dateTime)) return false;
                // Код.
                byte val;
                if (!DataUtils.DataToByte(cmnd, ref index, out val)) return false;
                completeCodeControlTU = (CompleteCodeControlTU)val;
                return true;
            }
        }

        /// <summary>
        /// Сформировать команду опроса состояния УК.
        /// </summary>
        public byte[] CommandPollStateUK()
        {
            lock (this)
            {
                int index = 0;
                // One-byte request with no parameters.
                DataUtils.ByteToData(0x0A, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Разобрать ответ от УК состояния УК 
        /// из массива байт.
        /// </summary>
        public bool DecodePollStateUK(byte[] cmnd, out DateTime? dateTime, out StateUK stateUK)
        {
            lock (this)
            {
                dateTime = null;
                // stateUK is created before any check, so callers always get an instance, even
                // when the result is false.
                stateUK = new StateUK();
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // Reply after code 0x8A: session time, device state, then TS, TIT, TU and TIR
                // blocks, each led by a count byte, then contactor info.
                if (code != 0x8A) return false;
                // Сеансовое время окончания состояния.
                if (!DataUtils.DataToDateTime1900(cmnd, ref index, _firstHigh, out dateTime))
                    return false;
                // Состояни УК.
                byte stateUK2;
                if (!DataUtils.DataToByte(cmnd, ref index, out stateUK2))
                    return false;
                stateUK.StateDeviceUK = (StateDeviceUK)stateUK2;
                byte count;
                if (!DataUtils.DataToByte(cmnd, ref index, out count)) return false;
                // The TS block is a count followed by one 32-bit mask. Count 3 with mask 0b101
                // gives TS1 true, TS2 false, TS3 true.
                stateUK.ValuesTS = new ValueTS[count];
                uint mask;
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out mask)) return false;
                for (int i = 0; i < count; i++)
                {
                    stateUK.ValuesTS[i].Number = (byte)(i + 1);
                    stateUK.ValuesTS[i].Value = DataUtils.IsSetBit(mask, (byte)i);
                }
                // АЦП. К-во.
                if (!DataUtils.DataToByte(cmnd, ref index, out count)) return false;
                stateUK.ValuesTIT = new ValueTIT[count];
                // TIT entries carry their own number byte and a 16-bit value, so numbering comes
                // from the reply rather than the position.
                for (int i = 0; i < count; i++)
                {
                    if (!DataUtils.DataToByte(cmnd, ref index, out stateUK.ValuesTIT[i].Number))
                        return false;
                    if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out stateUK.ValuesTIT[i].Value))
                        return false;
                }
                // Маска ТУ.
                if (!DataUtils.DataToByte(cmnd, ref index, out count)) return false;
                // The TU block is a count plus a single mask byte, numbered by position like TS.
                stateUK.ValuesTU = new ValueTU[count];
                byte maskTU;
                if (!DataUtils.DataToByte(cmnd, ref index, out maskTU)) return false;
                for (int i = 0; i < count; i++)
                {
                    stateUK.ValuesTU[i].Number = (byte)(i + 1);
                    stateUK.ValuesTU[i].Value = DataUtils.IsSetBit(maskTU, (byte)i);
                }
                // ТИР. К-во.
                if (!DataUtils.DataToByte(cmnd, ref index, out count)) return false;
                stateUK.ValuesTIR = new ValueTIR[count];
                // TIR entries carry a number byte and a 32-bit value.
                for (int i = 0; i < count; i++)
                {
                    if (!DataUtils.DataToByte(cmnd, ref index, out stateUK.ValuesTIR[i].Number))
                        return false;
                    if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateUK.ValuesTIR[i].Value))
                        return false;
                }
                // Информация о контакторах ТУ.
                stateUK.ContactorInfo = new ContactorInfo();
                DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateUK.ContactorInfo.CountTS);
                DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateUK.ContactorInfo.CountTIT);
                DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateUK.ContactorInfo.CountTU);
                DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateUK.ContactorInfo.ContactorVersion);
                DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateUK.ContactorInfo.ContactorModification);
                DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateUK.ContactorInfo.DriverVersion);
                DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateUK.ContactorInfo.DriverModification);
                return true;
            }
        }

        /// <summary>
        /// Сформировать команду на установку маски для ТУ.
        /// </summary>
        public byte[] CommandSetTUMask(uint tuMask)
        {
            lock (this)
            {
                int index = 0;
                // Request: code 0x0B, then the 32-bit TU mask.
                DataUtils.ByteToData(0x0B, ref _buffer, ref index);
                DataUtils.UInt32ToData(tuMask, ref _buffer, ref index, true);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Сформировать команду на чтение id процессора УК.
        /// </summary>
        public byte[] CommandReadCpuId()
        {
            lock (this)
            {
                int index = 0;
                // One-byte request with no parameters.
                DataUtils.ByteToData(0x0D, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Разобрать ответ от УК на команду чтения id процессора УК.
        /// из массива байт.
        /// </summary>
        public bool DecodeReadCpuId(byte[] cmnd, out EReadCpuIdErrorCode errorCode, out string cpuId)
        {
            lock (this)
            {
                cpuId = null;
                errorCode = EReadCpuIdErrorCode.OK;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // This reply has no session time: after code 0x8D comes an error byte, and only
                // when it is OK does a 16-bit length and that many string bytes follow.
                if (code != 0x8D) return false;
                byte errCode;
                if (!DataUtils.DataToByte(cmnd, ref index, out errCode)) return false;
                errorCode = (EReadCpuIdErrorCode)errCode;
                // A non-OK error code still returns true with cpuId null, so callers must check
                // errorCode as well as the result.
                if (errorCode == EReadCpuIdErrorCode.OK)
                {
                    ushort len;
                    if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out len)) return false;
                    if (!DataUtils.DataToString(cmnd, ref index, len, out cpuId)) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Сформировать команду на установку значения установки величины АЦП телеизмерений.
        /// </summary>
        public byte[] CommandSetTITValueMask(
            ushort adcValue, 
            ushort adcMask)
        {
            lock (this)
            {
                int index = 0;
                // Request layout: code 0x0C, then the 16-bit ADC value and the 16-bit mask.
                DataUtils.ByteToData(0x0C, ref _buffer, ref index);
                DataUtils.UInt16ToData(adcValue, ref _buffer, ref index, _firstHigh);
                DataUtils.UInt16ToData(adcMask, ref _buffer, ref index, true);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>
        /// Разобрать ответ от УК на команду установки значения установки 
        /// величины АЦП телеизмерений из массива байт.
        /// </summary>
        public bool DecodeSetTITValueMask(byte[] cmnd, out DateTime? dateTime, out ESetTitValueErrorCode errorCode)
        {
            lock (this)
            {
                dateTime = null;
                errorCode = ESetTitValueErrorCode.OK;
                if (cmnd == null) return false;
                int index = 0;
                byte code;
                // Код отклика.
                if (!DataUtils.DataToByte(cmnd, ref index, out code)) return false;
                // Reply after code 0x8C: session time, then one error code byte cast to
                // ESetTitValueErrorCode.
                if (code != 0x8C) return false;
                // Сеансовое время.
                if (!DataUtils.DataToDateTime1900(cmnd, ref index, _firstHigh, out dateTime)) return false;
                byte errCode;
                if (!DataUtils.DataToByte(cmnd, ref index, out errCode)) return false;
                errorCode = (ESetTitValueErrorCode)errCode;
                return true;
            }
        }
    }
}
