/*
 * TK16L-side helpers that read and write values at a fixed offset, mostly by delegating to
 * Quarerio.Common.Shared.DataUtils with the high byte first unless told otherwise. The offset is
 * passed by value, so the caller's position never advances. Most readers return 0 or null when the
 * buffer is too short, and writers grow the buffer through ref data. The two date formats pack
 * day, month, year, hour, minute and second into six bytes, followed by the milliseconds as a
 * high-first UInt16.
 */
using System;
using System.Text;
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16L
{
	#region classDataUtils
	internal static class TK16LDataUtils
	{
		public static UInt16 DataToUInt16(byte[] data, int offset)
		{ return DataToUInt16(data, offset, true); }
		public static UInt16 DataToUInt16(byte[] data, int offset, bool firstHigh)
		{ 
			UInt16 value = 0;
			// DataUtils advances only this local copy of offset; on a short buffer value stays 0.
			Quarerio.Common.Shared.DataUtils.DataToUInt16(data, ref offset, firstHigh, out value);
			return value;
		}
		public static void UInt16ToData(UInt16 value, ref byte[] data, int offset)
		{ UInt16ToData(value, ref data, offset, true); }
		public static void UInt16ToData(UInt16 value, ref byte[] data, int offset, bool firstHigh)
		{ Quarerio.Common.Shared.DataUtils.UInt16ToData(value, ref data, ref offset, firstHigh); }

		public static UInt32 DataToUInt32(byte[] data, int offset)
		{
			UInt32 value = 0;
			Quarerio.Common.Shared.DataUtils.DataToUInt32(data, ref offset, true, out value);
			return value;
		}
		public static void UInt32ToData(UInt32 value, ref byte[] data, int offset)
		{ Quarerio.Common.Shared.DataUtils.UInt32ToData(value, ref data, ref offset, true); }

		public static UInt64 DataToUInt64(byte[] data, int offset)
		{
			UInt64 value = 0;
			Quarerio.Common.Shared.DataUtils.DataToUInt64(data, ref offset, true, out value);
			return value;
		}
		public static void UInt64ToData(UInt64 value, ref byte[] data, int offset)
		{ Quarerio.Common.Shared.DataUtils.UInt64ToData(value, ref data, ref offset, true); }

		public static Int64 DataToInt64(byte[] data, int offset)
		{
			Int64 value = 0;
			Quarerio.Common.Shared.DataUtils.DataToInt64(data, ref offset, true, out value);
			return value;
		}
		public static void Int64ToData(Int64 value, ref byte[] data, int offset)
		{ Quarerio.Common.Shared.DataUtils.Int64ToData(value, ref data, ref offset, true); }

		public static void ByteToData(Byte value, ref byte[] data, int offset)
		{ Quarerio.Common.Shared.DataUtils.ByteToData(value, ref data, ref offset); }
		public static Byte DataToByte(byte[] data, int offset)
		{
			Byte value = 0;
			Quarerio.Common.Shared.DataUtils.DataToByte(data, ref offset, out value);
			return value;
		}

		public static void DateTime2000ToData(DateTime? value, ref byte[] data, int offset)
		{
			// Grows data to at least offset + 8 first, so the length test below holds for any
			// non-null buffer.
			CheckBufferSize(ref data, offset + 8);
			if (data.Length >= offset + 8) {
				// записываем
				if (value.HasValue) {
					data[offset + 0] = Convert.ToByte(value.Value.Day);
					data[offset + 1] = Convert.ToByte(value.Value.Month);
					// Years outside 2000-2255 make Convert.ToByte throw OverflowException.
					// Example: 2024-03-15 14:05:09.250 is written as 0F 03 18 0E 05 09 00 FA.
					data[offset + 2] = Convert.ToByte(value.Value.Year - 2000);
					data[offset + 3] = Convert.ToByte(value.Value.Hour);
					data[offset + 4] = Convert.ToByte(value.Value.Minute);
					data[offset + 5] = Convert.ToByte(value.Value.Second);
					UInt16ToData(Convert.ToUInt16(value.Value.Millisecond), ref data, offset + 6);
				}
				else {
					data[offset + 0] = 0;
					data[offset + 1] = 0;
					data[offset + 2] = 0;
					data[offset + 3] = 0;
					data[offset + 4] = 0;
					data[offset + 5] = 0;
					UInt16ToData(Convert.ToUInt16(0), ref data, offset + 6);
				}
			}
		}
		public static DateTime? DataToDateTime2000(byte[] data, int offset)
		{
			DateTime? result = null;
			if (data.Length >= offset + 8) {
				UInt16 ms = DataToUInt16(data, offset + 6);
				try {
					// All-zero bytes give day 0, which the DateTime constructor rejects, so a
					// written null reads back as null; the bare catch turns any other invalid
					// field into null too.
					result = new DateTime(data[offset + 2] + 2000, data[offset + 1], data[offset], data[offset + 3], data[offset + 4], data[offset + 5], ms);
				}
				catch {
					// ошибка в дате, возвращаем null
					result = null;
				}
			}
			return result;
		} // DataToDateTime2000

		public static void DateTime1900ToData(DateTime? value, ref byte[] data, int offset)
		{
			CheckBufferSize(ref data, offset + 8);
			if (data.Length >= offset + 8) {
				// записываем
				if (value.HasValue) {
					// Day and month are stored minus one and the year minus 1900, so only
					// 1900-2155 fits; other years make Convert.ToByte throw OverflowException.
					data[offset+0] = Convert.ToByte(value.Value.Day - 1);
					data[offset+1] = Convert.ToByte(value.Value.Month - 1);
					data[offset+2] = Convert.ToByte(value.Value.Year - 1900);
					data[offset+3] = Convert.ToByte(value.Value.Hour);
					data[offset+4] = Convert.ToByte(value.Value.Minute);
					data[offset+5] = Convert.ToByte(value.Value.Second);
					UInt16ToData(Convert.ToUInt16(value.Value.Millisecond), ref data, offset + 6);
				}
				else {
					// Unlike the 2000 format these zeros form a valid date, so DataToDateTime1900
					// reads a written null back as 01.01.1900 00:00:00.000 rather than null.
					data[offset + 0] = 0;
					data[offset + 1] = 0;
					data[offset + 2] = 0;
					data[offset + 3] = 0;
					data[offset + 4] = 0;
					data[offset + 5] = 0;
					UInt16ToData(Convert.ToUInt16(0), ref data, offset + 6);
				}
			}
		}
		public static DateTime? DataToDateTime1900(byte[] data, int offset)
		{
			DateTime? result = null;
			if (data.Length >= offset + 8) {
				UInt16 ms = DataToUInt16(data, offset + 6);
				try {
					result = new DateTime(data[offset + 2] + 1900, (data[offset + 1] + 1), (data[offset + 0] + 1), data[offset + 3], data[offset + 4], data[offset + 5], ms);
				}
				catch {
					// ошибка в дате, возвращаем null
					result = null;
				}
			}
			return result;
		}


		/// <summary>
		/// Копирование массива
		/// </summary>
		public static void CopyArray(byte[] value, int valueOffset, ref byte[] data, int dataOffset, int count)
		{
			// Grows data to dataOffset + count before copying; the source range must exist in
			// value, or Buffer.BlockCopy throws.
			CheckBufferSize(ref data, dataOffset + count);
			if (data.Length >= dataOffset + count) {
				Buffer.BlockCopy(value, valueOffset, data, dataOffset, count);
			}
		}
		public static void StringToData(string value, ref byte[] data, int offset)
		{
			// Sizes the buffer by the UTF-8 byte count, not the character count: "Ж" is one char
			// but two bytes. No length or terminator is written, so the reader must know the
			// count.
			CheckBufferSize(ref data, offset + Encoding.UTF8.GetByteCount(value));
			Encoding.UTF8.GetBytes(value, 0, value.Length, data, offset);
		}
		public static string DataToString(byte[] data, int offset, int count)
		{
			string result = string.Empty;
			// An out-of-range offset or count gives an empty string instead of an exception.
			if (offset >= 0 && count >= 0 && data.Length >= (offset + count)) {
				result = Encoding.UTF8.GetString(data, offset, count);
			}
			return result;
		}
		public static string DataToString(byte[] data)
		{
			if (data == null || data.Length == 0) {
				return string.Empty;
			}
			return Encoding.UTF8.GetString(data, 0, data.Length);
		}

		public static long DateTimeToTimeStamp(DateTime localDateTime)
		{
			// No time-zone conversion is made: the input is measured as is against a 1970-01-01
			// value of unspecified kind, so a local time gives a local-based count.
			DateTime date1970 = new DateTime(1970, 1, 1, 0, 0, 0);
			// Convert.ToInt64 rounds to the nearest second with ties to even, so 90.5 s becomes 90
			// and 91.5 s becomes 92.
			return Convert.ToInt64(localDateTime.Subtract(date1970).TotalSeconds);
		}

		public static DateTime TimeStampToDateTime(long timeStamp)
		{
			DateTime date1970 = new DateTime(1970, 1, 1, 0, 0, 0);
			DateTime dateTime = date1970.AddSeconds(timeStamp);
			return dateTime;
		}

		public static byte[] GetArray(byte[] data, int offset, int length)
		{
			byte[] array = new byte[length];
			Buffer.BlockCopy(data, offset, array, 0, length);
			return array;
		}

		private static void CheckBufferSize(ref byte[] data, int length) {
			// Unlike DataUtils.CheckBufferSize, this grows the buffer to exactly length with no
			// spare room; the old bytes are copied and the tail is left zero.
			if (length <= data.Length)
				return;
			byte[] result = new byte[length];
			for (int j = 0; j < data.Length; j++) {
				result[j] = data[j];
			}
			data = result;
		}
	}

	#endregion
}
