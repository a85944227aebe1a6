using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    #region Команды
    /// <summary>Команды информационного сообщения</summary>
    /// <remarks>Соответствие кодов запросов командам</remarks>
    internal enum Commands : byte
    {
        /// <summary>Запрос состояния 2-х позиционных сигналов (TS); ответ StateTS</summary>
        PollTS = 1,
        StateTS = 1,
        /// <summary>Запрос измерения интервала времени (TIR)</summary>
        PollTIR = 2,
        /// <summary>Запрос текущего значения параметра измерения температуры (TIT)</summary>
        PollTIT = 3,
        /// <summary>Список каналов ТУ (ответ StateTU)</summary>
        StateTU = 4,
        /// <summary>Выполнение команды телеуправления (ТУ)</summary>
        SwitchTU = 5,
        /// <summary>Считать состояние ТК86 для обмена с РУ</summary>
        StateRP = 6,
        /// <summary>Установить список измерительных каналов 2-х позиционных сигналов</summary>
        MaskTS = 7,
        /// <summary>Передать текущее состояние ТК86, 2-х позиционных сигналов и ТУ</summary>
        PollStateRP = 8
    }
    #endregion

    /// <summary>
    /// Формирование командных сообщений (запросов)
    /// </summary>
    public class ClientCommand
    {
        /// <summary>Буфер для формирования данных</summary>
        private byte[] _buffer = new byte[100];
        /// <summary>Признак (бит) начального условия, когда старший байт слова равен 1</summary>
        private const bool _firstHigh = true;

        #region CommandInit,DecodeInit
        /// <summary>Команда информационного сообщения "Первоначальная настройка"</summary>
        /// <param name="ipAddress">IP-адрес подключаемого устройства</param>
        /// <param name="tcpPort">Номер TCP-порта подключаемого устройства для посылки запросов</param>
        /// <param name="periodPollTS">Период регистрации 2-х позиционных сигналов (мсек)</param>
        /// <param name="periodPollTIR">Период регистрации времени интервалов (мсек)</param>
        /// <param name="paramsTS">Параметры 2-х позиционных сигналов (из ParamsTS) или null - сбросить все установки</param>
        /// <param name="paramsTIR">Параметры измерения времени интервалов (из ParamsTIR) или null - сбросить все установки</param>
        /// <param name="paramsTU">Параметры телеизмерений (из ParamsTU) или null - сбросить все установки</param>
        /// <param name="paramsTIT">Параметры измерения температуры (из ParamsTIT) или null - сбросить все установки</param>
        /// <returns>Командное сообщение</returns>
        public byte[] CommandInit(string ipAddress,
                                  ushort tcpPort,
                                  ushort periodPollTS,
                                  ushort periodPollTIR,
                                  ParamsTS[] paramsTS,
                                  ParamsTIR[] paramsTIR,
                                  ParamsTU[] paramsTU,
                                  ParamsTIT[] paramsTIT)
        {
            // Every builder and decoder locks this instance because they all share one 100-byte
            // _buffer, and unlocked calls would interleave their writes. A built message must fit
            // in those 100 bytes.
            lock (this)
            {
                int index;
                uint maskTS;
                uint maskTIR;
                ushort maskTU;
                ushort maskTIT;
                ushort shiftTime;
                // Unlike the other commands, no command code byte is written here. The message
                // starts with the IP address, followed by the port and the two poll periods.
                index = 0;
                // ...Переменная часть
                DataUtils.IpAddressToData(ipAddress, ref _buffer, ref index);
                DataUtils.UInt16ToData(tcpPort, ref _buffer, ref index);
                DataUtils.UInt16ToData(periodPollTS, ref _buffer, ref index);
                DataUtils.UInt16ToData(periodPollTIR, ref _buffer, ref index);
                // Mask bits come only from Numbers 1..32, and duplicates merge into one bit. The
                // loop below still writes one 2-byte value per array element, so the mask and the
                // values agree only when every Number is distinct and in range.
                maskTS = ProtocolCommon.GetMaskTS(paramsTS);
                DataUtils.UInt32ToData(maskTS, ref _buffer, ref index);
                if (paramsTS != null)
                    for (int i = 0; i < paramsTS.Length; i++)
                    {
                        DataUtils.UInt16ToData(paramsTS[i].MinDelayImpulse, ref _buffer, ref index);
                    }
                // ...Переменная часть
                maskTIR = ProtocolCommon.GetMaskTIR(paramsTIR);
                // Each interval entry takes 6 bytes: measure time, shift time with the
                // absolute-time flag, then minimum impulse delay.
                DataUtils.UInt32ToData(maskTIR, ref _buffer, ref index);
                if (paramsTIR != null)
                    for (int i = 0; i < paramsTIR.Length; i++)
                    {
                        DataUtils.UInt16ToData(paramsTIR[i].MeasureTime, ref _buffer, ref index);
                        shiftTime = paramsTIR[i].ShiftTime;
                        // Bit 15 of the shift word carries the absolute-time flag, so ShiftTime
                        // must stay below 0x8000. Example: ShiftTime 300 (0x012C) with the flag
                        // set is sent as 0x812C = 33068.
                        if (paramsTIR[i].UseAbsoluteTime)
                            shiftTime += 0x8000;
                        DataUtils.UInt16ToData(shiftTime, ref _buffer, ref index);
                        DataUtils.UInt16ToData(paramsTIR[i].MinDelayImpulse, ref _buffer, ref index);
                    }
                // ...Переменная часть
                maskTU = ProtocolCommon.GetMaskTU(paramsTU);
                // Remote-control channels are sent as a 16-bit mask only; no per-channel fields
                // follow it.
                DataUtils.UInt16ToData(maskTU, ref _buffer, ref index);
                // ...Переменная часть
                maskTIT = ProtocolCommon.GetMaskTIT(paramsTIT);
                // The temperature mask is 16 bits wide, so only Numbers 1..16 set bits. Every
                // array element still writes its block below.
                DataUtils.UInt16ToData(maskTIT, ref _buffer, ref index);
                if (paramsTIT != null)
                    for (int i = 0; i < paramsTIT.Length; i++)
                    {
                        // Per channel, in this fixed order: poll period, shift time with the same
                        // bit-15 flag as the intervals, ADC minimum and maximum, then the two
                        // doubles of the value range.
                        DataUtils.UInt16ToData(paramsTIT[i].PollPeriod, ref _buffer, ref index);
                        shiftTime = paramsTIT[i].ShiftTime;
                        if (paramsTIT[i].UseAbsoluteTime)
                            shiftTime += 0x8000;
                        DataUtils.UInt16ToData(shiftTime, ref _buffer, ref index);
                        DataUtils.UInt16ToData(paramsTIT[i].MinADC, ref _buffer, ref index);
                        DataUtils.UInt16ToData(paramsTIT[i].MaxADC, ref _buffer, ref index);
                        DataUtils.DoubleToData(paramsTIT[i].MinValue, ref _buffer, ref index);
                        DataUtils.DoubleToData(paramsTIT[i].MaxValue, ref _buffer, ref index);
                    }
                // Only the first index bytes belong to this message; the rest of _buffer still
                // holds bytes from earlier calls.
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>Дешифровский метод команды информационного сообщения "Первоначальная настройка"</summary>
        public bool DecodeInit(byte[] cmnd,
                               out InitResult result)
        {
            lock (this)
            {
                byte code;
                int index;
                // result stays OK when false is returned, so check the return value before
                // trusting result.
                result = InitResult.OK;
                // Проверки
                if (cmnd == null)
                    return false;
                // Код
                index = 0;
                // The first reply byte is the result itself and is not compared with any command
                // code.
                if (!DataUtils.DataToByte(cmnd, ref index, out code))
                    return false;
                // The enum cast does not validate, so an unknown byte passes through as an
                // undefined InitResult value.
                result = (InitResult)code;
                return true;
            }
        }
        #endregion

        #region CommandMaskTS, DecodeStateTS
        /// <summary>Команда информационного сообщения "Установить список измерительных каналов 2-х позиционных сигналов"</summary>
        /// <param name="enabledTS">Включенные для измерения 2-х позиционные сигналы (из EnabledTS)</param>
        /// <returns>Командное сообщение</returns>
        public byte[] CommandMaskTS(EnabledTS[] enabledTS)
        {
            lock (this)
            {
                int index;
                uint mask;
                index = 0;
                // The message is 5 bytes: the command code and the 32-bit channel mask.
                DataUtils.ByteToData((byte)Commands.MaskTS, ref _buffer, ref index);
                // ...Переменная часть
                mask = ProtocolCommon.GetMaskTS(enabledTS);
                DataUtils.UInt32ToData(mask, ref _buffer, ref index);
                //
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>Дешифровский метод команды информационного сообщения "Считать список измерительных каналов 2-х позиционных сигналов"</summary>
        /// <param name="cmnd">Командное сообщение</param>
        /// <param name="dateTime">Дата и время приема данных</param>
        /// <param name="enabledTS">Включенные 2-х позиционные сигналы (из EnabledTS)</param>
        /// <returns>Признак успешного выполнения метода</returns>
        public bool DecodeStateTS(byte[] cmnd,
                                  out DateTime? dateTime,
                                  out EnabledTS[] enabledTS)
        {
            lock (this)
            {
                byte code;
                int index;
                uint mask;
                dateTime = null;
                enabledTS = null;
                // Проверки
                if (cmnd == null)
                    return false;
                // Код
                index = 0;
                if (!DataUtils.DataToByte(cmnd, ref index, out code))
                    return false;
                // Each decoder accepts only its own reply code and returns false for any other.
                // This lets a received message be offered to the decoders in turn.
                if (code != (byte)CommandServer.StateTS)
                    return false;
                // Every reply carries a timestamp right after the code. It is read with the same
                // _firstHigh flag as all multi-byte fields.
                if (!DataUtils.DataToDateTime2000(cmnd, ref index, _firstHigh, out dateTime))
                    return false;
                // ...Переменная часть
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out mask))
                    return false;
                // One entry is returned per set bit, with channel numbers in ascending order; a
                // zero mask gives an empty array.
                enabledTS = ProtocolCommon.GetEnabledTS(mask);
                //
                return true;
            }
        }
        #endregion

        #region CommandPollTIR,DecodePollTIR
        /// <summary>Команда информационного сообщения "Запрос измерения интервала времени (TIR)"</summary>
        /// <param name="number">Номер канала измерения</param>
        /// <returns>Командное сообщение</returns>
        public byte[] CommandPollTIR(byte number)
        {
            lock (this)
            {
                int index;
                index = 0;
                // The request is 2 bytes: command code and channel number.
                DataUtils.ByteToData((byte)Commands.PollTIR, ref _buffer, ref index);
                DataUtils.ByteToData(number, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>Дешифровский метод команды информационного сообщения "Запрос измерения интервала времени (TIR)"</summary>
        /// <param name="cmnd">Командное сообщение</param>
        /// <param name="number">Номер канала измерения</param>
        /// <param name="measureTime">Интервал времени измерения (мкс)</param>
        /// <param name="tirValue">Результат измерения времени (мкс)</param>
        /// <param name="qualityTIR">Достоверность измерения</param>
        /// <returns>Признак успешного выполнения метода</returns>
        public bool DecodePollTIR(byte[] cmnd,
                                  out DateTime? dateTime,
                                  out byte number,
                                  out ushort measureTime,
                                  out uint tirValue,
                                  out QualityTIR qualityTIR)
        {
            lock (this)
            {
                byte code;
                int index;
                byte quality;
                // On a false return, out values decoded before the failing field keep their data
                // and the rest keep these defaults.
                dateTime = null;
                number = 0;
                measureTime = 0;
                tirValue = 0;
                qualityTIR = QualityTIR.None;
                // Проверки
                if (cmnd == null)
                    return false;
                // Код
                index = 0;
                if (!DataUtils.DataToByte(cmnd, ref index, out code))
                    return false;
                // After the code the reply holds: timestamp, channel number, 16-bit measure time,
                // 32-bit result, quality byte.
                if (code != (byte)CommandServer.PollTIR)
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref index, _firstHigh, out dateTime))
                    return false;
                // ...Переменная часть
                if (!DataUtils.DataToByte(cmnd, ref index, out number))
                    return false;
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out measureTime))
                    return false;
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out tirValue))
                    return false;
                if (!DataUtils.DataToByte(cmnd, ref index, out quality))
                    return false;
                // Quality is cast without validation, so an unknown byte becomes an undefined
                // QualityTIR value.
                qualityTIR = (QualityTIR)quality;
                //
                return true;
            }
        }
        #endregion

        #region CommandPollTIT,DecodePollTIT
        /// <summary>Команда информационного сообщения "Запрос текущего значения параметра измерения температуры (TIT)"</summary>
        /// <param name="number">Номер канала измерения</param>
        /// <returns>Командное сообщение</returns>
        public byte[] CommandPollTIT(byte number)
        {
            lock (this)
            {
                int index;
                index = 0;
                // Same 2-byte layout as the interval request; only the command code differs.
                DataUtils.ByteToData((byte)Commands.PollTIT, ref _buffer, ref index);
                DataUtils.ByteToData(number, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>Дешифровский метод команды информационного сообщения "Запрос текущего значения параметра измерения температуры (TIT)"</summary>
        /// <param name="cmnd">Командное сообщение</param>
        /// <param name="number">Номер канала измерения</param>
        /// <param name="titValue">Результат измерения температуры (0,01с C) и признак знака перед значением</param>
        /// <param name="qualityTIT">Достоверность измерения</param>
        /// <returns>Признак успешного выполнения метода</returns>
        public bool DecodePollTIT(byte[] cmnd,
                                  out DateTime? dateTime,
                                  out byte number,
                                  out ushort titValue,
                                  out QualityTIT qualityTIT)
        {
            lock (this)
            {
                byte code;
                int index;
                byte quality;
                dateTime = null;
                number = 0;
                titValue = 0;
                qualityTIT = QualityTIT.None;
                // Проверки
                if (cmnd == null)
                    return false;
                // Код
                index = 0;
                if (!DataUtils.DataToByte(cmnd, ref index, out code))
                    return false;
                if (code != (byte)CommandServer.PollTIT)
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref index, _firstHigh, out dateTime))
                    return false;
                // ...Переменная часть
                if (!DataUtils.DataToByte(cmnd, ref index, out number))
                    return false;
                // The 16-bit value is returned exactly as received, with no scaling or sign
                // handling here.
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out titValue))
                    return false;
                if (!DataUtils.DataToByte(cmnd, ref index, out quality))
                    return false;
                qualityTIT = (QualityTIT)quality;
                //
                return true;
            }
        }
        #endregion

        #region DecodeStateTU
        /// <summary>Дешифровский метод команды информационного сообщения "Считать список измерительных каналов телеизмерений"</summary>
        /// <param name="cmnd">Командное сообщение</param>
        /// <param name="dateTime">Дата и время приема данных</param>
        /// <param name="enabledTU">Включенные ТУ (из EnabledTU)</param>
        /// <returns>Признак успешного выполнения метода</returns>
        public bool DecodeStateTU(byte[] cmnd,
                                  out DateTime? dateTime,
                                  out EnabledTU[] enabledTU)
        {
            lock (this)
            {
                byte code;
                int index;
                ushort mask;
                dateTime = null;
                enabledTU = null;
                // Проверки
                if (cmnd == null)
                    return false;
                // Код
                index = 0;
                if (!DataUtils.DataToByte(cmnd, ref index, out code))
                    return false;
                if (code != (byte)CommandServer.StateTU)
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref index, _firstHigh, out dateTime))
                    return false;
                // The mask is 16 bits wide, so only channels 1..16 can be reported.
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out mask))
                    return false;
                enabledTU = ProtocolCommon.GetEnabledTU(mask);
                //
                return true;
            }
        }
        #endregion

        #region CommandSwitchTU
        /// <summary>Команда информационного сообщения "Выполнение команды телеуправления (ТУ)"</summary>
        /// <param name="number">Номер канала</param>
        /// <param name="flagControlTU">Флаг команды управления ТУ</param>
        /// <param name="holdTimeOn">Время удержания в первом состоянии импульса ТУ во время команды ТУВКЛ (мсек)</param>
        /// <param name="holdTimeOff">Время удержания во втором состоянии импульса ТУ во время команды ТУОТКЛ (мсек)</param>
        /// <returns>Командное сообщение</returns>
        public byte[] CommandSwitchTU(byte number,
                                      FlagSwitchTU flagControlTU,
                                      ushort holdTimeOn,
                                      ushort holdTimeOff)
        {
            lock (this)
            {
                int index;
                index = 0;
                // The request is 7 bytes: code, channel, control flag, then the on and off hold
                // times.
                DataUtils.ByteToData((byte)Commands.SwitchTU, ref _buffer, ref index);
                DataUtils.ByteToData(number, ref _buffer, ref index);
                DataUtils.ByteToData((byte)flagControlTU, ref _buffer, ref index);
                DataUtils.UInt16ToData(holdTimeOn, ref _buffer, ref index);
                DataUtils.UInt16ToData(holdTimeOff, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>Дешифровский метод команды информационного сообщения "Выполнение команды телеуправления (ТУ)"</summary>
        /// <param name="cmnd">Командное сообщение</param>
        /// <param name="dateTime">Дата и время приема данных</param>
        /// <param name="result">Результат выполнения команды ТУ</param>
        /// <returns>Признак успешного выполнения метода</returns>
        public bool DecodeSwitchTU(byte[] cmnd,
                                   out DateTime? dateTime,
                                   out SwitchTUResult result)
        {
            lock (this)
            {
                byte code;
                int index;
                byte res;
                dateTime = null;
                result = SwitchTUResult.OK;
                // Проверки
                if (cmnd == null)
                    return false;
                // Код
                index = 0;
                if (!DataUtils.DataToByte(cmnd, ref index, out code))
                    return false;
                // The reply to a switch request is accepted only with the StateTK code.
                if (code != (byte)CommandServer.SwitchTU)
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref index, _firstHigh, out dateTime))
                    return false;
                // ...Переменная часть
                if (!DataUtils.DataToByte(cmnd, ref index, out res))
                    return false;
                // An unknown result byte passes through as an undefined SwitchTUResult value.
                result = (SwitchTUResult)res;
                //
                return true;
            }
        }
        #endregion

        #region CommandStateRP,DecodeStateRP
        /// <summary>Команда информационного сообщения "Считать состояние ТК86 для обмена с РУ"</summary>
        /// <returns>Командное сообщение</returns>
        public byte[] CommandStateRP()
        {
            lock (this)
            {
                int index;
                index = 0;
                // The request is the command code alone, 1 byte.
                DataUtils.ByteToData((byte)Commands.StateRP, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>Дешифровский метод команды информационного сообщения "Считать состояние ТК86 для обмена с РУ"</summary>
        /// <param name="cmnd">Командное сообщение</param>
        /// <param name="dateTime">Дата и время приема данных</param>
        /// <param name="stateRP">Состояние ТК86 для обмена с РУ (из StateDeviceRP)</param>
        /// <returns>Признак успешного выполнения метода</returns>
        public bool DecodeStateRP(byte[] cmnd,
                                  out DateTime? dateTime,
                                  out StateDeviceRP stateRP)
        {
            lock (this)
            {
                byte code;
                int index;
                byte state;
                dateTime = null;
                // stateRP reads Connected even on a false return, so only the return value shows
                // whether decoding succeeded.
                stateRP = StateDeviceRP.Connected;
                // Проверки
                if (cmnd == null)
                    return false;
                // Код
                index = 0;
                if (!DataUtils.DataToByte(cmnd, ref index, out code))
                    return false;
                if (code != (byte)CommandServer.StateRP)
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref index, _firstHigh, out dateTime))
                    return false;
                // ...Переменная часть
                if (!DataUtils.DataToByte(cmnd, ref index, out state))
                    return false;
                stateRP = (StateDeviceRP)state;
                //
                return true;
            }
        }
        #endregion

        #region CommandPollStateRP,DecodePollStateRP
        /// <summary>Команда информационного сообщения "Передать текущее состояние ТК86, 2-х позиционных сигналов и ТУ"</summary>
        /// <returns>Командное сообщение</returns>
        public byte[] CommandPollStateRP()
        {
            lock (this)
            {
                int index;
                index = 0;
                // The request is the command code alone, 1 byte.
                DataUtils.ByteToData((byte)Commands.PollStateRP, ref _buffer, ref index);
                return DataUtils.GetData(_buffer, 0, index);
            }
        }

        /// <summary>Дешифровский метод команды информационного сообщения "Передать текущее состояние ТК86, 2-х позиционных сигналов и ТУ"</summary>
        /// <param name="cmnd">Командное сообщение</param>
        /// <param name="dateTime">Дата и время запроса</param>
        /// <param name="stateRP">Состояние ТК86 и значения измеренных параметров</param>
        /// <returns>Признак успешного выполнения метода</returns>
        public bool DecodePollStateRP(byte[] cmnd,
                                      out DateTime? dateTime,
                                      out StateRP stateRP)
        {
            lock (this)
            {
                byte code;
                int index;
                byte state;
                byte valuesLen;
                uint valuesTS;
                byte valuesBTU;
                dateTime = null;
                // Sections follow in a fixed order: device state, two-position signals,
                // temperatures, remote-control outputs, intervals. A false return can leave
                // earlier sections filled and later ones unset.
                stateRP = default(StateRP);
                // Проверки
                if (cmnd == null)
                    return false;
                // Код
                index = 0;
                if (!DataUtils.DataToByte(cmnd, ref index, out code))
                    return false;
                if (code != (byte)CommandServer.PollStateRP)
                    return false;
                if (!DataUtils.DataToDateTime2000(cmnd, ref index, _firstHigh, out dateTime))
                    return false;
                // ...Переменная часть
                // Состояние ТК86 для обмена с РУ
                if (!DataUtils.DataToByte(cmnd, ref index, out state))
                    return false;
                stateRP.StateDeviceRP = (StateDeviceRP)state;
                // 2-х позиционные сигналы
                if (!DataUtils.DataToByte(cmnd, ref index, out valuesLen))
                    return false;
                // The count byte precedes a fixed 32-bit bitmap. Channel i+1 takes bit i, so these
                // numbers come from bit position, not from the message.
                stateRP.ValuesTS = new ValueTS[valuesLen];
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out valuesTS))
                    return false;
                for (int i = 0; i < valuesLen; i++)
                {
                    stateRP.ValuesTS[i].Number = (byte)(i + 1);
                    stateRP.ValuesTS[i].Value = DataUtils.IsSetBit(valuesTS, (byte)i);
                }
                // Температура
                if (!DataUtils.DataToByte(cmnd, ref index, out valuesLen))
                    return false;
                // Unlike the bitmap sections, each temperature entry carries its own channel
                // number: a 1-byte number plus a 16-bit value, 3 bytes per entry.
                stateRP.ValuesTIT = new ValueTIT[valuesLen];
                for (int i = 0; i < valuesLen; i++)
                {
                    if (!DataUtils.DataToByte(cmnd, ref index, out stateRP.ValuesTIT[i].Number))
                        return false; // Номер канала
                    if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out stateRP.ValuesTIT[i].Value))
                        return false;    // Значение
                }
                // Телесигналы
                if (!DataUtils.DataToByte(cmnd, ref index, out valuesLen))
                    return false;
                stateRP.ValuesTU = new ValueTU[valuesLen];
                // Output states arrive as one byte after the count, one bit per positional channel
                // starting at 1.
                if (!DataUtils.DataToByte(cmnd, ref index, out valuesBTU))
                    return false;
                for (int i = 0; i < valuesLen; i++)
                {
                    stateRP.ValuesTU[i].Number = (byte)(i + 1);
                    stateRP.ValuesTU[i].Value = DataUtils.IsSetBit(valuesBTU, (byte)i);
                }
                // Интервалы времени
                if (!DataUtils.DataToByte(cmnd, ref index, out valuesLen))
                    return false;
                stateRP.ValuesTIR = new ValueTIR[valuesLen];
                for (int i = 0; i < valuesLen; i++)
                {
                    // Each interval entry is 5 bytes: channel number and a 32-bit value.
                    if (!DataUtils.DataToByte(cmnd, ref index, out stateRP.ValuesTIR[i].Number))
                        return false; // Номер канала
                    if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out stateRP.ValuesTIR[i].Value))
                        return false;    // Значение
                }
                //
                return true;
            }
        }
        #endregion
    }
}
