/*
 * Builds the byte frames sent to a TMDA controller and parses the frames it sends back. Each
 * encoder resets a local offset to 0 and writes into the shared _buffer through DataUtils calls
 * that take the offset by ref, so each write continues where the last one ended. The written
 * prefix is then returned through DataUtils.GetData. Each decoder first reads a 16-bit command
 * code and returns false unless it matches the expected reply (0x81–0x86), then reads a 1900-based
 * timestamp and the payload fields in a fixed order. All multi-byte values go high byte first
 * because _firstHigh is true.
 */
using System;
using System.IO.Ports;
using Quarerio.Common.Shared;

namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Owns one reusable 100-byte frame buffer shared by every encoder on the instance. Every
    /// public method locks the instance, so one call's frame cannot be interleaved with another's.
    /// </summary>
    public class ClientCommand
    {
        #region Деклорация закрытых переменных
        /// <summary>
        /// Старший бит посылается первым
        /// </summary>
        private const bool _firstHigh = true;
        /// <summary>
        /// Буфер для одной последовательности байт
        /// </summary>
        private byte[] _buffer = new byte[100];

        #endregion

        #region Методы
        /// <summary>
        /// Команда инициализации
        /// </summary>
        /// <param name="baseAddress">Базовый адрес</param>
        /// <param name="periodPollTS">Период опроса ТС</param>
        /// <param name="periodPollTIR">Период опроса ТИР</param>
        /// <param name="paramsTS">Параметры ТС</param>
        /// <param name="paramsTIR">параметры ТИР</param>
        /// <param name="paramsTIT">Параметры ТИТ</param>
        public byte[] CommandInit(LineAddress lineAddress,
            byte baseAddress,
            byte periodPollTS,
            byte periodPollTIR,
            ParamsTS[] paramsTS,
            ParamsTIR[] paramsTIR,
            ParamsTIT[] paramsTIT)
        {
            // The lock matters here because _buffer is overwritten from position 0. Two concurrent
            // encoders on the same instance would otherwise mix their bytes.
            lock (this)
            {
                byte[] result;
                // Frame order is: address block, base address, the two poll periods, TS mask plus
                // one byte per TS, TIR mask plus five bytes per TIR, and TIT mask plus fifteen
                // bytes per TIT. Unlike the other requests, no command code is written first.
                int offset = 0;
                // Writes a length-prefixed address block followed by the four serial-link
                // parameter bytes.
                LineAddressToData(lineAddress, ref _buffer, ref offset);
                DataUtils.ByteToData(baseAddress, ref _buffer, ref offset);
                DataUtils.ByteToData(periodPollTS, ref _buffer, ref offset);
                DataUtils.ByteToData(periodPollTIR, ref _buffer, ref offset);
                // The mask only counts entries whose Number is 1–16, but the loop below writes a
                // byte for every array element in array order. Example: Numbers 1 and 3 give mask
                // 0x0005, sent as 00 05, followed by two delay bytes.
                ushort mask = Common.GetMaskTS(paramsTS);
                DataUtils.UInt16ToData(mask, ref _buffer, ref offset, _firstHigh);
                // A null array yields mask 0 and no per-entry bytes, so the section is just the
                // two mask bytes.
                if (paramsTS != null)
                    for (int i = 0; i < paramsTS.Length; i++)
                        DataUtils.ByteToData(paramsTS[i].MinDelayImpulse, ref _buffer, ref offset);
                mask = Common.GetMaskTIR(paramsTIR);
                DataUtils.UInt16ToData(mask, ref _buffer, ref offset, _firstHigh);
                if (paramsTIR != null)
                    for (int i = 0; i < paramsTIR.Length; i++)
                    {
                        // Each TIR entry takes five bytes: 16-bit measure time, 16-bit shift, then
                        // the one-byte minimum impulse delay.
                        DataUtils.UInt16ToData(paramsTIR[i].MeasureTime, ref _buffer, ref offset, _firstHigh);
                        ushort shiftTime = paramsTIR[i].ShiftTime;
                        // The top bit of the shift word marks absolute time. A ShiftTime of 0x0010
                        // is sent as 0x8010; a value already at or above 0x8000 wraps in an
                        // unchecked context.
                        if (paramsTIR[i].UseAbsoluteTime)
                            shiftTime += 0x8000;
                        DataUtils.UInt16ToData(shiftTime, ref _buffer, ref offset, _firstHigh);
                        DataUtils.ByteToData(paramsTIR[i].MinDelayImpulse, ref _buffer, ref offset);
                    }
                // TIT numbers only go up to 8, so this mask is a single byte. Numbers 2 and 8 give
                // 0x82.
                byte maskTIT = Common.GetMaskTIT(paramsTIT);
                DataUtils.ByteToData(maskTIT, ref _buffer, ref offset);
                if (paramsTIT != null)
                    for (int i = 0; i < paramsTIT.Length; i++)
                    {
                        // Each TIT entry is fifteen bytes: poll period, shift, one gain byte, then
                        // five 16-bit words from calibration down to MinMinADC.
                        DataUtils.UInt16ToData(paramsTIT[i].PollPeriod, ref _buffer, ref offset, _firstHigh);
                        ushort shiftTime = paramsTIT[i].ShiftTime;
                        // The same absolute-time flag is used as for TIR: adding 0x8000 sets the
                        // high bit of the shift word.
                        if (paramsTIT[i].UseAbsoluteTime)
                            shiftTime += 0x8000;
                        DataUtils.UInt16ToData(shiftTime, ref _buffer, ref offset, _firstHigh);
                        DataUtils.ByteToData(paramsTIT[i].KoeffGain, ref _buffer, ref offset);
                        DataUtils.UInt16ToData(paramsTIT[i].KoeffCalibr, ref _buffer, ref offset, _firstHigh);
                        DataUtils.UInt16ToData(paramsTIT[i].MaxMaxADC, ref _buffer, ref offset, _firstHigh);
                        DataUtils.UInt16ToData(paramsTIT[i].MaxADC, ref _buffer, ref offset, _firstHigh);
                        DataUtils.UInt16ToData(paramsTIT[i].MinADC, ref _buffer, ref offset, _firstHigh);
                        DataUtils.UInt16ToData(paramsTIT[i].MinMinADC, ref _buffer, ref offset, _firstHigh);
                    }
                // Only the bytes written in this call are taken, so leftovers from an earlier,
                // longer frame in _buffer are not returned.
                result = DataUtils.GetData(_buffer, 0, offset);
                return result;
            }
        }

        /// <summary>
        /// Декодирует команду инициализации
        /// </summary>
        /// <param name="cmnd">Команда-ответ</param>
        public bool DecodeInit(byte[] cmnd)
        {
            // Does not read cmnd and returns true for any input, including null.
            return true;
        }

        /// <summary>
        /// Команда инициализации ТС
        /// </summary>
        /// <param name="enabledTS">Состояние разрешения сигналов ТС</param>
        /// <returns>массив байт - команда инициализации ТС</returns>
        public byte[] CommandInitTS(EnabledTS[] enabledTS)
        {
            lock (this)
            {
                int offset = 0;
                // Request code 1, then the 16-bit enable mask. TS Numbers 2 and 5 give mask
                // 0x0012, so the frame is 00 01 00 12.
                DataUtils.UInt16ToData(1, ref _buffer, ref offset, _firstHigh);
                // This overload adds bits instead of OR-ing them. Two entries with Number 1
                // therefore give 0x0002, not 0x0001. Numbers outside 1–16 are ignored.
                UInt16 maskTS = Common.GetMaskTS(enabledTS);
                DataUtils.UInt16ToData(maskTS, ref _buffer, ref offset, _firstHigh);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }
        /// <summary>
        /// Декодирование команды состояния ТС
        /// </summary>
        /// <param name="cmnd">Команда-ответ</param>
        /// <param name="dateTime">время контроллера в момент ответа</param>
        /// <param name="enabledTS">состояние сигналов ТС</param>
        /// <returns>true - Успешное декодирование</returns>
        public bool DecodeStateTS(byte[] cmnd, out DateTime? dateTime, out EnabledTS[] enabledTS)
        {
            lock (this)
            {
                // The outputs are set before any check, so every false return leaves both of them
                // null.
                dateTime = null;
                enabledTS = null;
                if (cmnd == null)
                    return false;
                int offset = 0;
                UInt16 ucmnd;
                // Fails if cmnd is too short for the code. Each following read likewise fails when
                // the bytes run out, and the method returns false at that point.
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ucmnd))
                    return false;
                // Only reply 0x81 (answer to request 1) is accepted. Any other code, such as a TIR
                // reply, is rejected.
                if (ucmnd != 0x81)
                    return false;
                if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
                    return false;
                UInt16 mask;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out mask))
                    return false;
                // Produces one entry per set bit, numbered 1–16 in ascending order. Mask 0x0005
                // gives Numbers 1 and 3, and mask 0 gives an empty array.
                enabledTS = Common.GetEnabledTS(mask);
                return true;
            }
        }
        /// <summary>
        /// Команда запроса значения ТИР
        /// </summary>
        /// <param name="number">номер ТИР</param>
        /// <returns>массив байт - команда запроса значения ТИР</returns>
        public byte[] CommandPollTIR(byte number)
        {
            lock (this)
            {
                int offset = 0;
                // Request code 2 followed by the TIR number. TIR 4 is sent as 00 02 04.
                DataUtils.UInt16ToData(2, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData(number, ref _buffer, ref offset);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодирование команды значения ТИР
        /// </summary>
        /// <param name="cmnd">Команда-ответ</param>
        /// <param name="dateTime">время контроллера в момент измерения</param>
        /// <param name="number">номер ТИР</param>
        /// <param name="measureTime">время измерения</param>
        /// <param name="tirValue">считанное значение</param>
        /// <param name="qualityTIR">параметр качества данных</param>
        /// <returns>true - Успешное декодирование</returns>
        public bool DecodePollTIR(byte[] cmnd, out DateTime? dateTime, out byte number, out UInt16 measureTime, out UInt32 tirValue, out QualityTIR qualityTIR)
        {
            lock (this)
            {
                // The outputs are zeroed first, so a failed decode returns false with zero or null
                // values that callers must not use.
                dateTime = null;
                number = 0;
                measureTime = 0;
                tirValue = 0;
                qualityTIR = 0;
                if (cmnd == null)
                    return false;
                int offset = 0;
                UInt16 ucmnd;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ucmnd))
                    return false;
                // Reply layout is 0x82, timestamp, number byte, 16-bit measure time, 32-bit value,
                // quality byte.
                if (ucmnd != 0x82)
                    return false;
                if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
                    return false;
                if (!DataUtils.DataToByte(cmnd, ref offset, out number))
                    return false;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out measureTime))
                    return false;
                if (!DataUtils.DataToUInt32(cmnd, ref offset, _firstHigh, out tirValue))
                    return false;
                byte qualityByte;
                if (!DataUtils.DataToByte(cmnd, ref offset, out qualityByte))
                    return false;
                // The cast accepts any byte, including values that match no QualityTIR member.
                qualityTIR = (QualityTIR)qualityByte;
                return true;
            }
        }

        /// <summary>
        /// Команда запроса значения ТИТ
        /// </summary>
        /// <param name="number">номер ТИТ</param>
        /// <returns>массив байт - команда запроса значения ТИТ</returns>
        public byte[] CommandPollTIT(byte number)
        {
            lock (this)
            {
                int offset = 0;
                // Request code 3 followed by the TIT number, three bytes in all.
                DataUtils.UInt16ToData(3, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData(number, ref _buffer, ref offset);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодирование команды значения ТИТ
        /// </summary>
        /// <param name="cmnd">Команда-ответ</param>
        /// <param name="dateTime">время контроллера в момент измерения</param>
        /// <param name="number">номер ТИТ</param>
        /// <param name="titValue">считанное значение</param>
        /// <param name="qualityTIT">параметр качества данных</param>
        /// <returns>true - Успешное декодирование</returns>
        public bool DecodePollTIT(byte[] cmnd, out DateTime? dateTime, out byte number, out UInt16 titValue, out QualityTIT qualityTIT)
        {
            lock (this)
            {
                dateTime = null;
                number = 0;
                titValue = 0;
                qualityTIT = 0;
                if (cmnd == null)
                    return false;
                int offset = 0;
                UInt16 ucmnd;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ucmnd))
                    return false;
                // Reply layout is 0x83, timestamp, number byte, 16-bit value, quality byte. This
                // is shorter than the TIR reply: it has no measure time and only a 16-bit value.
                if (ucmnd != 0x83)
                    return false;
                if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
                    return false;
                if (!DataUtils.DataToByte(cmnd, ref offset, out number))
                    return false;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out titValue))
                    return false;
                byte qualityByte;
                if (!DataUtils.DataToByte(cmnd, ref offset, out qualityByte))
                    return false;
                // The cast accepts any byte, including values that match no QualityTIT member.
                qualityTIT = (QualityTIT)qualityByte;
                return true;
            }
        }

        /// <summary>
        /// Команда запроса события ТМДА
        /// </summary>
        /// <returns>массив байт - команда запроса события</returns>
        public byte[] CommandPollTMDA()
        {
            lock (this)
            {
                int offset = 0;
                // Request code 4 with no payload. The frame is the two bytes 00 04.
                DataUtils.UInt16ToData(4, ref _buffer, ref offset, _firstHigh);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодирование команды событий ТМДА
        /// </summary>
        /// <param name="cmnd">Команда-ответ</param>
        /// <param name="dateTime">время контроллера в момент измерения</param>
        /// <param name="eventTMDA">событие</param>
        /// <returns>true - Успешное декодирование</returns>
        public bool DecodeEventTMDA(byte[] cmnd, out DateTime? dateTime, out EventTMDA eventTMDA)
        {
            lock (this)
            {
                dateTime = null;
                // On failure eventTMDA is still ResetTMDA, so the return value, not the event,
                // tells whether anything was decoded.
                eventTMDA = EventTMDA.ResetTMDA;
                if (cmnd == null)
                    return false;
                int offset = 0;
                UInt16 ucmnd;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ucmnd))
                    return false;
                if (ucmnd != 0x84)
                    return false;
                if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
                    return false;
                byte value;
                if (!DataUtils.DataToByte(cmnd, ref offset, out value))
                    return false;
                // Any byte is cast to EventTMDA without range checking.
                eventTMDA = (EventTMDA)value;
                return true;
            }
        }

        /// <summary>
        /// Декодирование команды состояния ТМДА
        /// </summary>
        /// <param name="cmnd">Команда-ответ</param>
        /// <param name="dateTime">время контроллера в момент измерения</param>
        /// <param name="stateLink">состояние с линией</param>
        /// <returns>true - Успешное декодирование</returns>
        public bool DecodeEventTMDA(byte[] cmnd, out DateTime? dateTime, out StateLink stateLink)
        {
            // This overload differs from the one above only in its out type. It accepts reply
            // 0x85, which has the same timestamp-plus-one-byte layout. On failure stateLink still
            // reads Connected, so check the return value.
            lock (this)
            {
                dateTime = null;
                stateLink = StateLink.Connected;
                if (cmnd == null)
                    return false;
                int offset = 0;
                UInt16 ucmnd;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ucmnd))
                    return false;
                if (ucmnd != 0x85)
                    return false;
                if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
                    return false;
                byte value;
                if (!DataUtils.DataToByte(cmnd, ref offset, out value))
                    return false;
                // Any byte is cast to StateLink without range checking.
                stateLink = (StateLink)value;
                return true;
            }
        }
        /// <summary>
        /// Команда запроса состояния ТМДА
        /// </summary>
        /// <returns>массив байт - команда запроса данных</returns>
        public byte[] CommandPollStateTMDA()
        {
            lock (this)
            {
                int offset = 0;
                // Request code 6 with no payload, answered by reply 0x86.
                DataUtils.UInt16ToData(6, ref _buffer, ref offset, _firstHigh);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        #region декодирование команд
        /// <summary>
        /// Reply 0x86 carries: timestamp; link byte; TS count and 16-bit TS mask; TIT count with
        /// number/16-bit value pairs; TIR count with number/32-bit value pairs. On a false return,
        /// stateTMDA may be partly filled.
        /// </summary>
        public bool DecodePollStateTMDA(byte[] cmnd, out DateTime? dateTime,
            out StateTMDA stateTMDA)
        {
            lock (this)
            {
                dateTime = null;
                stateTMDA = new StateTMDA();
                if (cmnd == null)
                    return false;
                int offset = 0;
                UInt16 ucmnd;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ucmnd))
                    return false;
                if (ucmnd != 0x86)
                    return false;
                if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
                    return false;
                byte stbyte;
                if (!DataUtils.DataToByte(cmnd, ref offset, out stbyte))
                    return false;
                // Any byte is cast to StateLink without range checking.
                stateTMDA.StateLink = (StateLink)stbyte;

                byte cnts;
                if (!DataUtils.DataToByte(cmnd, ref offset, out cnts))
                    return false;
                // The TS count sizes the array before the mask is read. A count of 0 still
                // requires the two mask bytes.
                stateTMDA.ValuesTS = new ValueTS[cnts];
                UInt16 mask;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out mask))
                    return false;

                // TS entries are numbered by position, not by set bits. For a count of 3 and mask
                // 0x0005, TS1 is true, TS2 is false and TS3 is true.
                for (int i = 0; i < cnts; i++)
                {
                    stateTMDA.ValuesTS[i].Number = (byte)(i + 1);
                    stateTMDA.ValuesTS[i].Value = DataUtils.IsSetBit(mask, (byte)i);
                }


                // cnts is reused here for the TIT count. The TS count is no longer needed once the
                // loop above has finished.
                if (!DataUtils.DataToByte(cmnd, ref offset, out cnts))
                    return false;
                stateTMDA.ValuesTIT = new ValueTIT[cnts];
                for (int i = 0; i < cnts; i++)
                {
                    // Number and value are read straight into the array element. A short frame
                    // stops midway and leaves the remaining elements at their defaults.
                    if (!DataUtils.DataToByte(cmnd, ref offset, out stateTMDA.ValuesTIT[i].Number))
                        return false;
                    if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out stateTMDA.ValuesTIT[i].Value))
                        return false;
                }

                // The TIR section is last. Its values are 32 bits wide, unlike the 16-bit TIT
                // values.
                if (!DataUtils.DataToByte(cmnd, ref offset, out cnts))
                    return false;
                stateTMDA.ValuesTIR = new ValueTIR[cnts];
                for (int i = 0; i < cnts; i++)
                {
                    if (!DataUtils.DataToByte(cmnd, ref offset, out stateTMDA.ValuesTIR[i].Number))
                        return false;
                    if (!DataUtils.DataToUInt32(cmnd, ref offset, _firstHigh, out stateTMDA.ValuesTIR[i].Value))
                        return false;
                }

                return true;
            }
        }



        #endregion
        #endregion

        #region Закрытые методы
        /// <summary>
        /// Преобразует параметры порта в последовательность байт
        /// </summary>
        private void LinkParamsToData(uint baud,
            Parity parity,
            StopBits stopBits,
            byte dataBits,
            ref byte[] data,
            ref int offset)
        {
            // Converts the baud rate to a one-byte code from 0x00 (110) to 0x0F (230400). Any rate
            // not listed, such as 250000, is sent as 0x06, the same code as 9600.
            byte mBaud;
            switch (baud)
            {
                case 110:
                    mBaud = 0x00;
                    break;
                case 300:
                    mBaud = 0x01;
                    break;
                case 600:
                    mBaud = 0x02;
                    break;
                case 1200:
                    mBaud = 0x03;
                    break;
                case 2400:
                    mBaud = 0x04;
                    break;
                case 4800:
                    mBaud = 0x05;
                    break;
                case 9600:
                    mBaud = 0x06;
                    break;
                case 14400:
                    mBaud = 0x07;
                    break;
                case 19200:
                    mBaud = 0x08;
                    break;
                case 28800:
                    mBaud = 0x09;
                    break;
                case 38400:
                    mBaud = 0x0A;
                    break;
                case 56000:
                    mBaud = 0x0B;
                    break;
                case 57600:
                    mBaud = 0x0C;
                    break;
                case 76800:
                    mBaud = 0x0D;
                    break;
                case 115200:
                    mBaud = 0x0E;
                    break;
                case 230400:
                    mBaud = 0x0F;
                    break;
                default:
                    mBaud = 0x06;
                    break;
            }
            DataUtils.ByteToData(mBaud, ref data, ref offset);
            byte mParity;
            // Parity codes are 0x00, then 0x04–0x07; codes 0x01–0x03 are never produced. An
            // unlisted value is sent as none.
            switch (parity)
            {
                case Parity.None:
                    mParity = 0x00;
                    break;
                case Parity.Odd:
                    mParity = 0x04;
                    break;
                case Parity.Even:
                    mParity = 0x05;
                    break;
                case Parity.Mark:
                    mParity = 0x06;
                    break;
                case Parity.Space:
                    mParity = 0x07;
                    break;
                default:
                    mParity = 0x00;
                    break;
            }
            DataUtils.ByteToData(mParity , ref data, ref offset);
            byte mStopBits;
            // Any stop-bit setting other than OnePointFive or Two, StopBits.None included, is sent
            // as 0x00, the same code as One.
            switch (stopBits)
            {
                case StopBits.One:
                    mStopBits = 0x00;
                    break;
                case StopBits.OnePointFive:
                    mStopBits = 0x01;
                    break;
                case StopBits.Two:
                    mStopBits = 0x02;
                    break;
                default:
                    mStopBits = 0x00;
                    break;
            }
            DataUtils.ByteToData(mStopBits, ref data, ref offset);
            byte mDataBits;
            // Data bits are coded in reverse order: 8→0, 7→1, 6→2, 5→3. Any other width is sent as
            // 0, the same as 8.
            switch (dataBits)
            {
                case 8:
                    mDataBits = 0x00;
                    break;
                case 7:
                    mDataBits = 0x01;
                    break;
                case 6:
                    mDataBits = 0x02;
                    break;
                case 5:
                    mDataBits = 0x03;
                    break;
                default:
                    mDataBits = 0x00;
                    break;
            }
            // Always appends exactly four bytes, even for IP line types.
            DataUtils.ByteToData(mDataBits, ref data, ref offset);

        }

        /// <summary>
        /// Writes a block that starts with its own length, then the line type and the type-specific
        /// address. The link parameters follow outside the counted block.
        /// </summary>
        private void LineAddressToData(LineAddress lineAddress,
            ref byte[] data,
            ref int offset)
        {
            // Remembers where the length byte goes. A zero placeholder is written now and
            // overwritten once the block size is known.
            int sizOffset = offset;
            DataUtils.ByteToData(0x00, ref data, ref offset);
            DataUtils.ByteToData((byte)lineAddress.LineType, ref data, ref offset);
            switch (lineAddress.LineType)
            {
                case LineType.RS485:
                    DataUtils.ByteToData(lineAddress.RS485Number, ref data, ref offset);
                    break;
                case LineType.IP485:
                    // An empty or null IPAddress writes no octets. The block then shrinks from 9
                    // bytes to 5.
                    IpAddressToData(lineAddress.IPAddress, ref data, ref offset);
                    DataUtils.UInt16ToData(lineAddress.TcpPort, ref data, ref offset, _firstHigh);
                    DataUtils.ByteToData(lineAddress.IP485LineNumber, ref data, ref offset);
                    break;
                case LineType.RS232:
                    DataUtils.ByteToData(lineAddress.RS232Number, ref data, ref offset);
                    break;
            }
            // The length includes the length byte itself. RS485 gives 3 (length, type, number).
            // IP485 with a four-part address gives 9 (1 + 1 + 4 + 2 + 1). An unlisted line type
            // gives 2.
            data[sizOffset] = (byte)(offset - sizOffset);
            // Runs after the length is patched, so the four link bytes are never counted in it.
            LinkParamsToData(lineAddress.Baud, lineAddress.Parity, lineAddress.StopBits,
                lineAddress.DataBits, ref data, ref offset);
        }

        /// <summary>
        /// Записывает Ip адрес в последовательность байт
        /// </summary>
        private void IpAddressToData(string ipAddress,
            ref byte[] data,
            ref int offset)
        {
            // A null or empty string adds no bytes and leaves offset unchanged.
            if (string.IsNullOrEmpty(ipAddress))
                return;
            // Writes one byte per dot-separated part, so the byte count follows the string and is
            // not fixed at four.
            string[] octets = ipAddress.Split('.');
            DataUtils.CheckBufferSize(ref data, offset + octets.Length);
            for (int i = 0; i < octets.Length; i++)
            {
                try
                {
                    data[offset] = Convert.ToByte(octets[i]);
                    offset++;
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
