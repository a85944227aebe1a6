using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

using Quarerio.Common.Zlib;
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16LEnergy
{
    /// <summary>
    /// Packing helpers for the controller exchange. Each variable field is a length prefix followed
    /// by its bytes, and every method advances offset past what it wrote or read.
    /// </summary>
    static class Common
    {
        #region Константы

        public const int MaxCommandSize = 65485;

        #endregion

        #region Преобразования данных

        #region string

        /// <summary>
        /// Функция преобразования String в данные
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="data">Буфер для записи данных</param>
        /// <param name="offset">Смещение в буфере</param>
        /// <param name="size">Количество байт на длину данных</param>
        public static void StringToData(
            string value,
            ref byte[] data,
            ref Int32 offset,
            byte size = 2)
        {
            // Null is written as an empty string with a zero length prefix, and it reads back as
            // empty, not null.
            if (null == value)
            {
                value = string.Empty;
            }
            // Any size other than 1 means a 2-byte length prefix.
            if (1 != size)
            {
                size = 2;
            }

            // The prefix holds the UTF-8 byte count, not the character count, and the text must
            // fit it: at most 255 bytes with size 1 and 65535 with size 2.
            Int32 byteCount = Encoding.UTF8.GetByteCount(value);
            DataUtils.CheckBufferSize(ref data, offset + size + byteCount);

            if (1 == size)
            {
                DataUtils.ByteToData((byte)byteCount, ref data, ref offset);
            }
            else
            {
                // The false argument is the same byte-order flag that CompressCommand passes as
                // firstHigh, and every length prefix in this class uses it.
                DataUtils.UInt16ToData((UInt16)byteCount, ref data, ref offset, false);
            }
            Encoding.UTF8.GetBytes(
                value,
                0,
                value.Length,
                data,
                offset);
            offset = offset + byteCount;
        }
        /// <summary>
        /// Функция преобразования данных в String
        /// </summary>
        /// <param name="data">Буфер с данными</param>
        /// <param name="offset">Смещение в буфере</param>
        /// <param name="size">Количество байт на длину данных</param>
        /// <param name="value">Полученное значение</param>
        /// <returns>Признак успешного преобразования данных</returns>
        public static bool DataToString(
            byte[] data,
            ref Int32 offset,
            byte size,
            out string value)
        {
            if (1 != size)
            {
                size = 2;
            }
            value = string.Empty;

            // Returns false without moving offset when the prefix itself is not all there.
            if (offset + size > data.Length)
            {
                return false;
            }

            UInt16 byteCount = 0;
            if (1 == size)
            {
                byte count = 0;
                DataUtils.DataToByte(
                    data,
                    ref offset,
                    out count);
                byteCount = count;
            }
            else
            {
                DataUtils.DataToUInt16(
                    data,
                    ref offset,
                    false,
                    out byteCount);
            }

            // If the text runs past the buffer, false is returned with offset already past the
            // prefix.
            if (offset + byteCount > data.Length)
            {
                return false;
            }

            value = Encoding.UTF8.GetString(
                data,
                offset,
                byteCount);
            offset = offset + byteCount;
            return true;
        }

        /// <summary>
        /// Функция преобразования WideString в данные
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="data">Буфер для записи данных</param>
        /// <param name="offset">Смещение в буфере</param>
        /// <param name="size">Количество байт на длину данных</param>
        public static void WideStringToData(
            string value,
            ref byte[] data,
            ref Int32 offset,
            byte size = 1)
        {
            if (null == value)
            {
                value = string.Empty;
            }
            if (1 != size)
            {
                size = 2;
            }

            // Encoding.Unicode is UTF-16 little-endian and the prefix counts bytes, so "AB" gets a
            // prefix of 4, not 2.
            Int32 byteCount = Encoding.Unicode.GetByteCount(value);
            DataUtils.CheckBufferSize(ref data, offset + size + byteCount);

            if (1 == size)
            {
                DataUtils.ByteToData((byte)byteCount, ref data, ref offset);
            }
            else
            {
                DataUtils.UInt16ToData((UInt16)byteCount, ref data, ref offset, false);
            }
            Encoding.Unicode.GetBytes(
                value,
                0,
                value.Length,
                data,
                offset);
            offset = offset + byteCount;
        }
        /// <summary>
        /// Функция преобразования данных в WideString
        /// </summary>
        /// <param name="data">Буфер с данными</param>
        /// <param name="offset">Смещение в буфере</param>
        /// <param name="size">Количество байт на длину данных</param>
        /// <param name="value">Полученное значение</param>
        /// <returns>Признак успешного преобразования данных</returns>
        public static bool DataToWideString(
            byte[] data,
            ref Int32 offset,
            byte size,
            out string value)
        {
            if (1 != size)
            {
                size = 2;
            }
            value = string.Empty;

            if (offset + size > data.Length)
            {
                return false;
            }

            UInt16 byteCount = 0;
            if (1 == size)
            {
                byte count = 0;
                DataUtils.DataToByte(
                    data,
                    ref offset,
                    out count);
                byteCount = count;
            }
            else
            {
                DataUtils.DataToUInt16(
                    data,
                    ref offset,
                    false,
                    out byteCount);
            }

            // As in DataToString, a failure here leaves offset past the prefix.
            if (offset + byteCount > data.Length)
            {
                return false;
            }

            value = Encoding.Unicode.GetString(
                data,
                offset,
                byteCount);
            offset = offset + byteCount;
            return true;
        }

        #endregion

        #region Массивы данных

        /// <summary>
        /// Функция преобразования данных в массив данных
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="data">Буфер для записи данных</param>
        /// <param name="offset">Смещение в буфере</param>
        public static void ArrayToData(
            byte[] value,
            ref byte[] data,
            ref Int32 offset)
        {
            // Arrays default to a 1-byte length prefix, while strings default to 2.
            ArrayToData(value, ref data, ref offset, 1);
        }
        /// <summary>
        /// Функция преобразования данных в массив данных
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="data">Буфер для записи данных</param>
        /// <param name="offset">Смещение в буфере</param>
        /// <param name="lengthSize">Количество байт в длине массива</param>
        public static void ArrayToData(
            byte[] value,
            ref byte[] data,
            ref Int32 offset,
            byte lengthSize)
        {
            Int32 size = 0;
            // A null array is written as a zero length with no payload.
            if (null != value)
            {
                size = value.Length;
            }
            DataUtils.CheckBufferSize(ref data, offset + lengthSize + size);

            // Any lengthSize other than 1 writes a 2-byte prefix.
            if (1 == lengthSize)
            {
                DataUtils.ByteToData((byte)size, ref data, ref offset);
            }
            else
            {
                DataUtils.UInt16ToData((UInt16)size, ref data, ref offset, false);
            }

            if (size > 0)
            {
                DataUtils.ArrayToData(value, 0, ref data, ref offset, size);
            }
        }
        /// <summary>
        /// Функция преобразования массива данных в данные
        /// </summary>
        /// <param name="data">Буфер с данными</param>
        /// <param name="offset">Смещение в буфере</param>
        /// <param name="value">Полученное значение</param>
        /// <returns>Признак успешного преобразования данных</returns>
        public static bool DataToArray(
            byte[] data,
            ref Int32 offset,
            out byte[] value)
        {
            return DataToArray(data, ref offset, out value, 1);
        }
        /// <summary>
        /// Функция преобразования массива данных в данные
        /// </summary>
        /// <param name="data">Буфер с данными</param>
        /// <param name="offset">Смещение в буфере</param>
        /// <param name="value">Полученное значение</param>
        /// <param name="lengthSize">Количество байт в длине массива</param>
        /// <returns>Признак успешного преобразования данных</returns>
        public static bool DataToArray(
            byte[] data,
            ref Int32 offset,
            out byte[] value,
            byte lengthSize)
        {
            // On false, value may still be null and offset may already have moved.
            value = null;
            byte length8 = 0;
            UInt16 length16 = 0;
            Int32 length = 0;

            if (1 == lengthSize)
            {
                if (!DataUtils.DataToByte(
                    data,
                    ref offset,
                    out length8))
                {
                    return false;
                }
                length = length8;
            }
            else
            {
                if (!DataUtils.DataToUInt16(
                    data,
                    ref offset,
                    false,
                    out length16))
                {
                    return false;
                }
                length = length16;
            }

            DataUtils.CheckBufferSize(ref value, length);
            if (!DataUtils.DataToArray(
                data,
                ref offset,
                ref value,
                0,
                length))
            {
                return false;
            }
            return true;
        }
        #endregion

        #endregion

        #region Команды

        /// <summary>
        /// Функция сравнения команд
        /// </summary>
        /// <param name="command">Код команды</param>
        /// <param name="data">Буфер данных с кодом команды</param>
        /// <param name="offset">Смещение в буфере данных</param>
        /// <returns>Признак равенства кода команды</returns>
        public static bool CheckCommand(
            AccountCommand command,
            byte[] data,
            ref Int32 offset)
        {
            // Returns false without moving offset when fewer than two bytes remain.
            if (offset + 2 > data.Length)
            {
                return false;
            }

            UInt16 value = 0;
            if (!DataUtils.DataToUInt16(
                data,
                ref offset,
                false,
                out value))
            {
                return false;
            }
            AccountCommand newCommand = (AccountCommand)value;

            // The code is consumed even when it does not match, so a caller testing several
            // commands must restore offset before each try.
            if (newCommand != command)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Функция сравнения команд
        /// </summary>
        /// <param name="command">Код команды</param>
        /// <param name="data">Буфер данных с кодом команды</param>
        /// <param name="offset">Смещение в буфере данных</param>
        /// <returns>Признак равенства кода команды</returns>
        public static bool CheckCommand(
            AccountCommandAnswer command,
            byte[] data,
            ref Int32 offset)
        {
            if (offset + 2 > data.Length)
            {
                return false;
            }

            UInt16 value = 0;
            if (!DataUtils.DataToUInt16(
                data,
                ref offset,
                false,
                out value))
            {
                return false;
            }
            // As in the other overload, offset has moved past the code whether or not it matched.
            AccountCommandAnswer newCommand = (AccountCommandAnswer)value;

            if (newCommand != command)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Функция получения команды
        /// </summary>
        /// <param name="command">Код команды</param>
        /// <param name="data">Дополнительные данные</param>
        /// <param name="length">Длина дополнительных данных</param>
        /// <returns>Данные команды</returns>
        public static byte[] GetCommand(
            AccountCommandAnswer command,
            byte[] data,
            int length)
        {
            // Layout is a 2-byte command code followed by length bytes copied from data, so length
            // 3 gives a 5-byte buffer. With null data the trailing length bytes stay zero.
            byte[] commandData = new byte[2 + length];
            int offsetCommand = 0;

            DataUtils.UInt16ToData(
                (UInt16)command,
                ref commandData,
                ref offsetCommand,
                false);
            if (null != data && length > 0)
            {
                DataUtils.ArrayToData(
                data,
                0,
                ref commandData,
                ref offsetCommand,
                length);
            }

            return commandData;
        }
        /// <summary>
        /// Функция получения команды
        /// </summary>
        /// <param name="cmmdCode">Код операции</param>
        /// <param name="command">Код команды</param>
        /// <param name="data">Дополнительные данные</param>
        /// <param name="length">Длина дополнительных данных</param>
        /// <returns>Данные команды</returns>
        public static byte[] GetCommandAnswer(
            byte cmmdCode,
            AccountCommandAnswer command,
            byte[] data,
            int length)
        {
            // Layout is the cmmdCode byte, then the 2-byte command code, then the payload, so
            // length 3 gives 6 bytes.
            byte[] commandData = new byte[3 + length];
            int offsetCommand = 0;

            DataUtils.ByteToData(
                cmmdCode,
                ref commandData,
                ref offsetCommand);

            DataUtils.UInt16ToData(
                (UInt16)command,
                ref commandData,
                ref offsetCommand,
                false);
            if (null != data && length > 0)
            {
                DataUtils.ArrayToData(
                data,
                0,
                ref commandData,
                ref offsetCommand,
                length);
            }

            return commandData;
        }
        /// <summary>
        /// Фуекция сжатия данных
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="offset">Смещение данных</param>
        /// <param name="count">Данные</param>
        /// <returns>Сжатые данные</returns>
        public static byte[] CompressData(byte[] data, int offset, int count)
        {
            MemoryStream msCompress = new MemoryStream();
            // The second argument, 1, is the compression level given to the stream.
            ZOutputStream zoutCompress = new ZOutputStream(
                msCompress, 
                1);

            try
            {
                zoutCompress.Write(
                    data,
                    offset,
                    count);
                zoutCompress.Complete();
            }
            finally
            {
                zoutCompress.Close();
            }

            // MemoryStream.ToArray still works after the stream is closed, so reading the result
            // after Close is valid.
            return msCompress.ToArray();
        }
        /// <summary>
        /// Функция разжатия данных
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="offset">Смещение данных</param>
        /// <param name="count">Данные</param>
        /// <param name="dataDecompress">Разжатые данные</param>
        /// <returns>Признак успешной распаковки</returns>
        public static bool DecompressData(byte[] data, int offset, int count, out byte[] dataDecompress)
        {
            dataDecompress = null;
            try
            {
                MemoryStream msDecompress = new MemoryStream();
                // Unlike CompressData, no level is given here, and the stream turns the bytes
                // written into it back into the original data.
                ZOutputStream zoutDecompress = new ZOutputStream(msDecompress);
                try
                {
                    zoutDecompress.Write(
                    data,
                    offset,
                    count);
                    zoutDecompress.Complete();
                }
                finally
                {
                    zoutDecompress.Close();
                }

                dataDecompress = msDecompress.ToArray();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Функция компрессии команд
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="offset">Смещение данных</param>
        /// <param name="indexCompress">Индекс начала сжимаемых данных</param>
        /// <param name="countCompress">Количество сжимаемых байтов</param>
        /// <param name="firstHigh">Порядок байтов</param>
        public static void CompressCommand(
            ref byte[] data, 
            ref int offset, 
            int indexCompress,
            int countCompress,
            bool firstHigh)
        {
            byte[] compInfo = CompressData(
                data,
                indexCompress,
                countCompress);
            // The compressed form overwrites the source starting at indexCompress, which is why it
            // is built first. The result is a 2-byte length followed by the compressed bytes, and
            // offset ends right after them. For example, indexCompress 4 with 100 compressed bytes
            // puts the length at 4 and 5, the data at 6 to 105, and leaves offset at 106.
            offset = indexCompress;
            // The compressed size must fit in 16 bits, since DecompressCommand reads the length
            // back with the same firstHigh order.
            UInt16 length = (UInt16)DataUtils.Length(compInfo);
            DataUtils.UInt16ToData(
                length,
                ref data,
                ref offset,
                firstHigh);
            DataUtils.ArrayToData(
                compInfo,
                0,
                ref data,
                ref offset,
                length);
        }
        /// <summary>
        /// Функция декомпрессии команд
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="offset">Смещение данных</param>
        /// <param name="firstHigh">Порядок байтов</param>
        /// <returns>Признак успешной декомпрессии</returns>
        public static bool DecompressCommand(
            ref byte[] data,
            ref int offset,
            bool firstHigh)
        {
            UInt16 length = 0;
            if (!DataUtils.DataToUInt16(
                data,
                ref offset,
                firstHigh,
                out length))
            {
                return false;
            }

            byte[] dataDecimpress = null;
            if (!DecompressData(
                data,
                offset,
                length,
                out dataDecimpress))
            {
                return false;
            }

            // The decompressed payload replaces the whole buffer and the offset restarts at 0, so
            // anything before the compressed block must be read before this call. On failure data
            // is left as it was, but offset may already be past the length.
            data = dataDecimpress;
            offset = 0;
            return true;
        }

        #endregion
    }
}
