using System;
using System.Text;
using Quarerio.Common.Shared;

namespace ChannelCommon.ProtocolChannel
{
  /// <summary>
  /// Frame: 2-byte length covering the whole frame, low byte first, then the command byte, the
  /// payload, and a CRC16 over everything before it.
  /// </summary>
  public static class Common
  {
    public static readonly Encoding Encoding = Encoding.UTF8;
    // В данном классе будем работать с конечным кадром 65535 байт
    public const int MaxPacketSize = 65535;
    //
    public static byte[] GetCommand<T>(T command, byte[] data, int offset, int count) where T : IConvertible
    {
      // Example: 10 payload bytes give 2+1+10+2 = 15, with the CRC over the first 13. A count
      // above 65530 would not fit the ushort length.
      ushort length = (ushort)(/*L*/2 + /*Команда*/1 + count + /*CRC*/2);
      var result = new byte[length];
      int writePosition = 0;
      DataUtils.UInt16ToData(length, ref result, ref writePosition, false);
      DataUtils.ByteToData(Convert.ToByte(command), ref result, ref writePosition);
      DataUtils.ArrayToData(data, offset, ref result, ref writePosition, count);
      ushort crc = DataUtils.CRC16(result, 0, length - 2);
      DataUtils.UInt16ToData(crc, ref result, ref writePosition, false);
      //
      return result;
    }
    //
    public static bool DecodeCommand<T>(byte[] cmnd, out T command, out byte[] data) where T : struct, IConvertible
    {
      return DecodeCommand(cmnd, 0, DataUtils.Length(cmnd), out command, out data);
    }
    public static bool DecodeCommand<T>(byte[] cmnd, int offset, int count, out T command, out byte[] data)
      where T : struct, IConvertible
    {
      command = default(T);
      data = null;
      //
      if (count < (/*L*/2 + /*Команда*/1 + /*CRC*/2))
        return false;
      // Считываем длину пакета
      int readPosition = offset;
      ushort len;
      // The length field must equal count exactly; extra or missing bytes reject the frame.
      if (!DataUtils.DataToUInt16(cmnd, ref readPosition, false, out len)) return false;
      // ... и проверяем, что полученное данных корректное
      if (count != len)
        return false;
      // Считываем CRC коннектора
      readPosition = offset + count - /*CRC*/2;
      ushort paketCRC;
      if (!DataUtils.DataToUInt16(cmnd, ref readPosition, false, out paketCRC)) return false;
      // Считаем CRC пакета и проверяем
      ushort calcCRC = DataUtils.CRC16(cmnd, offset, count - 2);
      if (calcCRC != paketCRC)
        return false;
      // Считываем команду
      readPosition = offset + 2;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out command)) return false;
      //
      if (!DataUtils.DataToArray(cmnd, ref readPosition, ref data, 0, offset + count - readPosition - 2)) return false;
      return true;
    }
    //
    public static bool CompleteReceive<T>(byte[] receivedData, ref int receivedCount, bool filter, out int dataSize)
      where T : struct, IConvertible
    {
      // From each start the longest candidate is tried first, and the search stops at the first
      // valid frame. On success the skipped bytes are shifted out, so the frame starts at index 0
      // and dataSize is its length; the caller removes those bytes.
      dataSize = 0;
      // Цикл перебора от начала данных
      for (int start = 0; start < receivedCount; start++)
      {
        // Цикл перебора от конца данных
        for (int end = receivedCount - 1; end >= start; end--)
        {
          byte[] data;
          T commandClient;
          if (DecodeCommand(receivedData, start, end - start + 1, out commandClient, out data))
          {
            // Если данные корректные, смещаем массив для следующего приема и возвращаем код результата
            // Если start=0, то смещения не происходит
            if (start > 0)
            {
              for (int i = start; i < receivedCount; i++)
              {
                receivedData[i - start] = receivedData[i];
              }
              receivedCount = receivedCount - start;
            }
            dataSize = end - start + 1;
            return true;
          }
          // Если данные некорректны, будем проверять только первый байт
          if (!filter)
            break;
        }
        // Если данные некорректны, будем проверять только первый байт
        if (!filter)
          break;
      }

      // Если не удалось извлечь пакет
      // Если в принятых данных больше, чем максимальный пакет, который можно принять,
      // то вырезаем данные
      // Условие выполняется, если: всего данных будет принято >= 2*MaxPacketSize
      // А останется: 1*MaxPacketSize
      if (receivedCount >= MaxPacketSize * 2)
      {
        // Оставляем в кадре только MaxPacketSize данных
        int toSlice = receivedCount - MaxPacketSize;
        // Смещаем массив
        for (int i = toSlice; i < receivedCount; i++)
        {
          // Example: with 140000 bytes, toSlice is 74465 and the newest 65535 bytes stay.
          receivedData[i - toSlice] = receivedData[i];
        }
        receivedCount = receivedCount - toSlice;
      }

      // Иначе ждем дальше
      return false;
    }
  }
}
