/*
 * Socket wrapper that reads raw frames through BaseSocket and picks a command from their header. A
 * frame whose first 16-bit word is 0xFFFF carries the command in its second word; any other frame
 * reports Command.Unknown. Frame completion is left to Common.ComleteReceive.
 */
namespace RemoteAdmin.Protocol
{
  using System.Net.Sockets;
  using Quarerio.Common.Shared;

  public class ServerSocket : BaseSocket
  {
    public ServerSocket(Socket dataSocket)
      : base(dataSocket)
    {
    }

    public Socket Socket
    {
      get { return DataSocket; }
      set { DataSocket = value; }
    }

    public byte[] Read(out Command command)
    {
      // Uses the base class's stored timeout and does not throw when it runs out.
      return Read(_timeout, out command);
    }

    public byte[] Read(int timeout, out Command command)
    {
      return Read(timeout, false, out command);
    }

    public byte[] Read(int timeout, bool throwTimeoutExcept, out Command command)
    {
      byte[] data = base.Read(timeout, throwTimeoutExcept);

      command = Command.Unknown;
      // Frames shorter than 4 bytes, or with another first word, keep Command.Unknown but are
      // still returned; e.g. bytes FF FF 02 00 give version 0xFFFF and command word 2.
      if ((data != null) && (data.Length >= 4))
      {
        int pos = 0;

        // Проверка версии
        ushort version;
        // Little-endian (flag false), as Quarerio.Common.Server.ClientCommand writes the frame.
        DataUtils.DataToUInt16(data, ref pos, false, out version);
        if (version == 0xFFFF)
        {
          ushort commandWord;
          DataUtils.DataToUInt16(data, ref pos, false, out commandWord);
          command = (Command) commandWord;
        }
      }

      return data;
    }

    protected override bool ComleteReceive(out int dataSize)
    {
      return Common.ComleteReceive(ref _receivedData, ref _receivedCount, out dataSize);
    }
  }
}
