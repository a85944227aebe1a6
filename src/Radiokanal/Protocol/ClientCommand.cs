using System.Collections.Generic;
using Radiokanal.Protocol;

namespace Radiokanal.Protocol
{
    /// <summary>
    /// Кодировщик и раскодировщик команд радиоканала на стороне Клиента.
    /// </summary>
    public class ClientCommand
    {
        #region Private members
        // Данные декодирования. //
        private ServerCommand _serverCommand = new ServerCommand();
        #endregion

        /// <summary>
        /// Разбить команды на пакеты максимального размера.
        /// </summary>
        /// <param name="protocolType">Тип протокола.</param>
        /// <param name="version">Версия протокола.</param>
        /// <param name="commandParam">Параметры команды.</param>
        /// <param name="numberPacket">Номер пакета.</param>
        /// <param name="countBufferPackets">Количество в буфере.</param>
        /// <param name="data">Данные комманды.</param>
        /// <param name="maxCommandSize">Максимальный размер команды, байт.</param>
        /// <returns>Массив команд.</returns>
        public List<byte[]> CommandSendData(ProtocolType protocolType, byte version, CommandParam commandParam, byte numberPacket, byte countBufferPackets, byte[] data, int maxCommandSize)
        {
            // Delegates to ServerCommand because both sides use the same packet format. The shared
            // ServerCommand reuses one scratch buffer, so an instance must not be used from
            // several threads at once.
            return _serverCommand.CommandSendData(protocolType, version, commandParam, numberPacket, countBufferPackets, data, maxCommandSize);
        }

        /// <summary>
        /// Декодировать данные команды.
        /// </summary>
        /// <param name="cmnd">Данные декодирования.</param>
        /// <param name="onlyHeader">Декодировать только заголовок.</param>
        /// <param name="protocolType">Тип протокола.</param>
        /// <param name="version">Версия протокола.</param>
        /// <param name="commandParam">Параметры команды.</param>
        /// <param name="numberPacket">Номер пакета.</param>
        /// <param name="countBufferPackets">Количество буферизированных данных на сервере.</param>
        /// <param name="data">Данные.</param>
        /// <param name="completeReceive">Полная принятая команда.</param>
        /// <param name="commandLength">Длинна команды до распаковки.</param>
        /// <returns>Признак ошибки.</returns>
        public bool DecodeSendData(byte[] cmnd, bool onlyHeader, out ProtocolType protocolType, out byte version, out CommandParam commandParam, out byte numberPacket, out byte countBufferPackets,
            ref byte[] data, out bool completeReceive, out int commandLength)
        {
            // The caller must pass the same data variable for every packet of one command. Chunks
            // accumulate in it, BeginFrame resets it, and on EndFrame it is replaced by the
            // decompressed result.
            return _serverCommand.DecodeSendData(cmnd, onlyHeader, out protocolType, out version, out commandParam, out numberPacket, out countBufferPackets, ref data, out completeReceive, out commandLength);
        }
    }
}
