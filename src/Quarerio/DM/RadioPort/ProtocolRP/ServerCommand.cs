using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    /// <summary>
    /// Parses client requests and builds server replies in the same layout as ClientCommand: code
    /// byte, body length byte, body. Replies are staged in the shared _buffer, so one instance
    /// builds one reply at a time.
    /// </summary>
    public class ServerCommand
    {
        private byte[] _buffer = new byte[100];
        /// <summary>
        /// High byte first, matching ClientCommand.
        /// </summary>
        private bool   _firstHigh = true;

        /// <summary>
        /// Получение команды Init.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="noiseTS">Уставка фильтра самооживления.</param>
        /// <param name="paramsTIT">Параметры телеизмерений.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodeInit(byte[] cmnd, out ushort noiseTS, out ParamsTIT[] paramsTIT)
        {
            // On a false return, noiseTS and paramsTIT keep whatever was parsed before the
            // failure.
            noiseTS = 0;
            paramsTIT = null;
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandClient.Init)) return false;

            // Уставка фильтра самооживления
            if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out noiseTS)) return false;

            // Параметры телеизмерений
            byte countTIT = 0;
            // Each entry takes 16 bytes. A count larger than the data makes a read return false,
            // and the decode fails.
            if (!DataUtils.DataToByte(cmnd, ref index, out countTIT)) return false;
            paramsTIT = new ParamsTIT[countTIT];
            for (int i = 0; i < countTIT; i++)
            {
                if (!DataUtils.DataToDouble(cmnd, ref index, _firstHigh, out paramsTIT[i].MinValue)) return false;
                if (!DataUtils.DataToDouble(cmnd, ref index, _firstHigh, out paramsTIT[i].MaxValue)) return false;
            }

            return true;
        }

        /// <summary>
        /// Создание команды Init.
        /// </summary>
        /// <param name="result">Результат выполнения команды.</param>
        /// <returns>Команда.</returns>
        public byte[] CommandInit(InitResult result)
        {
            int index = 0;

            // The reply body is the single result byte, giving a 3-byte frame.
            DataUtils.ByteToData((byte)result, ref _buffer, ref index);

            return GetCommand(CommandServer.Init, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды State.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodeState(byte[] cmnd)
        {
            if (cmnd == null) return false;

            int index = 0;
            // The State request has no body, so only the header is checked.
            if (!CheckHeader(cmnd, ref index, CommandClient.State)) return false;

            return true;
        }

        /// <summary>
        /// Создание команды State.
        /// </summary>
        /// <param name="stateRP">Состояние Радиопорта.</param>
        /// <param name="tsValue">Телесигналы.</param>
        /// <param name="titValue">Телеизмерения токовые.</param>
        /// <param name="tirValue">Телеизмерения интегральные.</param>
        /// <returns>Команда.</returns>
        public byte[] CommandState(StateRP stateRP, bool[] tsValue, ushort[] titValue, uint[] tirValue)
        {
            int index = 0;

            // Состояние Радиопорта
            DataUtils.ByteToData((byte)stateRP, ref _buffer, ref index);

            // Телесигналы
            byte countTS = 0;
            // A null array is sent as a count of zero; the same holds for the TIT and TIR arrays
            // below.
            if (tsValue != null) countTS = (byte)(tsValue.Length);
            DataUtils.ByteToData(countTS, ref _buffer, ref index);
            // Remembers where the bitmap starts so bits can be set after its bytes are reserved.
            int ind = index;
            byte size = ProtocolCommon.GetCountBytesForTS(countTS);
            // Bitmap bytes are zeroed first because _buffer still holds bytes of earlier replies
            // and bits are only ever OR-ed in.
            for (int i = 0; i < size; i++)
            {
                DataUtils.ByteToData(0, ref _buffer, ref index);
            }
            for (int i = 0; i < countTS; i++)
            {
                // Signal i goes to bit i % 8 of byte i / 8, the layout the client decodes. Signal
                // 10 sets 0x04 in the second byte.
                if (tsValue[i]) _buffer[ind + i / 8] |= (byte)(1 << (i % 8));
            }

            // Телеизмерения токовые
            countTS = 0;
            if (titValue != null) countTS = (byte)(titValue.Length);
            DataUtils.ByteToData(countTS, ref _buffer, ref index);
            // The whole body must stay within the 100-byte buffer: 1 + 1 + ceil(ts/8) + 1 + 2·tit
            // + 1 + 4·tir bytes.
            for (int i = 0; i < countTS; i++)
            {
                DataUtils.UInt16ToData(titValue[i], ref _buffer, ref index, _firstHigh);
            }

            // Телеизмерения интегральные
            countTS = 0;
            if (tirValue != null) countTS = (byte)(tirValue.Length);
            DataUtils.ByteToData(countTS, ref _buffer, ref index);
            for (int i = 0; i < countTS; i++)
            {
                DataUtils.UInt32ToData(tirValue[i], ref _buffer, ref index, _firstHigh);
            }

            return GetCommand(CommandServer.State, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды PollTS.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodePollTS(byte[] cmnd)
        {
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandClient.PollTS)) return false;

            return true;
        }

        /// <summary>
        /// Создание команды PollTS.
        /// </summary>
        /// <param name="stateRP">Состояние Радиопорта.</param>
        /// <param name="tsValue">Телесигналы.</param>
        /// <returns>Команда.</returns>
        public byte[] CommandPollTS(StateRP stateRP, bool[] tsValue)
        {
            int index = 0;

            // Состояние Радиопорта
            DataUtils.ByteToData((byte)stateRP, ref _buffer, ref index);

            // Телесигналы
            byte countTS = 0;
            if (tsValue != null) countTS = (byte)(tsValue.Length);
            DataUtils.ByteToData(countTS, ref _buffer, ref index);
            // Bitmap start is kept for the same reason as in CommandState.
            int ind = index;
            byte size = ProtocolCommon.GetCountBytesForTS(countTS);
            // Zero-fill is needed because _buffer is reused, as in CommandState.
            for (int i = 0; i < size; i++)
            {
                DataUtils.ByteToData(0, ref _buffer, ref index);
            }
            for (int i = 0; i < countTS; i++)
            {
                if (tsValue[i]) _buffer[ind + i / 8] |= (byte)(1 << (i % 8));
            }

            return GetCommand(CommandServer.PollTS, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды PollTIT.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodePollTIT(byte[] cmnd)
        {
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandClient.PollTIT)) return false;

            return true;
        }

        /// <summary>
        /// Создание команды PollTIT.
        /// </summary>
        /// <param name="stateRP">Состояние Радиопорта.</param>
        /// <param name="titValue">Телеизмерения токовые.</param>
        /// <returns>Команда.</returns>
        public byte[] CommandPollTIT(StateRP stateRP, ushort[] titValue)
        {
            int index = 0;

            // Состояние Радиопорта
            DataUtils.ByteToData((byte)stateRP, ref _buffer, ref index);

            // Телеизмерения токовые
            byte countTIT = 0;
            if (titValue != null) countTIT = (byte)(titValue.Length);
            DataUtils.ByteToData(countTIT, ref _buffer, ref index);
            for (int i = 0; i < countTIT; i++)
            {
                // Each value takes 2 bytes, high byte first.
                DataUtils.UInt16ToData(titValue[i], ref _buffer, ref index, _firstHigh);
            }

            return GetCommand(CommandServer.PollTIT, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды PollTIR.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodePollTIR(byte[] cmnd)
        {
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandClient.PollTIR)) return false;

            return true;
        }

        /// <summary>
        /// Создание команды PollTIR.
        /// </summary>
        /// <param name="stateRP">Состояние Радиопорта.</param>
        /// <param name="tirValue">Телеизмерения интегральные.</param>
        /// <returns>Команда.</returns>
        public byte[] CommandPollTIR(StateRP stateRP, uint[] tirValue)
        {
            int index = 0;

            // Состояние Радиопорта
            DataUtils.ByteToData((byte)stateRP, ref _buffer, ref index);

            // Телеизмерения интегральные
            byte countTIR = 0;
            if (tirValue != null) countTIR = (byte)(tirValue.Length);
            DataUtils.ByteToData(countTIR, ref _buffer, ref index);
            for (int i = 0; i < countTIR; i++)
            {
                // Each value takes 4 bytes, high byte first.
                DataUtils.UInt32ToData(tirValue[i], ref _buffer, ref index, _firstHigh);
            }

            return GetCommand(CommandServer.PollTIR, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды SwitchTU.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <param name="number">Номер канала ТУ.</param>
        /// <param name="flag">Флаг управления ТУ.</param>
        /// <param name="holdOn">Время задержки управления ТУ "включить".</param>
        /// <param name="holdOff">Время задержки управления ТУ "выключить".</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodeSwitchTU(byte[] cmnd, out byte number, out FlagControlTU flag, out ushort holdOn, out ushort holdOff)
        {
            number = 0;
            flag = FlagControlTU.None;
            holdOn = 0;
            holdOff = 0;
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandClient.SwitchTU)) return false;

            // Номер прибора
            if (!DataUtils.DataToByte(cmnd, ref index, out number)) return false;
            // Флаг управления ТУ
            byte fl = 0;
            if (!DataUtils.DataToByte(cmnd, ref index, out fl)) return false;
            // Any byte value is cast to FlagControlTU.
            flag = (FlagControlTU)fl;
            // Время задержки управления ТУ "включить"
            if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out holdOn)) return false;
            // Время задержки управления ТУ "выключить"
            if (!DataUtils.DataToUInt16(cmnd, ref index, _firstHigh, out holdOff)) return false;

            return true;
        }

        /// <summary>
        /// Создание команды SwitchTU.
        /// </summary>
        /// <param name="result">Результат выполнения команды.</param>
        /// <returns>Команда.</returns>
        public byte[] CommandSwitchTU(ControlTUResult result)
        {
            int index = 0;

            DataUtils.ByteToData((byte)result, ref _buffer, ref index);

            return GetCommand(CommandServer.SwitchTU, _buffer, 0, index);
        }

        /// <summary>
        /// Получение команды PollValueTIT.
        /// </summary>
        /// <param name="cmnd">Команда.</param>
        /// <returns>Признак наличия ошибки в разборе команды.</returns>
        public bool DecodePollValueTIT(byte[] cmnd)
        {
            if (cmnd == null) return false;

            int index = 0;
            if (!CheckHeader(cmnd, ref index, CommandClient.PollValueTIT)) return false;

            return true;
        }

        /// <summary>
        /// Создание команды PollValueTIT.
        /// </summary>
        /// <param name="titValue">Телеизмерения токовые.</param>
        /// <returns>Команда.</returns>
        public byte[] CommandPollValueTIT(double[] titValue)
        {
            int index = 0;

            byte countTIT = 0;
            // Each value is 8 bytes, so with the count byte the 100-byte buffer holds at most 12
            // values (1 + 12·8 = 97).
            if (titValue != null) countTIT = (byte)(titValue.Length);
            DataUtils.ByteToData(countTIT, ref _buffer, ref index);
            for (int i = 0; i < countTIT; i++)
            {
                DataUtils.DoubleToData(titValue[i], ref _buffer, ref index, _firstHigh);
            }

            return GetCommand(CommandServer.PollValueTIT, _buffer, 0, index);
        }
      
        /// <summary>
        /// Формирование команды.
        /// </summary>
        /// <param name="commandServer">Команда.</param>
        /// <param name="data">Массив.</param>
        /// <param name="index">Индекс начальной позиции массива.</param>
        /// <param name="count">Количество элементов массива.</param>
        /// <returns>Сформированная команда.</returns>
        private byte[] GetCommand(CommandServer commandServer, byte[] data, int index, int count)
        {
            // The frame is the code byte, the one-byte body length, then count body bytes copied
            // from data.
            byte[] cmnd = new byte[count + 2];
            int ind = 0;

            DataUtils.ByteToData((byte)commandServer, ref cmnd, ref ind);
            DataUtils.ByteToData((byte)count, ref cmnd, ref ind);
            DataUtils.ArrayToData(data, index, ref cmnd, ref ind, count);

            return cmnd;
        }

        /// <summary>
        /// Метод проверки заголовка команды.
        /// </summary>
        /// <param name="cmnd">Полученные данные.</param>
        /// <param name="ind">Указатель на текущую позицию массива.</param>
        /// <param name="commandClient">Команда.</param>
        /// <returns>Признак наличия нарушения.</returns>
        private bool CheckHeader(byte[] cmnd, ref int ind, CommandClient commandClient)
        {
            // Returns true when the code matches and the declared body fits inside cmnd. ind is
            // left at the first body byte.
            byte cmd = 0;
            if (!DataUtils.DataToByte(cmnd, ref ind, out cmd)) return false;       // Код команды
            if (cmd != (byte)commandClient) return false;

            byte size = 0;
            if (!DataUtils.DataToByte(cmnd, ref ind, out size)) return false;      // Длина команды без контрольных байтов
            if ((ind + size) > cmnd.Length) return false;                          // Команда не целая

            return true;
        }
    }
}
