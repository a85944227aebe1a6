/*
 * Converts TK16L frames into typed values and typed values back into frames. Every frame is a
 * 2-byte command code, a 2-byte payload length and the payload. Each Decode method first runs
 * IsValidSize, which checks the length, verifies and strips a trailing CRC16 when PowerCrc is set,
 * and DES-decrypts the payload when PowerCryptoKey is set. It then runs IsValidCommand, checks the
 * payload size and reads fields from offset 4. Each Command method writes its fields into the
 * shared _buffer and hands it to GetCommandData, which encrypts, frames and appends the CRC in the
 * order IsValidSize undoes. Both settings are read on every call, so changing them changes how the
 * next frame is checked and built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Quarerio.Public;
using Quarerio.Common.Zlib;
using Quarerio.Common.Shared;

namespace Quarerio.Protocols.TK16L
{
  /// <summary>
  /// Holds no state beyond the two settings, the DES context and one scratch buffer; the DES key
  /// and CRC mode apply to every frame this instance handles, in both directions.
  /// </summary>
  public class ServerCommand
  {
    /// <summary>
    /// Starting size of _buffer, and the size GetCommandData shrinks it back to once it has grown
    /// past 1024 bytes.
    /// </summary>
    private const int BufferSize = 512;

    /// <summary>
    /// DES context keyed by the PowerCryptoKey setter; GetCommandData and IsValidSize apply it in
    /// place to 8-byte blocks.
    /// </summary>
    readonly DES_ENC _crypto = new DES_ENC();
    /// <summary>
    /// Scratch payload area shared by all Command methods: each writes its fields from offset 0 and
    /// passes this same array to GetCommandData, which copies it into a new frame, so one build
    /// must finish before the next starts. GetCommandData may encrypt it in place, so afterwards it
    /// need not hold the plain fields.
    /// </summary>
    private byte[] _buffer = new byte[BufferSize];

    /// <summary>
    /// When true, every frame with a non-empty payload ends in a CRC16 of its header and payload,
    /// and the length field counts those two bytes; GetCommandData appends it and IsValidSize
    /// checks and strips it.
    /// </summary>
    public bool PowerCrc;

    private byte[] _powerCryptoKey;
    /// <summary>
    /// A non-null key re-keys _crypto. A null key turns encryption and decryption off, because both
    /// paths test this property, while _crypto keeps its last key.
    /// </summary>
    public byte[] PowerCryptoKey
    {
      get { return _powerCryptoKey; }
      set
      { 
        _powerCryptoKey = value;
        if (_powerCryptoKey != null)
          _crypto.Init(_powerCryptoKey);
      }
    }

    /// <summary>
    /// Login frames are never decrypted by IsValidSize, so the password is read as plain bytes from
    /// offset 4 to the end of the CRC-stripped frame. A malformed frame or one with another code
    /// returns false and leaves password empty.
    /// </summary>
    public bool DecodeLogin(byte[] cmnd, out string password)
    {
      password = String.Empty;
      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.Login))
        return false;
      password = TK16LDataUtils.DataToString(cmnd, 4, cmnd.Length - 4);
      return true;
    }

    /// <summary>
    /// Sends a header-only reply: the length is 0, so GetCommandData adds neither a CRC nor
    /// encryption.
    /// </summary>
    public byte[] CommandLogin()
    {
      return GetCommandData(CommandReceive.Login, _buffer, 0);
    }

    /// <summary>
    /// Accepts only a frame whose payload is empty after CRC removal, that is, exactly the 4-byte
    /// header.
    /// </summary>
    public bool DecodeProtocolVersion(byte[] cmnd)
    {
      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ProtocolVersion))
        return false;
      if (cmnd.Length != 4)
        return false;
      return true;
    }

    /// <summary>
    /// The payload is the 2-byte version alone; it is under 8 bytes, so GetCommandData never
    /// encrypts it.
    /// </summary>
    public byte[] CommandProtocolVersion(ushort version)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(version, ref _buffer, offset); offset += 2;
      return GetCommandData(CommandReceive.ProtocolVersion, _buffer, offset);
    }

    /// <summary>
    /// Expects exactly 14 bytes after CRC removal: 4 header bytes, 8 for the signed delta and 2 for
    /// the channel. The code checked is CommandTransmit.SetDateTimeStart.
    /// </summary>
    public bool DecodeSetDateTimeAskForValue(byte[] cmnd, out long deltaDateTime, out ushort delayChannel)
    {
      deltaDateTime = 0;
      delayChannel = 0;

      if (!IsValidSize(ref cmnd)) return false;
      if (!IsValidCommand(cmnd, CommandTransmit.SetDateTimeStart)) return false;
      if (cmnd.Length != 14) return false;
      int b = 4;

      deltaDateTime = TK16LDataUtils.DataToInt64(cmnd, b);
      b += 8;
      delayChannel = TK16LDataUtils.DataToUInt16(cmnd, b);
      b += 2;

      return true;
    }

    /// <summary>
    /// Always sends a header-only frame with null data, so nothing is encrypted or CRC-protected.
    /// </summary>
    public byte[] CommandSetDateTimeStart(long deltaDateTime, ushort delayChannel)
    {
      return GetCommandData(CommandReceive.SetDateTimeStart, null, 0);
    }

    /// <summary>
    /// Takes exactly 12 bytes: the header plus one 8-byte timestamp, which TimeStampToDateTime
    /// converts. The code checked is SetDateTimeValue.
    /// </summary>
    public bool DecodeSetDateTimeComplete(
      byte[] cmnd,
      out DateTime? dateTime)
    {
      dateTime = null;

      if (!IsValidSize(ref cmnd)) return false;
      if (!IsValidCommand(cmnd, CommandTransmit.SetDateTimeValue)) return false;
      if (cmnd.Length != 12) return false;
      int b = 4;

      long longDateTime = TK16LDataUtils.DataToInt64(cmnd, b);
      dateTime = TK16LDataUtils.TimeStampToDateTime(longDateTime);
      b += 8;

      return true;
    }

    /// <summary>
    /// The payload is 11 bytes (8 delta, 2 channel, 1 error code). Because it reaches 8 bytes,
    /// GetCommandData encrypts it whenever a key is set.
    /// </summary>
    public byte[] CommandSetDateTimeValue(long deltaDateTime, ushort delayChannel, ErrorCode errorCode)
    {
      int offset = 0;
      TK16LDataUtils.Int64ToData(deltaDateTime, ref _buffer, offset);
      offset += 8;
      TK16LDataUtils.UInt16ToData(delayChannel, ref _buffer, offset);
      offset += 2;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset);
      offset += 1;
      return GetCommandData(CommandReceive.SetDateTimeValue, _buffer, offset);
    }

    /// <summary>
    /// The minimum of 15 bytes covers the header, two 4-byte values, the 2-byte channel and the
    /// password length byte. The password follows with that length, from 0 to 255 bytes.
    /// </summary>
    public bool DecodeSetDateTimeStart2(byte[] cmnd,
      out uint maxSecDeltaDateTime, 
      out uint minMSecDeltaDateTime, 
      out ushort delayChannel,
      out string password)
    {
      maxSecDeltaDateTime = 0;
      minMSecDeltaDateTime = 0;
      delayChannel = 0;
      password = String.Empty;

      if (!IsValidSize(ref cmnd)) return false;
      if (!IsValidCommand(cmnd, CommandTransmit.SetDateTimeStart2)) return false;
      if (cmnd.Length < 15) return false;
      int b = 4;

      maxSecDeltaDateTime = TK16LDataUtils.DataToUInt32(cmnd, b);
      b += 4;
      minMSecDeltaDateTime = TK16LDataUtils.DataToUInt32(cmnd, b);
      b += 4;
      delayChannel = TK16LDataUtils.DataToUInt16(cmnd, b);
      b += 2;
      int size = TK16LDataUtils.DataToByte(cmnd, b);
      b += 1;
      password = TK16LDataUtils.DataToString(cmnd, b, size);
      b += size;

      return true;
    }

    /// <summary>
    /// One-byte payload holding the result code.
    /// </summary>
    public byte[] CommandSetDateTimeStart2(ErrorCode resultCode)
    {
      int offset = 0;
      TK16LDataUtils.ByteToData((byte)resultCode, ref _buffer, offset);
      offset += 1;
      return GetCommandData(CommandReceive.SetDateTimeStart2, _buffer, offset);
    }

    /// <summary>
    /// Needs at least 13 bytes: the header, an 8-byte date read by DataToDateTime1900 and the
    /// time-zone length byte, followed by the zone name of that length.
    /// </summary>
    public bool DecodeSetDateTimeValue2(
      byte[] cmnd,
      out DateTime? dateTime,
      out string timeZone)
    {
      dateTime = null;
      timeZone = String.Empty;

      if (!IsValidSize(ref cmnd))
        return false;

      if (!IsValidCommand(cmnd, CommandTransmit.SetDateTimeValue2))
        return false;

      if (cmnd.Length < 13)
        return false;

      int b = 4;

      dateTime = TK16LDataUtils.DataToDateTime1900(cmnd, b);
      b += 8;
      int size = TK16LDataUtils.DataToByte(cmnd, b);
      b += 1;
      timeZone = TK16LDataUtils.DataToString(cmnd, b, size);
      b += size;

      return true;
    }

    /// <summary>
    /// Uses the same 11-byte layout as CommandSetDateTimeValue, sent under the SetDateTimeValue2
    /// code.
    /// </summary>
    public byte[] CommandSetDateTimeValue2(long deltaDateTime, ushort delayChannel, ErrorCode errorCode)
    {
      int offset = 0;
      TK16LDataUtils.Int64ToData(deltaDateTime, ref _buffer, offset);
      offset += 8;
      TK16LDataUtils.UInt16ToData(delayChannel, ref _buffer, offset);
      offset += 2;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset);
      offset += 1;
      return GetCommandData(CommandReceive.SetDateTimeValue2, _buffer, offset);
    }

    /// <summary>
    /// A reboot request is a bare header, so any payload makes it invalid.
    /// </summary>
    public bool DecodeReboot(byte[] cmnd)
    {
      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.Reboot))
        return false;
      if (cmnd.Length != 4)
        return false;
      return true;
    }

    /// <summary>
    /// From offset 4 the frame holds the packet ID, a 2-byte size, the module type and then the
    /// module data. The size counts the module-type field, so the data length is size minus 2: a
    /// size of 5 yields 3 data bytes read from offset 10. With a size of 2 or less, dataModule
    /// stays null. The 10-byte minimum covers the three 2-byte fields.
    /// </summary>
    public bool DecodeOutgoingModuleDataConfirm(
      byte[] cmnd,
      out ushort moduleType,
      out ushort packetID,
      out byte[] dataModule)
    {
      moduleType = 0;
      packetID = 0;
      dataModule = null;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.OutgoingModuleData))
        return false;
      if (cmnd.Length < 10)
        return false;

      int b = 4;

      packetID = TK16LDataUtils.DataToUInt16(cmnd, b);
      b += 2;
      int packetSize = TK16LDataUtils.DataToUInt16(cmnd, b);
      b += 2;
      moduleType = TK16LDataUtils.DataToUInt16(cmnd, b);
      b += 2;

      if (packetSize > 2)
      {
        dataModule = new byte[packetSize - 2];
        TK16LDataUtils.CopyArray(cmnd, b, ref dataModule, 0, packetSize - 2);
        b = b + packetSize - 2;
      }

      return true;
    }

    /// <summary>
    /// Three-byte acknowledgement: the packet ID, then the error code.
    /// </summary>
    public byte[] CommandOutgoingModuleData(ushort packetID, ErrorCode errorCode)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(packetID, ref _buffer, offset);
      offset += 2;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset);
      offset += 1;
      return GetCommandData(CommandReceive.OutgoingModuleData, _buffer, offset);
    }

    /// <summary>
    /// Reads the packet ID and error code from a frame of at least 7 bytes and ignores any trailing
    /// bytes. The code checked is IncomingModuleDataConfirm.
    /// </summary>
    public bool DecodeIncomingModuleData(
      byte[] cmnd,
      out ushort packetID,
      out ErrorCode errorCode)
    {
      packetID = 0;
      errorCode = ErrorCode.OK;

      if (!IsValidSize(ref cmnd))
        return false;

      if (!IsValidCommand(cmnd, CommandTransmit.IncomingModuleDataConfirm))
        return false;

      if (cmnd.Length < 7)
        return false;

      int b = 4;

      packetID = TK16LDataUtils.DataToUInt16(cmnd, b);
      b += 2;
      errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, b);
      b += 1;

      return true;
    }

    /// <summary>
    /// Reads the same two fields as DecodeIncomingModuleData, but here the frame must be exactly 7
    /// bytes.
    /// </summary>
    public bool DecodeEventJournal(byte[] cmnd, out ushort packetID, out ErrorCode errorCode)
    {
      packetID = 0;
      errorCode = ErrorCode.OK;

      if (!IsValidSize(ref cmnd))
        return false;

      if (!IsValidCommand(cmnd, CommandTransmit.EventJournalConfirm))
        return false;

      if (cmnd.Length != 7)
        return false;

      int b = 4;

      packetID = TK16LDataUtils.DataToUInt16(cmnd, b);
      b += 2;
      errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, b);
      b += 1;
      return true;
    }

    /// <summary>
    /// A session ID request carries no payload.
    /// </summary>
    public bool DecodeSessionID(byte[] cmnd)
    {
      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.RequestSessionID))
        return false;
      if (cmnd.Length != 4)
        return false;
      return true;
    }

    /// <summary>
    /// The offset advances by the string's character count, so the length field sent equals
    /// sessionID.Length.
    /// </summary>
    public byte[] CommandRequestSessionID(string sessionID)
    {
      int offset = 0;
      TK16LDataUtils.StringToData(sessionID, ref _buffer, offset); offset += sessionID.Length;

      return GetCommandData(CommandReceive.SessionID, _buffer, offset);
    }

    /// <summary>
    /// Everything after the header is read as the session ID; IsValidSize already guarantees at
    /// least 4 bytes, so an empty payload passes the size check.
    /// </summary>
    public bool DecodeUpdateSessionID(byte[] cmnd, out string sessionID)
    {
      sessionID = String.Empty;

      if (!IsValidSize(ref cmnd))
        return false;

      if (!IsValidCommand(cmnd, CommandTransmit.UpdateSessionID))
        return false;

      if (cmnd.Length < 4)
        return false;

      int offset = 4;

      sessionID = TK16LDataUtils.DataToString(cmnd, offset, cmnd.Length - offset); offset += sessionID.Length;

      return true;
    }

    /// <summary>
    /// One-byte payload holding the error code.
    /// </summary>
    public byte[] CommandUpdateSessionID(ErrorCode errorCode)
    {
      int offset = 0;

      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset += 1;

      return GetCommandData(CommandReceive.UpdateSessionID, _buffer, offset);
    }

    /// <summary>
    /// A keep-alive is a bare header in both directions.
    /// </summary>
    public bool DecodeKeepAlive(byte[] cmnd)
    {
      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.KeepAlive))
        return false;
      if (cmnd.Length != 4)
        return false;
      return true;
    }

    /// <summary>
    /// Header-only reply, with neither CRC nor encryption.
    /// </summary>
    public byte[] CommandKeepAlive()
    {
      return GetCommandData(CommandReceive.KeepAlive, null, 0);
    }

    /// <summary>
    /// After the header come a 2-byte day count, a count byte, and then that many 3-byte entries
    /// (type byte, 2-byte period). Each entry is bounds-checked before it is read, so a count of 2
    /// needs at least 13 bytes. A count of 0 yields an empty array, and bytes past the last entry
    /// are ignored.
    /// </summary>
    public bool DecodeSetServerParams2(byte[] cmnd,
      out ushort serverDeactivateTimeDays,
      out ServerParameter2[] serverParams)
    {
      serverDeactivateTimeDays = 0;
      serverParams = null;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.SetServerParams2))
        return false;
      if (cmnd.Length < 7)
        return false;

      int offset = 4;
      try
      {
        serverDeactivateTimeDays = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        int subParams = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;
        serverParams = new ServerParameter2[subParams];
        for (int i = 0; i < subParams; i++)
        {
          // On this early return serverParams keeps the partly filled array, so callers must go by
          // the result rather than the out value.
          if (offset + 1 + 2 > cmnd.Length)
            return false;
          serverParams[i].DataType = (ServerParamterType2)TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;
          serverParams[i].LivePeriodMin = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        }
      }
      catch
      {
        // Any exception thrown while reading becomes false instead of propagating.
        return false;
      }

      return true;
    }

    /// <summary>
    /// One-byte payload holding the error code.
    /// </summary>
    public byte[] CommandSetServerParams2(ErrorCode errorCode)
    {
      int offset = 0;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset += 1;
      return GetCommandData(CommandReceive.SetServerParamsComplete2, _buffer, offset);
    }

    /// <summary>
    /// From offset 4 the frame holds a name length byte and the name, a password length byte and
    /// the password, then 8 fixed bytes (2 keep-alive seconds, 2 time-out, 1 send mode, 2 maximum
    /// packet size, 1 packet count), and finally an optional byte whose non-zero value sets
    /// powerCrc. ServerRegister2 frames are never decrypted, but the CRC check in IsValidSize still
    /// uses the current PowerCrc setting.
    /// </summary>
    public bool DecodeServerRegister2(byte[] cmnd,
      out string serverName,
      out string password,
      out ushort keepAliveSec,
      out ushort keepAliveMaximumTimeOut,
      out SendDataMode sendDataMode,
      out ushort maximumPacketSize,
      out byte maximumPacketsCountWithOutQwitance,
      out bool powerCrc)
    {
      serverName = String.Empty;
      password = String.Empty;
      keepAliveSec = 0;
      keepAliveMaximumTimeOut = 0;
      sendDataMode = SendDataMode.AfterConfirm;
      maximumPacketSize = 0;
      maximumPacketsCountWithOutQwitance = 0;
      powerCrc = false;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ServerRegister2))
        return false;
      if (cmnd.Length < 5)
        return false;

      int offset = 4;
      try
      {
        int size = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;
        // Requires room for the name plus the password length byte after it; for example, a size
        // of 6 at offset 5 needs 12 bytes.
        if (offset + size + 1 > cmnd.Length)
          return false;
        serverName = TK16LDataUtils.DataToString(cmnd, offset, size); offset += serverName.Length;
        size = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;

        // Requires the password plus the 8 bytes of fixed fields (the 6 + 2 in the sum); the
        // powerCrc byte is optional, so it is not counted here.
        if (offset + size +
          6 +
          2 > cmnd.Length)
          return false;

        password = TK16LDataUtils.DataToString(cmnd, offset, size); offset += password.Length;
        keepAliveSec = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        keepAliveMaximumTimeOut = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        sendDataMode = (SendDataMode)TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;
        maximumPacketSize = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        maximumPacketsCountWithOutQwitance = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;
        // When the frame ends right after the packet count, powerCrc stays false.
        if (offset < cmnd.Length)
        {
          powerCrc = TK16LDataUtils.DataToByte(cmnd, offset) > 0; offset += 1;
        }
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// The payload is the error byte, the version, a 2-byte byte count and the info text encoded as
    /// UTF-16 with Encoding.Unicode. So "ab" adds 4 bytes, giving a 9-byte payload. A null Info
    /// sends a count of 0 and no text. ServerRegisterComplete2 is never encrypted by
    /// GetCommandData; it is only CRC-protected when PowerCrc is on.
    /// </summary>
    public byte[] CommandServerRegister2(ErrorCode errorCode, UInt16 version, string Info)
    {
      int offset = 0;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset++;
      TK16LDataUtils.UInt16ToData(version, ref _buffer, offset); offset += 2;

      UInt16 lenInfo = 0;
      byte[] arrInfo = null;
      if (Info != null)
      {
        arrInfo = Encoding.Unicode.GetBytes(Info);
        lenInfo = (UInt16)arrInfo.Length;
      }
      TK16LDataUtils.UInt16ToData(lenInfo, ref _buffer, offset); offset += 2;
      if (lenInfo > 0)
        TK16LDataUtils.CopyArray(arrInfo, 0, ref _buffer, offset, lenInfo);
      offset += lenInfo;

      return GetCommandData(CommandReceive.ServerRegisterComplete2, _buffer, offset);
    }

    /// <summary>
    /// After the packet number and module type (the 9-byte minimum includes the ID length byte),
    /// the device ID has a one-byte length prefix and everything after it is initialization data.
    /// When nothing follows the ID, initializationData is an empty array, not null.
    /// </summary>
    public bool DecodeModuleInitializeDevice2(byte[] cmnd,
      out ushort packetNumber,
      out ushort moduleType,
      out byte[] deviceID,
      out byte[] initializationData)
    {
      packetNumber = 0;
      moduleType = 0;
      deviceID = null;
      initializationData = null;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleInitializeDevice2))
        return false;
      if (cmnd.Length < 9)
        return false;

      int offset = 4;
      try
      {
        packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        int size = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;

        if (offset + size > cmnd.Length)
          return false;

        deviceID = new byte[size];
        TK16LDataUtils.CopyArray(cmnd, offset, ref deviceID, 0, size); offset += deviceID.Length;
        initializationData = new byte[cmnd.Length - offset];
        TK16LDataUtils.CopyArray(cmnd, offset, ref initializationData, 0, cmnd.Length - offset); offset += initializationData.Length;
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// The device ID and answer lengths are written as single bytes. The answer block (its length
    /// byte plus its bytes) is added only when both kernelResult and moduleResult are OK; otherwise
    /// the payload ends after the two result bytes, at 7 bytes plus the ID.
    /// </summary>
    public byte[] CommandModuleInitializeDevice2(ushort packetNumber,
      ushort moduleType,
      byte[] deviceID,
      ErrorCode kernelResult,
      ErrorCode moduleResult,
      byte[] initializationAnswer)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += 2;
      TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += 2;

      byte sizeData = 0;
      if (deviceID != null)
        sizeData = (byte)deviceID.Length;

      TK16LDataUtils.ByteToData(sizeData, ref _buffer, offset); offset += 1;
      if (sizeData > 0)
        TK16LDataUtils.CopyArray(deviceID, 0, ref _buffer, offset, sizeData);
      offset += sizeData;

      TK16LDataUtils.ByteToData((byte)kernelResult, ref _buffer, offset); offset += 1;
      TK16LDataUtils.ByteToData((byte)moduleResult, ref _buffer, offset); offset += 1;

      if (kernelResult == ErrorCode.OK && moduleResult == ErrorCode.OK)
      {
        sizeData = 0;
        if (initializationAnswer != null)
          sizeData = (byte)initializationAnswer.Length;

        TK16LDataUtils.ByteToData(sizeData, ref _buffer, offset); offset += 1;
        if (sizeData > 0)
          TK16LDataUtils.CopyArray(initializationAnswer, 0, ref _buffer, offset, sizeData);
        offset += sizeData;
      }

      return GetCommandData(CommandReceive.ModuleInitializeDeviceResult2, _buffer, offset);
    }

    /// <summary>
    /// Reads the packet number, the module type and a device ID with a one-byte length prefix;
    /// bytes after the ID are ignored.
    /// </summary>
    public bool DecodeModuleDeInitializeDevice2(byte[] cmnd,
      out ushort packetNumber,
      out ushort moduleType,
      out byte[] deviceID)
    {
      packetNumber = 0;
      moduleType = 0;
      deviceID = null;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleDeInitializeDevice2))
        return false;
      if (cmnd.Length < 9)
        return false;

      int offset = 4;
      try
      {
        packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

        int size = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;
        deviceID = new byte[size];
        TK16LDataUtils.CopyArray(cmnd, offset, ref deviceID, 0, size); offset += deviceID.Length;
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Uses the same prefix as CommandModuleInitializeDevice2, followed only by the two result
    /// bytes, so the payload is 7 bytes plus the device ID.
    /// </summary>
    public byte[] CommandModuleDeInitializeDevice2(ushort packetNumber,
      ushort moduleType,
      byte[] deviceID,
      ErrorCode kernelResult,
      ErrorCode moduleResult)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += 2;
      TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += 2;
      int sizeData = 0;
      if (deviceID != null)
        sizeData = deviceID.Length;
      TK16LDataUtils.ByteToData((byte)sizeData, ref _buffer, offset); offset += 1;
      if (sizeData > 0)
        TK16LDataUtils.CopyArray(deviceID, 0, ref _buffer, offset, deviceID.Length);
      offset += sizeData;
      TK16LDataUtils.ByteToData((byte)kernelResult, ref _buffer, offset); offset += 1;
      TK16LDataUtils.ByteToData((byte)moduleResult, ref _buffer, offset); offset += 1;

      return GetCommandData(CommandReceive.ModuleDeInitializeDeviceResult2, _buffer, offset);
    }

    /// <summary>
    /// Unwraps a frame that starts with a 2-byte server-name length and the name itself. With a
    /// length of 3, the inner TK16L frame starts at byte 5; it is copied out and passed whole to
    /// DecodeModuleSynchronizeDescription2, which does all header, CRC and decryption checks.
    /// Nothing in the prefix is checked beyond its length.
    /// </summary>
    public bool DecodeModuleSynchronizeDescription2Xbee(
      byte[] cmnd,
      out String serverName,
      out ushort packetNumber,
      out ushort moduleType,
      out SynchronizeDescriptionBlock2[] descriptionBlocks)
    {
      serverName = null;
      packetNumber = 0;
      moduleType = 0;
      descriptionBlocks = null;

      if ((cmnd == null) || (cmnd.Length < 2))
        return false;

      int offset = 0;
      ushort serverNameSize = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

      if (cmnd.Length < offset + serverNameSize)
        return false;

      serverName = TK16LDataUtils.DataToString(cmnd, offset, serverNameSize); offset += serverNameSize;
      byte[] trueCmnd = new byte[cmnd.Length - offset];
      Buffer.BlockCopy(cmnd, offset, trueCmnd, 0, trueCmnd.Length);

      return DecodeModuleSynchronizeDescription2(trueCmnd, out packetNumber, out moduleType, out descriptionBlocks);
    }

    /// <summary>
    /// After the packet number and module type, blocks follow until the payload ends. Each block is
    /// a 2-byte size counting the bytes after it, the module type, an ID length byte, the ID, and
    /// then initialization data filling the rest of the size: a size of 10 with a 4-byte ID leaves
    /// 10 - 2 - 1 - 4 = 3 data bytes. A block starts only while more than two bytes remain, so an
    /// 8-byte frame gives an empty array.
    /// </summary>
    public bool DecodeModuleSynchronizeDescription2(byte[] cmnd,
      out ushort packetNumber,
      out ushort moduleType,
      out SynchronizeDescriptionBlock2[] descriptionBlocks)
    {
      packetNumber = 0;
      moduleType = 0;
      descriptionBlocks = null;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleSynchronizeDescription2))
        return false;
      if (cmnd.Length < 8)
        return false;

      int offset = 4;

      try
      {
        packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset +=2;
        moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        List<SynchronizeDescriptionBlock2> descriptionList = new List<SynchronizeDescriptionBlock2>();
        SynchronizeDescriptionBlock2 desBlock;

        int size = 0;
        int deviceIDSize = 0;
        while (offset + 2 < cmnd.Length)
        {
          size = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
          // The whole block must fit in the frame and hold at least its module type and ID length
          // byte.
          if ((offset + size > cmnd.Length) || ((offset + 2 + 1) > cmnd.Length))
            return false;

          desBlock = new SynchronizeDescriptionBlock2();
          desBlock.ModuleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
          deviceIDSize = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;

          if (offset + deviceIDSize > cmnd.Length)
            return false;
          
          desBlock.DeviceID = new byte[deviceIDSize];
          TK16LDataUtils.CopyArray(cmnd, offset, ref desBlock.DeviceID, 0, deviceIDSize); offset += deviceIDSize;

          // The same variable is reused for the data length; when it is zero or less,
          // InitializeData keeps its default and no bytes are consumed.
          deviceIDSize = size - 2 - 1 - deviceIDSize;
          if (deviceIDSize > 0)
          { 
            desBlock.InitializeData = new byte[deviceIDSize];
            TK16LDataUtils.CopyArray(cmnd, offset, ref desBlock.InitializeData, 0, deviceIDSize); offset += deviceIDSize;
          }
          descriptionList.Add(desBlock);
        }
        descriptionBlocks = descriptionList.ToArray();
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// The reply holds the packet number and error byte, then one block per result with no count
    /// field before them. Each block starts with a 2-byte size that excludes itself: 7 fixed bytes
    /// (2 module type, 1 ID length, 3 result bytes, 1 data length) plus the ID and the additional
    /// data, so a 4-byte ID with no data gives 11.
    /// </summary>
    public byte[] CommandModuleSynchronizeDescription2(ushort packetNumber, 
      ErrorCode errorCode,
      ref SynchronizeDescriptionBlockResult2[] resultBlocks)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += 2;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset += 1;
      int blockSize = 0;
      if (resultBlocks != null)
      {
        for (int i = 0; i < resultBlocks.Length; i++)
        {
          // Passes _buffer by reference along with the next write position before each block, so
          // the array may be swapped for another; the fields are then written to whatever _buffer
          // refers to.
          DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);
          blockSize = 0;
          if (resultBlocks[i].DeviceID != null)
            blockSize = resultBlocks[i].DeviceID.Length;
          if (resultBlocks[i].AdditionalData != null)
            blockSize += resultBlocks[i].AdditionalData.Length;
          blockSize = 7 + blockSize;
          TK16LDataUtils.UInt16ToData((ushort)blockSize, ref _buffer, offset); offset += 2;

          TK16LDataUtils.UInt16ToData(resultBlocks[i].ModuleType, ref _buffer, offset); offset += 2;

          blockSize = 0;
          if (resultBlocks[i].DeviceID != null)
            blockSize = resultBlocks[i].DeviceID.Length;
          TK16LDataUtils.ByteToData((byte)blockSize, ref _buffer, offset); offset += 1;
          if (blockSize > 0)
            TK16LDataUtils.CopyArray(resultBlocks[i].DeviceID, 0, ref _buffer, offset, blockSize);
          offset += blockSize;

          TK16LDataUtils.ByteToData((byte)resultBlocks[i].Operation, ref _buffer, offset); offset += 1;
          TK16LDataUtils.ByteToData((byte)resultBlocks[i].KernelResult, ref _buffer, offset); offset += 1;
          TK16LDataUtils.ByteToData((byte)resultBlocks[i].ModuleResult, ref _buffer, offset); offset += 1;

          blockSize = 0;
          if (resultBlocks[i].AdditionalData != null)
            blockSize = resultBlocks[i].AdditionalData.Length;
          TK16LDataUtils.ByteToData((byte)blockSize, ref _buffer, offset); offset += 1;
          if (blockSize > 0)
            TK16LDataUtils.CopyArray(resultBlocks[i].AdditionalData, 0, ref _buffer, offset, blockSize);
          offset += blockSize;
        }
      }

      return GetCommandData(CommandReceive.ModuleSynchronizeDescriptionResult2, _buffer, offset);
    }

    /// <summary>
    /// A state request carries no payload.
    /// </summary>
    public bool DecodeModulesState2(byte[] cmnd)
    {
      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.RequestModulesState2))
        return false;
      if (cmnd.Length != 4)
        return false;
      return true;
    }

    /// <summary>
    /// Starts with a count byte, then for each module: a 2-byte type, a version length byte and the
    /// version text, a 4-byte size and 1 state byte. The version length is its character count, and
    /// a null array sends a count of 0.
    /// </summary>
    public byte[] CommandModulesState2(ModuleStateBlock2[] modulesState)
    {
      int offset = 0;
      int blockCount = 0;
      if (modulesState != null)
        blockCount = modulesState.Length;

      TK16LDataUtils.ByteToData((byte)blockCount, ref _buffer, offset); offset += 1;

      int blockSize = 0;
      for (int i = 0; i < blockCount; i++)
      {
        TK16LDataUtils.UInt16ToData(modulesState[i].ModuleType, ref _buffer, offset); offset += 2;
        blockSize = 0;
        if (modulesState[i].Version != null)
          blockSize = modulesState[i].Version.Length;
        TK16LDataUtils.ByteToData((byte)blockSize, ref _buffer, offset); offset += 1;
        if (blockSize > 0)
        {
          TK16LDataUtils.StringToData(modulesState[i].Version, ref _buffer, offset);
          offset += blockSize;
        }
        TK16LDataUtils.UInt32ToData(modulesState[i].Size, ref _buffer, offset); offset += 4;
        TK16LDataUtils.ByteToData((byte)modulesState[i].State, ref _buffer, offset); offset += 1;
      }
      return GetCommandData(CommandReceive.ModulesStateResult2, _buffer, offset);
    }

    /// <summary>
    /// Exactly 8 bytes: the header, the packet number and the module type.
    /// </summary>
    public bool DecodeModuleInitialized2(byte[] cmnd,
      out ushort packetNumber,
      out ushort moduleType)
    {
      packetNumber = 0;
      moduleType = 0;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleRequestInitialized2))
        return false;
      if (cmnd.Length != 8)
        return false;
      int offset = 4;

      packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
      moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

      return true;
    }

    /// <summary>
    /// Packet number and a count byte, then for each block: the module type, a device ID with a
    /// one-byte length prefix and a 4-byte InitCRC, which is 7 bytes plus the ID.
    /// </summary>
    public byte[] CommandModuleInitialized2(ushort packetNumber, List<ModuleInitializedBlock2> initializedBlocks)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += 2;
      int blockCount = 0;
      if (initializedBlocks != null)
        blockCount = initializedBlocks.Count;
      TK16LDataUtils.ByteToData((byte)blockCount, ref _buffer, offset); offset += 1;

      int blockSize = 0;
      for (int i = 0; i < blockCount; i++)
      {
        TK16LDataUtils.UInt16ToData(initializedBlocks[i].ModuleType, ref _buffer, offset); offset += 2;
        blockSize = 0;
        if (initializedBlocks[i].DeviceID != null)
          blockSize = initializedBlocks[i].DeviceID.Length;
        TK16LDataUtils.ByteToData((byte)blockSize, ref _buffer, offset); offset += 1;
        if (blockSize > 0)
        {
          TK16LDataUtils.CopyArray(initializedBlocks[i].DeviceID, 0, ref _buffer, offset, blockSize);
          offset += blockSize;
        }
        TK16LDataUtils.UInt32ToData(initializedBlocks[i].InitCRC, ref _buffer, offset); offset += 4;
      }
      return GetCommandData(CommandReceive.ModuleRequestInitializedResult2, _buffer, offset);
    }

    /// <summary>
    /// Exactly 7 bytes: the header, the module type and one settings byte.
    /// </summary>
    public bool DecodeModuleStartDataTransfer2(byte[] cmnd, 
      out ushort moduleType,
      out byte settings)
    {
      moduleType = 0;
      settings = 0;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleStartDataTransfer2))
        return false;
      if (cmnd.Length != 7)
        return false;

      int offset = 4;

      moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
      settings = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;

      return true;
    }

    /// <summary>
    /// One-byte payload holding the error code.
    /// </summary>
    public byte[] CommandModuleStartDataTransfer2(ErrorCode errorCode)
    {
      int offset = 0;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset += 1;

      return GetCommandData(CommandReceive.ModuleStartDataTransferResult2, _buffer, offset);
    }

    /// <summary>
    /// A stop request carries no payload.
    /// </summary>
    public bool DecodeModuleStopDataTransfer2(byte[] cmnd)
    {
      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleStopDataTransfer2))
        return false;
      if (cmnd.Length != 4)
        return false;
      return true;
    }

    /// <summary>
    /// One-byte payload holding the error code.
    /// </summary>
    public byte[] CommandModuleStopDataTransfer2(ErrorCode errorCode)
    {
      int offset = 0;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset += 1;

      return GetCommandData(CommandReceive.ModuleStopDataTransferResult2, _buffer, offset);
    }

    /// <summary>
    /// Unwraps the server name the same way as DecodeModuleSynchronizeDescription2Xbee, then hands
    /// the inner frame to DecodeModuleDeviceTransaction2.
    /// </summary>
    public bool DecodeModuleDeviceTransaction2Xbee(
      byte[] cmnd,
      out String serverName,
      out ushort packetNumber, 
      out ushort moduleType,
      out byte[] deviceID,
      out byte[] command)
    {
      serverName = null;
      packetNumber = 0;
      moduleType = 0;
      deviceID = null;
      command = null;

      if ((cmnd == null) || (cmnd.Length < 2))
        return false;

      int offset = 0;
      ushort serverNameSize = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

      if (cmnd.Length < offset + serverNameSize)
        return false;

      serverName = TK16LDataUtils.DataToString(cmnd, offset, serverNameSize); offset += serverNameSize;
      byte[] trueCmnd = new byte[cmnd.Length - offset];
      Buffer.BlockCopy(cmnd, offset, trueCmnd, 0, trueCmnd.Length);

      return DecodeModuleDeviceTransaction2(trueCmnd,out packetNumber, out moduleType, out deviceID, out command);
    }

    /// <summary>
    /// After the packet number and module type come a device ID with a one-byte length prefix and a
    /// command with a two-byte length prefix. Each length is checked before copying; for example, a
    /// 3-byte ID at offset 9 requires 14 bytes, so that the command length can still be read.
    /// </summary>
    public bool DecodeModuleDeviceTransaction2(byte[] cmnd,
      out ushort packetNumber,
      out ushort moduleType,
      out byte[] deviceID,
      out byte[] command)
    {

      packetNumber = 0;
      moduleType = 0;
      deviceID = null;
      command = null;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleDeviceTransaction2))
        return false;
      if (cmnd.Length < 9)
        return false;

      int offset = 4;

      try
      {
        packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

        int size = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;

        if (offset + size + 2 > cmnd.Length)
          return false;

        deviceID = new byte[size];
        TK16LDataUtils.CopyArray(cmnd, offset, ref deviceID, 0, size); offset += deviceID.Length;
        size = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

        if (offset + size > cmnd.Length)
          return false;

        command = new byte[size];
        TK16LDataUtils.CopyArray(cmnd, offset, ref command, 0, size); offset += command.Length;
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// The payload is the packet number, module type, error byte, a one-byte ID length and the ID,
    /// then a 2-byte command length and the command: 8 bytes plus both arrays.
    /// </summary>
    public byte[] CommandModuleDeviceTransaction2(ushort packetNumber,
      ushort moduleType,
      ErrorCode errorCode,
      byte[] deviceID,
      byte[] command)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += 2;
      TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += 2;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset += 1;

      int size = 0;
      if (deviceID != null)
      {
        size = deviceID.Length;
      }
      TK16LDataUtils.ByteToData((byte)size, ref _buffer, offset); offset += 1;
      if (size > 0)
        TK16LDataUtils.CopyArray(deviceID, 0, ref _buffer, offset, size);
      offset += size;

      size = 0;
      if (command != null)
        size = command.Length;
      TK16LDataUtils.UInt16ToData((ushort)size, ref _buffer, offset); offset += 2;
      if (size > 0)
        TK16LDataUtils.CopyArray(command, 0, ref _buffer, offset, size);
      offset += size;

      return GetCommandData(CommandReceive.ModuleDeviceTransactionResult2, _buffer, offset);      
    }

    /// <summary>
    /// Uses the same layout as DecodeModuleDeviceTransaction2, but accepts frames whose code is
    /// CommandTransmit.ModuleDeviceCommand2.
    /// </summary>
    public bool DecodeModuleDeviceCommandQwitance2(
      byte[] cmnd,
      out ushort packetNumber,
      out ushort moduleType,
      out byte[] deviceID,
      out byte[] command)
    {
      packetNumber = 0;
      moduleType = 0;
      deviceID = null;
      command = null;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleDeviceCommand2))
        return false;
      if (cmnd.Length < 9)
        return false;

      int offset = 4;

      try
      {
        packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
        moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

        int size = TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;

        if (offset + size + 2 > cmnd.Length)
          return false;

        deviceID = new byte[size];
        TK16LDataUtils.CopyArray(cmnd, offset, ref deviceID, 0, size); offset += deviceID.Length;
        size = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

        if (offset + size > cmnd.Length)
          return false;

        command = new byte[size];
        TK16LDataUtils.CopyArray(cmnd, offset, ref command, 0, size); offset += command.Length;
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Unwraps the server name the same way as the other Xbee decoders, then hands the inner frame
    /// to DecodeModuleDeviceCommandQwitance2.
    /// </summary>
    public bool DecodeModuleDeviceCommandQwitance2Xbee(
      byte[] cmnd,
      out String serverName,
      out ushort packetNumber,
      out ushort moduleType,
      out byte[] deviceID,
      out byte[] command)
    {
      serverName = null;
      packetNumber = 0;
      moduleType = 0;
      deviceID = null;
      command = null;

      if ((cmnd == null) || (cmnd.Length < 2))
        return false;

      int offset = 0;
      ushort serverNameSize = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

      if (cmnd.Length < offset + serverNameSize)
        return false;

      serverName = TK16LDataUtils.DataToString(cmnd, offset, serverNameSize); offset += serverNameSize;
      byte[] trueCmnd = new byte[cmnd.Length - offset];
      Buffer.BlockCopy(cmnd, offset, trueCmnd, 0, trueCmnd.Length);

      return DecodeModuleDeviceCommandQwitance2(trueCmnd, out packetNumber, out moduleType, out deviceID, out command);
    }

    /// <summary>
    /// Sent under CommandReceive.ModuleDeviceCommandQwitance2; the payload is the packet number and
    /// the error byte.
    /// </summary>
    public byte[] CommandModuleDeviceCommand2(ushort packetNumber, ErrorCode errorCode)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += 2;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset += 1;

      return GetCommandData(CommandReceive.ModuleDeviceCommandQwitance2, _buffer, offset);      
    }

    /// <summary>
    /// Accepts CommandTransmit.ModuleDeviceCommandQwitance2 frames of exactly 7 bytes holding the
    /// packet number and error code.
    /// </summary>
    public bool DecodeModuleDeviceCommand2(byte[] cmnd, out ushort packetNumber, out ErrorCode errorCode)
    {
      packetNumber = 0;
      errorCode = ErrorCode.OK;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleDeviceCommandQwitance2))
        return false;
      if (cmnd.Length != 7)
        return false;

      int offset = 4;

      packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
      errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset += 1;
      return true;
    }

    /// <summary>
    /// Sent under CommandReceive.ModuleDeviceCommand2: the packet number, then blocks with no count
    /// field, each a module type, a device ID with a one-byte length prefix and a command with a
    /// two-byte length prefix. With null dataBlocks only the packet number is sent.
    /// </summary>
    public byte[] CommandModuleDeviceCommandQwitance2(ushort packetNumber, ModuleOperationBlock2[] dataBlocks)
    {
      int offset = 0;
      TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += 2;

      int blockSize = 0;
      if (dataBlocks != null)
      {
        for (int i = 0; i < dataBlocks.Length; i++)
        {
          DataUtils.CheckBufferSize(ref _buffer, offset + 1, true);
          TK16LDataUtils.UInt16ToData(dataBlocks[i].ModuleType, ref _buffer, offset); offset += 2;
          blockSize = 0;
          if (dataBlocks[i].DeviceID != null)
            blockSize = dataBlocks[i].DeviceID.Length;
          TK16LDataUtils.ByteToData((byte)blockSize, ref _buffer, offset); offset += 1;
          if (blockSize > 0)
          {
            TK16LDataUtils.CopyArray(dataBlocks[i].DeviceID, 0, ref _buffer, offset, blockSize);
            offset += blockSize;
          }

          blockSize = 0;
          if (dataBlocks[i].Command != null)
            blockSize = dataBlocks[i].Command.Length;
          TK16LDataUtils.UInt16ToData((ushort)blockSize, ref _buffer, offset); offset += 2;
          if (blockSize > 0)
          {
            TK16LDataUtils.CopyArray(dataBlocks[i].Command, 0, ref _buffer, offset, blockSize);
            offset += blockSize;
          }
        }
      }

      return GetCommandData(CommandReceive.ModuleDeviceCommand2, _buffer, offset);
    }

    /// <summary>
    /// Accepts a bare-header frame with code RequestTimeZoneInfo2.
    /// </summary>
    public bool DecodeRequestTimeZoneInfoResult2(byte[] cmnd)
    {
      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.RequestTimeZoneInfo2))
        return false;
      if (cmnd.Length != 4)
        return false;
      return true;
    }

    /// <summary>
    /// The payload is an 8-byte date, a time-zone name with a one-byte length prefix, a server name
    /// with a one-byte length prefix, and two more 8-byte dates: 26 bytes plus both names. Each
    /// name length is its character count, and a null name sends a length of 0.
    /// </summary>
    public byte[] CommandRequestTimeZoneInfo2(DateTime? dateTime, string timeZone, string serverName, DateTime? oldDateTime, DateTime? newDateTime)
    {
      int offset = 0;
      TK16LDataUtils.DateTime1900ToData(dateTime, ref _buffer, offset); offset += 8;
      int size = 0;
      if (timeZone != null)
        size = timeZone.Length;
      TK16LDataUtils.ByteToData((byte)size, ref _buffer, offset); offset += 1;
      if (size > 0)
      {
        TK16LDataUtils.StringToData(timeZone, ref _buffer, offset);
        offset += size;
      }

      size = 0;
      if (serverName != null)
        size = serverName.Length;
      TK16LDataUtils.ByteToData((byte)size, ref _buffer, offset); offset += 1;
      if (size > 0)
      {
        TK16LDataUtils.StringToData(serverName, ref _buffer, offset);
        offset += size;
      }

      TK16LDataUtils.DateTime1900ToData(oldDateTime, ref _buffer, offset); offset += 8;
      TK16LDataUtils.DateTime1900ToData(newDateTime, ref _buffer, offset); offset += 8;

      return GetCommandData(CommandReceive.RequestTimeZoneInfoResult2, _buffer, offset);
    }

    /// <summary>
    /// Exactly 14 bytes: the header, packet number, module type, a 4-byte begin position and a
    /// 2-byte maximum portion size.
    /// </summary>
    public bool DecodeModuleRequestDescription(byte[] cmnd, out ushort packetNumber, out ushort moduleType, out uint beginPosition, out ushort maxSizePortion)
    {
      packetNumber = 0;
      moduleType = 0;
      beginPosition = 0;
      maxSizePortion = 0;

      if (!IsValidSize(ref cmnd))
        return false;
      if (!IsValidCommand(cmnd, CommandTransmit.ModuleRequestDescription))
        return false;
      if (cmnd.Length != 14)
        return false;

      int offset = 4;

      packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
      moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;
      beginPosition = TK16LDataUtils.DataToUInt32(cmnd, offset); offset += 4;
      maxSizePortion = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += 2;

      return true;
    }

    /// <summary>
    /// A fixed 15-byte part (packet number, module type, error byte, total description size, begin
    /// position, 2-byte compressed length) is followed by the description after zlib compression. A
    /// null or empty description sends a length of 0. Both size fields are copied from the caller
    /// as given.
    /// </summary>
    public byte[] CommandModuleRequestDescription(ushort packetNumber, ushort moduleType, ErrorCode errorCode, uint sizeDescription, uint beginPosition, byte[] description)
    {
      int offset = 0;

      TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += 2;
      TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += 2;
      TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset += 1;
      TK16LDataUtils.UInt32ToData(sizeDescription, ref _buffer, offset); offset += 4;
      TK16LDataUtils.UInt32ToData(beginPosition, ref _buffer, offset); offset += 4;

      byte[] compressedDescription = CompressData(description);

      int descriptionSize = 0;

      if (compressedDescription != null)
        descriptionSize = compressedDescription.Length;
      TK16LDataUtils.UInt16ToData((ushort)descriptionSize, ref _buffer, offset); offset += 2;

      if (descriptionSize > 0)
        TK16LDataUtils.CopyArray(compressedDescription, 0, ref _buffer, offset, descriptionSize);
      offset += descriptionSize;

      return GetCommandData(CommandReceive.ModuleRequestDescription, _buffer, offset);
    }

    /// <summary>
    /// Returns an empty array for null or empty input. Otherwise it writes the data to a zlib
    /// stream at best compression in 2000-byte pieces (4500 bytes go as 2000, 2000 and 500) and
    /// returns the stream's bytes after Complete. The finally block closes both streams even if a
    /// write throws.
    /// </summary>
    private static byte[] CompressData(byte[] data)
    {
      byte[] result = new byte[0];
      if ((data == null) || (data.Length == 0))
        return result;

      MemoryStream memStream = new MemoryStream();
      ZOutputStream compressor = new ZOutputStream(memStream, zlibConst.Z_BEST_COMPRESSION);
      try
      {
        int blockSize = 2000;
        int offset = 0;
        while (offset < data.Length)
        {
          if (offset + blockSize > data.Length)
            blockSize = data.Length - offset;

          compressor.Write(data, offset, blockSize);
          offset += blockSize;
        }

        compressor.Complete();
        result = memStream.ToArray();
      }
      finally
      {
        compressor.Close();
        memStream.Close();
      }

      return result;
    }

    /// <summary>
    /// Builds the outgoing frame from the first length bytes of data. When PowerCrc is on and there
    /// is a payload, the length field counts the payload plus 2 CRC bytes, so a length of 3 gives a
    /// 9-byte frame with a length field of 5. The payload is encrypted in place before copying
    /// unless the code is Login or ServerRegisterComplete2 or the payload is under 8 bytes. The CRC
    /// then covers the header and the already-encrypted payload, the order IsValidSize undoes.
    /// </summary>
    private byte[] GetCommandData(CommandReceive command, byte[] data, int length)
    {
      int lengthData = length;
      if (PowerCrc && (data != null) && (length > 0))
        lengthData += 2;

      byte[] result = new byte[lengthData + 4];
      int offset = 0;
      TK16LDataUtils.UInt16ToData((ushort)command, ref result, offset);
      TK16LDataUtils.UInt16ToData((ushort)lengthData, ref result, offset + 2);

      if ((data != null) && (length >= 8) && (command != CommandReceive.Login) && (command != CommandReceive.ServerRegisterComplete2) && (PowerCryptoKey != null))
      {
        int byteBlock = 8;
        unsafe
        {
          fixed (byte* initPtr = data)
          {
            for (int i = 0; i <= length - 8; i += byteBlock)
            {
              _crypto.des_encrypt(initPtr + i);
              byteBlock += 8;
            }
          }
        }
      }

      if ((data != null) && (length > 0))
      {
        TK16LDataUtils.CopyArray(data, 0, ref result, offset + 4, length);
        if (PowerCrc)
        {
          offset += 4 + length;
          // The CRC covers every byte before its own two and is written right after the payload,
          // at offset 4 + length.
          ushort crc = DataUtils.CRC16(result, result.Length - 2);
          TK16LDataUtils.UInt16ToData(crc, ref result, offset);
        }

        // A _buffer grown past 1024 bytes by this build is swapped for a fresh 512-byte array;
        // result already holds the copy of its contents.
        if ((data == _buffer) && (_buffer.Length > 1024))
          _buffer = new byte[BufferSize];
      }

      
      return result;
    }

    /// <summary>
    /// Checks that the array length equals the length field plus 4. With PowerCrc and a non-empty
    /// payload, it compares the last two bytes with the CRC16 of everything before them and
    /// replaces data with a copy that lacks them: a length field of 10 in a 14-byte frame gives a
    /// 12-byte array and a length of 8. Then, with a key set and at least 8 payload bytes, it
    /// decrypts the payload after the header in place, except for Login and ServerRegister2. It
    /// runs before IsValidCommand, so decryption happens even when the caller then rejects the
    /// code.
    /// </summary>
    private bool IsValidSize(ref byte[] data)
    {
      if (data == null)
        return false;
      if (data.Length < 4)
        return false;
      int length = TK16LDataUtils.DataToUInt16(data, 2, false);
      if (data.Length != (length + 4))
        return false;

      if ((length > 0) && PowerCrc)
      {
        ushort crc = DataUtils.CRC16(data, length + 4 - 2);

        if (crc != TK16LDataUtils.DataToUInt16(data, length + 4 - 2))
          return false;

        // This copy is why data is passed by ref: callers then see the shortened array, and their
        // size checks exclude the CRC.
        byte[] data2 = new byte[(length - 2) + 4];
        TK16LDataUtils.CopyArray(data, 0, ref data2, 0, data2.Length);

        data = data2;
        length -= 2;
      }

      if (length >= 8 && PowerCryptoKey != null)
      {
        CommandTransmit command = (CommandTransmit)TK16LDataUtils.DataToUInt16(data, 0, false);
        switch (command)
        {
          case CommandTransmit.Login: 
          case CommandTransmit.ServerRegister2:
            break;
          default:
            {
              int byteBlock = 8;
              unsafe
              {
                // Without a CRC, data is still the caller's own array here, so the caller's bytes
                // are changed to plaintext.
                fixed (byte* initPtr = data)
                {
                  for (int i = 0; i < length - 8; i += byteBlock)
                  {
                    _crypto.des_decrypt(initPtr + i + 4);
                    byteBlock += 8;
                  }
                }
              }
            }
            break;
        }
      }

      return true;
    }

    /// <summary>
    /// Compares the first two bytes, read the same way as in IsValidSize, with the expected code;
    /// CRC stripping and decryption leave the header untouched.
    /// </summary>
    private static bool IsValidCommand(byte[] data, CommandTransmit command)
    {
      if (data == null)
        return false;
      if (data.Length < 4)
        return false;

      CommandTransmit t = (CommandTransmit)TK16LDataUtils.DataToUInt16(data, 0, false);

      return t == command;
    }
  }
}
