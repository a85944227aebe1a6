/*
 * Converts serial link settings, the poll period and typed values between their .NET forms and the
 * one-byte codes or raw fields of the module's messages. ClientCommand is the caller. Encoders
 * append at offset in a ref buffer and move offset forward. Decoders read from offset and return
 * false as soon as a DataUtils read fails; DataToLinkParams and DataToValue then leave the
 * defaults assigned at their top. Codes outside each table map to a fallback value instead of
 * failing, so decoding then re-encoding need not give back the original byte.
 */
using System;
using System.IO.Ports;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
	internal static class ProtocolCommon
	{
		/// <summary>
		/// Reads four bytes in order: baud index, parity, stop bits, data bits. Index 6 is 9600,
		/// and any index above 15 also yields 9600.
		/// </summary>
		public static bool DataToLinkParams(byte[] data, ref int offset, out uint baud, out Parity parity, out StopBits stopBits, out byte dataBits)
		{
			baud = 0;
			parity = Parity.None;
			stopBits = StopBits.None;
			dataBits = 0;
			
			byte baudrate;
			if (!DataUtils.DataToByte(data, ref offset, out baudrate))
				return false;
			
			switch (baudrate)
			{
				case 0: baud = 110; break;
				case 1: baud = 300; break;
				case 2: baud = 600; break;
				case 3: baud = 1200; break;
				case 4: baud = 2400; break;
				case 5: baud = 4800; break;
				case 6: baud = 9600; break;
				case 7: baud = 14400; break;
				case 8: baud = 19200; break;
				case 9: baud = 28800; break;
				case 10: baud = 38400; break;
				case 11: baud = 56000; break;
				case 12: baud = 57600; break;
				case 13: baud = 76800; break;
				case 14: baud = 115200; break;
				case 15: baud = 230400; break;
				default: baud = 9600; break;
			}
			
			byte parityB;
			if (!DataUtils.DataToByte(data, ref offset, out parityB))
				return false;
			// Only 0 and 4 to 7 carry meanings; 1 to 3 and all other values decode as Parity.None.
			switch (parityB)
			{
				case 0: parity = Parity.None; break;
				case 4: parity = Parity.Odd; break;
				case 5: parity = Parity.Even; break;
				case 6: parity = Parity.Mark; break;
				case 7: parity = Parity.Space; break;
				default: parity = Parity.None; break;
			}
			
			byte stopBitsB;
			if (!DataUtils.DataToByte(data, ref offset, out stopBitsB))
				return false;
			// An unknown stop-bit code decodes as StopBits.None. LinkParamsToData encodes None as
			// 0, so such a value comes back as One after a round trip.
			switch (stopBitsB)
			{
				case 0: stopBits = StopBits.One; break;
				case 1: stopBits = StopBits.OnePointFive; break;
				case 2: stopBits = StopBits.Two; break;
				default: stopBits = StopBits.None; break;
			}
			
			byte dataBitsB;
			if (!DataUtils.DataToByte(data, ref offset, out dataBitsB))
				return false;
			// Codes count down from eight bits: 0 is 8 and 3 is 5. An unknown code gives 0 data
			// bits.
			switch (dataBitsB)
			{
				case 0: dataBits = 8; break;
				case 1: dataBits = 7; break;
				case 2: dataBits = 6; break;
				case 3: dataBits = 5; break;
				default: dataBits = 0; break;
			}
			
			return true;
		}

		/// <summary>
		/// Inverse of DataToLinkParams, always writing four bytes. A baud rate not in the table,
		/// such as 250000, is sent as index 6 (9600), and an unlisted data-bit count is sent as 0,
		/// meaning 8.
		/// </summary>
		public static void LinkParamsToData(uint baud, Parity parity, StopBits stopBits, byte dataBits, ref byte[] data, ref int offset)
		{
			byte baudrate;
			switch (baud)
			{
				case 110: baudrate = 0; break;
				case 300: baudrate = 1; break;
				case 600: baudrate = 2; break;
				case 1200: baudrate = 3; break;
				case 2400: baudrate = 4; break;
				case 4800: baudrate = 5; break;
				case 9600: baudrate = 6; break;
				case 14400: baudrate = 7; break;
				case 19200: baudrate = 8; break;
				case 28800: baudrate = 9; break;
				case 38400: baudrate = 10; break;
				case 56000: baudrate = 11; break;
				case 57600: baudrate = 12; break;
				case 76800: baudrate = 13; break;
				case 115200: baudrate = 14; break;
				case 230400: baudrate = 15; break;
				default : baudrate = 6; break;
			}
			DataUtils.ByteToData(baudrate, ref data, ref offset);
			
			byte parityB;
			switch (parity)
			{
				case Parity.None: parityB = 0; break;
				case Parity.Odd: parityB = 4; break;
				case Parity.Even: parityB = 5; break;
				case Parity.Mark: parityB = 6; break;
				case Parity.Space: parityB = 7; break;
				default: parityB = 0; break;
			}
			DataUtils.ByteToData(parityB, ref data, ref offset);
			
			byte stopBitsB;
			switch (stopBits)
			{
				case StopBits.One: stopBitsB = 0; break;
				case StopBits.OnePointFive: stopBitsB = 1; break;
				case StopBits.Two: stopBitsB = 2; break;
				default: stopBitsB = 0; break;
			}
			DataUtils.ByteToData(stopBitsB, ref data, ref offset);
			
			byte dataBitsB;
			switch (dataBits)
			{
				case 8: dataBitsB = 0; break;
				case 7: dataBitsB = 1; break;
				case 6: dataBitsB = 2; break;
				case 5: dataBitsB = 3; break;
				default: dataBitsB = 0; break;
			}
			DataUtils.ByteToData(dataBitsB, ref data, ref offset);
		}

		/// <summary>
		/// Writes one byte. OnePoll takes precedence and sends 0. PermanentPoll sends 254 with a
		/// non-empty mask and 255 without one. Otherwise PollPeriod goes out unchanged, so a plain
		/// PollPeriod of 0, 254 or 255 reads back through DataToPeriod as one-shot or permanent.
		/// </summary>
		public static void PeriodToData(CmndParams cmndParams, ref byte[] data, ref int offset)
		{
			byte period;
			if (cmndParams.OnePoll)
				period = 0;
			else if (cmndParams.PermanentPoll)
			{
				if (cmndParams.Mask != null && cmndParams.Mask.Length > 0)
					period = 254;
				else
					period = 255;
			}
			else
				period = cmndParams.PollPeriod;

			DataUtils.ByteToData(period, ref data, ref offset);
		}
		
		/// <summary>
		/// The raw byte stays in PollPeriod and both flags are derived from it. The 254 versus 255
		/// distinction survives only in PollPeriod.
		/// </summary>
		public static bool DataToPeriod(byte[] data, ref int offset, ref CmndParams cmndParams)
		{
			if (!DataUtils.DataToByte(data, ref offset, out cmndParams.PollPeriod))
				return false;
			
			cmndParams.OnePoll = cmndParams.PollPeriod == 0;
			cmndParams.PermanentPoll = (cmndParams.PollPeriod == 255 || cmndParams.PollPeriod == 254);
			
			return true;
		}

		/// <summary>
		/// Reads one value of the requested type at offset and boxes it. For example,
		/// ValueType.BCD16 goes through DataToBCD16 with the given byte order and yields a boxed
		/// ushort. Byte, SByte and BCD8 ignore firstHigh.
		/// </summary>
		public static bool DataToValue(byte[] data, ref int offset, ValueType valueType, bool firstHigh, out object value)
		{
			value = null;
			
			if (valueType == ValueType.Byte)
			{
			 	byte valueByte;
				if (!DataUtils.DataToByte(data, ref offset, out valueByte))
					return false;
				value = valueByte;
			}
			else if (valueType == ValueType.SByte)
			{
			 	sbyte valueSByte;
				if (!DataUtils.DataToSByte(data, ref offset, out valueSByte))
					return false;
				value = valueSByte;
			}
			else if (valueType == ValueType.UInt16)
			{
			 	ushort valueUShort;
				if (!DataUtils.DataToUInt16(data, ref offset, firstHigh, out valueUShort))
					return false;
				value = valueUShort;
			}
			else if (valueType == ValueType.Int16)
			{
			 	short valueShort;
				if (!DataUtils.DataToInt16(data, ref offset, firstHigh, out valueShort))
					return false;
				value = valueShort;
			}
			else if (valueType == ValueType.UInt32)
			{
			 	uint valueUInt;
				if (!DataUtils.DataToUInt32(data, ref offset, firstHigh, out valueUInt))
					return false;
				value = valueUInt;
			}
			else if (valueType == ValueType.Int32)
			{
			 	int valueInt;
				if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out valueInt))
					return false;
				value = valueInt;
			}
			else if (valueType == ValueType.UInt64)
			{
			 	ulong valueULong;
				if (!DataUtils.DataToUInt64(data, ref offset, firstHigh, out valueULong))
					return false;
				value = valueULong;
			}
			else if (valueType == ValueType.Int64)
			{
			 	long valueLong;
				if (!DataUtils.DataToInt64(data, ref offset, firstHigh, out valueLong))
					return false;
				value = valueLong;
			}
			else if (valueType == ValueType.Single)
			{
			 	float valueFloat;
				if (!DataUtils.DataToSingle(data, ref offset, firstHigh, out valueFloat))
					return false;
				value = valueFloat;
			}
			else if (valueType == ValueType.Double)
			{
			 	double valueDouble;
				if (!DataUtils.DataToDouble(data, ref offset, firstHigh, out valueDouble))
					return false;
				value = valueDouble;
			}
			else if (valueType == ValueType.BCD8)
			{
			 	byte valueBCD8;
				if (!DataUtils.DataToBCD8(data, ref offset, out valueBCD8))
					return false;
				value = valueBCD8;
			}
			else if (valueType == ValueType.BCD16)
			{
			 	ushort valueBCD16;
				if (!DataUtils.DataToBCD16(data, ref offset, firstHigh, out valueBCD16))
					return false;
				value = valueBCD16;
			}
			else if (valueType == ValueType.BCD32)
			{
			 	uint valueBCD32;
				if (!DataUtils.DataToBCD32(data, ref offset, firstHigh, out valueBCD32))
					return false;
				value = valueBCD32;
			}
			else if (valueType == ValueType.BCD64)
			{
			 	ulong valueBCD64;
				if (!DataUtils.DataToBCD64(data, ref offset, firstHigh, out valueBCD64))
					return false;
				value = valueBCD64;
			}
			
			// A type not handled above leaves value null, so the method returns false without
			// moving offset.
			return (value != null);
		}
	}
}
