/*
 * Compresses and decompresses byte ranges through ZOutputStream into a MemoryStream, optionally
 * guarding the compressed bytes with a trailing CRC16. CompressData appends the two checksum bytes
 * after the compressed data, and DecompressData with useCrc checks and strips them before
 * inflating.
 */
using System.IO;
using Quarerio.Common.Shared;

namespace Quarerio.Common.Zlib
{
    public static class Compress
    {
        #region CompressData
        public static byte[] CompressData(byte[] data, int index, int length, bool useCrc)
        {
            var ms = new MemoryStream();
            // Z_BEST_COMPRESSION puts the stream in compress mode; Complete must run before the
            // CRC so that all compressed bytes are in ms.
            var zout = new ZOutputStream(ms, zlibConst.Z_BEST_COMPRESSION);
            try
            {
                zout.Write(data, index, length);
                zout.Complete();
                if (useCrc)
                {
                    ms.Seek(0, SeekOrigin.Begin);
                    ushort crc = DataUtils.CRC16(ms, ms.Length);
                    ms.Seek(0, SeekOrigin.End);
                    // Appends the checksum low byte first after the compressed data.
                    ms.WriteByte((byte)(crc & 0x00ff));
                    ms.WriteByte((byte)((crc >> 8) & 0x00ff));
                }
            }
            finally
            {
                zout.Close();
            }
            return ms.ToArray();
        }
        #endregion

        #region DecompressData

        /// <summary>
        /// Returns false with decompressData null if a CRC is required but fewer than two bytes are
        /// given, if the checksum differs, or if any step throws.
        /// </summary>
        public static bool DecompressData(byte[] data, int index, int count, bool useCrc, out byte[] decompressData)
        {
            decompressData = null;
            try
            {
                var ms = new MemoryStream();
                // Built without a level, this stream inflates the bytes written to it into ms.
                var zout = new ZOutputStream(ms);
                try
                {
                    if (useCrc)
                    {
                        if (count < 2)
                            return false;

                        int crcIdx = index + count - 2;
                        ushort crc_actual;
                        DataUtils.DataToUInt16(data, ref crcIdx, false, out crc_actual);
                        // With useCrc and count 10, the checksum covers the first 8 bytes, and
                        // only those 8 are inflated.
                        ushort crc = DataUtils.CRC16(data, index, count - 2);
                        if (crc != crc_actual)
                            return false;

                        count -= 2;
                    }

                    zout.Write(data, index, count);
                    zout.Complete();
                }
                finally
                {
                    zout.Close();
                }
                decompressData = ms.ToArray();
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
