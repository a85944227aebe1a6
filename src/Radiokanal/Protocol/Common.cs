/*
 * Compression helpers for radio-channel payloads, plus an array join. CompressData deflates data
 * with zlib at best compression and appends a CRC16 of the compressed bytes, low byte first.
 * DecompressData checks and strips that trailer before inflating, so the two must be used as a
 * pair. Both feed their stream in chunks of at most 2000 bytes and close both streams in finally.
 */
using System;
using Quarerio.Common.Shared;
using Quarerio.Common.Zlib;

namespace Radiokanal.Protocol
{
    /// <summary>
    /// Общие функции радиоканала.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Сжать данные.
        /// </summary>
        /// <param name="data">Сжимаемые данные.</param>
        /// <returns>Сжатые данные.</returns>
        public static byte[] CompressData(byte[] data)
        {
            // Null or empty input gives an empty array, and so does any exception during
            // compression.
            byte[] buffer = new byte[0];

            if (data == null || data.Length == 0)
                return buffer;

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            ZOutputStream zs = new ZOutputStream(ms, zlibConst.Z_BEST_COMPRESSION);

            try
            {
                int maxBuffer = 2000;
                int indexPos = 0;

                while (indexPos < data.Length)
                {
                    // Only the last chunk is shortened: 4500 bytes are written as 2000, 2000 and
                    // 500.
                    if ((indexPos + maxBuffer) > data.Length)
                        maxBuffer = data.Length - indexPos;

                    zs.Write(data, indexPos, maxBuffer);
                    indexPos += maxBuffer;
                }

                zs.Complete();

                ms.Seek(0, System.IO.SeekOrigin.Begin);
                // The CRC covers the whole compressed stream; the position then returns to the end
                // so the CRC can be appended.
                UInt16 crc16 = DataUtils.CRC16(ms, ms.Length);
                ms.Seek(0, System.IO.SeekOrigin.End);

                // Stored low byte first: a CRC of 0x1234 is appended as 0x34, 0x12.
                ms.WriteByte((byte)(crc16 & 0xFF));
                ms.WriteByte((byte)((crc16 & 0xFF00) >> 8));

                buffer = ms.ToArray();
            }
            catch ( Exception ex )
            {
                BelrilixDiagnose.WriteException("Compress data", ex);
            }
            finally
            {
                zs.Close();
                ms.Close();
            }

            return buffer;
        }

        /// <summary>
        /// Распаковать данные.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="decompressData">Распакованные данные.</param>
        /// <returns>Результат выполнения.</returns>
        public static bool DecompressData(byte[] data, out byte[] decompressData)
        {
            decompressData = null;

            // Null input counts as success with null output. Input shorter than the two CRC bytes
            // fails.
            if (data == null)
                return true;

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // Created without a compression level; writing to it here inflates into ms.
            ZOutputStream zs = new ZOutputStream(ms);

            try
            {
                if (data.Length < 2)
                    return false;

                UInt16 crc16Data = 0;
                int indexPos = data.Length - 2;
                // The last two bytes hold the CRC that CompressData appended.
                DataUtils.DataToUInt16(data, ref indexPos, false, out crc16Data);

                UInt16 crc16 = DataUtils.CRC16(data, data.Length - 2);
                // A mismatch is thrown and caught just below, so it ends as a logged false return.
                if (crc16 != crc16Data)
                    throw (new ZStreamException("Decompress data - Fail, Encorrect CRC"));

                // CRC обрезаем //
                byte[] tmpData = new byte[data.Length - 2];
                indexPos = 0;
                // Copies everything except the two trailer bytes.
                DataUtils.ArrayToData(data, 0, ref tmpData, ref indexPos, data.Length - 2);
                data = tmpData;
                
                int maxBuffer = 2000;
                int indexPos1 = 0;

                while (indexPos1 < data.Length)
                {
                    if ((indexPos1 + maxBuffer) > data.Length)
                        maxBuffer = data.Length - indexPos1;

                    zs.Write(data, indexPos1, maxBuffer);
                    indexPos1 += maxBuffer;
                }

                zs.Complete();
                // Output is set only on success; on any failure decompressData stays null.
                decompressData = ms.ToArray();
            }
            catch ( Exception ex )
            {
                BelrilixDiagnose.WriteException("Decompress data", ex);
                return false;
            }
            finally
            {
                zs.Close();
                ms.Close();
            }

            return true;
        }
        
        /// <summary>
        /// Добавить массивы.
        /// </summary>
        /// <param name="array1">Массив 1.</param>
        /// <param name="array2">Массив 2.</param>
        /// <returns>Результирующий массив.</returns>
        public static byte[] AddArrays(byte[] array1, byte[] array2)
        {
            byte[] result = null;
            int length = 0;

            if (array1 != null)
                length += array1.Length;

            if (array2 != null)
                length += array2.Length;

            // Null arrays count as empty, so two nulls give a zero-length array, not null.
            result = new byte[length];

            int resultIndex = 0;
            if (array1 != null)
                Quarerio.Common.Shared.DataUtils.ArrayToData(array1, 0, ref result, ref resultIndex, array1.Length);

            if (array2 != null)
                Quarerio.Common.Shared.DataUtils.ArrayToData(array2, 0, ref result, ref resultIndex, array2.Length);

            return result;
        }
    }
}
