/*
 * Builds and parses the binary frames exchanged with a script: an init request and its one-byte
 * result, outgoing command frames and incoming script replies. Multi-byte fields are written with
 * the high byte first. The encoders share one scratch buffer and each returns only the bytes
 * written from position 0, so every method locks on the instance to keep calls from interleaving.
 */
namespace Quarerio.DM.Script.Protocol
{
  using Quarerio.Common.Shared;

  public class ClientCommand
  {
    private const bool _firstHigh = true;
    /// <summary>
    /// Passed by ref to the DataUtils writers; each encoder overwrites it from position 0.
    /// </summary>
    private byte[] _buffer = new byte[100];

    public bool DecodeCommand(byte[] cmnd, out CommandServer command)
    {
      lock (this)
      {
        command = CommandServer.None;
        if (cmnd == null)
        {
          return false;
        }
        int pos = 0;

        // The command is the first byte of the frame, read as the enum; any later bytes are
        // ignored.
        if (!DataUtils.DataToEnum(cmnd, ref pos, 1, out command))
        {
          return false;
        }
      }

      return true;
    }

    public byte[] CommandInit(DeviceParams deviceParams)
    {
      lock (this)
      {
        int pos = 0;
        // Layout: project as a wide string, then a 16-bit length, then the init bytes.
        DataUtils.WideStringToData(deviceParams.Project, ref _buffer, ref pos, _firstHigh);

        // InitData и его длина
        var count = (ushort) DataUtils.Length(deviceParams.InitData);
        DataUtils.UInt16ToData(count, ref _buffer, ref pos, _firstHigh);
        DataUtils.ArrayToData(deviceParams.InitData,
                              0,
                              ref _buffer, ref pos,
                              count);

        return DataUtils.GetData(_buffer,
                                 0,
                                 pos);
      }
    }

    public bool DecodeInit(byte[] cmnd, out ResultCode resultCode)
    {
      lock (this)
      {
        resultCode = ResultCode.OK;
        if (cmnd == null)
        {
          return false;
        }
        int pos = 0;
        byte resultCodeByte;

        if (!DataUtils.DataToByte(cmnd, ref pos, out resultCodeByte))
        {
          return false;
        }
        // The byte is cast to ResultCode without a range check, so unknown codes pass through as
        // numeric values.
        resultCode = (ResultCode) resultCodeByte;
      }

      return true;
    }

    public byte[] CommandCommandForScript(string project, byte[] data)
    {
      lock (this)
      {
        int pos = 0;
        // A leading byte of 1 opens each outgoing command frame; the rest mirrors CommandInit's
        // layout.
        DataUtils.ByteToData(1, ref _buffer, ref pos);
        DataUtils.WideStringToData(project, ref _buffer, ref pos, _firstHigh);

        // Data и его длина
        var count = (ushort) DataUtils.Length(data);
        DataUtils.UInt16ToData(count, ref _buffer, ref pos, _firstHigh);
        DataUtils.ArrayToData(data,
                              0,
                              ref _buffer, ref pos,
                              count);

        return DataUtils.GetData(_buffer,
                                 0,
                                 pos);
      }
    }

    /// <summary>
    /// Reads the reply layout: marker byte 0x81, wide-string project, 16-bit length, then that many
    /// data bytes; it returns false at the first field that cannot be read, leaving the outputs
    /// with whatever was decoded so far.
    /// </summary>
    public bool DecodeCommandFromScript(byte[] cmnd, out string project, out byte[] data)
    {
      lock (this)
      {
        project = string.Empty;
        data = null;
        if (cmnd == null)
        {
          return false;
        }
        int pos = 0;
        byte first;
        if (!DataUtils.DataToByte(cmnd, ref pos, out first))
        {
          return false;
        }

        // команда
        if (first != 0x81)
        {
          return false;
        }

        if (!DataUtils.DataToWideString(cmnd, ref pos, _firstHigh, out project))
        {
          return false;
        }

        // длина данных
        ushort count;
        if (!DataUtils.DataToUInt16(cmnd, ref pos, _firstHigh, out count))
        {
          return false;
        }

        // данные
        if (!DataUtils.DataToArray(cmnd, ref pos, ref data, 0, count))
        {
          return false;
        }
      }

      return true;
    }
  }
}
