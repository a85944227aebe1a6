/*
 * Shared codecs for length-prefixed fields and command-code headers, used by `ClientCommand` and
 * other protocol code. Plain strings are UTF-8 with a 1- or 2-byte length prefix, wide strings are
 * UTF-16 (`Encoding.Unicode`) with a 2-byte prefix, and byte arrays take a 1- or 2-byte prefix.
 * Every prefix and command code is written and read with false as the byte-order flag. Writers
 * call `DataUtils.CheckBufferSize` before writing. Readers check bounds and return false instead
 * of reading past the array, advancing the shared `offset` as each field is consumed.
 */
using System;
using System.Text;
using Quarerio.Common.Shared;
using Quarerio.Common.Zlib;

namespace Quarerio.TK16L.ProtocolModule
{
    /// <summary>
    /// Класс содержит общие функции для обеих команд.
    /// </summary>
    internal static class Common
    {
        public const int MaxCommandSize = 0xFFCD;

        public static void StringToData(string value, ref byte[] data, ref int offset, byte size)
        {
            if (value == null)
                value = String.Empty;
            // Any size other than 1 is treated as a 2-byte prefix.
            if (size != 1)
                size = 2;
            // The prefix holds the UTF-8 byte count, not the character count, so a one-letter
            // Cyrillic string writes a length of 2.
            int len = Encoding.UTF8.GetByteCount(value);
            DataUtils.CheckBufferSize(ref data, offset + size + len);
            if (size == 1)
                DataUtils.ByteToData((byte)len, ref data, ref offset);
            else
                DataUtils.UInt16ToData((ushort)len, ref data, ref offset, false);
            Encoding.UTF8.GetBytes(value, 0, value.Length, data, offset);
            offset += len;
        }

        /// <summary>
        /// Метод извлекает строку из блока байтов.
        /// </summary>
        /// <param name="data"> Блок данных</param>
        /// <param name="offset"> Смещение от начала блока до строки </param>
        /// <param name="size"> Размер поля длины в байтах </param>
        /// <param name="value"> Возвращаемое значение строки </param>
        /// <returns> Истина, если все ок. Ложь, иначе </returns>
        public static bool DataToString(byte[] data, ref int offset, byte size, out string value)
        {
            if (size != 1)
                size = 2;
            value = String.Empty;
            // Fails before touching `offset` when the prefix itself does not fit, leaving `value`
            // empty.
            if (offset + size > data.Length)
                return false;
            ushort len = 0;
            if (size == 1)
            {
                byte l;
                DataUtils.DataToByte(data, ref offset, out l);
                len = l;
            }
            else
                DataUtils.DataToUInt16(data, ref offset, false, out len);
            // If the body does not fit, false is returned with `offset` already past the prefix.
            // For example, with data length 10, offset 7, a 2-byte prefix and len 5, offset
            // becomes 9 and 9 + 5 > 10 fails.
            if (offset + len > data.Length)
                return false;
            value = Encoding.UTF8.GetString(data, offset, len);
            offset += len;

            return true;
        }

        public static void WideStringToData(string value, ref byte[] data, ref int offset)
        {
            if (value == null)
                value = String.Empty;
            byte size = 2;
            // UTF-16 gives two bytes per BMP character, so "abc" is written with a prefix of 6
            // followed by 6 bytes.
            int len = Encoding.Unicode.GetByteCount(value);
            DataUtils.CheckBufferSize(ref data, offset + size + len);
            if (size == 1)
                DataUtils.ByteToData((byte)len, ref data, ref offset);
            else
                DataUtils.UInt16ToData((ushort)len, ref data, ref offset, false);
            Encoding.Unicode.GetBytes(value, 0, value.Length, data, offset);
            offset += len;
        }

        /// <summary>
        /// Метод извлекает строку из блока байтов.
        /// </summary>
        /// <param name="data"> Блок данных</param>
        /// <param name="offset"> Смещение от начала блока до строки </param>
        /// <param name="value"> Возвращаемое значение строки </param>
        /// <returns> Истина, если все ок. Ложь, иначе </returns>
        public static bool DataToWideString(byte[] data, ref int offset, out string value)
        {
            byte size = 2;
            value = String.Empty;
            // Same bounds rules as `DataToString`, but the body is decoded as UTF-16 and the
            // prefix is always two bytes.
            if (offset + size > data.Length)
                return false;
            ushort len = 0;
            if (size == 1)
            {
                byte l;
                DataUtils.DataToByte(data, ref offset, out l);
                len = l;
            }
            else
                DataUtils.DataToUInt16(data, ref offset, false, out len);
            if (offset + len > data.Length)
                return false;
            value = Encoding.Unicode.GetString(data, offset, len);
            offset += len;

            return true;
        }


        public static void ArrayToData(byte[] value, ref byte[] data, ref int offset)
        {
            // Defaults to a one-byte length prefix.
            ArrayToData(value, ref data, ref offset, 1);
        }

        public static void ArrayToData(byte[] value, ref byte[] data, ref int offset, byte lengthSize)
        {
            int len = 0;
            if (value != null)
                len = value.Length;
            DataUtils.CheckBufferSize(ref data, offset + lengthSize + len);
            if (lengthSize == 1)
                DataUtils.ByteToData((byte)len, ref data, ref offset);
            else
                DataUtils.UInt16ToData((ushort)len, ref data, ref offset, false);
            if (len > 0)
                DataUtils.ArrayToData(value, 0, ref data, ref offset, len);
        }

        public static bool DataToArray(byte[] data, ref int offset, out byte[] value)
        {
            return DataToArray(data, ref offset, out value, 1);
        }

        public static bool DataToArray(byte[] data, ref int offset, out byte[] value, byte lengthSize)
        {
            // On any false return `value` may be null, or an array that was not filled.
            value = null;
            byte l;
            ushort l1;
            int len = 0;
            if (lengthSize == 1)
            {
                if (!DataUtils.DataToByte(data, ref offset, out l))
                    return false;
                len = l;
            }
            else
            {
                if (!DataUtils.DataToUInt16(data, ref offset, false, out l1))
                    return false;
                len = l1;
            }
            // `value` starts null and is passed to `CheckBufferSize` with the decoded length
            // before the body is copied into it from index 0.
            DataUtils.CheckBufferSize(ref value, len);
            if (!DataUtils.DataToArray(data, ref offset, ref value,0, len))
            {
                return false;
            }
            return true;        
        }

        /// <summary>
        /// Метод проверяет является ли данынй массив байт командой команды.
        /// </summary>
        /// <param name="command">команда</param>
        /// <param name="data">массив байт</param>
        /// <param name="offset">ссылка на индекс в массиве</param>
        /// <returns></returns>
        public static bool CheckCommand(AccountCommand command, byte[] data, ref int offset)
        {
            // Reads the two-byte code at the current `offset` and advances past it. Decoders then
            // continue from there, so a matching answer leaves `offset` at 2.
            if (offset + 2 > data.Length)
                return false;
            ushort i;
            if (!DataUtils.DataToUInt16(data, ref offset, false, out i))
                return false;
            AccountCommand c = (AccountCommand)i;
            if (c != command)
                return false;
            return true;  
        }

        /// <summary>
        /// Метод проверяет является ли данынй массив байт ответом соответсвующей команде.
        /// </summary>
        /// <param name="command">команда</param>
        /// <param name="data">массив байт</param>
        /// <param name="offset">ссылка на индекс в массиве</param>
        /// <returns></returns>
        public static bool CheckCommand(AccountCommandAnswer command, byte[] data, ref int offset)
        {
            // Same check as the request overload, but compares against answer codes; a mismatch
            // returns false after `offset` has already moved.
            if (offset + 2 > data.Length)
                return false;
            ushort i;
            if (!DataUtils.DataToUInt16(data, ref offset, false, out i))
                return false;
            AccountCommandAnswer c = (AccountCommandAnswer)i;
            if (c != command)
                return false;
            return true;
        }

        /// <summary>
        /// Reads the request code at index 0 without a caller-supplied offset; null or arrays
        /// shorter than two bytes give None and false.
        /// </summary>
        public static bool GetCommand(byte[] cmnd, out AccountCommand command)
        {
            command = AccountCommand.None;
            if (cmnd == null || sizeof(ushort) > cmnd.Length)
                return false;
            int offset = 0;
            ushort i;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, false, out i))
                return false;
            command = (AccountCommand)i;
            return true;

        }

        public static byte[] GetCommand(AccountCommandAnswer command, byte[] data, int length)
        {
            // The buffer is exactly the 2-byte code plus `length`, so when `data` is null or
            // `length` is 0 the payload area stays zero-filled, e.g. `length` 3 gives a 5-byte
            // array.
            byte[] buffer = new byte[sizeof(ushort) + length];
            int offset = 0;
            DataUtils.UInt16ToData((ushort)command, ref buffer, ref offset, false);
            if (data != null && length > 0)
                DataUtils.ArrayToData(data, 0, ref buffer, ref offset, length);
            return buffer;
        }

    }
}
