/*
 * Parses ТМДА protocol request frames and builds reply frames, reading and writing fields in
 * sequence through DataUtils with a running offset. Each Decode method starts at offset 0 and
 * returns false as soon as any read fails; all except DecodeInit first check a leading 16-bit
 * command code. Each Command method except CommandInit writes a 16-bit reply code, the time and
 * its own fields into the shared 100-byte _buffer. It then returns DataUtils.GetData of the bytes
 * from 0 to the final offset. Because those methods reuse _buffer, every Decode and Command method
 * except CommandInit locks on the instance, so one reply is finished before another starts
 * writing. DecodeInit relies on the private helpers DataToLineAddress, DataToLinkParams and
 * DataToIpAddress, which all advance the same offset.
 */
using System;
using System.IO.Ports;
using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Серверная часть протокола ТМДА.
    /// </summary>
    public class ServerCommand
    {
        /// <summary>
        /// Буфер.
        /// </summary>
        private byte[] _buffer = new byte[100];

        /// <summary>
        /// Passed as the same flag to every multi-byte DataUtils read and write in this class, so
        /// the layout of all 16- and 32-bit fields in requests and replies is set here in one
        /// place; being const, it cannot differ between calls.
        /// </summary>
        private const bool _firstHigh = true;

        /// <summary>
        /// Декодировать команду инициализации.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="lineAddress">Адрес в линии.</param>
        /// <param name="baseAddress">Базовый адрес ТМДА.</param>
        /// <param name="periodPollTS">Период опроса телесигналов.</param>
        /// <param name="periodPollTIR">Период опроса ТИ импульсных.</param>
        /// <param name="paramsTS">Параметры телесигналов.</param>
        /// <param name="paramsTIR">Параметры ТИ импульсных.</param>
        /// <param name="paramsTIT">Параметры ТИ токовых.</param>
        /// <returns>Результат операции.</returns>
        public bool DecodeInit(byte[] cmnd, out LineAddress lineAddress, out byte baseAddress, out byte periodPollTS, out byte periodPollTIR, out ParamsTS[] paramsTS,
            out ParamsTIR[] paramsTIR, out ParamsTIT[] paramsTIT)
        {
            // Every out parameter is reset before the first read, so a null command returns false
            // with all defaults; a failure later leaves whatever was decoded up to that point,
            // including partly filled parameter arrays.
            lock (this) {
                lineAddress = default(LineAddress);
                baseAddress = 0;
                periodPollTS = 0;
                periodPollTIR = 0;
                paramsTS = null;
                paramsTIR = null;
                paramsTIT = null;
                if (cmnd == null) {
                    return false;
                }
                // The frame is read in this order: line address, base address byte, the two poll
                // period bytes, then the TS, TIR and TIT blocks, each a mask followed by one
                // record per entry in the array built from that mask.
                int offset = 0;
                // DataToLineAddress moves offset past the line address and its link parameters, so
                // the fixed bytes below start exactly where it stopped.
                if (!DataToLineAddress(cmnd, ref offset, out lineAddress)) {
                    return false;
                }
                if (!DataUtils.DataToByte(cmnd, ref offset, out baseAddress)) {
                    return false;
                }
                if (!DataUtils.DataToByte(cmnd, ref offset, out periodPollTS)) {
                    return false;
                }
                if (!DataUtils.DataToByte(cmnd, ref offset, out periodPollTIR)) {
                    return false;
                }
                // параметры телесигналов
                ushort maskTS;
                // Common.GetParamsTS turns this 16-bit mask into the array whose length decides
                // how many one-byte MinDelayImpulse values follow.
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out maskTS)) {
                    return false;
                }
                // If GetParamsTS gives null, no TS bytes are read and the TIR mask is taken from
                // the very next position.
                paramsTS = Common.GetParamsTS(maskTS);
                if (paramsTS != null) {
                    for (int index = 0; index < paramsTS.Length; index++) {
                        if (!DataUtils.DataToByte(cmnd, ref offset, out paramsTS[index].MinDelayImpulse)) {
                            return false;
                        }
                    }
                }
                // параметры ТИ импульсных
                ushort maskTIR;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out maskTIR)) {
                    return false;
                }
                paramsTIR = Common.GetParamsTIR(maskTIR);
                if (paramsTIR != null) {
                    for (int index = 0; index < paramsTIR.Length; index++) {
                        // Each TIR record is 5 bytes: 2 for MeasureTime, 2 for the flag-and-shift
                        // word and 1 for MinDelayImpulse; a mask that yields 3 entries therefore
                        // consumes 15 bytes after the mask.
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIR[index].MeasureTime)) {
                            return false;
                        }
                        ushort data;
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out data)) {
                            return false;
                        }
                        // The top bit of the word is the flag and the low 15 bits are the shift:
                        // 0x8005 gives UseAbsoluteTime true and ShiftTime 5, while 0x0005 gives
                        // false and 5.
                        paramsTIR[index].UseAbsoluteTime = (data & 0x8000) != 0;
                        paramsTIR[index].ShiftTime = (ushort)(data & 0x7fff);
                        if (!DataUtils.DataToByte(cmnd, ref offset, out paramsTIR[index].MinDelayImpulse)) {
                            return false;
                        }
                    }
                }
                // параметры ТИ токовых
                byte maskTIT;
                // Unlike the TS and TIR masks, the TIT mask is a single byte.
                if (!DataUtils.DataToByte(cmnd, ref offset, out maskTIT)) {
                    return false;
                }
                paramsTIT = Common.GetParamsTIT(maskTIT);
                if (paramsTIT != null) {
                    for (int index = 0; index < paramsTIT.Length; index++) {
                        // Each TIT record is 15 bytes: poll period, flag-and-shift word, one gain
                        // byte, then calibration and four ADC limits as 16-bit values, read in
                        // exactly this order.
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[index].PollPeriod)) {
                            return false;
                        }
                        ushort data;
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out data)) {
                            return false;
                        }
                        // Same split as for TIR: bit 15 goes to UseAbsoluteTime and bits 0 to 14
                        // go to ShiftTime.
                        paramsTIT[index].UseAbsoluteTime = (data & 0x8000) != 0;
                        paramsTIT[index].ShiftTime = (ushort)(data & 0x7fff);
                        // KoeffGain is the only one-byte field inside a TIT record, so any change
                        // to its width shifts every field after it.
                        if (!DataUtils.DataToByte(cmnd, ref offset, out paramsTIT[index].KoeffGain)) {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[index].KoeffCalibr)) {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[index].MaxMaxADC)) {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[index].MaxADC)) {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd,
                            ref offset, _firstHigh, out paramsTIT[index].MinADC)) {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[index].MinMinADC)) {
                            return false;
                        }
                    }
                }
                // Bytes after the last TIT record are not checked, so a longer command still
                // decodes successfully.
                return true;
            }
        }

        /// <summary>
        /// Сформировать ответ на команду инициализации.
        /// </summary>
        /// <returns>Ответ.</returns>
        public byte[] CommandInit()
        {
            return new byte[0];
        }

        /// <summary>
        /// Декодировать команду инициализации телесигналов.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="enabledTS">Опрашиваемые телесигналы.</param>
        /// <returns>Результат операции.</returns>
        public bool DecodeInitTS(byte[] cmnd, out EnabledTS[] enabledTS)
        {
            // Rejects null or a frame whose first 16-bit value is not 1; bytes after the 16-bit
            // signal word are ignored.
            lock (this) {
                enabledTS = null;
                if (cmnd == null) {
                    return false;
                }
                int offset = 0;
                ushort code;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out code)) {
                    return false;
                }
                if (code != 1) {
                    return false;
                }
                ushort data;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out data)) {
                    return false;
                }
                // The result is whatever Common.GetEnabledTS builds from the 16-bit word, and
                // success is reported whatever its content.
                enabledTS = Common.GetEnabledTS(data);
                return true;
            }
        }

        /// <summary>
        /// Сформировать ответ на команду инициализации телесигналов.
        /// </summary>
        /// <param name="dateTime">Текущая дата и время.</param>
        /// <param name="enabledTS">Опрашиваемые телесигналы.</param>
        /// <returns>Ответ.</returns>
        public byte[] CommandStateTS(DateTime? dateTime, EnabledTS[] enabledTS)
        {
            // Reply layout: 16-bit code 0x81, the time as written by DateTime1900ToData, then a
            // 16-bit mask built from the enabled signals.
            lock (this) {
                // уменьшаем размер
                int offset = 0;
                // код ответа
                DataUtils.UInt16ToData(0x81, ref _buffer, ref offset, _firstHigh);
                // время
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                // отправить EnabledTS в _buffer[offset]
                Common.SetArrayMaxSize(ref enabledTS, 32);
                // The array first passes through Common.SetArrayMaxSize with a limit of 32;
                // because enabledTS is an ordinary parameter, passing it by ref there can only
                // replace this method's reference, never the caller's variable.
                ushort maskTS = Common.GetMaskTS(enabledTS);
                DataUtils.UInt16ToData(maskTS, ref _buffer, ref offset, _firstHigh);
                // Only the first offset bytes of _buffer make up the reply, so bytes left over
                // from a longer earlier reply are not returned.
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодировать команду опроса ТИ импульсных.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="number">№ ТИ по порядку.</param>
        /// <returns>Результат операции.</returns>
        public bool DecodePollTIR(byte[] cmnd, out byte number)
        {
            // Accepts only request code 2 followed by at least one byte, the signal number; number
            // stays 0 on any failure.
            lock (this) {
                number = 0;
                if (cmnd == null) {
                    return false;
                }
                int offset = 0;
                ushort code;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out code)) {
                    return false;
                }
                if (code != 2) {
                    return false;
                }
                if (!DataUtils.DataToByte(cmnd, ref offset, out number)) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Сформировать ответ на команду опроса ТИ импульсных.
        /// </summary>
        /// <param name="dateTime">Текущая дата и время.</param>
        /// <param name="number">№ ТИ по порядку.</param>
        /// <param name="measureTime">Фактическое время измерения.</param>
        /// <param name="tirValue">Текущее значение ТИ.</param>
        /// <param name="qualityTIR">Признак достоверности значения.</param>
        /// <returns>Ответ.</returns>
        public byte[] CommandPollTIR(DateTime? dateTime, byte number, ushort measureTime, uint tirValue, QualityTIR qualityTIR)
        {
            // Reply with code 0x82: time, the signal number byte, a 16-bit measurement time, a
            // 32-bit value and the quality enum cast to one byte, in that order.
            lock (this) {
                // уменьшаем размер
                int offset = 0;
                // код ответа
                DataUtils.UInt16ToData(0x82, ref _buffer, ref offset, _firstHigh);
                // время
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                // номер ТИ
                DataUtils.ByteToData(number, ref _buffer, ref offset);
                // время измерения
                DataUtils.UInt16ToData(measureTime, ref _buffer, ref offset, _firstHigh);
                // значение ТИ
                DataUtils.UInt32ToData(tirValue, ref _buffer, ref offset, _firstHigh);
                // признак
                DataUtils.ByteToData((byte)qualityTIR, ref _buffer, ref offset);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодировать команду опроса ТИ токовых.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="number">№ ТИ по порядку.</param>
        /// <returns>Результат операции.</returns>
        public bool DecodePollTIT(byte[] cmnd, out byte number)
        {
            // Same shape as DecodePollTIR, but only code 3 passes.
            lock (this) {
                number = 0;
                if (cmnd == null) {
                    return false;
                }
                int offset = 0;
                ushort code;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out code)) {
                    return false;
                }
                if (code != 3) {
                    return false;
                }
                if (!DataUtils.DataToByte(cmnd, ref offset, out number)) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Сформировать ответ на команду опроса ТИ токовых.
        /// </summary>
        /// <param name="dateTime">Текущая дата и время.</param>
        /// <param name="number">№ ТИ по порядку.</param>
        /// <param name="titValue">Текущее значение ТИ.</param>
        /// <param name="qualityTIT">Признак достоверности значения.</param>
        /// <returns>Ответ.</returns>
        public byte[] CommandPollTIT(DateTime? dateTime, byte number, ushort titValue, QualityTIT qualityTIT)
        {
            // Reply with code 0x83; the value is 16-bit here, unlike the 32-bit TIR value, and
            // there is no measurement time field.
            lock (this) {
                // уменьшаем размер
                int offset = 0;
                // код ответа
                DataUtils.UInt16ToData(0x83, ref _buffer, ref offset, _firstHigh);
                // время
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                // номер ТИ
                DataUtils.ByteToData(number, ref _buffer, ref offset);
                // значение ТИ
                DataUtils.UInt16ToData(titValue, ref _buffer, ref offset, _firstHigh);
                // признак
                DataUtils.ByteToData((byte)qualityTIT, ref _buffer, ref offset);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодировать команду опроса состояния ТМДА.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <returns>Результат операции.</returns>
        public bool DecodePollTMDA(byte[] cmnd)
        {
            // Succeeds only on code 4; the frame carries no further fields, so any extra bytes are
            // ignored.
            lock (this) {
                if (cmnd == null) {
                    return false;
                }
                int offset = 0;
                ushort code;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out code)) {
                    return false;
                }
                if (code != 4) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Сформировать запрос для события.
        /// </summary>
        /// <param name="dateTime">Текущая дата и время.</param>
        /// <param name="eventTMDA">Событие.</param>
        /// <returns>Запрос.</returns>
        public byte[] CommandEventTMDA(DateTime? dateTime, EventTMDA eventTMDA)
        {
            // Builds an outgoing frame rather than a reply to a decoded command: code 0x84, the
            // time and the event enum as one byte.
            lock (this) {
                // уменьшаем размер
                int offset = 0;
                // код ответа
                DataUtils.UInt16ToData(0x84, ref _buffer, ref offset, _firstHigh);
                // время
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                // событие
                DataUtils.ByteToData((byte)eventTMDA, ref _buffer, ref offset);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Сформировать ответ на запрос для события.
        /// </summary>
        /// <param name="dateTime">Текущая дата и время.</param>
        /// <param name="stateLink">Состояние связи.</param>
        /// <returns>Ответ.</returns>
        public byte[] CommandStateLink(DateTime? dateTime, StateLink stateLink)
        {
            // Code 0x85 frame holding the time and the link state enum cast to one byte.
            lock (this) {
                // уменьшаем размер
                int offset = 0;
                // код ответа
                DataUtils.UInt16ToData(0x85, ref _buffer, ref offset, _firstHigh);
                // время
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                // состояние
                DataUtils.ByteToData((byte)stateLink, ref _buffer, ref offset);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодировать команду опроса состояния телесигналов.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <returns>Результат операции.</returns>
        public bool DecodePollTS(byte[] cmnd)
        {
            // Only code 5 is accepted, and nothing past the code is read.
            lock (this) {
                if (cmnd == null) {
                    return false;
                }
                int offset = 0;
                ushort code;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out code)) {
                    return false;
                }
                if (code != 5) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Декодировать команду опроса состояния ТМДА.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <returns>Результат операции.</returns>
        public bool DecodePollStateTMDA(byte[] cmnd)
        {
            // Same checks as DecodePollTMDA, but with code 6 instead of 4.
            lock (this) {
                if (cmnd == null) {
                    return false;
                }
                int offset = 0;
                ushort code;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out code)) {
                    return false;
                }
                if (code != 6) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Сформировать ответ на команду опроса состояния ТМДА.
        /// </summary>
        /// <param name="dateTime">Текущая дата и время.</param>
        /// <param name="stateTMDA">Состояние ТМДА.</param>
        /// <returns>Ответ.</returns>
        public byte[] CommandPollStateTMDA(DateTime? dateTime, StateTMDA stateTMDA)
        {
            // Reply with code 0x86: time, link state byte, a TS block of count byte and 16-bit
            // mask, a TIT block of count byte and 3-byte entries, and a TIR block of count byte
            // and 5-byte entries. With 2 TIT and 1 TIR values, the body after the time is 1 + 3 +
            // 7 + 6 = 17 bytes.
            lock (this) {
                // уменьшаем размер
                int offset = 0;
                // код ответа
                DataUtils.UInt16ToData(0x86, ref _buffer, ref offset, _firstHigh);
                // время
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                // состояние линка
                DataUtils.ByteToData((byte)stateTMDA.StateLink, ref _buffer, ref offset);
                // telesignals
                byte countTS = 0;
                // A null array is written as count 0; otherwise the count is the array length cast
                // to a byte.
                if (stateTMDA.ValuesTS != null) {
                    countTS = (byte)stateTMDA.ValuesTS.Length;
                }
                DataUtils.ByteToData(countTS, ref _buffer, ref offset);
                // The mask comes from Common.GetMaskTS of the same array that gave the count, and
                // GetMaskTS receives it even when it is null.
                ushort maskTS = Common.GetMaskTS(stateTMDA.ValuesTS);
                DataUtils.UInt16ToData(maskTS, ref _buffer, ref offset, _firstHigh);

                // токовые
                byte countTIT = 0;
                if (stateTMDA.ValuesTIT != null) {
                    countTIT = (byte)stateTMDA.ValuesTIT.Length;
                }
                DataUtils.ByteToData(countTIT, ref _buffer, ref offset);
                // The loop runs to the byte count, not the array length: a 300-entry array wraps
                // to count 44 and only its first 44 entries are written, so the count and entries
                // stay consistent.
                for (int index = 0; index < countTIT; index++) {
                    DataUtils.ByteToData(stateTMDA.ValuesTIT[index].Number, ref _buffer, ref offset);
                    DataUtils.UInt16ToData(stateTMDA.ValuesTIT[index].Value, ref _buffer, ref offset, _firstHigh);
                }

                // импульсных
                byte countTIR = 0;
                if (stateTMDA.ValuesTIR != null) {
                    countTIR = (byte)stateTMDA.ValuesTIR.Length;
                }
                DataUtils.ByteToData(countTIR, ref _buffer, ref offset);
                // Each TIR entry is a number byte plus a 32-bit value, one byte wider per field
                // than the TIT value above.
                for (int index = 0; index < countTIR; index++) {
                    DataUtils.ByteToData(stateTMDA.ValuesTIR[index].Number, ref _buffer, ref offset);
                    DataUtils.UInt32ToData(stateTMDA.ValuesTIR[index].Value, ref _buffer, ref offset, _firstHigh);
                }

                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодировать параметры линка.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="offset">Смещение на начало описания.</param>
        /// <param name="baud">Скорость.</param>
        /// <param name="parity">Проверки на четность.</param>
        /// <param name="stopBits">Стоп-биты.</param>
        /// <param name="dataBits">Биты данных.</param>
        /// <returns>Результат операции.</returns>
        private bool DataToLinkParams(byte[] data, ref int offset, out uint baud, out Parity parity,
            out StopBits stopBits, out byte dataBits)
        {
            // Defaults are set before the first read, so every out value is defined when a read
            // fails partway.
            baud = 0;
            parity = Parity.None;
            stopBits = StopBits.None;
            dataBits = 0;
            // скорость
            byte b;
            if (!DataUtils.DataToByte(data, ref offset, out b)) {
                return false;
            }
            // Maps the one-byte speed code through a fixed table running from 0x00 for 110 up to
            // 0x0f for 230400; for example, 0x06 gives 9600.
            switch (b) {
                case 0x0:
                    baud = 110;
                    break;
                case 0x01:
                    baud = 300;
                    break;
                case 0x02:
                    baud = 600;
                    break;
                case 0x03:
                    baud = 1200;
                    break;
                case 0x04:
                    baud = 2400;
                    break;
                case 0x05:
                    baud = 4800;
                    break;
                case 0x06:
                    baud = 9600;
                    break;
                case 0x07:
                    baud = 14400;
                    break;
                case 0x08:
                    baud = 19200;
                    break;
                case 0x09:
                    baud = 28800;
                    break;
                case 0x0a:
                    baud = 38400;
                    break;
                case 0x0b:
                    baud = 56000;
                    break;
                case 0x0c:
                    baud = 57600;
                    break;
                case 0x0d:
                    baud = 76800;
                    break;
                case 0x0e:
                    baud = 115200;
                    break;
                case 0x0f:
                    baud = 230400;
                    break;
                // Any code above 0x0f falls back to 9600 instead of failing the decode.
                default:
                    baud = 9600;
                    break;
            }
            // четность
            byte parityCode;
            if (!DataUtils.DataToByte(data, ref offset, out parityCode)) {
                return false;
            }
            // Only codes 0 and 4 to 7 are mapped; codes 1 to 3 and any other value give
            // Parity.None, the same as 0.
            switch (parityCode) {
                case 0x0:
                    parity = Parity.None;
                    break;
                case 0x04:
                    parity = Parity.Odd;
                    break;
                case 0x05:
                    parity = Parity.Even;
                    break;
                case 0x06:
                    parity = Parity.Mark;
                    break;
                case 0x07:
                    parity = Parity.Space;
                    break;
                default:
                    parity = Parity.None;
                    break;
            }
            // стоп-биты
            byte stopBitsCode;
            if (!DataUtils.DataToByte(data, ref offset, out stopBitsCode)) {
                return false;
            }
            switch (stopBitsCode) {
                case 0x0:
                    stopBits = StopBits.One;
                    break;
                case 0x1:
                    stopBits = StopBits.OnePointFive;
                    break;
                case 0x2:
                    stopBits = StopBits.Two;
                    break;
                // An unknown stop-bit code yields StopBits.None while the decode still succeeds.
                default:
                    stopBits = StopBits.None;
                    break;
            }
            // биты данных
            byte dataBitsCode;
            if (!DataUtils.DataToByte(data, ref offset, out dataBitsCode)) {
                return false;
            }
            // Codes 0 to 3 give 8, 7, 6 and 5 data bits; any other code leaves 0.
            switch (dataBitsCode) {
                case 0x0:
                    dataBits = 8;
                    break;
                case 0x1:
                    dataBits = 7;
                    break;
                case 0x2:
                    dataBits = 6;
                    break;
                case 0x3:
                    dataBits = 5;
                    break;
                default:
                    dataBits = 0;
                    break;
            }
            // Unknown codes never make this method return false; only a missing byte does.
            return true;
        }
        /// <summary>
        /// Декодировать адрес в линии.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="offset">Смещение на начало описания.</param>
        /// <param name="lineAddress">Адрес в линии.</param>
        /// <returns>Результат операции.</returns>
        private bool DataToLineAddress(byte[] data, ref int offset, out LineAddress lineAddress)
        {
            // A new LineAddress is assigned first, so the out value exists on every return path.
            lineAddress = new LineAddress();
            // количество байтов
            byte countBytes;
            if (!DataUtils.DataToByte(data, ref offset, out countBytes)) {
                return false;
            }
            // Only a zero count fails here.
            if (countBytes == 0) {
                return false;
            }
            // тип линии
            byte lineType;
            if (!DataUtils.DataToByte(data, ref offset, out lineType)) {
                return false;
            }
            // The type byte is cast to LineType without any range check.
            lineAddress.LineType = (LineType)lineType;
            // RS485 and RS232 read one number byte; IP485 reads a 4-byte address, a 16-bit TCP
            // port and a line number byte; any other type reads nothing here and goes straight to
            // the link parameters.
            switch (lineAddress.LineType) {
                case LineType.RS485:
                    // замок
                    if (!DataUtils.DataToByte(data, ref offset, out lineAddress.RS485Number)) {
                        return false;
                    }
                    break;
                case LineType.IP485:
                    // IP-адрес
                    if (!DataToIpAddress(data, ref offset, out lineAddress.IPAddress)) {
                        return false;
                    }
                    // ТСР-порт
                    if (!DataUtils.DataToUInt16(data, ref offset, _firstHigh, out lineAddress.TcpPort)) {
                        return false;
                    }
                    // замок
                    if (!DataUtils.DataToByte(data, ref offset, out lineAddress.IP485LineNumber)) {
                        return false;
                    }
                    break;
                case LineType.RS232:
                    // uart
                    if (!DataUtils.DataToByte(data, ref offset, out lineAddress.RS232Number)) {
                        return false;
                    }
                    break;
            }
            // параметры линка
            if (!DataToLinkParams(data, ref offset, out lineAddress.Baud, out lineAddress.Parity,
                out lineAddress.StopBits, out lineAddress.DataBits)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Декодировать IР-адрес.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="offset">Смещение на начало описания.</param>
        /// <param name="ipAddress">IР-адрес.</param>
        /// <returns>Результат операции.</returns>
        private bool DataToIpAddress(byte[] data, ref int offset, out string ipAddress)
        {
            ipAddress = string.Empty;
            for (int index = 0; index < 4; index++) {
                byte part;
                if (!DataUtils.DataToByte(data, ref offset, out part)) {
                    return false;
                }
                // The dot goes before every part except the first, so there is no leading or
                // trailing dot.
                if (index > 0) {
                    ipAddress = ipAddress + ".";
                }
                ipAddress = ipAddress + part;
            }
            return true;
        }
    }
}
