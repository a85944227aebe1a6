/*
 * Builds and parses the byte messages exchanged with the module. Each Command method encodes a
 * request into the shared _buffer and returns the bytes up to the final offset. The matching
 * Decode method checks a reply's leading answer code and reads its fields in order. Most requests
 * start with a two-byte command code: 1 poll, 2 clear, 3 delete, 181 Modbus command. CommandInit
 * instead starts with length-prefixed address blocks. Every public method locks the instance,
 * because all encoders write into the same buffer and concurrent calls would interleave their
 * writes. Decoders return false as soon as a read fails or the answer code does not match.
 */
using System;
using Quarerio.Common.Shared;
using Quarerio.DM.Channel.Protocol;

namespace Quarerio.DM.ModbusUniversal
{
	public class ClientCommand
	{
		/// <summary>
		/// Scratch buffer reused by every encoder. It is passed by ref to DataUtils, and only the
		/// bytes up to the final offset are returned through GetData.
		/// </summary>
		private byte[] _buffer = new byte[100];
		
		/// <summary>
		/// Byte-order flag handed to every multi-byte DataUtils read and write in this class; being
		/// constant, encoding and decoding always use the same order.
		/// </summary>
		const bool _firstHigh = true;

		/// <summary>
		/// Создает команду Инициализация ЭУ в базовом режиме
		/// </summary>
		/// <returns>Массив байт, соответствующий команде</returns>
		public byte[] CommandInit(LineAddress lineAddress, RemoteAddress remoteAddress)
		{
			lock(this)
			{
				int offset = 0;
				
				// ptr marks where the address block's length byte goes. A zero is written there
				// first and overwritten once the block's size is known.
				int ptr = offset;
				DataUtils.ByteToData(0, ref _buffer, ref offset);
				DataUtils.ByteToData((byte)lineAddress.LineType, ref _buffer, ref offset);
					
				// Only these line types add fields after the type byte; any other LineType value
				// leaves a block holding just the type.
				switch (lineAddress.LineType)
				{
					case LineType.RS485:
						DataUtils.ByteToData(lineAddress.Rs485Number, ref _buffer, ref offset);
						break;
						
					case LineType.IP485:
						IpAddressToData(lineAddress.IPAddress, ref _buffer, ref offset);
						DataUtils.UInt16ToData(lineAddress.TcpPort, ref _buffer, ref offset, _firstHigh);
						DataUtils.ByteToData(lineAddress.IP485LineNumber, ref _buffer, ref offset);
						break;
						
					case LineType.RS232:
						DataUtils.ByteToData(lineAddress.RS232Number, ref _buffer, ref offset);
						break;
						
					case LineType.TCPIP:
					case LineType.ModbusTCP:
						IpAddressToData(lineAddress.IPAddress, ref _buffer, ref offset);
						DataUtils.UInt16ToData(lineAddress.TcpPort, ref _buffer, ref offset, _firstHigh);
						break;
				}
				
				// The length excludes the length byte itself. For RS485 the block is length, type,
				// number, so offset is 3 and the length is 3 - 0 - 1 = 2. For IP485 with a
				// four-part address it is 1 + 4 + 2 + 1 = 8.
				_buffer[ptr] = (byte) (offset - ptr - 1);
				
				ptr = offset;
				// This is the remote-address block. Its zero length byte is what stays in the
				// message when UseRemoteAddress is false.
				DataUtils.ByteToData(0, ref _buffer, ref offset);
				if (remoteAddress.UseRemoteAddress)
				{
					IpAddressToData(remoteAddress.IpAddress, ref _buffer, ref offset);
					DataUtils.UInt16ToData(remoteAddress.TcpPort, ref _buffer, ref offset, _firstHigh);
					// Fully qualified because the bare name ProtocolCommon resolves to the helper
					// class in this namespace, which has no route encoder.
					Quarerio.DM.Channel.Protocol.ProtocolCommon.RouteParamsToData(remoteAddress.Route, ref _buffer, ref offset, _firstHigh);
					_buffer[ptr] = (byte) (offset - ptr - 1);
				}

				return DataUtils.GetData(_buffer, 0, offset);
			}
		}
		
		/// <summary>
		/// Reads one result byte and casts it to InitResultCode with no range check. resultCode is
		/// OK on every false return, so the return value must be tested first.
		/// </summary>
		public bool DecodeInit(byte[] cmnd, out InitResultCode resultCode)
		{
			lock(this)
			{
				resultCode = InitResultCode.OK;
				if (cmnd == null)
					return false;
		
				int offset = 0;
				
				byte resultForCode;
				if (!DataUtils.DataToByte(cmnd, ref offset, out resultForCode))
					return false;
				resultCode = (InitResultCode)resultForCode;
				
				return true;
			}
		}
		
		public byte[] CommandModbus(CmndParams cmndParams)
		{
			lock(this)
			{
				int offset = 0;
				
				// 181 marks the Modbus command request; DecodeCommandModbus recognises its reply
				// by answer code 36.
				DataUtils.UInt16ToData(181, ref _buffer, ref offset, _firstHigh);
				
				ProtocolCommon.PeriodToData(cmndParams, ref _buffer, ref offset);
				
				// The timeout is sent in units of 15; for example, 3000 becomes 200. Values of
				// 5000 and above are sent as codes 252..255 instead of the quotient; a quotient
				// above 251 is sent as 252 (5000), the next timeout the module can read.
				byte answerTimeout = (byte)Math.Min(cmndParams.AnswerTimeout / 15, 252);
				// Thresholds are tested from the largest down so the highest match wins. For
				// example, 25000 fails the 30000 test and becomes 254.
				if (cmndParams.AnswerTimeout >= 30000)
					answerTimeout = 255;
				else if (cmndParams.AnswerTimeout >= 20000)
					answerTimeout = 254;
				else if (cmndParams.AnswerTimeout >= 10000)
					answerTimeout = 253;
				else if (cmndParams.AnswerTimeout >= 5000)
					answerTimeout = 252;
				DataUtils.ByteToData(answerTimeout, ref _buffer, ref offset);
			
				// Serial settings go out as four one-byte codes. Values missing from the tables in
				// ProtocolCommon fall back to defaults there.
				ProtocolCommon.LinkParamsToData(cmndParams.Baudrate, cmndParams.Parity, cmndParams.StopBits, cmndParams.DataBits, ref _buffer, ref offset);
				
				// The length byte counts the two-byte CmndID plus the Modbus payload. A 6-byte
				// payload gives 8; with no payload it is 2.
				byte l = 2;
				if (cmndParams.CmndModbus != null)
					l += (byte)cmndParams.CmndModbus.Length;
				DataUtils.ByteToData(l, ref _buffer, ref offset);
				
				DataUtils.UInt16ToData(cmndParams.CmndID, ref _buffer, ref offset, _firstHigh);
			
				if (cmndParams.CmndModbus != null)
				DataUtils.ArrayToData(cmndParams.CmndModbus, 0, ref _buffer, ref offset, cmndParams.CmndModbus.Length);
			
				byte k = 0;
				if (cmndParams.Mask != null) 
					k = (byte)cmndParams.Mask.Length;
				// The mask block (count, MaskOffset, mask bytes) is appended only for a non-empty
				// mask; otherwise the message ends after the payload.
				if (k > 0)
				{
					DataUtils.ByteToData(k, ref _buffer, ref offset);
					DataUtils.ByteToData(cmndParams.MaskOffset, ref _buffer, ref offset);
					if (cmndParams.Mask != null)
						DataUtils.ArrayToData(cmndParams.Mask, 0, ref _buffer, ref offset, cmndParams.Mask.Length);
				}
				
				return DataUtils.GetData(_buffer, 0, offset);
			}
		}
		
		/// <summary>
		/// All out values are set before any check, so every early return leaves them defined.
		/// cmndModbus stays null when the length byte is 2 or less, meaning only the command ID
		/// follows it.
		/// </summary>
		public bool DecodeCommandModbus(byte[] cmnd, out AnswerResultCode resultCode, out DateTime? dateTime, out ushort cmndID, out byte[] cmndModbus)
		{
			lock(this)
			{
				resultCode = AnswerResultCode.OK;
				dateTime = null;
				cmndID = 0;
				cmndModbus = null;
				
				if (cmnd == null)
					return false;
		
				int offset = 0;

				ushort answerFor;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out answerFor))
					return false;
				// Any reply other than answer code 36 is rejected before its body is read.
				if (answerFor != 36)
					return false;
				
				if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
					return false;
				
				byte resultForCmndByte;
				if (!DataUtils.DataToByte(cmnd, ref offset, out resultForCmndByte))
					return false;
				resultCode = (AnswerResultCode)resultForCmndByte;

				byte l;
				if (!DataUtils.DataToByte(cmnd, ref offset, out l))
					return false;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out cmndID))
					return false;
				// The length includes the two ID bytes just read, so the payload is l - 2 bytes.
				if (l > 2)
					if (!DataUtils.DataToArray(cmnd, ref offset, ref cmndModbus, 0, l-2))
						return false;
				
				return true;
			}
		}
		
		public byte[] CommandPollState()
		{
			lock(this)
			{
				int offset = 0;
				
				// The poll-state request is the bare code 1 with no parameters.
				DataUtils.UInt16ToData(1, ref _buffer, ref offset, _firstHigh);
				
				return DataUtils.GetData(_buffer, 0, offset);
			}
		}
		
		/// <summary>
		/// Expects answer code 129, a timestamp, a record count, then that many records. A count of
		/// zero gives an empty array and true. A failure part way returns false, leaving the partly
		/// filled array and the timestamp in the out parameters.
		/// </summary>
		public bool DecodePollState(byte[] cmnd, out DateTime? dateTime, out StateModbus[] stateModbus)
		{
			lock(this)
			{
				stateModbus = null;
				dateTime = null;
				if (cmnd == null)
					return false;
		
				int offset = 0;
				
				ushort answerFor;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out answerFor))
					return false;
				if (answerFor != 129)
					return false;
				
				if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
					return false;
				
				ushort number;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out number))
					return false;
				
				stateModbus = new StateModbus[number];
				
				byte b;
				// Each record's field order differs from CommandModbus. It reads the ID, link
				// codes, period, payload length and bytes, and a full two-byte AnswerTimeout
				// rather than the one-byte code. Then come the mask length and bytes, MaskOffset,
				// a timestamp read with DataToDateTime2000, the result code, and the reply length
				// and bytes.
				for (int i=0; i < number; i++)
				{
					if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out stateModbus[i].CmndParams.CmndID))
						return false;
					if (!ProtocolCommon.DataToLinkParams(cmnd, ref offset,
						out stateModbus[i].CmndParams.Baudrate, out stateModbus[i].CmndParams.Parity, out stateModbus[i].CmndParams.StopBits, out stateModbus[i].CmndParams.DataBits))
						return false;
					if (!ProtocolCommon.DataToPeriod(cmnd, ref offset, ref stateModbus[i].CmndParams))
						return false;					
					if (!DataUtils.DataToByte(cmnd, ref offset, out b))
						return false;
					if (!DataUtils.DataToArray(cmnd, ref offset, ref stateModbus[i].CmndParams.CmndModbus, 0, b))
						return false;

					if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out stateModbus[i].CmndParams.AnswerTimeout))
						return false;
					
					if (!DataUtils.DataToByte(cmnd, ref offset, out b))
						return false;
					if (!DataUtils.DataToArray(cmnd, ref offset, ref stateModbus[i].CmndParams.Mask, 0, b))
						return false;
					if (!DataUtils.DataToByte(cmnd, ref offset, out stateModbus[i].CmndParams.MaskOffset))
						return false;
					
					if (!DataUtils.DataToDateTime2000(cmnd, ref offset, _firstHigh, out stateModbus[i].DateTime))
						return false;
					
					byte resultForCmndByte;
					if (!DataUtils.DataToByte(cmnd, ref offset, out resultForCmndByte))
						return false;
					stateModbus[i].ResultCode = (AnswerResultCode)resultForCmndByte;
						
					if (!DataUtils.DataToByte(cmnd, ref offset, out b))
						return false;
					if (!DataUtils.DataToArray(cmnd, ref offset, ref stateModbus[i].СmndModbus, 0, b))
						return false;
				}
				
				return true;
			}
		}
		
		public byte[] CommandClearCommands()
		{
			lock(this)
			{
				int offset = 0;
				
				// The clear request is the bare code 2; its reply carries answer code 130.
				DataUtils.UInt16ToData(2, ref _buffer, ref offset, _firstHigh);
				
				return DataUtils.GetData(_buffer, 0, offset);
			}
		}
		
		public bool DecodeClearCommands(byte[] cmnd, out ResultDelete resultDelete)
		{
			lock(this)
			{
				resultDelete = ResultDelete.OK;
				if (cmnd == null)
					return false;
		
				int offset = 0;
				
				ushort answerFor;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out answerFor))
					return false;
				// 130 is the clear code 2 plus 128, the same step as poll (1 to 129) and delete (3
				// to 131).
				if (answerFor != 130)
					return false;
				
				byte resultDeleteB;
				if (!DataUtils.DataToByte(cmnd, ref offset, out resultDeleteB))
					return false;
				resultDelete = (ResultDelete)resultDeleteB;
				
				return true;
			}
		}
		
		/// <summary>
		/// The delete request is code 3 followed by the two-byte ID of the command to remove, four
		/// bytes in all.
		/// </summary>
		public byte[] CommandDeleteCommand(ushort cmndID)
		{
			lock(this)
			{
				int offset = 0;
				
				DataUtils.UInt16ToData(3, ref _buffer, ref offset, _firstHigh);
				DataUtils.UInt16ToData(cmndID, ref _buffer, ref offset, _firstHigh);
				
				return DataUtils.GetData(_buffer, 0, offset);
			}
		}
		
		public bool DecodeDeleteCommand(byte[] cmnd, out ResultDelete resultDelete)
		{
			lock(this)
			{
				resultDelete = ResultDelete.OK;
				if (cmnd == null)
					return false;
		
				int offset = 0;
				
				ushort answerFor;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out answerFor))
					return false;
				if (answerFor != 131)
					return false;
				
				byte resultDeleteB;
				if (!DataUtils.DataToByte(cmnd, ref offset, out resultDeleteB))
					return false;
				resultDelete = (ResultDelete)resultDeleteB;
				
				return true;
			}
		}

		private void IpAddressToData(string ipAddress, ref byte[] data, ref int offset)
		{
			if (String.IsNullOrEmpty(ipAddress))
				return;

			string[] bytes = ipAddress.Split('.');
			
			// Room is requested for one byte per part before data is written by index. Because
			// data is a ref parameter, any array CheckBufferSize assigns reaches the caller's
			// field.
			DataUtils.CheckBufferSize(ref data, offset + bytes.Length);
			
			for (int i = 0; i < bytes.Length; i++)
			{
				try
				{
					data[offset] = System.Convert.ToByte(bytes[i]);
					offset++;
				}
				catch
				{
				}
			}
		}
	}
}
