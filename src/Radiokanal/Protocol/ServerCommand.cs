/*
 * Encodes and decodes radio-channel commands. Each command has a four-byte header: protocol type
 * in the low nibble and version in the high nibble of byte 0, then command flags, packet number
 * and buffered-packet count. A one-byte payload length and the payload follow. CommandSendData
 * compresses the payload and slices it into commands no larger than maxCommandSize, marking the
 * first with BeginFrame and the last with EndFrame. DecodeSendData appends fragments to a
 * caller-held buffer across calls and decompresses once EndFrame arrives. SetCountBufferPackets
 * rewrites the count in an already encoded command.
 */
using System.Collections.Generic;
using Quarerio.Common.Shared;

namespace Radiokanal.Protocol
{
    /// <summary>
    /// Кодировщик и раскодировщик команд радиоканала на стороне Сервера.
    /// </summary>
    public class ServerCommand
    {
        #region Private members
        // Данные декодирования. //
        private byte[] _buffer = new byte[100];
        private const bool _firstHigh = false;
        #endregion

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
            // Outputs start at defaults; an early false return keeps any fields decoded before the
            // failure.
            protocolType = ProtocolType.None;
            version = 0;
            commandParam = 0;
            numberPacket = 0;
            countBufferPackets = 0;
            completeReceive = false;
            commandLength = 0;

            int indexPos = 0;
            if (cmnd == null)
                return false;

            byte tmp = 0;
            // Byte 0 is split into nibbles: 0x21 gives protocol type 1 and version 2.
            if (!DataUtils.DataToByte(cmnd, ref indexPos, out tmp))
                return false;

            protocolType = (ProtocolType)(tmp & 0x0F);
            version = (byte)(( tmp & 0xF0) >> 4);

            if ( !DataUtils.DataToByte( cmnd, ref indexPos, out tmp))
                return false;

            commandParam = (CommandParam)tmp;
            if ( !DataUtils.DataToByte( cmnd, ref indexPos, out numberPacket))
                return false;

            if (!DataUtils.DataToByte(cmnd, ref indexPos, out countBufferPackets))
                return false;

            // In header-only mode, commandLength is 4 and data is left untouched.
            if (onlyHeader == true)
            {
                commandLength = indexPos;
                return true;
            }

            // Начало новой комманды, старая затирается //
            if ((commandParam & CommandParam.BeginFrame) == CommandParam.BeginFrame)
                data = null;

            // Размер данных команды, байт. Значение от 0 до 255 //
            byte dataLength = 0;
            // A command without this length byte fails. A zero length carries no payload, so it
            // neither appends nor completes.
            if (!DataUtils.DataToByte(cmnd, ref indexPos, out dataLength))
                return false;

            // Получены данные //
            if (dataLength > 0)
            {
                // Fragment bytes follow the length byte; data keeps accumulating across calls
                // until EndFrame.
                byte[] tmpData = DataUtils.GetData(cmnd, indexPos, dataLength);
                indexPos += dataLength;

                // data is the caller's accumulator passed by ref, so a three-fragment frame is
                // decompressed on the third call.
                data = Protocol.Common.AddArrays(data, tmpData);

                // Полное получение и есть данные //
                if ((commandParam & CommandParam.EndFrame) == CommandParam.EndFrame)
                {
                    completeReceive = true;
                    // On failure, false is returned with completeReceive already true and data set
                    // to null. On success, data is replaced by the inflated payload.
                    if (!Common.DecompressData(data, out data))
                        return false;
                }
            }

            // Bytes consumed: 5 plus the fragment length, or 5 when the fragment is empty.
            commandLength = indexPos;
            return true;
        }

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
            List<byte[]> cmnds = new List<byte[]>();

            #region Упаковка данных команды //
            int dataSendIndex = 0;

            // Оставляем только параметры команды //
            commandParam &= (CommandParam)((byte)CommandParam.Param1 | (byte)CommandParam.Param2 | (byte)CommandParam.Param3 |
                (byte)CommandParam.Param4 | (byte)CommandParam.Param5 | (byte)CommandParam.Param6);

            // Caller flags were reduced to Param1 through Param6 above, so only the loop sets
            // BeginFrame and EndFrame. Type 1 with version 2 packs into 0x21.
            byte tmp = (byte)(((byte)protocolType & 0x0F) + ((version << 4) & 0xF0));
            DataUtils.ByteToData(tmp, ref _buffer, ref dataSendIndex);
            DataUtils.ByteToData((byte)commandParam, ref _buffer, ref dataSendIndex);
            DataUtils.ByteToData(numberPacket, ref _buffer, ref dataSendIndex);
            DataUtils.ByteToData(countBufferPackets, ref _buffer, ref dataSendIndex);

            byte[] comprData = null;

            // The payload is compressed as a whole before slicing, so fragments carry slices of
            // the compressed stream and its CRC, not of the raw data.
            if (data != null && data.Length > 0)
                comprData = Common.CompressData(data);

            int dataLength = 0;
            if (comprData != null)
                dataLength = comprData.Length;

            // Length byte at index 4: it stays zero when there is no data and is rewritten in each
            // pass otherwise.
            DataUtils.ByteToData(0x00, ref _buffer, ref dataSendIndex);
            #endregion

            // Данных не было, маленькая команда на подтверждение получения //
            if (dataLength == 0)
            {
                // A five-byte command with no frame flags.
                byte[] cmnd = DataUtils.GetData(_buffer, 0, dataSendIndex);
                cmnds.Add(cmnd);
                return cmnds;
            }

            //  Данные команды //
            int dataHeaderLength = (dataSendIndex - 4);
            // dataHeaderLength is 1, so each pass rewrites from byte 1 on and keeps the
            // type/version byte. Payload starts at byte 5, so a frame holds at most maxCommandSize
            // - 5 bytes.
            int dataFramePos = 0;
            byte numberPacket1 = numberPacket;
            while (true)
            {
                // Resize buffer //
                DataUtils.CheckBufferSize(ref _buffer, (dataSendIndex + 1), true);

                // For 300 compressed bytes and maxCommandSize 105, the frames are 100, 100 and
                // 100: the first gets BeginFrame and the last EndFrame. For 50 bytes with the same
                // limit, one frame gets both flags.
                int dataFrameSize = dataLength - dataFramePos;
                if (dataFrameSize <= 0)
                    break;

                if (dataHeaderLength + 4 + dataFrameSize > maxCommandSize)
                    dataFrameSize = maxCommandSize - dataHeaderLength - 4;

                dataSendIndex = dataHeaderLength;
                CommandParam param = commandParam;

                if (dataFramePos == 0)
                    param |= CommandParam.BeginFrame;

                if (dataLength - dataFramePos - dataFrameSize <= 0)
                    param |= CommandParam.EndFrame;

                DataUtils.ByteToData((byte)param, ref _buffer, ref dataSendIndex);
                // Packet numbers rise by one per fragment from the given value, wrapping from 255
                // to 0; the buffered count below rises the same way.
                DataUtils.ByteToData(numberPacket1, ref _buffer, ref dataSendIndex);
                numberPacket = numberPacket1;
                numberPacket1++;

                DataUtils.ByteToData(countBufferPackets, ref _buffer, ref dataSendIndex);
                countBufferPackets++;

                DataUtils.ByteToData((byte)dataFrameSize, ref _buffer, ref dataSendIndex);
                DataUtils.ArrayToData(comprData, dataFramePos, ref _buffer, ref dataSendIndex, dataFrameSize);
                dataFramePos += dataFrameSize;

                // Each command is cut to the bytes written in this pass, so a shorter last frame
                // is not padded.
                byte[] cmnd = DataUtils.GetData(_buffer, 0, dataSendIndex);
                cmnds.Add(cmnd);
            }

            return cmnds;
        }

        /// <summary>
        /// Выставить количество буферизированных данных на сервере.
        /// </summary>
        /// <param name="cmnd">Данные команды.</param>
        /// <param name="countBufferPackets">Количество буферизированных пакетов.</param>
        public void SetCountBufferPackets(ref byte[] cmnd, byte countBufferPackets)
        {
            // Commands shorter than the four-byte header are left unchanged.
            if (cmnd == null || cmnd.Length < 4)
                return;

            // Byte 3 is the buffered-packet count in the header layout.
            cmnd[3] = countBufferPackets;
        }
    }
}
