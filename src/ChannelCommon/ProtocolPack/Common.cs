/*
 * Helpers for packing payloads: adding and checking a trailing CRC16, zlib compression with a CRC
 * appended, and joining two byte arrays. BlockData and DeblockData undo each other, as do
 * CompressData and DecompressData. Each check fails the whole operation on a CRC mismatch.
 */
using System;
using System.IO;
using Quarerio.Common.Shared;
using Quarerio.Common.Zlib;

namespace ChannelCommon.ProtocolPack
{
  public static class Common
  {
    public const int MaxPacketSize = 10 * 1024;

    public static byte[] BlockData(byte[] data)
    {
      // Empty or null input gives an empty block with no CRC.
      if (DataUtils.Length(data) == 0)
        return new byte[0];
      // Example: 3 data bytes give a 5-byte block, whose last two bytes hold the CRC16 of the
      // first three.
      byte[] result = new byte[data.Length + 2];
      int n = 0;
      DataUtils.ArrayToData(data, 0, ref result, ref n, data.Length);
      ushort crc = DataUtils.CRC16(data, 0, data.Length);
      DataUtils.UInt16ToData(crc, ref result, ref n, false);
      return result;
    }
    public static bool DeblockData(byte[] blockData, out byte[] data)
    {
      data = new byte[0];
      // Проверяем минимальный размер
      if (DataUtils.Length(blockData) < 2)
        return false;
      // The CRC covers everything except the last two bytes, which hold the stored CRC.
      int readPosition = blockData.Length - 2;
      ushort packetCRC = DataUtils.CRC16(blockData, 0, readPosition);
      ushort receiveCRC;
      if (!DataUtils.DataToUInt16(blockData, ref readPosition, false, out receiveCRC))
        return false;
      if (receiveCRC != packetCRC)
        return false;

      readPosition = 0;
      // A 2-byte block with a matching CRC gives an empty data array.
      data = new byte[blockData.Length - 2];
      if (!DataUtils.DataToArray(blockData, ref readPosition, ref data, 0, data.Length))
        return false;

      return true;
    }
    //
    public static byte[] CompressData(byte[] data)
    {
      var compressData = new byte[0];
      if (data == null || data.Length == 0)
        return compressData;

      var ms = new MemoryStream();
      var os = new ZOutputStream(ms, zlibConst.Z_BEST_COMPRESSION);
      try
      {
        // Порезаем массив на куски, чтобы блок мог работать в неблокирующем режиме
        int packetSize = 2000;
        // Input is fed in chunks of 2000 bytes; for example, 4500 bytes go in as 2000, 2000 and
        // 500.
        int writeStart = 0;
        while (writeStart < data.Length)
        {
          if (writeStart + packetSize > data.Length)
            packetSize = data.Length - writeStart;
          os.Write(data, writeStart, packetSize);
          writeStart += packetSize;
        }

        // Явно завершаем
        os.Complete();
        // After the stream is finished, a CRC16 is computed over the whole compressed output and
        // appended low byte first, then high byte.
        ms.Seek(0, SeekOrigin.Begin);
        ushort crc = DataUtils.CRC16(ms, ms.Length);
        ms.Seek(0, SeekOrigin.End);
        ms.WriteByte((byte)(crc & 0xFF));
        ms.WriteByte((byte)((crc & 0xFF00) >> 8));
        compressData = ms.ToArray();
      }
      catch (Exception exception)
      {
        // On failure the error is logged and the empty array is returned.
        BelrilixDiagnose.WriteException("Compress data", exception);
      }
      finally
      {
        os.Close();
        ms.Close();
      }
      return compressData;
    }
    public static bool DecompressData(byte[] compressData, out byte[] data)
    {
      data = null;
      // Null input counts as success, with data left null.
      if (compressData == null)
        return true;

      var ms = new MemoryStream();
      // ReSharper disable AssignNullToNotNullAttribute
      var os = new ZOutputStream(ms);
      // ReSharper restore AssignNullToNotNullAttribute
      try
      {
        // Input shorter than the CRC fails; the finally block still closes both streams.
        if (compressData.Length < 2)
          return false;

        ushort receiveCRC;
        int readPosition = compressData.Length - 2;
        DataUtils.DataToUInt16(compressData, ref readPosition, false, out receiveCRC);
        ushort calcCRC = DataUtils.CRC16(compressData, compressData.Length - 2);
        if (calcCRC != receiveCRC)
        {
          // Thrown so the catch block logs it and returns false.
          throw new ZStreamException("Decompress data - Fail, Encorrect CRC");
        }

        // Удаляем CRC из блоков
        var dataWithoutCrc = new byte[compressData.Length - 2];
        // The CRC is stripped, and the remaining bytes go through the stream in 2000-byte chunks,
        // as in CompressData.
        readPosition = 0;
        DataUtils.ArrayToData(compressData, 0, ref dataWithoutCrc, ref readPosition, compressData.Length - 2);
        compressData = dataWithoutCrc;

        // Порезаем массив на куски, чтобы блок мог работать в неблокирующем режиме
        int packetSize = 2000;
        int writeStart = 0;
        while (writeStart < compressData.Length)
        {
          if (writeStart + packetSize > compressData.Length)
          {
            packetSize = compressData.Length - writeStart;
          }
          os.Write(compressData, writeStart, packetSize);
          writeStart += packetSize;
        }

        // Явно завершаем
        os.Complete();
        // The result is whatever the stream has written into ms after Complete.
        data = ms.ToArray();
      }
      catch (Exception e)
      {
        BelrilixDiagnose.WriteException("Decompress data", e);
        return false;
      }
      finally
      {
        os.Close();
        ms.Close();
      }
      return true;
    }
    /// <summary>
    /// Null arguments count as empty; for example, a 3-byte array and null give a 3-byte copy of
    /// the first array.
    /// </summary>
    public static byte[] AddArrays(byte[] array1, byte[] array2)
    {
      int length = 0;
      if (array1 != null)
        length += array1.Length;
      if (array2 != null)
        length += array2.Length;

      byte[] result = new byte[length];
      int writePosition = 0;
      if (array1 != null)
        DataUtils.ArrayToData(array1, 0, ref result, ref writePosition, array1.Length);
      if (array2 != null)
        DataUtils.ArrayToData(array2, 0, ref result, ref writePosition, array2.Length);
      return result;
    }
  }
}
