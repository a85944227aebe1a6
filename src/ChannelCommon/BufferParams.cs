using System.Collections.Generic;

namespace ChannelCommon
{
  /// <summary>
  /// Receive state kept per address; Address and ReceiveCommands start empty rather than null.
  /// </summary>
  public class BufferParams
  {
    // Массив полученных байт, не из квитанции
    public byte[] ReceivedCmnds;
    // Размер полученных данных
    public int ReceivedCmndsSize;
    // Список полученных команд, не обработанных квитанций
    public List<ReceiveCmndParams> ReceiveCommands = new List<ReceiveCmndParams>();

    // Данные, полученные с обратным пакетом
    public byte[] ReceivedData;

    // Переменная для сохранения адреса
    public string Address = string.Empty;
  }
}
