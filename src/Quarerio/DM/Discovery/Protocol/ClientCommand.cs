using Quarerio.Common.Shared;
using System;

namespace Quarerio.DM.Discovery.Protocol
{
    /// <summary>
    /// Команды от клиента серверу Discovery
    /// </summary>
    public class ClientCommand
    {
        //================================== SYNC_DESCRIPTION ==============================

        /// <summary>
        /// Порядок отправки старшего байта двухбайтового слова: _firstHigh = false - младший, _firstHigh = true - старший.
        /// </summary>
        const bool _firstHigh = false;


        /// <summary>
        /// Shared scratch buffer for every Command* method. Each build writes it again from offset
        /// 0 and returns only the first offset bytes through GetData. Because the buffer is shared,
        /// the lock(this) in each builder stops two builds from interleaving their writes.
        /// </summary>
        private byte[] _buffer = new byte[100];


        //================================== РАЗБОР КОМАНД ==============================

        /// <summary>
        /// Разобрать команду 
        /// </summary>
        /// <param name="cmnd">Команда</param>
        /// <param name="command">Результат - команда</param>
        /// <returns>true - Ok, false - fail</returns>
        public bool DecodeCommand(byte[] cmnd, out CommandServer command)
        {
            // Locks this instance for the whole decode. The decode methods read only their
            // argument, but they take the same lock as the builders, so every call on one instance
            // runs one at a time.
            lock (this)
            {
                // Sets the out value before any check, so every false return leaves command as
                // None.
                command = CommandServer.None;
                if (cmnd == null) return false;
                int offset = 0;
                // Reads only the first byte as the command code and ignores the rest of the
                // message. The matching Decode* method checks that byte again and parses the full
                // layout.
                if (!DataUtils.DataToEnum(cmnd, ref offset, 1, out command)) return false;
                return true;
            }
        }

        /// <summary>
        /// Создать команду - Init
        /// </summary>
        /// <param name="discoveryType">Тип службы Discovery</param>
        /// <param name="serverParams">Параметры сервера</param>
        /// <param name="clientParams">Параметры клиента</param>
        /// <param name="tkList">Список ТК</param>
        public byte[] CommandInit(DiscoveryType discoveryType, ServerParams serverParams, ClientParams clientParams, TKStaticParams[] tkList)
        {
            lock (this)
            {
                int offset = 0;
                // Init layout, in order: command byte, discovery type byte, server port (2 bytes),
                // server SendState, client IP as String2, client port (2 bytes), client SendState,
                // entry count (2 bytes), then count pairs of IP and port. Two-byte fields use
                // _firstHigh = false, so port 0x01F6 is written as F6 01.
                DataUtils.ByteToData((byte)CommandClient.Init, ref _buffer, ref offset);
                DataUtils.ByteToData((byte)discoveryType, ref _buffer, ref offset);

                DataUtils.UInt16ToData(serverParams.TcpPort, ref _buffer, ref offset, _firstHigh);
                DataUtils.BoolToData(serverParams.SendState, ref _buffer, ref offset);

                DataUtils.String2ToData(clientParams.IpAddress, ref _buffer, ref offset);
                DataUtils.UInt16ToData(clientParams.TcpPort, ref _buffer, ref offset, _firstHigh);
                DataUtils.BoolToData(clientParams.SendState, ref _buffer, ref offset);

                // The cast to ushort keeps only the low 16 bits of the length. The count written
                // here and the loop bound below are the same value, so the header always matches
                // the number of entries written.
                ushort tkLength = (ushort)DataUtils.Length(tkList);
                DataUtils.UInt16ToData(tkLength, ref _buffer, ref offset, _firstHigh);

                for (int i = 0; i < tkLength; i++)
                {
                    DataUtils.IpAddressToData(tkList[i].IpAddress, ref _buffer, ref offset);
                    DataUtils.UInt16ToData(tkList[i].TcpPort, ref _buffer, ref offset, _firstHigh);
                }

                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Разбор команды - Init
        /// </summary>
        /// <param name="cmnd">Команда</param>
        /// <param name="result">Результат - ответ на команду Init</param>
        /// <returns>true - Ok, false - fail</returns>
        public bool DecodeInit(byte[] cmnd, out InitResult result)
        {
            lock (this)
            {
                // On a null command the method returns false while result still says OK. Callers
                // must check the return value, not result.
                result = InitResult.OK;
                if (cmnd == null) return false;
                int offset = 0;
                // The Init reply is one enum byte with no command-code prefix, unlike the messages
                // sent by the server.
                if (!DataUtils.DataToEnum(cmnd, ref offset, 1, out result)) return false;
                return true;
            }
        }


        /// <summary>
        /// Разобрать команду - StateDiscoveryServer
        /// </summary>
        /// <param name="cmnd">Команда</param>
        /// <param name="dateTime">Результат - текущее время на сревере</param>
        /// <param name="linkState">Результат - состояние сервера Discovery</param>
        /// <returns>true - Ok, false - fail</returns>
        public bool DecodeStateDiscoveryServer(byte[] cmnd, out DateTime dateTime, out LinkState linkState)
        {
            lock (this)
            {
                dateTime = new DateTime();
                linkState = LinkState.None;
                if (cmnd == null) return false;
                int offset = 0;

                byte commandByte;
                // A message whose first byte is another command code fails here, even if the rest
                // of it would parse.
                if (!DataUtils.DataToByte(cmnd, ref offset, out commandByte)) return false;
                if (commandByte != (byte)CommandServer.StateDiscoveryServer) return false;

                // The timestamp comes before the state byte. It is read through DataToDateTime, so
                // a null time still counts as success.
                if (!DataToDateTime(cmnd, ref offset, out dateTime)) return false;

                if (!DataUtils.DataToEnum(cmnd, ref offset, 1, out linkState)) return false;

                return true;
            }
        }


        /// <summary>
        /// Разобрать команду - StateDiscoveryClient
        /// </summary>
        /// <param name="cmnd">Команда</param>
        /// <param name="dateTime">Результат - текущее время на сревере</param>
        /// <param name="linkState">Результат - состояние сервера Discovery</param>
        /// <returns>true - Ok, false - fail</returns>
        public bool DecodeStateDiscoveryClient(byte[] cmnd, out DateTime dateTime, out LinkState linkState)
        {
            lock (this)
            {
                dateTime = new DateTime();
                linkState = LinkState.None;
                if (cmnd == null) return false;
                int offset = 0;

                byte commandByte;
                if (!DataUtils.DataToByte(cmnd, ref offset, out commandByte)) return false;
                // Same layout as StateDiscoveryServer. Only the expected command code differs.
                if (commandByte != (byte)CommandServer.StateDiscoveryClient) return false;

                if (!DataToDateTime(cmnd, ref offset, out dateTime)) return false;

                if (!DataUtils.DataToEnum(cmnd, ref offset, 1, out linkState)) return false;

                return true;
            }
        }

        /// <summary>
        /// Создать команду - ReadTKList
        /// </summary>
        public byte[] CommandReadTKList()
        {
            lock (this)
            {
                int offset = 0;
                DataUtils.ByteToData((byte)CommandClient.ReadTKList, ref _buffer, ref offset);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Разбор команды - ReadTKList
        /// </summary>
        /// <param name="cmnd">Команда</param>
        /// <param name="dateTime">Результат - текущее время на сревере</param>
        /// <param name="tkList">Результат - Варианты подключения ТК к серверу</param>
        /// <returns>true - Ok, false - fail</returns>
        public bool DecodeReadTKList(byte[] cmnd, out DateTime dateTime, out TKState[] tkList)
        {
            lock (this)
            {
                dateTime = new DateTime();
                // On failure before the count is read, tkList is an empty array, never null.
                tkList = new TKState[0];
                if (cmnd == null) return false;
                int offset = 0;

                byte commandByte;
                if (!DataUtils.DataToByte(cmnd, ref offset, out commandByte)) return false;
                if (commandByte != (byte)CommandServer.ReadTKList) return false;

                if (!DataToDateTime(cmnd, ref offset, out dateTime)) return false;

                ushort listLength;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out listLength)) return false;

                // The array is sized from the received count before any entry is read. A count of
                // 0 gives an empty array and true. A message that ends early returns false with
                // tkList already sized and only partly filled.
                tkList = new TKState[listLength];
                for (int i = 0; i < listLength; i++)
                {
                    // Each entry holds, in order: IP, serial as String2, link state byte, last
                    // discovery connect, last data transfer. The two entry times keep the nullable
                    // result of DataToDateTime2000_1, unlike the header time.
                    if (!DataUtils.DataToIpAddress(cmnd, ref offset, out tkList[i].IpAddress)) return false;
                    if (!DataUtils.DataToString2(cmnd, ref offset, out tkList[i].SerialNumber)) return false;
                    if (!DataUtils.DataToEnum(cmnd, ref offset, 1, out tkList[i].LinkState)) return false;
                    if (!DataUtils.DataToDateTime2000_1(cmnd, ref offset, out tkList[i].LastDiscoveryConnect)) return false;
                    if (!DataUtils.DataToDateTime2000_1(cmnd, ref offset, out tkList[i].LastDataTransfer)) return false;
                }

                return true;
            }
        }


        /// <summary>
        /// Разобрать команду - StateTK
        /// </summary>
        /// <param name="cmnd">Команда</param>
        /// <param name="dateTime">Результат - текущее время на сревере</param>
        /// <param name="ipAddress">Результат - Ip-адрес, с которого подключается Discovery-клиент и Discovery-сервер к ТК-серверу</param>
        /// <param name="serialNumber">Результат - уникальный номер ТК</param>
        /// <param name="linkState">Результат - вариант подключения ТК</param>
        /// <returns>true - Ok, false - fail</returns>
        public bool DecodeStateTK(byte[] cmnd, out DateTime dateTime, out string ipAddress, out string serialNumber, out LinkState linkState)
        {
            lock (this)
            {
                dateTime = new DateTime();
                ipAddress = String.Empty;
                serialNumber = String.Empty;
                linkState = LinkState.None;
                if (cmnd == null) return false;
                int offset = 0;

                byte commandByte;
                if (!DataUtils.DataToByte(cmnd, ref offset, out commandByte)) return false;
                if (commandByte != (byte)CommandServer.StateTK) return false;

                if (!DataToDateTime(cmnd, ref offset, out dateTime)) return false;

                // Field order after the timestamp is IP, serial, link state. This is the same
                // order as a ReadTKList entry, without the two times.
                if (!DataUtils.DataToIpAddress(cmnd, ref offset, out ipAddress)) return false;
                if (!DataUtils.DataToString2(cmnd, ref offset, out serialNumber)) return false;
                if (!DataUtils.DataToEnum(cmnd, ref offset, 1, out linkState)) return false;

                return true;
            }
        }


        /// <summary>
        /// Создать команду DataTK
        /// </summary>
        /// <param name="serialNumber">Уникальный номер ТК</param>
        /// <param name="data">Данные, отправляемы на сервер. Формат не определен.</param>
        public byte[] CommandDataTK(string serialNumber, byte[] data)
        {
            lock (this)
            {
                int offset = 0;
                DataUtils.ByteToData((byte)CommandClient.DataTK, ref _buffer, ref offset);
                // DataTK layout: command byte, serial as String2, payload length (2 bytes),
                // payload bytes.
                DataUtils.String2ToData(serialNumber, ref _buffer, ref offset);
                // The length is truncated to ushort. The same value is written as the prefix and
                // passed as the copy count, so the prefix always matches the bytes copied.
                ushort length = (ushort)DataUtils.Length(data);
                DataUtils.UInt16ToData(length, ref _buffer, ref offset, _firstHigh);
                DataUtils.ArrayToData(data, 0, ref _buffer, ref offset, length);
                return DataUtils.GetData(_buffer, 0, offset);
            }
        }

        /// <summary>
        /// Разобрать команду - DataTK
        /// </summary>
        /// <param name="cmnd">Команда</param>
        /// <param name="dateTime">Результат - текущее время на сревере</param>
        /// <param name="serialNumber">Результат - уникальный номер ТК</param>
        /// <param name="linkState">Результат - Вариант подключения ТК к серверу</param>
        /// <param name="data">Результат - данные, поступившие от ТК на сервер. Формат не определен.</param>
        /// <returns>true - Ok, false - fail</returns>
        public bool DecodeDataTK(byte[] cmnd, out DateTime dateTime, out string serialNumber, out LinkState linkState, out byte[] data)
        {
            lock (this)
            {
                dateTime = new DateTime();
                serialNumber = String.Empty;
                linkState = LinkState.None;
                // data stays null on every false return.
                data = null;
                if (cmnd == null) return false;
                int offset = 0;

                byte commandByte;
                if (!DataUtils.DataToByte(cmnd, ref offset, out commandByte)) return false;
                if (commandByte != (byte)CommandServer.DataTK) return false;

                if (!DataToDateTime(cmnd, ref offset, out dateTime)) return false;

                if (!DataUtils.DataToString2(cmnd, ref offset, out serialNumber)) return false;
                if (!DataUtils.DataToEnum(cmnd, ref offset, 1, out linkState)) return false;
                ushort length;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out length)) return false;
                // The payload is the next length bytes after the 2-byte prefix. A message shorter
                // than the prefix claims fails here.
                if (!DataUtils.DataToArray(cmnd, ref offset, ref data, 0, length)) return false;

                return true;
            }
        }

        /// <summary>
        /// Разить DateTime из двух последовательностей байт - UInt32 и UInt16
        /// Первым идет UInt32 (секунды с 01.01.2000 00:00:00), вторым UInt16 (доли 32768 секунд с 01.01.2000 00:00:00)
        /// </summary>
        /// <param name="data">Массив с данными</param>
        /// <param name="offset">Показывает начало первой последовательности в массиве data. После выполнения функции значение offset будет установлено на конец второй последовательности</param>
        /// <param name="value">Раскодированное значение</param>
        /// <returns>true - если функция выполнилась успешно, false - если функция выполнилась с ошибкой</returns>
        private bool DataToDateTime(byte[] data, ref int offset, out DateTime value)
        {
            // A null time from DataToDateTime2000_1 becomes default(DateTime) and still returns
            // true. Only a read failure returns false.
            value = new DateTime();
            DateTime? time;
            if (!DataUtils.DataToDateTime2000_1(data, ref offset, out time)) return false;
            if(time != null)
                value = (DateTime)time; 
            return true;
        }


    }
}
