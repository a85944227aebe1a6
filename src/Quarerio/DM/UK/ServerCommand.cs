/*
 * Builds and parses the byte messages of a command protocol. The Decode* methods take a received
 * array, check its first byte against a CommandClient code, read the remaining fields in order and
 * report success as a bool. DecodeInit is the exception: its message starts directly with masks.
 * Most Command* methods write a CommandServer code and their fields into one shared 100-byte
 * buffer, then return the first index bytes through DataUtils.GetData. Every method locks on the
 * instance, so concurrent calls cannot interleave writes to that buffer. ProtocolCommon converts
 * between signal arrays and the bit masks carried on the wire.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    #region ServerCommand

    /// <summary>
    /// Обработка команд от  СДТУ-М
    /// </summary>
    public class ServerCommand
    {
        /// <summary>
        /// Scratch area shared by every Command* method. Each starts writing at index 0, so a call
        /// overwrites what the previous one left, and only the first index bytes are taken as the
        /// reply. The lock in each method keeps two threads from writing into it at the same time.
        /// </summary>
        private byte[] _buffer = new byte[100];
        /// <summary>
        /// Старший байт первым
        /// </summary>
        private const bool _firstHigh = true;
        /// <summary>
        /// Декодировать команду начальной инициализации
        /// </summary>
        /// <param name="cmnd">Комманда</param>
        /// <param name="paramsTS">Параметры ТС</param>
        /// <param name="paramsTIR">Параметры ТИ</param>
        /// <param name="paramsTU">Параметры ТУ</param>
        /// <param name="paramsTIT">Параметры ТИТ</param>
        public bool DecodeInit(byte[] cmnd, out ParamsTS[] paramsTS, out ParamsTIR[] paramsTIR, out ParamsTU[] paramsTU,
                               out ParamsTIT[] paramsTIT)
        {
            // Stays false unless every field is read, because each goto Exit jumps past the
            // assignment to true.
            bool result = false;
            lock (this)
            {
                // Out parameters are cleared before the null check so they are assigned on every
                // return path. On a short array, any arrays already built stay non-null while the
                // later ones stay null, so callers must rely on the return value rather than on
                // nulls.
                paramsTS = null;
                paramsTIR = null;
                paramsTU = null;
                paramsTIT = null;

                if (cmnd == null) return false;
                int index = 0;
                uint maskTS;
                // There is no leading command-code byte here: the message opens with the 32-bit TS
                // mask, followed by the 32-bit TIR mask.
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out maskTS)) goto Exit;
                // The TS parameter array is built from the mask alone; no per-entry bytes follow
                // for TS.
                paramsTS = ProtocolCommon.GetParamsTS(maskTS);
                uint maskTIR;
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out maskTIR)) goto Exit;
                paramsTIR = ProtocolCommon.GetParamsTIR(maskTIR);
                // Each TIR entry consumes 4 bytes: a 16-bit MeasureTime and a 16-bit word packing
                // the time flag with the shift. The number of entries, and so the bytes read,
                // follows the array GetParamsTIR built from the mask.
                if (paramsTIR != null) for (int i = 0; i < paramsTIR.Length; i++)
                    {
                        if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out paramsTIR[i].MeasureTime)) goto Exit;
                        ushort ushTemp;
                        if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out ushTemp)) goto Exit;
                        // старший бит - абсолютное время или нет
                        paramsTIR[i].UseAbsoluteTime = ((ushTemp & 0x8000) != 0x0000);
                        // Example: a word of 0x8005 gives UseAbsoluteTime true and ShiftTime 5,
                        // while 0x0005 gives false and 5.
                        paramsTIR[i].ShiftTime = (ushort)(ushTemp & 0x7fff);
                    }
                byte maskTU;
                // The TU and TIT masks are one byte each; TU entries carry no further bytes.
                if (!DataUtils.DataToByte(cmnd, ref index, out maskTU)) goto Exit;
                paramsTU = ProtocolCommon.GetParamsTU(maskTU);
                byte maskTIT;
                if (!DataUtils.DataToByte(cmnd, ref index, out maskTIT)) goto Exit;
                paramsTIT = ProtocolCommon.GetParamsTIT(maskTIT);
                // Each TIT entry consumes 8 bytes: PollPeriod, MaxADC, MinADC and the packed
                // flag/shift word, all 16-bit. With one TIR and one TIT entry the message is
                // 4+4+4+1+1+8 = 22 bytes.
                if (paramsTIT != null) for (int i = 0; i < paramsTIT.Length; i++)
                    {
                        if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out paramsTIT[i].PollPeriod)) goto Exit;
                        if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out paramsTIT[i].MaxADC)) goto Exit;
                        if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out paramsTIT[i].MinADC)) goto Exit;
                        ushort ushTemp;
                        if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out ushTemp)) goto Exit;
                        // старший бит - абсолютное время или нет
                        paramsTIT[i].UseAbsoluteTime = ((ushTemp & 0x8000) != 0x0000);
                        paramsTIT[i].ShiftTime = (ushort)(ushTemp & 0x7fff);
                    }
                // Bytes left after the last TIT entry are not examined.
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Формировать ответ на команду начальной инициализации
        /// </summary>
        /// <param name="resultCode">Код результата</param>
        public byte[] CommandInit(InitResultCode resultCode)
        {
            byte[] result = null;
            lock (this)
            {
                int index = 0;
                // The reply is a single byte holding the result code, with no CommandServer code
                // in front of it.
                DataUtils.ByteToData((byte)resultCode, ref _buffer, ref index);
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Формировать команду состояния ТС
        /// </summary>
        /// <param name="dateTime">Дата/время</param>
        /// <param name="enabledTS">Сигналы ТС</param>
        public byte[] CommandStateTS(DateTime? dateTime, EnabledTS[] enabledTS)
        {
            byte[] result = null;
            lock (this)
            {
                int index = 0;
                // SetArrayMaxSize is given 32, the bit width of the uint mask written below.
                ProtocolCommon.SetArrayMaxSize(ref enabledTS, 32);
                // команда состояния ТС
                DataUtils.ByteToData((byte)CommandServer.StateTS, ref _buffer, ref index);
                // The nullable dateTime is passed straight to DateTime1900ToData. The message is 5
                // bytes plus the date/time field: code, date/time, then the 4-byte TS mask.
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref index, _firstHigh);
                uint maskTS = ProtocolCommon.GetMaskTS(enabledTS);
                DataUtils.UInt32ToData(maskTS, ref _buffer, ref index, _firstHigh);
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Декодировать команду опроса сигнала ТИР
        /// </summary>
        /// <param name="cmnd">Комманда</param>
        /// <param name="number">Номер сигнала ТИР</param>
        public bool DecodePollTIR(byte[] cmnd, out byte number)
        {
            bool result = false;
            lock (this)
            {
                number = 0;
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // The message is the command code followed by the signal number. A first byte
                // other than CommandClient.PollTIR returns false, and extra trailing bytes are
                // ignored.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.PollTIR) goto Exit;
                if (!DataUtils.DataToByte(cmnd, ref index, out number)) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Формировать команду со значением ТИР
        /// </summary>
        /// <param name="dateTime">Дата/время</param>
        /// <param name="number">Номер ТИР</param>
        /// <param name="measureTime">Время измерения</param>
        /// <param name="countImpulse">Количество импульсов</param>
        /// <param name="qualityTIR">Качество данных ТИР</param>
        public byte[] CommandPollTIR(DateTime? dateTime, byte number, ushort measureTime, uint countImpulse,
                                      QualityTIR qualityTIR)
        {
            byte[] result = null;
            lock (this)
            {
                int index = 0;
                // команда опроса ТИР
                DataUtils.ByteToData((byte)CommandServer.PollTIR, ref _buffer, ref index);
                // After the code come the date/time, the number byte, the 16-bit measureTime, the
                // 32-bit countImpulse and a quality byte: 9 bytes plus the date/time field.
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref index, _firstHigh);
                DataUtils.ByteToData(number, ref _buffer, ref index);
                DataUtils.UInt16ToData(measureTime, ref _buffer, ref index, _firstHigh);
                DataUtils.UInt32ToData(countImpulse, ref _buffer, ref index, _firstHigh);
                DataUtils.ByteToData((byte)qualityTIR, ref _buffer, ref index);
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Декодировать команду управления ТУ
        /// </summary>
        /// <param name="cmnd">Команда</param>
        /// <param name="number">Номер ТУ</param>
        /// <param name="flagControlTU">Флаг управления</param>
        /// <param name="holdTimeOn">Задержка срабатывания</param>
        /// <param name="holdTimeOff">Длительность срабатывания</param>
        public bool DecodeControlTU(byte[] cmnd, out byte number, out FlagControlTU flagControlTU, out ushort holdTimeOn,
                                    out ushort holdTimeOff)
        {
            bool result = false;
            lock (this)
            {
                number = 0;
                flagControlTU = 0;
                holdTimeOn = 0;
                holdTimeOff = 0;
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // Expects 7 bytes: code, TU number, control flag byte and two 16-bit hold times,
                // holdTimeOn first.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.ControlTU) goto Exit;
                if (!DataUtils.DataToByte(cmnd, ref index, out number)) goto Exit;
                byte controlTU;
                if (!DataUtils.DataToByte(cmnd, ref index, out controlTU)) goto Exit;
                // The cast does not check that the byte is a defined FlagControlTU member, so any
                // value from 0 to 255 passes through.
                flagControlTU = (FlagControlTU)controlTU;
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out holdTimeOn)) goto Exit;
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out holdTimeOff)) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Формировать команду состояния ТУ
        /// </summary>
        /// <param name="dateTime">Дата/время</param>
        /// <param name="enabledTU">Сигналы ТУ</param>
        public byte[] CommandStateTU(DateTime? dateTime, EnabledTU[] enabledTU)
        {
            byte[] result = null;
            lock (this)
            {
                int index = 0;
                // SetArrayMaxSize is given 8, the bit width of the one-byte TU mask written below.
                ProtocolCommon.SetArrayMaxSize(ref enabledTU, 8);
                // команда состояния ТУ
                DataUtils.ByteToData((byte)CommandServer.ControlTU, ref _buffer, ref index);
                // The message is 2 bytes plus the date/time field: code, date/time, then the TU
                // mask as one byte.
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref index, _firstHigh);
                byte maskTU = ProtocolCommon.GetMaskTU(enabledTU);
                DataUtils.ByteToData(maskTU, ref _buffer, ref index);
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Декодировать команду опроса сигнала ТИТ
        /// </summary>
        /// <param name="cmnd">Комманда</param>
        /// <param name="number">Номер сигнала ТИТ</param>
        public bool DecodePollTIT(byte[] cmnd, out byte number)
        {
            bool result = false;
            lock (this)
            {
                number = 0;
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // Same shape as DecodePollTIR: the first byte is checked against
                // CommandClient.PollTIT, then the number byte is read.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.PollTIT) goto Exit;
                if (!DataUtils.DataToByte(cmnd, ref index, out number)) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Формировать команду со значением ТИТ
        /// </summary>
        /// <param name="dateTime">Дата/время</param>
        /// <param name="number">Номер ТИТ</param>
        /// <param name="valueADC">Значение АЦП</param>
        /// <param name="qualityTIT">Качество данных ТИТ</param>
        public byte[] CommandPollTIT(DateTime? dateTime, byte number, ushort valueADC, QualityTIT qualityTIT)
        {
            byte[] result = null;
            lock (this)
            {
                int index = 0;
                // команда опроса ТИТ
                DataUtils.ByteToData((byte)CommandServer.PollTIT, ref _buffer, ref index);
                // Code, date/time, number byte, 16-bit valueADC and quality byte: 5 bytes plus the
                // date/time field.
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref index, _firstHigh);
                DataUtils.ByteToData(number, ref _buffer, ref index);
                DataUtils.UInt16ToData(valueADC, ref _buffer, ref index, _firstHigh);
                DataUtils.ByteToData((byte)qualityTIT, ref _buffer, ref index);
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Формировать команду с версией контроллера
        /// </summary>
        /// <param name="version">версия</param>
        /// <param name="modification">модификация</param>
        /// <param name="countTS">количество ТС</param>
        /// <param name="countTIT">количество ТИТ</param>
        /// <param name="countTU">количество ТУ</param>
        public byte[] CommandResourceTK(byte version, byte modification, byte countTS, byte countTIT, byte countTU)
        {
            byte[] result = null;
            lock (this)
            {
                // The reply is always six bytes with no date/time field: the code followed by five
                // single-byte values.
                int index = 0;
                // код команды
                DataUtils.ByteToData((byte)CommandServer.ResourceTK, ref _buffer, ref index);
                // версия контроллера
                DataUtils.ByteToData(version, ref _buffer, ref index);
                // модификация контроллера
                DataUtils.ByteToData(modification, ref _buffer, ref index);
                // количество ТС
                DataUtils.ByteToData(countTS, ref _buffer, ref index);
                // количество ТИТ
                DataUtils.ByteToData(countTIT, ref _buffer, ref index);
                // количество ТУ
                DataUtils.ByteToData(countTU, ref _buffer, ref index);
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Формировать команду с кодом окончания исполнения управления
        /// </summary>
        /// <param name="dateTime">Дата/время</param>
        /// <param name="completeCodeControlTU">код окончания управления ТУ</param>
        public byte[] CommandCompleteControlTU(DateTime? dateTime, CompleteCodeControlTU completeCodeControlTU)
        {
            byte[] result = null;
            lock (this)
            {
                int index = 0;
                // код команды
                DataUtils.ByteToData((byte)CommandServer.CompleteControlTU, ref _buffer, ref index);
                // Two bytes plus the date/time field: code, date/time, then the completion code.
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref index, _firstHigh);
                // код управления ТУ
                DataUtils.ByteToData((byte)completeCodeControlTU, ref _buffer, ref index);
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Декодировать команду опроса ТС
        /// </summary>
        public bool DecodePollTS(byte[] cmnd)
        {
            bool result = false;
            lock (this)
            {
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // Only the first byte is examined, so any non-empty array starting with
                // CommandClient.PollTS succeeds whatever follows.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.PollTS) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Декодировать команду запроса версии СДТУ-М
        /// </summary>
        public bool DecodePollResourceTK(byte[] cmnd)
        {
            bool result = false;
            lock (this)
            {
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // As in DecodePollTS, the whole message is the single code byte and trailing bytes
                // are ignored.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.PollResourceTK) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Декодировать команду запроса состояния УК
        /// </summary>
        public bool DecodePollStateUK(byte[] cmnd)
        {
            bool result = false;
            lock (this)
            {
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // Same single-byte check, against CommandClient.PollStateUK.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.PollStateUK) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Формировать команду с состоянием УК
        /// </summary>
        /// <param name="dateTime">Дата/время</param>
        /// <param name="stateUK">Состояние УК</param>
        public byte[] CommandPollStateUK(DateTime? dateTime, StateUK stateUK)
        {
            byte[] result = null;
            lock (this)
            {
                // The layout runs: code, date/time, state byte, TS count plus 32-bit mask, TIT
                // count plus 3 bytes per entry, TU count plus one-byte mask, TIR count plus 5
                // bytes per entry, and seven 32-bit ContactorInfo fields. With 2 TIT and 1 TIR
                // entries that is 1+1+1+4+1+6+1+1+1+5+28 = 50 bytes plus the date/time field.
                int index = 0;
                // код команды
                DataUtils.ByteToData((byte)CommandServer.PollStateUK, ref _buffer, ref index);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref index, _firstHigh);
                // состояние УК
                DataUtils.ByteToData((byte)stateUK.StateDeviceUK, ref _buffer, ref index);
                byte countArray = 0;
                // A null array is written as count 0, and each count takes a single byte.
                if (stateUK.ValuesTS != null) countArray = (byte)stateUK.ValuesTS.Length;
                DataUtils.ByteToData(countArray, ref _buffer, ref index);
                // The mask follows the count whatever the count is, so the TS block is always 5
                // bytes.
                uint maskTS = ProtocolCommon.GetMaskTS(stateUK.ValuesTS);
                DataUtils.UInt32ToData(maskTS, ref _buffer, ref index, _firstHigh);
                countArray = 0;
                if (stateUK.ValuesTIT != null) countArray = (byte)stateUK.ValuesTIT.Length;
                DataUtils.ByteToData(countArray, ref _buffer, ref index);
                // Each TIT entry is its number byte followed by its 16-bit value. The loop runs
                // countArray times, which is 0 when ValuesTIT is null.
                for (int i = 0; i < countArray; i++)
                {
                    if (stateUK.ValuesTIT != null)
                    {
                        DataUtils.ByteToData(stateUK.ValuesTIT[i].Number, ref _buffer, ref index);
                        DataUtils.UInt16ToData(stateUK.ValuesTIT[i].Value, ref _buffer, ref index, _firstHigh);
                    }
                }
                countArray = 0;
                if (stateUK.ValuesTU != null) countArray = (byte)stateUK.ValuesTU.Length;
                DataUtils.ByteToData(countArray, ref _buffer, ref index);
                // Like TS, the TU block has a fixed size: one count byte plus a one-byte mask.
                byte maskTU = ProtocolCommon.GetMaskTU(stateUK.ValuesTU);
                DataUtils.ByteToData(maskTU, ref _buffer, ref index);
                countArray = 0;
                if (stateUK.ValuesTIR != null) countArray = (byte)stateUK.ValuesTIR.Length;
                DataUtils.ByteToData(countArray, ref _buffer, ref index);
                // Each TIR entry is a number byte followed by a 32-bit value, 5 bytes per entry.
                for (int i = 0; i < countArray; i++)
                {
                    if (stateUK.ValuesTIR != null)
                    {
                        DataUtils.ByteToData(stateUK.ValuesTIR[i].Number, ref _buffer, ref index);
                        DataUtils.UInt32ToData(stateUK.ValuesTIR[i].Value, ref _buffer, ref index, _firstHigh);
                    }
                }
                // количество сигналов ТС с момента запуска сервера
                DataUtils.UInt32ToData(stateUK.ContactorInfo.CountTS, ref _buffer, ref index, _firstHigh);
                // количество сигналов ТИТ с момента запуска сервера
                DataUtils.UInt32ToData(stateUK.ContactorInfo.CountTIT, ref _buffer, ref index, _firstHigh);
                // количество сигналов ТУ с момента запуска сервера
                DataUtils.UInt32ToData(stateUK.ContactorInfo.CountTU, ref _buffer, ref index, _firstHigh);
                // текущая версия контроллера
                DataUtils.UInt32ToData(stateUK.ContactorInfo.ContactorVersion, ref _buffer, ref index, _firstHigh);
                // текущая модификация контроллера
                DataUtils.UInt32ToData(stateUK.ContactorInfo.ContactorModification, ref _buffer, ref index, _firstHigh);
                // текущая версия драйвера
                DataUtils.UInt32ToData(stateUK.ContactorInfo.DriverVersion, ref _buffer, ref index, _firstHigh);
                // текущая модификация драйвера
                DataUtils.UInt32ToData(stateUK.ContactorInfo.DriverModification, ref _buffer, ref index, _firstHigh);
                // The seven ContactorInfo fields written above always add 28 bytes, each written
                // as 32 bits.
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Декодировать команду установки маски неисправности сигналов ТУ
        /// </summary>
        public bool DecodeSetTUMask(byte[] cmnd, out uint mask)
        {
            bool result = false;
            lock (this)
            {
                mask = 0;
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // Expects 5 bytes: the CommandClient.SetTuMask code, then a 32-bit mask. On a null
                // array, mask stays 0.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.SetTuMask) goto Exit;
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out mask)) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Декодировать команду запроса серийного номера контроллера
        /// </summary>
        public bool DecodeReadCpuId(byte[] cmnd)
        {
            bool result = false;
            lock (this)
            {
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // The whole message is the code byte; anything after it is ignored.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.ReadCpuId) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Формировать команду  с серийным номером контроллера
        /// </summary>
        public byte[] CommandReadCpuId(EReadCpuIdErrorCode errorCode, string cpuId)
        {
            byte[] result = null;
            lock (this)
            {
                int index = 0;
                // код команды
                DataUtils.ByteToData((byte)CommandServer.ReadCpuId, ref _buffer, ref index);
                // код результата
                DataUtils.ByteToData((byte)errorCode, ref _buffer, ref index);
                // Only an OK reply carries the ID, as a 16-bit length from DataUtils.Length
                // followed by the string bytes from StringToData. Any other error code gives a
                // 2-byte reply of command code and error code.
                if (errorCode == EReadCpuIdErrorCode.OK)
                {
                    // длина ответа
                    ushort length = (ushort)DataUtils.Length(cpuId);
                    DataUtils.UInt16ToData(length, ref _buffer, ref index, _firstHigh);
                    DataUtils.StringToData(cpuId, ref _buffer, ref index);
                }
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
        /// <summary>
        /// Декодировать команду установки указанных значений ТИТ
        /// </summary>
        public bool DecodeSetTITValueMask(byte[] cmnd, out ushort adcValue, out ushort adcMask)
        {
            bool result = false;
            lock (this)
            {
                adcMask = 0;
                adcValue = 0;
                if (cmnd == null) return false;
                int index = 0;
                byte codeCmnd;
                // Expects 5 bytes: the code, then adcValue and adcMask as 16-bit values in that
                // order. On a null array, both outputs stay 0.
                if (!DataUtils.DataToByte(cmnd, ref index, out codeCmnd)) goto Exit;
                if (codeCmnd != (byte)CommandClient.SetTITValueMask) goto Exit;
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out adcValue)) goto Exit;
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out adcMask)) goto Exit;
                result = true;
            }
        Exit:
            return result;
        }
        /// <summary>
        /// Формировать команду с ответом на установку указанных значений ТИТ
        /// </summary>
        public byte[] CommandSetTITValueMask(DateTime? dateTime, ESetTitValueErrorCode errorCode)
        {
            byte[] result = null;
            lock (this)
            {
                int index = 0;
                // код команды
                DataUtils.ByteToData((byte)CommandServer.SetTITValueMask, ref _buffer, ref index);
                // Code, date/time, then the result byte: 2 bytes plus the date/time field.
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref index, _firstHigh);
                // код результата
                DataUtils.ByteToData((byte)errorCode, ref _buffer, ref index);
                result = DataUtils.GetData(_buffer, 0, index);
            }
            return result;
        }
    }
    #endregion
}
