using System.IO;
using Quarerio.Common.Zlib;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.PLC.DM.Protocol
{
    /// <summary>
    /// Zlib helpers for the protocol. On the wire a compressed block is a 16-bit length followed by
    /// that many zlib bytes.
    /// </summary>
    public class Common
    {
        #region Friend

        /// <summary>
        /// Метод упаковывает данные 
        /// </summary>
        /// <param name="data">Массив данных</param>
        /// <param name="offset">Смещение</param>
        /// <param name="firstHigh">true - в первую очередь старший байт для word*, int*  </param>
        public static void CompressCommand(ref byte[] data, ref int offset, int indexCompress, 
            int countCompress, bool firstHigh)
        {
            // The source range is compressed before anything is written back. The length prefix
            // and the compressed bytes then overwrite that same range from indexCompress, so this
            // order of steps must stay. On return, offset points just past the compressed block.
            byte[] decompressData = Common.CompressData(data, indexCompress, countCompress);
            offset = indexCompress;
            // The length prefix is 16 bits, so the compressed block has to stay under 65536 bytes.
            ushort count = (ushort)DataUtils.Length(decompressData);
            DataUtils.UInt16ToData(count, ref data, ref offset, firstHigh);
            DataUtils.ArrayToData(decompressData, 0, ref data, ref offset, count);
        }

        /// <summary>
        /// Метод распаковывает данные 
        /// </summary>
        /// <param name="data">Массив данных</param>
        /// <param name="offset">Смещение</param>
        /// <param name="firstHigh">true - в первую очередь старший байт для word*, int*  </param>
        /// <returns></returns>
        public static bool DecompressCommand(ref byte[] data, ref int offset, bool firstHigh)
        {
            ushort count = 0;
            // Returns false if the 16-bit block length cannot be read or the block cannot be
            // inflated. In that case data and offset are left as they were after reading the
            // length.
            if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out count))
                return false;
            byte[] decompressData = null;
            if (!Common.DecompressData(data, offset, count, out decompressData))
                return false;
            // Callers go on parsing from offset 0 of the inflated bytes. Anything before or after
            // the block in the original array is no longer reachable through data.
            data = decompressData;
            offset = 0;
            return true;
        }

        /// <summary>
        /// Метод сжатия данных
        /// </summary>
        /// <param name="data">Массив данных</param>
        /// <param name="offset">Смещение</param>
        /// <param name="count">Количество байт</param>
        public static byte[] CompressData(byte[] data, int offset, int count)
        {
            MemoryStream outputStream = new MemoryStream();

            // Level 1 favours speed over compression ratio.
            ZOutputStream zOutputStream = new ZOutputStream(outputStream, 1);
            try
            {
                zOutputStream.Write(data, offset, count);
                zOutputStream.Complete();
            }
            finally
            {
                zOutputStream.Close();
            }
            return outputStream.ToArray();
        }

        /// <summary>
        /// Метод распаковывает данные
        /// </summary>
        /// <param name="data">Массив данных</param>
        /// <param name="offset">Смещение</param>
        /// <param name="count">Количество байт</param>
        /// <param name="dataDecompress">Выходной массив распакованных данных</param>
        public static bool DecompressData(byte[] data, int offset, int count, out byte[] dataDecompress)
        {
            dataDecompress = null;
            try
            {
                MemoryStream outputStream = new MemoryStream();

                // This stream is built without a compression level, unlike the one in
                // CompressData. That constructor argument is the only thing that differs between
                // the two paths.
                ZOutputStream zOutputStream = new ZOutputStream(outputStream);
                try
                {
                    zOutputStream.Write(data, offset, count);
                    zOutputStream.Complete();
                }
                finally
                {
                    zOutputStream.Close();
                }
                dataDecompress = outputStream.ToArray();
                return true;
            }
            catch { return false; }
        }

        #endregion Friend
    }
}
