/*
 * Converts between byte arrays and typed values for a line-oriented exchange with a server. Decode
 * methods read incoming requests into out parameters. Command methods build outgoing messages in
 * the shared 100-byte _buffer and return the bytes from 0 to the final offset. Each method parses
 * fields strictly in wire order, moving a single offset through DataUtils readers and the private
 * helpers. Every word is read or written with the _firstHigh byte-order flag. Public methods lock
 * the instance, so calls on one ServerCommand run one at a time and the shared buffer is never
 * written by two encoders at once.
 */
using System;
using System.IO.Ports;
using Quarerio.Common.Shared;

namespace Quarerio.DM.PIKA16.Protocol
{
    public class ServerCommand
    {
        #region Поля

        /// <summary>
        /// Данные для формирования и декодирования команд серверу
        /// </summary>
        private byte[] _buffer = new byte[100];

        /// <summary>
        /// В первую очередь пересылать старший байт слова
        /// </summary>
        private const bool _firstHigh = true;

        #endregion //Поля

        #region Декодирование команд от сервера
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="cmnd"></param>
        /// <returns></returns>
        public bool DecodeInit(byte[] cmnd, out LineAddress lineAddress, out byte baseAddress, out byte periodPollTS, out byte periodPollTIR, 
            out ParamsTS[] paramsTS, out ParamsTIR[] paramsTIR, out ParamsTIT[] paramsTIT)
        {
            // The lock is taken here too, although decoding never touches _buffer, so a decode
            // cannot run while an encoder on the same instance is busy.
            lock (this)
            {
                // All out values are set before any check so every early return false leaves
                // defined results: a default LineAddress, zero bytes and null arrays.
                lineAddress = new LineAddress();
                baseAddress = 0;
                periodPollTS = 0;
                periodPollTIR = 0;
                paramsTS = null;
                paramsTIR = null;
                paramsTIT = null;

                // A null command is rejected at once and the preset defaults stay in place.
                if (cmnd == null)
                {
                    return false;
                }

                // Each reader advances offset by the bytes it consumed. The reads below follow the
                // wire order, so moving one read shifts every later field.
                int offset = 0;

                // The line address comes first and takes a variable number of bytes, depending on
                // the line type byte inside it.
                if (!DataToLineAddress(cmnd, ref offset, out lineAddress))
                {
                    return false;
                }

                // Three single bytes follow the address in this order: base address, TS poll
                // period and TIR poll period.
                if (!DataUtils.DataToByte(cmnd, ref offset, out baseAddress))
                {
                    return false;
                }

                if (!DataUtils.DataToByte(cmnd, ref offset, out periodPollTS))
                {
                    return false;
                }

                if (!DataUtils.DataToByte(cmnd, ref offset, out periodPollTIR))
                {
                    return false;
                }

                //ТС
                ushort maskTS;
                // The TS group is a mask word, then one MinDelayImpulse byte for each element of
                // the array that Common.GetParamsTS builds from that mask.
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out maskTS))
                {
                    return false;
                }
                paramsTS = Common.GetParamsTS(maskTS);
                // If no array comes back, no per-element bytes are read for this group, and
                // parsing goes straight on to the TIR mask.
                if (paramsTS != null)
                {
                    for (int i = 0; i < paramsTS.Length; i++)
                    {
                        if (!DataUtils.DataToByte(cmnd, ref offset, out paramsTS[i].MinDelayImpulse))
                        {
                            return false;
                        }
                    }
                }

                //ТИР
                ushort maskTIR;
                // Each TIR element takes 5 bytes: MeasureTime word, shift word and MinDelayImpulse
                // byte. For example, 3 elements plus the mask consume 2 + 15 = 17 bytes.
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out maskTIR))
                {
                    return false;
                }
                paramsTIR = Common.GetParamsTIR(maskTIR);
                if (paramsTIR != null)
                {
                    for (int i = 0; i < paramsTIR.Length; i++)
                    {
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIR[i].MeasureTime))
                        {
                            return false;
                        }

                        ushort shiftTime;
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out shiftTime))
                        {
                            return false;
                        }
                        // The shift word packs a flag in its top bit and the time in the low 15
                        // bits. For example, 0x8005 gives UseAbsoluteTime true and ShiftTime 5,
                        // and 0x0005 gives false and 5.
                        paramsTIR[i].UseAbsoluteTime = (shiftTime & 0x8000) != 0;
                        paramsTIR[i].ShiftTime = (ushort)(shiftTime & 0x7FFF);

                        if (!DataUtils.DataToByte(cmnd, ref offset, out paramsTIR[i].MinDelayImpulse))
                        {
                            return false;
                        }
                    }
                }

                //ТИТ
                ushort maskTIT;
                // Each TIT element takes 15 bytes: PollPeriod word, shift word, KoeffGain byte,
                // then five words for KoeffCalibr, MaxMaxADC, MaxADC, MinADC and MinMinADC in that
                // order.
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out maskTIT))
                {
                    return false;
                }
                paramsTIT = Common.GetParamsTIT(maskTIT);
                if (paramsTIT != null)
                {
                    for (int i = 0; i < paramsTIT.Length; i++)
                    {
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[i].PollPeriod))
                        {
                            return false;
                        }

                        ushort shiftTime;
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out shiftTime))
                        {
                            return false;
                        }
                        // The top-bit flag and the 15-bit time are split exactly as for TIR
                        // elements.
                        paramsTIT[i].UseAbsoluteTime = (shiftTime & 0x8000) != 0;
                        paramsTIT[i].ShiftTime = (ushort)(shiftTime & 0x7FFF);

                        if (!DataUtils.DataToByte(cmnd, ref offset, out paramsTIT[i].KoeffGain))
                        {
                            return false;
                        }

                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[i].KoeffCalibr))
                        {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[i].MaxMaxADC))
                        {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[i].MaxADC))
                        {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[i].MinADC))
                        {
                            return false;
                        }
                        if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out paramsTIT[i].MinMinADC))
                        {
                            return false;
                        }
                    }
                }

                // True only when every field was present. On an earlier failure, any arrays
                // already built stay in the out parameters, partly filled. Bytes after the last
                // TIT element are not checked.
                return true;
            }
        }

        /// <summary>
        /// Формирование команды инициализации
        /// </summary>
        /// <returns></returns>
        public byte[] CommandInit()
        {
            // Builds no payload: the result is a zero-length array and _buffer is left untouched.
            return new byte[] { };
        }
        
        /// <summary>
        /// Инициализация ТС
        /// </summary>
        /// <param name="cmnd"></param>
        /// <returns></returns>
        public bool DecodeInitTS(byte[] cmnd, out EnabledTS[] enabledTS)
        {
            lock (this)
            {
                // enabledTS stays null on every false return.
                enabledTS = null;

                if (cmnd == null)
                {
                    return false;
                }

                int offset = 0;
                // The first word of each request is its command number. This decoder accepts only
                // 1, and the other decoders below use the same check with 2 to 6.
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ushort number))
                {
                    return false;
                }
                if (number != 1)
                {
                    return false;
                }

                ushort maskTS;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out maskTS))
                {
                    return false;
                }
                // The mask word is turned into the result by Common.GetEnabledTS. Any bytes after
                // the mask are ignored.
                enabledTS = Common.GetEnabledTS(maskTS);
                return true;
            }
        }

        /// <summary>
        /// Формирование команды состояния ТС
        /// </summary>
        /// <param name="enabledTS"></param>
        /// <returns></returns>
        public byte[] CommandStateTS(DateTime? dateTime, EnabledTS[] enabledTS)
        {
            lock (this)
            {
                // Each encoder starts at offset 0, so it overwrites _buffer from the start. Only
                // the bytes written in this call are returned.
                int offset = 0;

                // enabledTS is passed through Common.SetArrayMaxSize with a limit of 32 before the
                // mask is built from it.
                Common.SetArrayMaxSize(ref enabledTS, 32);

                // Layout: word 129, the timestamp written by DateTime1900ToData from the nullable
                // value as given, then the TS mask word.
                DataUtils.UInt16ToData(129, ref _buffer, ref offset, _firstHigh);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                ushort maskTS = Common.GetMaskTS(enabledTS);
                DataUtils.UInt16ToData(maskTS, ref _buffer, ref offset, _firstHigh);

                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодирование команды опроса ТИР
        /// </summary>
        /// <returns></returns>
        public bool DecodePollTIR(byte[] cmnd, out byte number)
        {
            lock (this)
            {
                // number stays 0 whenever false is returned.
                number = 0;

                if (cmnd == null)
                {
                    return false;
                }

                int offset = 0;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ushort num))
                {
                    return false;
                }
                // Only command number 2 is accepted. It is followed by a single channel byte, and
                // any trailing bytes are ignored.
                if (num != 2)
                {
                    return false;
                }

                if (!DataUtils.DataToByte(cmnd, ref offset, out number))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Формирование команды состояния ТИР
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="number"></param>
        /// <param name="measureTime"></param>
        /// <param name="tirValue"></param>
        /// <param name="qualityTIR"></param>
        /// <returns></returns>
        public byte[] CommandPollTIR(DateTime? dateTime, byte number, ushort measureTime, uint tirValue, 
            QualityTIR qualityTIR)
        {
            lock (this)
            {
                int offset = 0;

                // Layout: word 130, timestamp, number byte, measureTime word, tirValue as a 32-bit
                // value, then the quality byte.
                DataUtils.UInt16ToData(130, ref _buffer, ref offset, _firstHigh);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData(number, ref _buffer, ref offset);
                DataUtils.UInt16ToData(measureTime, ref _buffer, ref offset, _firstHigh);
                DataUtils.UInt32ToData(tirValue, ref _buffer, ref offset, _firstHigh);
                // Casting the enum to byte keeps only the low 8 bits of its numeric value.
                DataUtils.ByteToData((byte)qualityTIR, ref _buffer, ref offset);

                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодирование команды опроса ТИТ
        /// </summary>
        /// <returns></returns>
        public bool DecodePollTIT(byte[] cmnd, out byte number)
        {
            lock (this)
            {
                number = 0;

                if (cmnd == null)
                {
                    return false;
                }

                int offset = 0;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ushort num))
                {
                    return false;
                }
                // Only command number 3 is accepted. Like the TIR request, it carries one channel
                // byte.
                if (num != 3)
                {
                    return false;
                }

                if (!DataUtils.DataToByte(cmnd, ref offset, out number))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Формирование команды состояния ТИТ
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="number"></param>
        /// <param name="titValue"></param>
        /// <param name="qualityTIT"></param>
        /// <returns></returns>
        public byte[] CommandPollTIT(DateTime? dateTime, byte number, ushort titValue, QualityTIT qualityTIT)
        {
            lock (this)
            {
                int offset = 0;

                // Layout: word 131, timestamp, number byte, a 16-bit titValue (the TIR reply uses
                // 32 bits), then the quality byte.
                DataUtils.UInt16ToData(131, ref _buffer, ref offset, _firstHigh);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData(number, ref _buffer, ref offset);
                DataUtils.UInt16ToData(titValue, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData((byte)qualityTIT, ref _buffer, ref offset);

                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодирование запроса события ТМДА от сервера
        /// </summary>
        /// <param name="cmnd"></param>
        /// <returns></returns>
        public bool DecodePollPIKA16(byte[] cmnd)
        {
            lock (this)
            {
                if (cmnd == null)
                {
                    return false;
                }

                int offset = 0;

                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ushort number))
                {
                    return false;
                }
                // The request is only the code word 4, with no payload. Any extra bytes are
                // ignored.
                if (number != 4)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Формирование команды события ТМДА
        /// </summary>
        /// <returns></returns>
        public byte[] CommandEventPIKA16(DateTime? dateTime, EventPIKA16 eventPIKA16)
        {
            lock (this)
            {
                int offset = 0;

                // Layout: word 132, timestamp, then the event enum as one byte.
                DataUtils.UInt16ToData(132, ref _buffer, ref offset, _firstHigh);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData((byte)eventPIKA16, ref _buffer, ref offset);

                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Формирование команды события стыка
        /// </summary>
        /// <returns></returns>
        public byte[] CommandStateLink(DateTime? dateTime, StateLink stateLink)
        {
            lock (this)
            {
                int offset = 0;

                // Same shape as the event message, but with code 133 and the link state byte.
                DataUtils.UInt16ToData(133, ref _buffer, ref offset, _firstHigh);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData((byte)stateLink, ref _buffer, ref offset);

                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Декодирование запроса опроса ТС от сервера
        /// </summary>
        /// <param name="cmnd"></param>
        /// <returns></returns>
        public bool DecodePollTS(byte[] cmnd)
        {
            lock (this)
            {
                if (cmnd == null)
                {
                    return false;
                }

                int offset = 0;

                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ushort number))
                {
                    return false;
                }
                // Accepted only when the code word is 5. Nothing after it is read.
                if (number != 5)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Декодирование запроса опроса состояния ТМДА от сервера
        /// </summary>
        /// <param name="cmnd"></param>
        /// <returns></returns>
        public bool DecodePollStatePIKA16(byte[] cmnd)
        {
            lock (this)
            {
                if (cmnd == null)
                {
                    return false;
                }

                int offset = 0;

                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out ushort number))
                {
                    return false;
                }
                // Accepted only when the code word is 6. Nothing after it is read.
                if (number != 6)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Формирование команды состояния ТМДА
        /// </summary>
        /// <returns></returns>
        public byte[] CommandPollStatePIKA16(DateTime? dateTime, StatePIKA16 statePIKA16)
        {
            lock (this)
            {
                int offset = 0;

                // Layout: word 134, timestamp, link state byte, then the TS count and mask, then
                // the TIT list and the TIR list, each preceded by a count byte.
                DataUtils.UInt16ToData(134, ref _buffer, ref offset, _firstHigh);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData((byte)statePIKA16.StateLink, ref _buffer, ref offset);

                //Кол-во ТС
                byte number = 0;
                // A null array gives a count of 0, so the matching loop below writes nothing.
                // number is reset before each group for this reason.
                if (statePIKA16.ValuesTS != null)
                {
                    // The length is cast to byte, so a count above 255 wraps. For example, 256
                    // becomes 0, and then neither the count nor the loop covers those entries.
                    number = (byte)statePIKA16.ValuesTS.Length;
                }
                DataUtils.ByteToData(number, ref _buffer, ref offset);

                //Маска ТС
                ushort mask;
                // The TS count byte and the mask word from Common.GetMaskTS are both written.
                // Individual TS values are not written.
                mask = Common.GetMaskTS(statePIKA16.ValuesTS);
                DataUtils.UInt16ToData(mask, ref _buffer, ref offset, _firstHigh);

                //Кол-во ТИТ
                number = 0;
                if (statePIKA16.ValuesTIT != null)
                {
                    number = (byte)statePIKA16.ValuesTIT.Length;
                }
                DataUtils.ByteToData(number, ref _buffer, ref offset);
                //Состояний ТИТ
                for (int i = 0; i < number; i++)
                {
                    // Each TIT entry takes 3 bytes: a Number byte and a Value word. Two entries
                    // plus their count byte take 7 bytes.
                    DataUtils.ByteToData(statePIKA16.ValuesTIT[i].Number, ref _buffer, ref offset);
                    DataUtils.UInt16ToData(statePIKA16.ValuesTIT[i].Value, ref _buffer, ref offset, _firstHigh);
                }

                //Кол-во ТИР
                number = 0;
                if (statePIKA16.ValuesTIR != null)
                {
                    number = (byte)statePIKA16.ValuesTIR.Length;
                }
                DataUtils.ByteToData(number, ref _buffer, ref offset);
                //Состояний ТИР
                for (int i = 0; i < number; i++)
                {
                    // Each TIR entry takes 5 bytes: a Number byte and a 32-bit Value.
                    DataUtils.ByteToData(statePIKA16.ValuesTIR[i].Number, ref _buffer, ref offset);
                    DataUtils.UInt32ToData(statePIKA16.ValuesTIR[i].Value, ref _buffer, ref offset, _firstHigh);
                }

                // The result length is the offset reached after the last list.
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }
        #endregion //Декодирование команд от сервера

        #region Декодирование данных, пришедших от сервера

        /// <summary>
        /// Декодирование и проверка параметров линии
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private bool DataToLinkParams(byte[] data, ref int offset,
            out uint baud, out Parity parity, out StopBits stopBits, out byte dataBits)
        {
            // Reads four bytes in order: speed, parity, stop bits and data bits. Out values are
            // preset so a short input leaves known defaults.
            baud = 0;
            parity = Parity.None;
            stopBits = StopBits.None;
            dataBits = 0;

            //Скорость передачи
            if (!DataUtils.DataToByte(data, ref offset, out byte speed))
            {
                return false;
            }
            // The speed byte is a table index from 0 to 15. For example, 6 gives 9600 and 14 gives
            // 115200. Any code above 15 also gives 9600, so an unknown speed never causes a
            // failure.
            switch (speed)
            {
                case 0:
                    baud = 110;
                    break;
                case 1:
                    baud = 300;
                    break;
                case 2:
                    baud = 600;
                    break;
                case 3:
                    baud = 1200;
                    break;
                case 4:
                    baud = 2400;
                    break;
                case 5:
                    baud = 4800;
                    break;
                case 6:
                    baud = 9600;
                    break;
                case 7:
                    baud = 14400;
                    break;
                case 8:
                    baud = 19200;
                    break;
                case 9:
                    baud = 28800;
                    break;
                case 10:
                    baud = 38400;
                    break;
                case 11:
                    baud = 56000;
                    break;
                case 12:
                    baud = 57600;
                    break;
                case 13:
                    baud = 76800;
                    break;
                case 14:
                    baud = 115200;
                    break;
                case 15:
                    baud = 230400;
                    break;
                default:
                    baud = 9600;
                    break;
            }

            //Четность
            if (!DataUtils.DataToByte(data, ref offset, out byte parity1))
            {
                return false;
            }
            //0-None, 4-Odd, 5-Even, 6-Mark, 7-Space
            switch (parity1)
            {
                case 0:
                    parity = Parity.None;
                    break;
                case 4:
                    parity = Parity.Odd;
                    break;
                case 5:
                    parity = Parity.Even;
                    break;
                case 6:
                    parity = Parity.Mark;
                    break;
                case 7:
                    parity = Parity.Space;
                    break;
                // Codes 1 to 3 and codes above 7 fall here, giving the same result as code 0.
                default:
                    parity = Parity.None;
                    break;
            }

            //Биты останова
            if (!DataUtils.DataToByte(data, ref offset, out byte stopBits1))
            {
                return false;
            }
            //0-One, 1-OnePointFive, 2-Two
            switch (stopBits1)
            {
                case 0:
                    stopBits = StopBits.One;
                    break;
                case 1:
                    stopBits = StopBits.OnePointFive;
                    break;
                case 2:
                    stopBits = StopBits.Two;
                    break;
                // Any stop-bit code above 2 yields StopBits.None instead of a failure.
                default:
                    stopBits = StopBits.None;
                    break;
            }

            //Кол-во битов данных
            if (!DataUtils.DataToByte(data, ref offset, out byte dataBits1))
            {
                return false;
            }
            //8, 7, 6, 5
            switch (dataBits1)
            {
                // Codes count downward from 8 data bits. For example, 0 gives 8 and 3 gives 5.
                case 0:
                    dataBits = 8;
                    break;
                case 1:
                    dataBits = 7;
                    break;
                case 2:
                    dataBits = 6;
                    break;
                case 3:
                    dataBits = 5;
                    break;
                default:
                    // Any other code gives 0 data bits instead of a failure.
                    dataBits = 0;
                    break;
            }

            // False only when one of the four bytes is missing. Unrecognised codes are mapped,
            // never rejected.
            return true;
        }

        /// <summary>
        /// Декодирование адреса ЛВС из входных данных
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="lineAddress"></param>
        /// <returns></returns>
        private bool DataToLineAddress(byte[] data, ref int offset,
            out LineAddress lineAddress)
        {
            // Layout: length byte, type byte, the fields for that type, then four link-parameter
            // bytes.
            lineAddress = new LineAddress();

            //Длина

            if (!DataUtils.DataToByte(data, ref offset, out byte lenLink))
            {
                return false;
            }
            // The length byte is only checked for zero, which rejects the address. Any other value
            // is not used to bound the fields below.
            if (lenLink == 0)
            {
                return false;
            }

            //Параметры линии
            if (!DataUtils.DataToByte(data, ref offset, out byte linkType))
            {
                return false;
            }
            // The type byte is cast straight to LineType, so any value is accepted at this point.
            lineAddress.LineType = (LineType)linkType;
            switch (lineAddress.LineType)
            {
                case LineType.RS485:
                    {
                        // An RS485 line adds a single port-number byte.
                        if (!DataUtils.DataToByte(data, ref offset, out lineAddress.RS485Number))
                        {
                            return false;
                        }
                    }
                    break;
                // An IP485 line adds 7 bytes: four address bytes, a port word and a line-number
                // byte.
                case LineType.IP485:
                    {
                        if (!DataToIpAddress(data, ref offset, out lineAddress.IPAddress))
                        {
                            return false;
                        }
                        //порт
                        if (!DataUtils.DataToUInt16(data, ref offset, _firstHigh, out lineAddress.TcpPort))
                        {
                            return false;
                        }

                        //Номер линии
                        if (!DataUtils.DataToByte(data, ref offset, out lineAddress.IP485LineNumber))
                        {
                            return false;
                        }
                    }
                    break;
                case LineType.RS232:
                    {
                        if (!DataUtils.DataToByte(data, ref offset, out lineAddress.RS232Number))
                        {
                            return false;
                        }
                    }
                    break;
                // Other type values read no extra bytes and go straight to the link parameters.
                default:
                    break;
            }
            // Link parameters are read for every line type, right after the type-specific fields.
            if (!DataToLinkParams(data, ref offset, out lineAddress.Baud, out lineAddress.Parity, out lineAddress.StopBits, out lineAddress.DataBits))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Декодирование IP-адреса из входных данных
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private bool DataToIpAddress(byte[] data, ref int offset, out string ipAddress)
        {
            // The result starts empty and is built up piece by piece. If a byte is missing partway
            // through, the partial text is left in ipAddress.
            ipAddress = string.Empty;
            for (int i = 0; i < 4; i++)
            {
                if (!DataUtils.DataToByte(data, ref offset, out byte num))
                {
                    return false;
                }
                if (i > 0)
                {
                    ipAddress = ipAddress + ".";
                }
                ipAddress = ipAddress + num;
            }
            return true;
        }

        #endregion //Декодирование данных, пришедших от сервера
    }
}
