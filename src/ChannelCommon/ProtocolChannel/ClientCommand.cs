/*
 * Builds the client side of the channel protocol. Each Command method writes its fields into a
 * reused buffer and frames them with Common.GetCommand. Each Decode method checks the frame and
 * command code of a server reply and then reads its fields in order. Decoders return false for a
 * malformed frame, a wrong command code or truncated fields, and true once the fields are read,
 * even when the reported errorCode is not OK. The Async decoders also carry the address the reply
 * refers to.
 */
using Quarerio.Common.Shared;

namespace ChannelCommon.ProtocolChannel
{
  public class ClientCommand
  {
    /// <summary>
    /// Scratch area shared by all Command methods and passed by ref to the DataUtils writers; each
    /// call overwrites it from position 0, so calls on one instance must not overlap.
    /// </summary>
    private byte[] _buffer = new byte[100];
    /// <summary>
    /// Passed to every 16-bit conversion, so lengths, ports and counts all use one byte order.
    /// </summary>
    private const bool _firstHigh = false;
    //
    public bool DecodeCommand(byte[] cmnd, out CommandServer command, out byte[] data)
    {
      return Common.DecodeCommand(cmnd, out command, out data);
    }
    /// <summary>
    /// With filter false, only a packet that begins at the first byte is looked for; see
    /// Common.CompleteReceive.
    /// </summary>
    public bool CompleteReceive(byte[] receivedData, ref int receivedCount, bool filter, out int dataSize)
    {
      return Common.CompleteReceive<CommandServer>(receivedData, ref receivedCount, filter, out dataSize);
    }
    //
    #region Команды
    //
    #region GetChannelType
    //
    public byte[] CommandGetChannelType()
    {
      // The request has no payload, only the length, command byte and CRC.
      return Common.GetCommand(CommandClient.GetChannelType, _buffer, 0, 0);
    }
    //
    public bool DecodeGetChannelType(byte[] cmnd, out ErrorCode errorCode, out ChannelType channelType)
    {
      errorCode = ErrorCode.OK;
      channelType = ChannelType.None;

      CommandServer command;
      // The out argument replaces cmnd with the frame payload, so the field reads below start at
      // position 0 of the payload.
      if (!DecodeCommand(cmnd, out command, out cmnd))
        return false;
      if (command != CommandServer.GetChannelType)
        return false;

      int readPosition = 0;
      // The first payload byte is the error code and the second the channel type.
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out errorCode)) return false;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out channelType)) return false;

      return true;
    }
    //
    #endregion
    //
    #region GetAddresses
    //
    public byte[] CommandGetAddresses()
    {
      return Common.GetCommand(CommandClient.GetAddresses, _buffer, 0, 0);
    }
    //
    public bool DecodeGetAddresses(byte[] cmnd, out ErrorCode errorCode, out string[] addressList)
    {
      return DecodeGetAddresses(
        cmnd,
        CommandServer.GetAddresses, out errorCode, out addressList
        );
    }
    public bool DecodeGetAddressesAsync(byte[] cmnd, out ErrorCode errorCode, out string[] addressList)
    {
      return DecodeGetAddresses(
        cmnd,
        CommandServer.GetAddressesAsync, out errorCode, out addressList
        );
    }
    /// <summary>
    /// Payload layout: an error code byte, a 16-bit count, then that many strings.
    /// </summary>
    private bool DecodeGetAddresses(
      byte[] cmnd, CommandServer commandServer,
      out ErrorCode errorCode, out string[] addressList
      )
    {
      errorCode = ErrorCode.OK;
      addressList = null;

      CommandServer command;
      if (!DecodeCommand(cmnd, out command, out cmnd))
        return false;
      if (command != commandServer)
        return false;

      int readPosition = 0;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out errorCode)) return false;
      // On a server error no list follows, so the method succeeds with addressList left null.
      if (errorCode != ErrorCode.OK)
        return true;

      ushort countAddress;
      if (!DataUtils.DataToUInt16(cmnd, ref readPosition, _firstHigh, out countAddress)) return false;

      // A count of zero gives an empty array; any string that cannot be read makes the whole reply
      // invalid.
      addressList = new string[countAddress];
      for (int i = 0; i < countAddress; i++)
      {
        if (!DataUtils.DataToString(cmnd, ref readPosition, Common.Encoding, false, out addressList[i])) return false;
      }

      return true;
    }
    //
    #endregion
    //
    #region Write
    //
    public byte[] CommandWrite(string address, ushort tcpPort, byte[] data)
    {
      // Payload layout: address string, 16-bit port, 16-bit byte count, then the data bytes; the
      // count is the data length cast to ushort.
      int writePosition = 0;
      DataUtils.StringToData(address, ref _buffer, ref writePosition, Common.Encoding, false);
      DataUtils.UInt16ToData(tcpPort, ref _buffer, ref writePosition, _firstHigh);
      ushort countWriteByte = (ushort) DataUtils.Length(data);
      DataUtils.UInt16ToData(countWriteByte, ref _buffer, ref writePosition, _firstHigh);
      DataUtils.ArrayToData(data, 0, ref _buffer, ref writePosition, countWriteByte);

      return Common.GetCommand(CommandClient.Write, _buffer, 0, writePosition);
    }
    //
    public bool DecodeWrite(byte[] cmnd, out ErrorCode errorCode)
    {
      errorCode = ErrorCode.OK;
      CommandServer command;
      if (!DecodeCommand(cmnd, out command, out cmnd))
        return false;
      if (command != CommandServer.Write)
        return false;

      int readPosition = 0;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out errorCode)) return false;

      return true;
    }
    //
    public bool DecodeReadAsync(
      byte[] cmnd,
      out ErrorCode errorCode, out string address, out ushort tcpPort, out byte[] data
      )
    {
      errorCode = ErrorCode.OK;
      address = string.Empty;
      tcpPort = 0;
      data = null;

      CommandServer command;
      if (!DecodeCommand(cmnd, out command, out cmnd))
        return false;
      if (command != CommandServer.ReadAsync)
        return false;

      int readPosition = 0;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out errorCode)) return false;
      // On a server error only the error code is present, and address, port and data keep their
      // defaults.
      if (errorCode != ErrorCode.OK)
        return true;
      if (!DataUtils.DataToString(cmnd, ref readPosition, Common.Encoding, false, out address)) return false;
      if (!DataUtils.DataToUInt16(cmnd, ref readPosition, _firstHigh, out tcpPort)) return false;
      ushort countData;
      if (!DataUtils.DataToUInt16(cmnd, ref readPosition, _firstHigh, out countData)) return false;
      // Copies exactly countData bytes that follow the header fields into data.
      if (!DataUtils.DataToArray(cmnd, ref readPosition, ref data, 0, countData)) return false;

      return true;
    }
    //
    #endregion
    //
    #region Init
    //
    public byte[] CommandInit(string address, ushort tcpPort, bool readSerialNumber)
    {
      int writePosition = 0;
      DataUtils.StringToData(address, ref _buffer, ref writePosition, Common.Encoding, false);
      DataUtils.UInt16ToData(tcpPort, ref _buffer, ref writePosition, _firstHigh);
      // The flag is the last field, after the address and port.
      DataUtils.BoolToData(readSerialNumber, ref _buffer, ref writePosition);

      return Common.GetCommand(CommandClient.Init, _buffer, 0, writePosition);
    }
    //
    public bool DecodeInit(byte[] cmnd, out ErrorCode errorCode)
    {
      errorCode = ErrorCode.OK;
      CommandServer command;
      if (!DecodeCommand(cmnd, out command, out cmnd))
        return false;
      if (command != CommandServer.Init)
        return false;

      int readPosition = 0;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out errorCode)) return false;

      return true;
    }
    //
    public bool DecodeInitAsync(
      byte[] cmnd,
      out ErrorCode errorCode, out string address, out string serialNumber
      )
    {
      errorCode = ErrorCode.OK;
      address = string.Empty;
      serialNumber = string.Empty;

      CommandServer command;
      if (!DecodeCommand(cmnd, out command, out cmnd))
        return false;
      if (command != CommandServer.InitAsync)
        return false;

      int readPosition = 0;
      // Unlike the other decoders, this one reads the address and serial number whatever the error
      // code is.
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out errorCode)) return false;
      if (!DataUtils.DataToString(cmnd, ref readPosition, Common.Encoding, false, out address)) return false;
      if (!DataUtils.DataToString(cmnd, ref readPosition, Common.Encoding, false, out serialNumber)) return false;

      return true;
    }
    //
    #endregion
    //
    #region GetAddressState
    //
    public byte[] CommandGetAddressState(string address)
    {
      int writePosition = 0;
      DataUtils.StringToData(address, ref _buffer, ref writePosition, Common.Encoding, false);

      return Common.GetCommand(CommandClient.GetAddressState, _buffer, 0, writePosition);
    }
    //
    public bool DecodeGetAddressState(byte[] cmnd, out ErrorCode errorCode, out AddressState addressState)
    {
      errorCode = ErrorCode.OK;
      addressState = AddressState.None;

      CommandServer command;
      if (!DecodeCommand(cmnd, out command, out cmnd))
        return false;
      if (command != CommandServer.GetAddressState)
        return false;

      int readPosition = 0;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out errorCode)) return false;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out addressState)) return false;

      return true;
    }
    //
    public bool DecodeGetAddressStateAsync(
      byte[] cmnd,
      out ErrorCode errorCode, out string address, out AddressState addressState
      )
    {
      errorCode = ErrorCode.OK;
      address = string.Empty;
      addressState = AddressState.None;

      CommandServer command;
      if (!DecodeCommand(cmnd, out command, out cmnd))
        return false;
      if (command != CommandServer.GetAddressStateAsync)
        return false;

      int readPosition = 0;
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out errorCode)) return false;
      if (!DataUtils.DataToString(cmnd, ref readPosition, Common.Encoding, false, out address)) return false;
      // The async variant carries the address between the error code and the state byte.
      if (!DataUtils.DataToEnum(cmnd, ref readPosition, 1, out addressState)) return false;

      return true;
    }
    //
    #endregion
    //
    #endregion
  }
}
