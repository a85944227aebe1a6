using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Преобразования данных: запись значений в буфер и чтение их из буфера, контрольные суммы,
    /// строковые представления для журнала.
    /// Запись (XToData) ведётся с позиции offset, буфер при нехватке места увеличивается, offset
    /// сдвигается за записанные байты. Чтение (DataToX) возвращает false, если данных не хватает
    /// (offset при этом не меняется), иначе сдвигает offset за прочитанные байты.
    /// firstHigh: true - первым идёт старший байт, false - младший.
    /// Без флага firstHigh порядок байт - старший первым (DefaultFirstHigh): так же, как у обёртки
    /// Quarerio.Protocols.TK16L.TK16LDataUtils, и так читают ответную сторону модули, которые пишут без
    /// флага (RadioPort: ServerCommand читает с _firstHigh = true). Многие вызовы передают false
    /// явно, что тоже говорит о том, что по умолчанию порядок не младший первым (в TK16LEnergy
    /// ClientCommand, где ServerCommand читает всё с false, false дописан и там, где его не было).
    /// </summary>
    public static class DataUtils
    {
        #region Общие

        /// <summary>
        /// Порядок байт, когда флаг firstHigh не передан: старший байт первым.
        /// </summary>
        private const bool DefaultFirstHigh = true;

        /// <summary>
        /// Признак увеличения буферов с запасом (вдвое), чтобы при последовательной записи
        /// не перевыделять память на каждом значении. Действует на весь процесс.
        /// </summary>
        public static bool OptimizeBufferAlloc { get; set; }

        /// <summary>
        /// Текущее локальное время
        /// </summary>
        public static DateTime DateTimeNow
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Текущее время UTC
        /// </summary>
        public static DateTime DateTimeUtcNow
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// Проверка размера буфера: если буфер (или null) короче size, он заменяется новым
        /// массивом длиной не меньше size, прежнее содержимое сохраняется, хвост нулевой.
        /// Размер увеличивается с запасом, если задан OptimizeBufferAlloc.
        /// </summary>
        public static void CheckBufferSize(ref byte[] data, int size)
        {
            CheckBufferSize(ref data, size, OptimizeBufferAlloc);
        }

        /// <summary>
        /// Проверка размера буфера; optimize - увеличить с запасом (не меньше чем вдвое).
        /// </summary>
        public static void CheckBufferSize(ref byte[] data, int size, bool optimize)
        {
            int length = data == null ? 0 : data.Length;
            if (size <= length)
                return;
            int newSize = size;
            if (optimize && length * 2 > newSize)
                newSize = length * 2;
            byte[] result = new byte[newSize];
            if (length > 0)
                Buffer.BlockCopy(data, 0, result, 0, length);
            data = result;
        }

        /// <summary>
        /// Изменение размера массива
        /// </summary>
        public static void Resize<T>(ref T[] array, int size)
        {
            Array.Resize(ref array, size);
        }

        /// <summary>
        /// Длина массива, 0 для null
        /// </summary>
        public static int Length<T>(T[] array)
        {
            return array == null ? 0 : array.Length;
        }

        /// <summary>
        /// Длина строки, 0 для null
        /// </summary>
        public static int Length(string value)
        {
            return value == null ? 0 : value.Length;
        }

        /// <summary>
        /// Количество элементов списка, 0 для null
        /// </summary>
        public static int Count<T>(List<T> list)
        {
            return list == null ? 0 : list.Count;
        }

        /// <summary>
        /// Копия части массива
        /// </summary>
        public static byte[] GetData(this byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(data, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Объединение двух массивов. false (result = array1), если длина результата больше maxSize.
        /// </summary>
        public static bool AddArrays(byte[] array1, byte[] array2, int maxSize, out byte[] result)
        {
            int length1 = Length(array1);
            int length2 = Length(array2);
            if (length1 + length2 > maxSize)
            {
                result = array1;
                return false;
            }
            result = new byte[length1 + length2];
            if (length1 > 0)
                Buffer.BlockCopy(array1, 0, result, 0, length1);
            if (length2 > 0)
                Buffer.BlockCopy(array2, 0, result, length1, length2);
            return true;
        }

        /// <summary>
        /// Сравнение массивов по содержимому (два null равны)
        /// </summary>
        public static bool IsEqual(this byte[] array1, byte[] array2)
        {
            if (array1 == null || array2 == null)
                return array1 == array2;
            if (array1.Length != array2.Length)
                return false;
            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Сравнение строк
        /// </summary>
        public static bool EqualString(string value1, string value2)
        {
            return EqualString(value1, value2, false);
        }

        /// <summary>
        /// Сравнение строк, ignoreCase - без учёта регистра
        /// </summary>
        public static bool EqualString(string value1, string value2, bool ignoreCase)
        {
            return string.Compare(value1, value2, ignoreCase) == 0;
        }

        /// <summary>
        /// Сравнение структур (объектов) по значениям всех полей
        /// </summary>
        public static bool EqualStruct<T>(T value1, T value2)
        {
            if (value1 == null || value2 == null)
                return value1 == null && value2 == null;
            Type type = value1.GetType();
            if (type != value2.GetType())
                return false;
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++)
            {
                object field1 = fields[i].GetValue(value1);
                object field2 = fields[i].GetValue(value2);
                if (field1 is byte[] || field2 is byte[])
                {
                    if (!IsEqual(field1 as byte[], field2 as byte[]))
                        return false;
                }
                else if (!object.Equals(field1, field2))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Проверка бита
        /// </summary>
        public static bool IsSetBit(this byte value, int bit)
        {
            return ((value >> bit) & 1) != 0;
        }

        /// <summary>
        /// Проверка бита
        /// </summary>
        public static bool IsSetBit(this ushort value, int bit)
        {
            return ((value >> bit) & 1) != 0;
        }

        /// <summary>
        /// Проверка бита
        /// </summary>
        public static bool IsSetBit(this uint value, int bit)
        {
            return ((value >> bit) & 1) != 0;
        }

        /// <summary>
        /// Установка бита
        /// </summary>
        public static byte SetBit(byte value, int bit)
        {
            return (byte)(value | (1 << bit));
        }

        /// <summary>
        /// Значения перечисления
        /// </summary>
        public static Array GetEnumValues(Type enumType)
        {
            return Enum.GetValues(enumType);
        }

        #endregion

        #region Контрольные суммы

        /// <summary>
        /// CRC-16 Modbus (полином 0xA001 отражённый, начальное значение 0xFFFF) по count байтам
        /// с начала массива. В кадре Modbus передаётся младшим байтом вперёд.
        /// </summary>
        public static ushort CRC16(this byte[] data, int count)
        {
            return CRC16(data, 0, count);
        }

        /// <summary>
        /// CRC-16 Modbus по count байтам с позиции offset
        /// </summary>
        public static ushort CRC16(this byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// CRC-16 Modbus по count байтам с позиции offset
        /// </summary>
        public static ushort CRC16(this byte[] data, long offset, int count)
        {
            return CRC16(data, (int)offset, count);
        }

        /// <summary>
        /// CRC-16 Modbus по первым count байтам потока
        /// </summary>
        public static ushort CRC16(MemoryStream stream, long count)
        {
            return CRC16(stream.ToArray(), 0, (int)count);
        }

        /// <summary>
        /// CRC-32 (IEEE 802.3, полином 0xEDB88320 отражённый)
        /// </summary>
        public static uint CRC32(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (crc >> 1) ^ 0xEDB88320;
                    else
                        crc = crc >> 1;
                }
            }
            return ~crc;
        }

        #endregion

        #region Целые числа

        /// <summary>
        /// Запись size младших байт значения в указанном порядке
        /// </summary>
        private static void UIntToData(ulong value, int size, ref byte[] data, ref int offset, bool firstHigh)
        {
            CheckBufferSize(ref data, offset + size);
            for (int i = 0; i < size; i++)
            {
                int shift = firstHigh ? (size - 1 - i) * 8 : i * 8;
                data[offset + i] = (byte)(value >> shift);
            }
            offset += size;
        }

        /// <summary>
        /// Чтение size байт в указанном порядке
        /// </summary>
        private static bool DataToUInt(byte[] data, ref int offset, int size, bool firstHigh, out ulong value)
        {
            value = 0;
            if (data == null || offset < 0 || offset + size > data.Length)
                return false;
            for (int i = 0; i < size; i++)
            {
                int shift = firstHigh ? (size - 1 - i) * 8 : i * 8;
                value |= (ulong)data[offset + i] << shift;
            }
            offset += size;
            return true;
        }

        public static void ByteToData(byte value, ref byte[] data, ref int offset)
        {
            UIntToData(value, 1, ref data, ref offset, DefaultFirstHigh);
        }

        public static bool DataToByte(this byte[] data, ref int offset, out byte value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 1, DefaultFirstHigh, out v);
            value = (byte)v;
            return result;
        }

        public static bool DataToSByte(this byte[] data, ref int offset, out sbyte value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 1, DefaultFirstHigh, out v);
            value = (sbyte)v;
            return result;
        }

        /// <summary>
        /// bool - один байт: 1 или 0
        /// </summary>
        public static void BoolToData(bool value, ref byte[] data, ref int offset)
        {
            UIntToData(value ? 1u : 0u, 1, ref data, ref offset, DefaultFirstHigh);
        }

        /// <summary>
        /// bool - один байт, любое ненулевое значение - true
        /// </summary>
        public static bool DataToBool(this byte[] data, ref int offset, out bool value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 1, DefaultFirstHigh, out v);
            value = v != 0;
            return result;
        }

        public static void UInt16ToData(ushort value, ref byte[] data, ref int offset)
        {
            UIntToData(value, 2, ref data, ref offset, DefaultFirstHigh);
        }

        public static void UInt16ToData(ushort value, ref byte[] data, ref int offset, bool firstHigh)
        {
            UIntToData(value, 2, ref data, ref offset, firstHigh);
        }

        public static bool DataToUInt16(this byte[] data, ref int offset, bool firstHigh, out ushort value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 2, firstHigh, out v);
            value = (ushort)v;
            return result;
        }

        /// <summary>
        /// Значение UInt16 с позиции offset (0, если данных не хватает)
        /// </summary>
        public static ushort DataToUInt16(this byte[] data, int offset)
        {
            return DataToUInt16(data, offset, DefaultFirstHigh);
        }

        /// <summary>
        /// Значение UInt16 с позиции offset (0, если данных не хватает)
        /// </summary>
        public static ushort DataToUInt16(this byte[] data, int offset, bool firstHigh)
        {
            ushort value;
            DataToUInt16(data, ref offset, firstHigh, out value);
            return value;
        }

        public static bool DataToInt16(this byte[] data, ref int offset, bool firstHigh, out short value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 2, firstHigh, out v);
            value = (short)v;
            return result;
        }

        public static void UInt32ToData(uint value, ref byte[] data, ref int offset)
        {
            UIntToData(value, 4, ref data, ref offset, DefaultFirstHigh);
        }

        public static void UInt32ToData(uint value, ref byte[] data, ref int offset, bool firstHigh)
        {
            UIntToData(value, 4, ref data, ref offset, firstHigh);
        }

        public static bool DataToUInt32(this byte[] data, ref int offset, bool firstHigh, out uint value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 4, firstHigh, out v);
            value = (uint)v;
            return result;
        }

        public static void Int32ToData(int value, ref byte[] data, ref int offset, bool firstHigh)
        {
            UIntToData((uint)value, 4, ref data, ref offset, firstHigh);
        }

        public static bool DataToInt32(this byte[] data, ref int offset, bool firstHigh, out int value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 4, firstHigh, out v);
            value = (int)v;
            return result;
        }

        public static void UInt64ToData(ulong value, ref byte[] data, ref int offset, bool firstHigh)
        {
            UIntToData(value, 8, ref data, ref offset, firstHigh);
        }

        public static bool DataToUInt64(this byte[] data, ref int offset, bool firstHigh, out ulong value)
        {
            return DataToUInt(data, ref offset, 8, firstHigh, out value);
        }

        public static void Int64ToData(long value, ref byte[] data, ref int offset, bool firstHigh)
        {
            UIntToData((ulong)value, 8, ref data, ref offset, firstHigh);
        }

        public static bool DataToInt64(this byte[] data, ref int offset, bool firstHigh, out long value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 8, firstHigh, out v);
            value = (long)v;
            return result;
        }

        /// <summary>
        /// Перечисление из size байт (1, 2, 4 или 8), порядок байт по умолчанию
        /// </summary>
        public static bool DataToEnum<T>(this byte[] data, ref int offset, int size, out T value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, size, DefaultFirstHigh, out v);
            value = (T)Enum.ToObject(typeof(T), v);
            return result;
        }

        #endregion

        #region BCD

        /// <summary>
        /// Чтение count байт двоично-десятичного числа (две цифры в байте); false, если цифра больше 9
        /// </summary>
        private static bool DataToBCD(byte[] data, ref int offset, int size, bool firstHigh, out ulong value)
        {
            value = 0;
            ulong raw;
            int position = offset;
            if (!DataToUInt(data, ref position, size, firstHigh, out raw))
                return false;
            ulong factor = 1;
            for (int i = 0; i < size * 2; i++)
            {
                ulong digit = (raw >> (i * 4)) & 0x0F;
                if (digit > 9)
                    return false;
                value += digit * factor;
                factor *= 10;
            }
            offset = position;
            return true;
        }

        public static bool DataToBCD8(this byte[] data, ref int offset, out byte value)
        {
            ulong v;
            bool result = DataToBCD(data, ref offset, 1, DefaultFirstHigh, out v);
            value = (byte)v;
            return result;
        }

        public static bool DataToBCD16(this byte[] data, ref int offset, bool firstHigh, out ushort value)
        {
            ulong v;
            bool result = DataToBCD(data, ref offset, 2, firstHigh, out v);
            value = (ushort)v;
            return result;
        }

        public static bool DataToBCD32(this byte[] data, ref int offset, bool firstHigh, out uint value)
        {
            ulong v;
            bool result = DataToBCD(data, ref offset, 4, firstHigh, out v);
            value = (uint)v;
            return result;
        }

        public static bool DataToBCD64(this byte[] data, ref int offset, bool firstHigh, out ulong value)
        {
            return DataToBCD(data, ref offset, 8, firstHigh, out value);
        }

        #endregion

        #region Числа с плавающей точкой

        public static void SingleToData(float value, ref byte[] data, ref int offset, bool firstHigh)
        {
            UIntToData(BitConverter.ToUInt32(BitConverter.GetBytes(value), 0), 4, ref data, ref offset, firstHigh);
        }

        public static bool DataToSingle(this byte[] data, ref int offset, bool firstHigh, out float value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 4, firstHigh, out v);
            value = BitConverter.ToSingle(BitConverter.GetBytes((uint)v), 0);
            return result;
        }

        public static void DoubleToData(double value, ref byte[] data, ref int offset)
        {
            DoubleToData(value, ref data, ref offset, DefaultFirstHigh);
        }

        public static void DoubleToData(double value, ref byte[] data, ref int offset, bool firstHigh)
        {
            UIntToData((ulong)BitConverter.DoubleToInt64Bits(value), 8, ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// null записывается как NaN
        /// </summary>
        public static void DoubleToData(double? value, ref byte[] data, ref int offset, bool firstHigh)
        {
            DoubleToData(value.HasValue ? value.Value : double.NaN, ref data, ref offset, firstHigh);
        }

        public static bool DataToDouble(this byte[] data, ref int offset, bool firstHigh, out double value)
        {
            ulong v;
            bool result = DataToUInt(data, ref offset, 8, firstHigh, out v);
            value = BitConverter.Int64BitsToDouble((long)v);
            return result;
        }

        /// <summary>
        /// NaN читается как null
        /// </summary>
        public static bool DataToDouble(this byte[] data, ref int offset, bool firstHigh, out double? value)
        {
            double v;
            bool result = DataToDouble(data, ref offset, firstHigh, out v);
            value = double.IsNaN(v) ? (double?)null : v;
            return result;
        }

        #endregion

        #region Дата и время

        /// <summary>
        /// DateTime1900 (8 байт): день-1, месяц-1, год-1900, час, минута, секунда, миллисекунды UInt16.
        /// null записывается нулями (читается как 01.01.1900 00:00:00).
        /// </summary>
        public static void DateTime1900ToData(DateTime? value, ref byte[] data, ref int offset, bool firstHigh)
        {
            CheckBufferSize(ref data, offset + 8);
            // дата вне диапазона формата (например, DateTime.MinValue) записывается как null
            if (value.HasValue && value.Value.Year >= 1900 && value.Value.Year <= 1900 + 255)
            {
                data[offset + 0] = Convert.ToByte(value.Value.Day - 1);
                data[offset + 1] = Convert.ToByte(value.Value.Month - 1);
                data[offset + 2] = Convert.ToByte(value.Value.Year - 1900);
                data[offset + 3] = Convert.ToByte(value.Value.Hour);
                data[offset + 4] = Convert.ToByte(value.Value.Minute);
                data[offset + 5] = Convert.ToByte(value.Value.Second);
                offset += 6;
                UInt16ToData((ushort)value.Value.Millisecond, ref data, ref offset, firstHigh);
            }
            else
            {
                for (int i = 0; i < 6; i++)
                    data[offset + i] = 0;
                offset += 6;
                UInt16ToData(0, ref data, ref offset, firstHigh);
            }
        }

        /// <summary>
        /// Чтение DateTime1900; недопустимая дата даёт null
        /// </summary>
        public static bool DataToDateTime1900(this byte[] data, ref int offset, bool firstHigh, out DateTime? value)
        {
            value = null;
            if (data == null || offset < 0 || offset + 8 > data.Length)
                return false;
            int position = offset + 6;
            ushort ms;
            DataToUInt16(data, ref position, firstHigh, out ms);
            try
            {
                value = new DateTime(data[offset + 2] + 1900, data[offset + 1] + 1, data[offset + 0] + 1,
                    data[offset + 3], data[offset + 4], data[offset + 5], ms);
            }
            catch (ArgumentException)
            {
                // ошибка в дате, возвращаем null
                value = null;
            }
            offset += 8;
            return true;
        }

        /// <summary>
        /// DateTime2000 (8 байт): день, месяц, год-2000, час, минута, секунда, миллисекунды UInt16.
        /// null записывается нулями (читается как null: день 0).
        /// </summary>
        public static void DateTime2000ToData(DateTime? value, ref byte[] data, ref int offset, bool firstHigh)
        {
            CheckBufferSize(ref data, offset + 8);
            // дата вне диапазона формата (DateTime.MinValue, MaxValue) записывается как null
            if (value.HasValue && value.Value.Year >= 2000 && value.Value.Year <= 2000 + 255)
            {
                data[offset + 0] = Convert.ToByte(value.Value.Day);
                data[offset + 1] = Convert.ToByte(value.Value.Month);
                data[offset + 2] = Convert.ToByte(value.Value.Year - 2000);
                data[offset + 3] = Convert.ToByte(value.Value.Hour);
                data[offset + 4] = Convert.ToByte(value.Value.Minute);
                data[offset + 5] = Convert.ToByte(value.Value.Second);
                offset += 6;
                UInt16ToData((ushort)value.Value.Millisecond, ref data, ref offset, firstHigh);
            }
            else
            {
                for (int i = 0; i < 6; i++)
                    data[offset + i] = 0;
                offset += 6;
                UInt16ToData(0, ref data, ref offset, firstHigh);
            }
        }

        /// <summary>
        /// Чтение DateTime2000; недопустимая дата (в том числе нули) даёт null
        /// </summary>
        public static bool DataToDateTime2000(this byte[] data, ref int offset, bool firstHigh, out DateTime? value)
        {
            value = null;
            if (data == null || offset < 0 || offset + 8 > data.Length)
                return false;
            int position = offset + 6;
            ushort ms;
            DataToUInt16(data, ref position, firstHigh, out ms);
            try
            {
                value = new DateTime(data[offset + 2] + 2000, data[offset + 1], data[offset + 0],
                    data[offset + 3], data[offset + 4], data[offset + 5], ms);
            }
            catch (ArgumentException)
            {
                // ошибка в дате, возвращаем null
                value = null;
            }
            offset += 8;
            return true;
        }

        /// <summary>
        /// Чтение DateTime2000; null даёт DateTime.MinValue
        /// </summary>
        public static bool DataToDateTime2000(this byte[] data, ref int offset, bool firstHigh, out DateTime value)
        {
            DateTime? v;
            bool result = DataToDateTime2000(data, ref offset, firstHigh, out v);
            value = v.HasValue ? v.Value : DateTime.MinValue;
            return result;
        }

        /// <summary>
        /// Время из UInt32 (секунды с 01.01.2000 00:00:00) и UInt16 (доли 1/32768 секунды),
        /// младшим байтом вперёд. Нули читаются как null.
        /// </summary>
        public static bool DataToDateTime2000_1(this byte[] data, ref int offset, out DateTime? value)
        {
            value = null;
            if (data == null || offset < 0 || offset + 6 > data.Length)
                return false;
            uint seconds;
            ushort parts;
            DataToUInt32(data, ref offset, false, out seconds);
            DataToUInt16(data, ref offset, false, out parts);
            if (seconds != 0 || parts != 0)
                value = new DateTime(2000, 1, 1).AddSeconds(seconds).AddTicks(parts * TimeSpan.TicksPerSecond / 32768);
            return true;
        }

        /// <summary>
        /// TimeSpan - Int64 (число тактов по 100 нс)
        /// </summary>
        public static void TimeSpanToData(TimeSpan value, ref byte[] data, ref int offset, bool firstHigh)
        {
            Int64ToData(value.Ticks, ref data, ref offset, firstHigh);
        }

        public static bool DataToTimeSpan(this byte[] data, ref int offset, bool firstHigh, out TimeSpan value)
        {
            long ticks;
            bool result = DataToInt64(data, ref offset, firstHigh, out ticks);
            value = new TimeSpan(ticks);
            return result;
        }

        #endregion

        #region IP-адрес

        /// <summary>
        /// IPv4-адрес - 4 байта по порядку записи (a.b.c.d); пустой или неверный адрес - нули
        /// </summary>
        public static void IpAddressToData(string value, ref byte[] data, ref int offset)
        {
            IPAddress address;
            byte[] bytes = new byte[4];
            if (!string.IsNullOrEmpty(value) && IPAddress.TryParse(value, out address))
            {
                byte[] addressBytes = address.GetAddressBytes();
                if (addressBytes.Length == 4)
                    bytes = addressBytes;
            }
            ArrayToData(bytes, 0, ref data, ref offset, 4);
        }

        public static bool DataToIpAddress(this byte[] data, ref int offset, out string value)
        {
            value = string.Empty;
            if (data == null || offset < 0 || offset + 4 > data.Length)
                return false;
            value = string.Format("{0}.{1}.{2}.{3}", data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);
            offset += 4;
            return true;
        }

        #endregion

        #region Массивы

        /// <summary>
        /// Запись count байт массива value с позиции valueOffset
        /// </summary>
        public static void ArrayToData(byte[] value, int valueOffset, ref byte[] data, ref int offset, int count)
        {
            CheckBufferSize(ref data, offset + count);
            if (count > 0)
                Buffer.BlockCopy(value, valueOffset, data, offset, count);
            offset += count;
        }

        /// <summary>
        /// Чтение count байт в массив value с позиции valueOffset (value увеличивается при необходимости)
        /// </summary>
        public static bool DataToArray(this byte[] data, ref int offset, ref byte[] value, int valueOffset, int count)
        {
            if (data == null || count < 0 || offset < 0 || offset + count > data.Length)
                return false;
            CheckBufferSize(ref value, valueOffset + count, false);
            if (count > 0)
                Buffer.BlockCopy(data, offset, value, valueOffset, count);
            offset += count;
            return true;
        }

        #endregion

        #region Строки

        /// <summary>
        /// Строка в байты UTF-8 (null - пустой массив)
        /// </summary>
        public static byte[] StringToData(this string value)
        {
            return value == null ? new byte[0] : Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Байты UTF-8 в строку (null - пустая строка)
        /// </summary>
        public static string DataToString(this byte[] data)
        {
            return data == null ? string.Empty : Encoding.UTF8.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// Строка байтами UTF-8 без длины и завершающего нуля
        /// </summary>
        public static void StringToData(string value, ref byte[] data, ref int offset)
        {
            byte[] bytes = StringToData(value);
            ArrayToData(bytes, 0, ref data, ref offset, bytes.Length);
        }

        /// <summary>
        /// Чтение count байт UTF-8 в строку
        /// </summary>
        public static bool DataToString(this byte[] data, ref int offset, int count, out string value)
        {
            value = string.Empty;
            if (data == null || count < 0 || offset < 0 || offset + count > data.Length)
                return false;
            value = Encoding.UTF8.GetString(data, offset, count);
            offset += count;
            return true;
        }

        /// <summary>
        /// Строка: длина в байтах UInt16, затем байты в кодировке encoding
        /// </summary>
        public static void StringToData(string value, ref byte[] data, ref int offset, Encoding encoding, bool firstHigh)
        {
            String2ToData(value, ref data, ref offset, encoding, 2, firstHigh);
        }

        public static bool DataToString(this byte[] data, ref int offset, Encoding encoding, bool firstHigh, out string value)
        {
            return DataToString2(data, ref offset, encoding, 2, firstHigh, false, out value);
        }

        /// <summary>
        /// Строка UTF-8 с длиной в байтах в одном байте
        /// </summary>
        public static void String2ToData(string value, ref byte[] data, ref int offset)
        {
            String2ToData(value, ref data, ref offset, Encoding.UTF8, 1, DefaultFirstHigh);
        }

        /// <summary>
        /// Строка: длина в байтах (lengthSize байт: 1, 2 или 4), затем байты в кодировке encoding
        /// </summary>
        public static void String2ToData(string value, ref byte[] data, ref int offset, Encoding encoding, int lengthSize, bool firstHigh)
        {
            byte[] bytes = value == null ? new byte[0] : encoding.GetBytes(value);
            UIntToData((ulong)bytes.Length, lengthSize, ref data, ref offset, firstHigh);
            ArrayToData(bytes, 0, ref data, ref offset, bytes.Length);
        }

        public static bool DataToString2(this byte[] data, ref int offset, out string value)
        {
            return DataToString2(data, ref offset, Encoding.UTF8, 1, DefaultFirstHigh, false, out value);
        }

        /// <summary>
        /// Чтение строки с длиной; trimZero - отбросить завершающие нулевые символы
        /// </summary>
        public static bool DataToString2(this byte[] data, ref int offset, Encoding encoding, int lengthSize, bool firstHigh, bool trimZero, out string value)
        {
            value = string.Empty;
            int position = offset;
            ulong length;
            if (!DataToUInt(data, ref position, lengthSize, firstHigh, out length))
                return false;
            if ((ulong)position + length > (ulong)data.Length)
                return false;
            value = encoding.GetString(data, position, (int)length);
            if (trimZero)
                value = value.TrimEnd('\0');
            offset = position + (int)length;
            return true;
        }

        /// <summary>
        /// Широкая строка: символы UInt16, завершается нулевым символом
        /// </summary>
        public static void WideStringToData(string value, ref byte[] data, ref int offset)
        {
            WideStringToData(value, ref data, ref offset, DefaultFirstHigh);
        }

        public static void WideStringToData(string value, ref byte[] data, ref int offset, bool firstHigh)
        {
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                    UIntToData(value[i], 2, ref data, ref offset, firstHigh);
            }
            UIntToData(0, 2, ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Чтение широкой строки до нулевого символа; false, если нулевого символа нет
        /// </summary>
        public static bool DataToWideString(this byte[] data, ref int offset, bool firstHigh, out string value)
        {
            value = string.Empty;
            int position = offset;
            StringBuilder builder = new StringBuilder();
            ulong symbol;
            while (DataToUInt(data, ref position, 2, firstHigh, out symbol))
            {
                if (symbol == 0)
                {
                    value = builder.ToString();
                    offset = position;
                    return true;
                }
                builder.Append((char)symbol);
            }
            return false;
        }

        /// <summary>
        /// Чтение count символов широкой строки (без завершающего нуля)
        /// </summary>
        public static bool DataToWideString(this byte[] data, ref int offset, int count, out string value)
        {
            value = string.Empty;
            if (data == null || count < 0 || offset < 0 || offset + count * 2 > data.Length)
                return false;
            StringBuilder builder = new StringBuilder();
            ulong symbol;
            for (int i = 0; i < count; i++)
            {
                DataToUInt(data, ref offset, 2, DefaultFirstHigh, out symbol);
                builder.Append((char)symbol);
            }
            value = builder.ToString();
            return true;
        }

        #endregion

        #region Строковые представления

        /// <summary>
        /// Данные в шестнадцатеричном виде через пробел
        /// </summary>
        public static string DataToStr(this byte[] data)
        {
            if (data == null)
                return string.Empty;
            return DataToStrHex(data, 0, data.Length, " ");
        }

        /// <summary>
        /// Данные в шестнадцатеричном виде, через пробел при withSpaces
        /// </summary>
        public static string DataToStr(this byte[] data, bool withSpaces)
        {
            if (data == null)
                return string.Empty;
            return DataToStrHex(data, 0, data.Length, withSpaces ? " " : string.Empty);
        }

        public static string DataToStrHex(byte[] data, char divider)
        {
            if (data == null)
                return string.Empty;
            return DataToStrHex(data, 0, data.Length, divider.ToString());
        }

        public static string DataToStrHex(byte[] data, int offset, int count, string divider)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = offset; i < offset + count; i++)
            {
                if (i > offset)
                    builder.Append(divider);
                builder.Append(data[i].ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Шестнадцатеричная строка в массив; байты по две цифры, пробелы пропускаются
        /// </summary>
        public static byte[] StrHexToArray(string value)
        {
            string hex = (value ?? string.Empty).Replace(" ", string.Empty);
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return result;
        }

        /// <summary>
        /// Шестнадцатеричная строка с разделителем divider в массив
        /// </summary>
        public static byte[] StrHexToArray(string value, char divider)
        {
            string[] items = (value ?? string.Empty).Split(new char[] { divider }, StringSplitOptions.RemoveEmptyEntries);
            byte[] result = new byte[items.Length];
            for (int i = 0; i < items.Length; i++)
                result[i] = Convert.ToByte(items[i].Trim(), 16);
            return result;
        }

        /// <summary>
        /// Массив в строку через запятую (обратное - StrToArray)
        /// </summary>
        public static string ArrayToStr<T>(this T[] array)
        {
            if (array == null)
                return string.Empty;
            string[] items = new string[array.Length];
            for (int i = 0; i < array.Length; i++)
                items[i] = Convert.ToString(array[i], System.Globalization.CultureInfo.InvariantCulture);
            return string.Join(", ", items);
        }

        /// <summary>
        /// Строка значений через запятую в массив
        /// </summary>
        public static T[] StrToArray<T>(this string value)
        {
            string[] items = (value ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            T[] result = new T[items.Length];
            for (int i = 0; i < items.Length; i++)
                result[i] = (T)Convert.ChangeType(items[i].Trim(), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            return result;
        }

        public static string ListToStr<T>(this List<T> list)
        {
            return list == null ? string.Empty : ArrayToStr(list.ToArray());
        }

        public static string ObjectArrayToStr<T>(T[] array)
        {
            return ObjectArrayToStr(array, item => Convert.ToString(item));
        }

        /// <summary>
        /// Массив объектов в строку: каждый элемент через toStr, в скобках
        /// </summary>
        public static string ObjectArrayToStr<T>(T[] array, Func<T, string> toStr)
        {
            if (array == null)
                return "null";
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("[{0}]", array.Length);
            for (int i = 0; i < array.Length; i++)
                builder.AppendFormat(" ({0})", toStr(array[i]));
            return builder.ToString();
        }

        public static string ObjectListToStr<T>(List<T> list, Func<T, string> toStr)
        {
            return ObjectArrayToStr(list == null ? null : list.ToArray(), toStr);
        }

        /// <summary>
        /// Текст атрибута Settings значения перечисления, без него - имя значения
        /// </summary>
        public static string EnumToStr(this Enum value)
        {
            if (value == null)
                return "null";
            string text = SettingsAttribute.EnumToStr(value);
            return text.Length > 0 ? text : value.ToString();
        }

        /// <summary>
        /// Дата и время: dd.MM.yyyy HH:mm:ss.fff
        /// </summary>
        public static string DateTimeToStr(this DateTime value)
        {
            return value.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string DateTimeToStr(this DateTime? value)
        {
            return value.HasValue ? DateTimeToStr(value.Value) : "null";
        }

        #endregion
    }
}
