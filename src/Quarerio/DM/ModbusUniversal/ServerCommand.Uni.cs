/*
 * Encodes and decodes the messages of a protocol that carries Modbus requests. These cover an init
 * message describing a serial or IP line plus an optional remote route, queued Modbus commands
 * with period, timeout, link settings and an optional mask, state polling, clearing and deleting
 * commands, and value-check settings. Several messages start with a 16-bit code that decoders
 * compare against a fixed value and encoders write first. Every public method runs under
 * lock(this), because the encoders build their replies in the single shared _buffer and return the
 * used part through DataUtils.GetData. Multi-byte fields use _firstHigh as the byte-order flag.
 */
using System;
using Quarerio.Common.Shared;
using Quarerio.DM.Channel.Protocol;

namespace Quarerio.DM.ModbusUniversal
{
	public class ServerCommand
	{
        /// <summary>
        /// Scratch space that every encoder writes into. The lock(this) in each method stops two
        /// callers from writing it at the same time. Its size is fixed at 100 bytes.
        /// </summary>
        private byte[] _buffer = new byte[100];

	    private const bool _firstHigh = true;

		/// <summary>
		/// Parses the init message. The first block is length-prefixed: a length byte, a one-byte
		/// line type, then the fields for that type. RS485 and RS232 carry a line number, IP485
		/// carries an IPv4 address, port and line number, and TCPIP and ModbusTCP carry an address
		/// and port. A second, optional block gives a remote address, port and route.
		/// </summary>
		public bool DecodeInit(byte[] cmnd, out LineAddress lineAddress, out RemoteAddress remoteAddress)
		{
			lock (this)
			{
				lineAddress = new LineAddress();
                remoteAddress = new RemoteAddress();
				
				if (cmnd == null)
				{
					return false;
				}

				lineAddress.IPAddress = string.Empty;

				int offset = 0;
				int start = offset;

				byte len;
				if (!DataUtils.DataToByte(cmnd, ref offset, out len))
				{
					return false;
				}

				if (!DataUtils.DataToEnum(cmnd, ref offset, 1, out lineAddress.LineType))
				{
					return false;
				}

				// A line type that matches no case reads nothing further, and the jump to the end
				// of the block below still skips its bytes.
				switch (lineAddress.LineType)
				{
					case LineType.RS485:
						if (!DataUtils.DataToByte(cmnd, ref offset, out lineAddress.Rs485Number))
						{
							return false;
						}

						break;
					case LineType.IP485:
						if (!DataToIpAddress(cmnd, ref offset, out lineAddress.IPAddress))
						{
							return false;
						}

						if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out lineAddress.TcpPort))
						{
							return false;
						}

						if (!DataUtils.DataToByte(cmnd, ref offset, out lineAddress.IP485LineNumber))
						{
							return false;
						}

						break;
					case LineType.RS232:
						if (!DataUtils.DataToByte(cmnd, ref offset, out lineAddress.RS232Number))
						{
							return false;
						}

						break;
					case LineType.TCPIP:
					case LineType.ModbusTCP:
						if (!DataToIpAddress(cmnd, ref offset, out lineAddress.IPAddress))
						{
							return false;
						}

						if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out lineAddress.TcpPort))
						{
							return false;
						}

						break;

				}

				// The length byte counts the bytes after itself. Fields that ran past the block
				// fail the decode, and bytes left unread are skipped. For example, RS485 with len
				// 2 reads the type and the number, ending at offset 3, which equals start + 1 +
				// len.
				if (offset > start + 1 + len)
				{
					return false;
				}

			    offset = start + 1 + len;

			    remoteAddress.UseRemoteAddress = false;

                // If no bytes follow the line block there is no remote address, and the init is
                // still valid.
                if (offset >= cmnd.Length)
			    {
			        return true;
			    }

                start = offset;

                if (!DataUtils.DataToByte(cmnd, ref offset, out len))
                {
                    return false;
                }

                // A zero-length remote block leaves UseRemoteAddress false and reads nothing more.
                if (len > 0)
                {
                    remoteAddress.UseRemoteAddress = true;

                    if (!DataToIpAddress(cmnd, ref offset, out remoteAddress.IpAddress))
                    {
                        return false;
                    }

                    if (!DataUtils.DataToUInt16(cmnd, ref offset,_firstHigh,out remoteAddress.TcpPort))
                    {
                        return false;
                    }

                    if(!Quarerio.DM.Channel.Protocol.ProtocolCommon.DataToRouteParams(cmnd, ref offset, _firstHigh, out remoteAddress.Route))
                    {
                        return false;
                    }

                    if (offset > start + 1 + len)
                    {
                        return false;
                    }
                }

                return true;
			}
		}

		/// <summary>
		/// The init reply is just the result code as a single byte.
		/// </summary>
		public byte[] CommandInit(InitResultCode resultCode)
		{
			lock (this)
			{
				int offset = 0;
				DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);
				return DataUtils.GetData(_buffer, 0, offset);
			}
		}

		/// <summary>
		/// Parses a queued Modbus command made of code 181, the period, a timeout byte and link
		/// parameters. These are followed by a length-prefixed block holding the command ID and the
		/// raw Modbus bytes, then an optional mask block.
		/// </summary>
		public bool DecodeCommandModbus(byte[] cmnd, out CmndParams cmndParams)
		{
			lock (this)
			{
				cmndParams = new CmndParams();

				if (cmnd == null)
				{
					return false;
				}

				int offset = 0;

                ushort us;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out us))
				{
					return false;
				}

				if (us != 181)
				{
					return false;
				}

				if (!ProtocolCommon.DataToPeriod(cmnd, ref offset, ref cmndParams))
				{
					return false;
				}

				byte ch;

				if (!DataUtils.DataToByte(cmnd, ref offset, out ch))
				{
					return false;
				}

			    // The timeout byte is scaled by 15, so 10 gives 150. Values 252 to 255 instead map
			    // to fixed timeouts of 5000, 10000, 20000 and 30000. The largest scaled value, 251
			    // × 15 = 3765, fits in a ushort.
			    cmndParams.AnswerTimeout = (ushort) (ch*15);
			    if (ch == 255)
			    {
			        cmndParams.AnswerTimeout = 30000;
			    }
                if (ch == 254)
                {
                    cmndParams.AnswerTimeout = 20000;
                }
                if (ch == 253)
                {
                    cmndParams.AnswerTimeout = 10000;
                }
                if (ch == 252)
                {
                    cmndParams.AnswerTimeout = 5000;
                }

                if (!ProtocolCommon.DataToLinkParams(cmnd, ref offset, out cmndParams.Baudrate, out cmndParams.Parity, out cmndParams.StopBits, out cmndParams.DataBits))
				{
					return false;
				}

				byte len;
				if (!DataUtils.DataToByte(cmnd, ref offset, out len))
				{
					return false;
				}

				// The block length includes the two-byte command ID, so len 8 gives an ID and six
				// Modbus bytes. Lengths 0 and 1 carry no ID and are simply skipped.
				if (len >= 2)
				{
					if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out cmndParams.CmndID))
					{
						return false;
					}

					if (!DataUtils.DataToArray(cmnd, ref offset, ref cmndParams.CmndModbus, 0, len - 2))
					{
						return false;
					}
				}
				else
				{
					offset += len;
				}

				// The mask block is optional. Ending here returns true with the mask fields as the
				// new CmndParams left them.
				if (offset >= cmnd.Length)
				{
					return true;
				}

				// The mask block is a length byte, the mask offset, then len mask bytes. The
				// offset byte is read even when len is 0.
				if (!DataUtils.DataToByte(cmnd, ref offset, out len))
				{
					return false;
				}

				if (!DataUtils.DataToByte(cmnd, ref offset, out cmndParams.MaskOffset))
				{
					return false;
				}

				if (len > 0)
				{
					if (!DataUtils.DataToArray(cmnd, ref offset, ref cmndParams.Mask, 0, len))
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Builds the reply to a Modbus command: code 36, a timestamp, the result code, then a
		/// length byte covering the two-byte ID plus the Modbus reply bytes. This matches the block
		/// layout that DecodeCommandModbus reads. With a null reply the length is 2 and only the ID
		/// follows.
		/// </summary>
		public byte[] CommandCommandModbus(AnswerResultCode resultCode, DateTime? dateTime, ushort cmndID, byte[] cmndModbus)
		{
			lock (this)
			{
				int offset = 0;

                DataUtils.UInt16ToData(36, ref _buffer, ref offset, _firstHigh);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);
				
				DataUtils.ByteToData((byte)resultCode, ref _buffer, ref offset);

				byte len = 2;

				if (cmndModbus != null)
				{
					len += (byte)cmndModbus.Length;
				}

                DataUtils.ByteToData(len, ref _buffer, ref offset);

                DataUtils.UInt16ToData(cmndID, ref _buffer, ref offset, _firstHigh);

				if (cmndModbus != null)
				{
                    DataUtils.ArrayToData(cmndModbus, 0, ref _buffer, ref offset, cmndModbus.Length);
				}

				return DataUtils.GetData(_buffer, 0, offset);
			}
		}

		/// <summary>
		/// Accepts only a message whose first 16-bit field is 1.
		/// </summary>
		public bool DecodePollState(byte[] cmnd)
		{
			lock (this)
			{
				if (cmnd == null)
				{
					return false;
				}

				int offset = 0;

                ushort us;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out us))
				{
					return false;
				}

				if (us != 1)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Builds the state reply: code 129, a timestamp and a 16-bit item count, then for each
		/// item its stored command parameters and its last result. The field order differs from
		/// DecodeCommandModbus. Here the timeout is written as a full 16-bit value rather than the
		/// scaled byte, and the mask offset comes after the mask bytes.
		/// </summary>
		public byte[] CommandPollState(DateTime? dateTime, StateModbus[] stateModbus)
		{
			lock (this)
			{
				int offset = 0;

                DataUtils.UInt16ToData(129, ref _buffer, ref offset, _firstHigh);
                DataUtils.DateTime1900ToData(dateTime, ref _buffer, ref offset, _firstHigh);

                ushort count = (ushort) DataUtils.Length(stateModbus);
                DataUtils.UInt16ToData(count, ref _buffer, ref offset, _firstHigh);

				for (int i = 0; i < count; i++)
				{
				    DataUtils.UInt16ToData(stateModbus[i].CmndParams.CmndID, ref _buffer, ref offset, _firstHigh);

					ProtocolCommon.LinkParamsToData(stateModbus[i].CmndParams.Baudrate, stateModbus[i].CmndParams.Parity,
						stateModbus[i].CmndParams.StopBits, stateModbus[i].CmndParams.DataBits, ref _buffer, ref offset);

					ProtocolCommon.PeriodToData(stateModbus[i].CmndParams, ref _buffer, ref offset);

					byte len = (byte) DataUtils.Length(stateModbus[i].CmndParams.CmndModbus);

				    DataUtils.ByteToData(len, ref _buffer, ref offset);

                    DataUtils.ArrayToData(stateModbus[i].CmndParams.CmndModbus, 0, ref _buffer, ref offset, len);

					DataUtils.UInt16ToData(stateModbus[i].CmndParams.AnswerTimeout, ref _buffer, ref offset, _firstHigh);

					len = (byte) DataUtils.Length(stateModbus[i].CmndParams.Mask);
                    DataUtils.ByteToData(len, ref _buffer, ref offset);

				    DataUtils.ArrayToData(stateModbus[i].CmndParams.Mask, 0, ref _buffer, ref offset, len);
					DataUtils.ByteToData(stateModbus[i].CmndParams.MaskOffset, ref _buffer, ref offset);

                    // Each item ends with its own timestamp, its result code and a length-prefixed
                    // byte array taken from the state item.
                    DataUtils.DateTime2000ToData(stateModbus[i].DateTime, ref _buffer, ref offset, _firstHigh);
                    DataUtils.ByteToData((byte)stateModbus[i].ResultCode, ref _buffer, ref offset);

					len = (byte) DataUtils.Length(stateModbus[i].СmndModbus);
                    DataUtils.ByteToData(len, ref _buffer, ref offset);
                    DataUtils.ArrayToData(stateModbus[i].СmndModbus, 0, ref _buffer, ref offset, len);
				}

				return DataUtils.GetData(_buffer, 0, offset);
			}
		}

		/// <summary>
		/// Reads only the leading 16-bit code and casts it to CommandClient. Any value is accepted,
		/// so callers must check it.
		/// </summary>
		public bool DecodeCommand(byte[] cmnd, out CommandClient command)
		{
			lock (this)
			{
				command = CommandClient.None;

				if (cmnd == null)
				{
					return false;
				}

				int offset = 0;

                ushort us;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out us))
				{
					return false;
				}

                command = (CommandClient) us;

				return true;
			}
		}

		/// <summary>
		/// Request code 2 is answered by CommandClearCommands with code 130. In the same way 1
		/// pairs with 129 and 3 with 131, each reply code being the request code plus 128.
		/// </summary>
		public bool DecodeClearCommands(byte[] cmnd)
		{
			lock (this)
			{
				if (cmnd == null)
				{
					return false;
				}

				int offset = 0;

			    ushort us;
                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out us))
				{
					return false;
				}

				if (us != 2)
				{
					return false;
				}

				return true;
			}
		}

		public byte[] CommandClearCommands(ResultDelete resultDelete)
		{
			lock (this)
			{
				int offset = 0;
                DataUtils.UInt16ToData(130, ref _buffer, ref offset, _firstHigh);
                DataUtils.ByteToData((byte)resultDelete, ref _buffer, ref offset);

				return DataUtils.GetData(_buffer, 0, offset);
			}
		}

		/// <summary>
		/// Expects code 3 followed by the 16-bit ID of the command to delete.
		/// </summary>
		public bool DecodeDeleteCommand(byte[] cmnd, out ushort cmndID)
		{
			lock (this)
			{
				cmndID = 0;

				if (cmnd == null)
				{
					return false;
				}

				int offset = 0;

                ushort us;
                if (!DataUtils.DataToUInt16(cmnd, ref offset,_firstHigh, out us))
				{
					return false;
				}

				if (us != 3)
				{
					return false;
				}

				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out cmndID))
				{
					return false;
				}

				return true;
			}
		}

		public byte[] CommandDeleteCommand(ResultDelete resultDelete)
		{
			lock (this)
			{
				int offset = 0;
				DataUtils.UInt16ToData(131, ref _buffer, ref offset, _firstHigh);
				DataUtils.ByteToData((byte)resultDelete, ref _buffer, ref offset);

				return DataUtils.GetData(_buffer, 0, offset);
			}
		}

		/// <summary>
		/// Identifies check-value messages by their leading 16-bit code 65535.
		/// </summary>
		public bool IsCheckValue(byte[] cmnd)
		{
			lock (this)
			{
				int offset = 0;

	            ushort us;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out us))
				{
					return false;
				}

				return us == 65535;
			}
		}

		/// <summary>
		/// Parses check-value settings. The leading code is read but not compared, so IsCheckValue
		/// acts as the gate. A count byte is followed by that many entries. Each entry is a length
		/// byte, then the ID, check type, value offset, value type and data order. Delta entries
		/// add three values, Border entries add two, and any other type adds none.
		/// </summary>
		public bool DecodeCheckValue(byte[] cmnd, out CheckValueParams2[] checkParams)
		{
			lock (this)
			{
				checkParams = null;

				int offset = 0;

			    ushort us;

                if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out us))
				{
					return false;
				}

                byte count;
				if (!DataUtils.DataToByte(cmnd, ref offset, out count))
				{
					return false;
				}

				var list2 = new System.Collections.Generic.List<CheckValueParams2>();

				for (int i = 0; i < count; i++)
				{
					CheckValueParams2 check2 = new CheckValueParams2();

					byte len;
					if (!DataUtils.DataToByte(cmnd, ref offset, out len))
					{
						return false;
					}

					int start = offset;

					if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out check2.CmndID))
					{
						return false;
					}

                    byte ch;
                    if (!DataUtils.DataToByte(cmnd, ref offset, out ch))
                    {
                        return false;
                    }

				    check2.CheckType = (CheckValueType) ch;

					if (!DataUtils.DataToByte(cmnd, ref offset, out check2.OffsetValue))
					{
						return false;
					}

                    if (!DataUtils.DataToByte(cmnd, ref offset, out ch))
                    {
                        return false;
                    }
                   
                    check2.ValueType = (ValueType) ch;

                    if (!DataUtils.DataToByte(cmnd, ref offset, out ch))
                    {
                        return false;
                    }

                    check2.OrderData = (OrderData) ch;
                    
                    if (check2.CheckType == CheckValueType.Delta)
					{
						if (!ProtocolCommon.DataToValue(cmnd, ref offset, check2.ValueType, _firstHigh, out check2.DeltaValue))
						{
							return false;
						}

						if (!ProtocolCommon.DataToValue(cmnd, ref offset, check2.ValueType, _firstHigh, out check2.MinValue))
						{
							return false;
						}

						if (!ProtocolCommon.DataToValue(cmnd, ref offset, check2.ValueType, _firstHigh, out check2.MaxValue))
						{
							return false;
						}
					}
					else if (check2.CheckType == CheckValueType.Border)
					{
						if (!ProtocolCommon.DataToValue(cmnd, ref offset, check2.ValueType, _firstHigh, out check2.MinValue))
						{
							return false;
						}

						if (!ProtocolCommon.DataToValue(cmnd, ref offset, check2.ValueType, _firstHigh, out check2.MaxValue))
						{
							return false;
						}
					}

					// Moves to the next entry using the entry's length byte, which counts the
					// bytes after itself. Any extra bytes are skipped regardless of how much was
					// read.
					offset = start + len;

					list2.Add(check2);
				}

				checkParams = list2.ToArray();

				return true;
			}
		}

		private bool DataToIpAddress(byte[] data, ref int offset, out string ipAddress)
		{
			ipAddress = string.Empty;

			for (int i = 0; i < 4; i++)
			{
				byte val;
				if (!DataUtils.DataToByte(data, ref offset, out val))
				{
					return false;
				}

				if (i > 0)
				{
					ipAddress += ".";
				}

				ipAddress += val;
			}

			return true;
		}
	}
}
