using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Builds client requests and parses server replies. Every frame is a command code byte, a body
    /// length byte, then the body. Bodies are staged in the shared _buffer, so one instance must
    /// not build two commands at once.
    /// </summary>
    public class ClientCommand
    {
        /// <summary>
        /// Staging area reused by every Command* method; a request body must fit in its 100 bytes.
        /// </summary>
        private byte[] _buffer = new byte[100];
        /// <summary>
        /// Multi-byte values are written and read high byte first. ServerCommand uses the same
        /// order, and both sides must agree.
        /// </summary>
        private bool   _firstHigh = true;

        /// <summary>
        /// Создание команды Init.
        /// </summary>
        /// <param name="noiseTS">Уставка фильтра самооживления.</param>
        /// <param name="paramsTIT">Параметры телеизмерений токовых.</param>
        /// <returns>Команда.</returns>
        public byte[] CommandInit(ushort noiseTS, ParamsTIT[] paramsTIT)
        {
            int index = 0;

            // Уставка фильтра самооживления
            DataUtils.UInt16ToData(noiseTS, ref _buffer, ref index, _firstHigh);

            byte countTIT = 0;
            // A null paramsTIT is sent as a count of zero with no entries.
            if (paramsTIT != null) countTIT = (byte)paramsTIT.Length;
            // Параметры телеизмерений
            DataUtils.ByteToData(countTIT, ref _buffer, ref index);
            if (paramsTIT != null)
            {
                // Each entry is a min/max pair of doubles (16 bytes), so the body is 3 + 16·n
                // bytes. Only six entries fit the 100-byte buffer (3 + 6·16 = 99).
                for (int i = 0; i < paramsTIT.Length; i++)
                {
                    DataUtils.DoubleToData(paramsTIT[i].MinValue, ref _buffer, ref index, _firstHigh);
                    DataUtils.DoubleToData(paramsTIT[i].MaxValue, ref _buffer, ref index, _firstHigh);
                }
            }

            // The body starts at offset 0 of _buffer, and index is now its length.
            return GetCommand(CommandClient.Init, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды Init.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="result">Результат выполнения команды.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodeInit(byte[] cmnd, out InitResult result)
        {
            // result reads OK even when parsing fails, so callers must check the return value
            // before using it.
            result = InitResult.OK;
            if (cmnd == null) return false;

            int index = 0;
            // The reply must carry the Init server code and be no shorter than its declared
            // length.
            if (!CheckHeader(cmnd, ref index, CommandServer.Init)) return false;

            byte res = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out res)) return false;
            // Any byte value is accepted by the cast, defined in InitResult or not.
            result = (InitResult)res;

            return true;
        }

        /// <summary>
        /// Создание команды State.
        /// </summary>
        /// <returns>Команда.</returns>
        public byte[] CommandState()
        {
            // The State request has an empty body, so the frame is just the code and a zero length
            // byte, two bytes in all.
            int index = 0;

            return GetCommand(CommandClient.State, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды State.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="stateRP">Состояние Радиопорта.</param>
        /// <param name="tsValue">Телесигналы.</param>
        /// <param name="titValue">Телеизмерения токовые.</param>
        /// <param name="tirValue">Телеизмерения интегральные.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodeState(byte[] cmnd, out StateRP stateRP, out bool[] tsValue, out ushort[] titValue, out uint[] tirValue)
        {
            // Outputs are reset first so a null cmnd or bad header leaves null arrays and
            // StateRP.None. Values parsed before a later failure keep what was read.
            stateRP = StateRP.None;
            tsValue = null;
            titValue = null;
            tirValue = null;
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandServer.State)) return false;

            // Состояние Радиопорта
            byte state = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out state)) return false;
            stateRP = (StateRP)state;

            // Телесигналы
            byte countTS = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out countTS)) return false;

            // The bitmap occupies ceil(countTS / 8) bytes; 10 signals take 2 bytes.
            tsValue = new bool[countTS];
            byte sizeTS = ProtocolCommon.GetCountBytesForTS(countTS);
            // Using >= also demands at least one byte after the bitmap, where the TIT count that
            // follows is read.
            if (index + sizeTS >= cmnd.Length) return false;

            // Получение значений битов ТС
            for (int i = 0; i < countTS; i++)
            {
                // Signal i is bit i % 8 of bitmap byte i / 8, least significant bit first. Signal
                // 10 is mask 0x04 in the second byte.
                if ((cmnd[index + i / 8] & (1 << (i % 8))) != 0)
                    tsValue[i] = true;
                else
                    tsValue[i] = false;
            }
            // Skips the whole bitmap, including the unused high bits of its last byte.
            index += sizeTS;

            // Значения ТИТ
            if (!DataUtils.DataToByte(cmnd, ref index, out countTS)) return false;
            titValue = new ushort[countTS];
            for (int i = 0; i < countTS; i++)
            {
                // A truncated value list fails the whole decode and leaves titValue partly filled.
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out titValue[i])) return false;
            }
            // Значения ТИР
            if (!DataUtils.DataToByte(cmnd, ref index, out countTS)) return false;
            // countTS now holds the TIR count; each TIR value is 32 bits, high byte first.
            tirValue = new uint[countTS];
            for (int i = 0; i < countTS; i++)
            {
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out tirValue[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Создание команды PollTS.
        /// </summary>
        /// <returns>Команда.</returns>
        public byte[] CommandPollTS()
        {
            // Like State, this request carries no body.
            int index = 0;
            
            return GetCommand(CommandClient.PollTS, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды PollTS.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="stateRP">Состояние Радиопорта.</param>
        /// <param name="tsValue">Телесигналы.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodePollTS(byte[] cmnd, out StateRP stateRP, out bool[] tsValue)
        {
            stateRP = StateRP.None;
            tsValue = null;
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandServer.PollTS)) return false;

            // Состояние Радиопорта
            byte state = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out state)) return false;
            stateRP = (StateRP)state;

            // Телесигналы
            byte countTS = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out countTS)) return false;
            tsValue = new bool[countTS];

            byte sizeTS = ProtocolCommon.GetCountBytesForTS(countTS);
            // Only the bitmap has to fit here, because nothing follows it in this reply.
            if (index + sizeTS > cmnd.Length) return false;

            // Получение значений битов ТС
            for (int i = 0; i < countTS; i++)
            {
                if ((cmnd[index + i / 8] & (1 << (i % 8))) != 0)
                    tsValue[i] = true;
                else
                    tsValue[i] = false;
            }
            index += sizeTS;

            return true;
        }

        /// <summary>
        /// Создание команды PollTIT.
        /// </summary>
        /// <returns>Команда.</returns>
        public byte[] CommandPollTIT()
        {
            int index = 0;
            
            return GetCommand(CommandClient.PollTIT, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды PollTIT.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="stateRP">Состояние Радиопорта.</param>
        /// <param name="titValue">Телеизмерения токовые.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodePollTIT(byte[] cmnd, out StateRP stateRP, out ushort[] titValue)
        {
            stateRP = StateRP.None;
            titValue = null;
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandServer.PollTIT)) return false;

            // Состояние Радиопорта
            byte state = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out state)) return false;
            stateRP = (StateRP)state;

            // Значения ТИТ
            byte countTIT = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out countTIT)) return false;
            titValue = new ushort[countTIT];
            for (int i = 0; i < countTIT; i++)
            {
                if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out titValue[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Создание команды PollTIR.
        /// </summary>
        /// <returns>Команда.</returns>
        public byte[] CommandPollTIR()
        {
            int index = 0;
                       
            return GetCommand(CommandClient.PollTIR, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды PollTIR.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="stateRP">Состояние Радиопорта.</param>
        /// <param name="tirValue">Телеизмерения интегральные.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodePollTIR(byte[] cmnd, out StateRP stateRP, out uint[] tirValue)
        {
            stateRP = StateRP.None;
            tirValue = null;
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandServer.PollTIR)) return false;

            // Состояние Радиопорта
            byte state = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out state)) return false;
            stateRP = (StateRP)state;

            // Значения ТИР
            byte countTIR = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out countTIR)) return false;
            tirValue = new uint[countTIR];
            for (int i = 0; i < countTIR; i++)
            {
                if (!DataUtils.DataToUInt32(cmnd, ref index, _firstHigh, out tirValue[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Создание команды SwitchTU.
        /// </summary>
        /// <param name="number">Номер канала ТУ.</param>
        /// <param name="flag">Флаг управления ТУ.</param>
        /// <param name="holdOn">Время задержки управления ТУ "включить".</param>
        /// <param name="holdOff">Время задержки управления ТУ "выключить".</param>
        /// <returns>Команда.</returns>
        public byte[] CommandSwitchTU(byte number, FlagControlTU flag, ushort holdOn, ushort holdOff)
        {
            int index = 0;

            // Номер прибора
            DataUtils.ByteToData(number, ref _buffer, ref index);
            // Флаг управления ТУ
            DataUtils.ByteToData((byte)flag, ref _buffer, ref index);
            // Время задержки управления ТУ "включить"
            DataUtils.UInt16ToData(holdOn, ref _buffer, ref index, _firstHigh);
            // Время задержки управления ТУ "выключить"
            DataUtils.UInt16ToData(holdOff, ref _buffer, ref index, _firstHigh);

            // The body is number, flag, holdOn, holdOff: 6 bytes, so the frame is 8 bytes.
            return GetCommand(CommandClient.SwitchTU, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды SwitchTU.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="result">Результат выполнения команды.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodeSwitchTU(byte[] cmnd, out ControlTUResult result)
        {
            // As in DecodeInit, result reads OK after a failed parse.
            result = ControlTUResult.OK;
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandServer.SwitchTU)) return false;

            byte res = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out res)) return false;
            result = (ControlTUResult)res;

            return true;
        }

        /// <summary>
        /// Создание команды PollValueTIT.
        /// </summary>
        /// <returns>Команда.</returns>
        public byte[] CommandPollValueTIT()
        {
            int index = 0;
           
            return GetCommand(CommandClient.PollValueTIT, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды PollValueTIT.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="titValue">Телеизмерения токовые.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodePollValueTIT(byte[] cmnd, out double[] titValue)
        {
            titValue = null;
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandServer.PollValueTIT)) return false;

            // Значения ТИТ
            byte countTIT = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out countTIT)) return false;
            titValue = new double[countTIT];
            for (int i = 0; i < countTIT; i++)
            {
                // Values arrive as 8-byte doubles, unlike the ushort TIT values in State and
                // PollTIT.
                if (!DataUtils.DataToDouble(cmnd, ref index, _firstHigh, out titValue[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Формирование команды.
        /// </summary>
        /// <param name="commandClient">Команда.</param>
        /// <param name="data">Массив.</param>
        /// <param name="index">Индекс начальной позиции массива.</param>
        /// <param name="count">Количество элементов массива.</param>
        /// <returns>Сформированная команда.</returns>
        private byte[] GetCommand(CommandClient commandClient, byte[] data, int index, int count)
        {
            // Two header bytes precede the body: the code, then the body length. The length is one
            // byte, so the body can be at most 255 bytes; _buffer already limits it to 100.
            byte[] cmnd = new byte[count + 2];
            int ind = 0;

            DataUtils.ByteToData((byte)commandClient, ref cmnd, ref ind);
            DataUtils.ByteToData((byte)count, ref cmnd, ref ind);
            DataUtils.ArrayToData(data, index, ref cmnd, ref ind, count);

            return cmnd;
        }

        /// <summary>
        /// Метод проверки заголовка команды.
        /// </summary>
        /// <param name="cmnd">Полученные данные.</param>
        /// <param name="ind">Указатель на текущую позицию массива.</param>
        /// <param name="commandServer">Команда.</param>
        /// <returns>Признак наличия нарушения.</returns>
        private bool CheckHeader(byte[] cmnd, ref int ind, CommandServer commandServer)
        {
            // Returns true when the code matches and the declared body fits inside cmnd. ind is
            // left at the first body byte.
            byte cmd = 0;
            if (!DataUtils.DataToByte(cmnd, ref ind, out cmd)) return false;       // Код команды
            if (cmd != (byte)commandServer) return false;

            byte size = 0;
            if (!DataUtils.DataToByte(cmnd, ref ind, out size)) return false;      // Длина команды без контрольных байтов
            if ((ind + size) > cmnd.Length) return false;                          // Команда не целая

            // Bytes past the declared body are not rejected here.
            return true;
        }
    }
}
