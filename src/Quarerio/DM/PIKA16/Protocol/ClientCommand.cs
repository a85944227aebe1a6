/*
 * Builds the byte frames sent to a PIKA16 device and parses the frames it sends back. Each
 * Command* method writes fields into the shared _buffer through DataUtils, advancing a running
 * offset from 0, and returns the range written. Each Decode* method reads a reply field by field
 * from offset 0, checks its two-byte identifier first and reports success as a bool, with results
 * in out parameters. The reply identifiers checked here are 0x81–0x86; for each request built here
 * the matching identifier is the request identifier plus 0x80, e.g. 2 and 0x82. Every builder and
 * parser except DecodeInit locks on the instance, and every multi-byte value uses the _firstHigh
 * byte order.
 */
using System;
using Quarerio.Common.Shared;
using System.IO.Ports;

namespace Quarerio.DM.PIKA16.Protocol
{
	/// <summary>
	/// формирование и декодирование команд
	/// </summary>
	public class ClientCommand
	{
		#region чтение/запись параметров

        /// <summary>
        /// параметры в МЭК 104-32
        /// мл., ст.
        /// </summary>
        private const bool _firstHigh = true;

		/// <summary>
		/// Scratch array reused by every builder: each call writes from offset 0 and only bytes up
		/// to its final offset are returned, so leftovers from an earlier, longer frame are never
		/// sent. It is passed by ref down to the helpers, so if a helper replaces the array, the
		/// replacement is stored back in this field.
		/// </summary>
		private byte[] _buffer = new byte[100];

		#region CommandInit, DecodeInit

		/// <summary>
		/// команда инициализации
		/// </summary>
		public byte[] CommandInit(LineAddress lineAddress, byte baseAddress, byte periodPollTS, byte periodPollTIR,
				ParamsTS[] paramsTS, ParamsTIR[] paramsTIR, ParamsTIT[] paramsTIT)
		{
			// Held for the whole build because _buffer and its offset sequence must not interleave
			// with another call on the same instance.
			lock (this)
			{
				int offset = 0;
                // Line address block: a length byte that counts itself, the line type and
                // type-specific fields, then four link-parameter bytes outside that length (see
                // LineAddressToData).
                LineAddressToData(lineAddress, ref _buffer, ref offset);			//BL_PLATA, CDF_TASDU, BK_PORT, NU1, NU2
				DataUtils.ByteToData(baseAddress, ref _buffer, ref offset);		 //адрес устройства
				DataUtils.ByteToData(periodPollTS, ref _buffer, ref offset);		//период опроса ТС
				DataUtils.ByteToData(periodPollTIR, ref _buffer, ref offset);	//период опроса ТИ
				//параметры ТС
				{
					// Bit n-1 of the mask marks TS number n (1–16). A null array gives mask 0 and
					// no entries.
					ushort mask = Common.GetMaskTS(paramsTS);	//маска
					DataUtils.UInt16ToData(mask, ref _buffer, ref offset, _firstHigh);
					if (paramsTS != null)
					{
						// One MinDelayImpulse byte for every element in array order, whether or
						// not its Number produced a mask bit.
						for (int i = 0; i < paramsTS.Length; i++)
						{
							DataUtils.ByteToData(paramsTS[i].MinDelayImpulse, ref _buffer, ref offset);
						}
					}
				}
				//параметры ТИР (УМТ)
				{
					ushort mask = Common.GetMaskTIR(paramsTIR);	//маска
					DataUtils.UInt16ToData(mask, ref _buffer, ref offset, _firstHigh);
					if (paramsTIR != null)
					{
						// Each TIR record is 5 bytes: MeasureTime (2), shift word (2),
						// MinDelayImpulse (1).
						for (int i = 0; i < paramsTIR.Length; i++)
						{
							DataUtils.UInt16ToData(paramsTIR[i].MeasureTime, ref _buffer, ref offset, _firstHigh);
							//время сдвига
							ushort shiftTime = paramsTIR[i].ShiftTime;
							if (paramsTIR[i].UseAbsoluteTime)
							{
								// Bit 15 of the shift word carries the absolute-time flag, leaving
								// the low 15 bits for the shift; e.g. ShiftTime 300 with
								// UseAbsoluteTime becomes 33068 (0x812C).
								shiftTime += 1 << 15;
							}
							DataUtils.UInt16ToData(shiftTime, ref _buffer, ref offset, _firstHigh);
							DataUtils.ByteToData(paramsTIR[i].MinDelayImpulse, ref _buffer, ref offset);
						}
					}
				}
				//параметры ТИТ (термосопротивления)
				{
					ushort mask = Common.GetMaskTIT(paramsTIT); //маска
					DataUtils.UInt16ToData(mask, ref _buffer, ref offset, _firstHigh);
					if (paramsTIT != null)
					{
						// Each TIT record is 15 bytes: PollPeriod (2), shift word with the same
						// bit-15 flag (2), KoeffGain (1), then five 2-byte values.
						for (int i = 0; i < paramsTIT.Length; i++)
						{
							//период опроса 
							DataUtils.UInt16ToData(paramsTIT[i].PollPeriod, ref _buffer, ref offset, _firstHigh);
							//время сдвига
							ushort shiftTime = paramsTIT[i].ShiftTime;
							if (paramsTIT[i].UseAbsoluteTime)
							{
								shiftTime += 1 << 15;
							}
							DataUtils.UInt16ToData(shiftTime, ref _buffer, ref offset, _firstHigh);
							//параметры ТИТ-я
							DataUtils.ByteToData(paramsTIT[i].KoeffGain, ref _buffer, ref offset);
							// The calibration value and the four ADC limits follow in a fixed
							// order: calibration, max-max, max, min, min-min.
							DataUtils.UInt16ToData(paramsTIT[i].KoeffCalibr, ref _buffer, ref offset, _firstHigh);
							DataUtils.UInt16ToData(paramsTIT[i].MaxMaxADC, ref _buffer, ref offset, _firstHigh);
							DataUtils.UInt16ToData(paramsTIT[i].MaxADC, ref _buffer, ref offset, _firstHigh);
							DataUtils.UInt16ToData(paramsTIT[i].MinADC, ref _buffer, ref offset, _firstHigh);
							DataUtils.UInt16ToData(paramsTIT[i].MinMinADC, ref _buffer, ref offset, _firstHigh);
						}
					}
				}
				//данные
				byte[] data = DataUtils.GetData(_buffer, 0, offset);
				// The frame is the range [0, offset) of _buffer, taken through GetData.
				return data;
			}
		}

		/// <summary>
		/// декодировать команду инициализации прибора
		/// </summary>
		public bool DecodeInit(byte[] cmnd)
		{
			// Reports success without reading cmnd, even when it is null.
			return true;
		}

		#endregion

		#region TS
		/// <summary>
		/// команда инициализации ТС
		/// </summary>
		public byte[] CommandInitTS(EnabledTS[] enabledTS)
		{
			lock (this)
			{
				int offset = 0;
				// Identifier 1. DecodeStateTS accepts 0x81, this value plus 0x80.
				DataUtils.UInt16ToData(1, ref _buffer, ref offset, _firstHigh);	//идентификатор команды - инициализация ТС
				//разрешённые ТС
				{
					// Uses the EnabledTS overload of GetMaskTS. The frame is just the identifier
					// and this mask.
					ushort mask = Common.GetMaskTS(enabledTS);	//маска
					DataUtils.UInt16ToData(mask, ref _buffer, ref offset, _firstHigh);
				}
				//данные
				byte[] data = DataUtils.GetData(_buffer, 0, offset);
				return data;
			}
		}

		/// <summary>
		/// декодировать состояние ТС
		/// </summary>
		public bool DecodeStateTS(byte[] cmnd, out DateTime? dateTime, out EnabledTS[] enabledTS)
		{
			lock (this)
			{
				// Outputs are set before any check so every false return leaves them defined. A
				// failure after the time has been read still leaves dateTime set.
				dateTime = null;
				enabledTS = null;
				if (cmnd == null)
				{
					return false;
				}
				int offset = 0;
				//идентификатор команды - инициализация ТС
				ushort nnnIDentif;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out nnnIDentif))
				{
					return false;
				}
				// A reply of any other type is rejected here, so it is never misread as a TS
				// state.
				if (nnnIDentif != 0x81)
				{
					return false;
				}
				//время
				if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
				{
					return false;
				}
				//разрешённые ТС
				ushort mask;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out mask))
				{
					return false;
				}
				// Expands the mask into numbered entries; e.g. mask 0x0009 gives numbers 1 and 4.
				enabledTS = Common.GetEnabledTS(mask);
				return true;
			}
		}

		#endregion

		#region TIR

		/// <summary>
		/// команда опроса ТИ
		/// </summary>
		public byte[] CommandPollTIR(byte number)
		{
			lock (this)
			{
				int offset = 0;
				// Identifier 2 followed by a one-byte TIR number; DecodePollTIR accepts 0x82.
				DataUtils.UInt16ToData(2, ref _buffer, ref offset, _firstHigh); //идентификатор команды - опрос ТИР
				DataUtils.ByteToData(number, ref _buffer, ref offset);			//номер ТИР
				//данные
				byte[] data = DataUtils.GetData(_buffer, 0, offset);
				return data;
			}
		}

		/// <summary>
		/// декодировать значение ТИР
		/// </summary>
		public bool DecodePollTIR(byte[] cmnd, out DateTime? dateTime, out byte number, out ushort measureTime,
			out UInt32 tirValue, out QualityTIR qualityTIR)
		{
			lock (this)
			{
				dateTime = null;
				number = 0;
				measureTime = 0;
				tirValue = 0x0;
				// These defaults are what the caller sees on any false return, unless the field
				// was read before the failing step.
				qualityTIR = new QualityTIR();
				if (cmnd == null)
				{
					return false;
				}
				int offset = 0;
				//идентификатор команды - опрос ТИ
				ushort nnnIDentif;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out nnnIDentif))
				{
					return false;
				}
				// Reply layout after the identifier: time, TIR number, 16-bit measure time, 32-bit
				// value, quality byte.
				if (nnnIDentif != 0x82)
				{
					return false;
				}
				//время
				if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
				{
					return false;
				}
				//номер ТИ
				if (!DataUtils.DataToByte(cmnd, ref offset, out number))
				{
					return false;
				}
				//время измерения
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out measureTime))
				{
					return false;
				}
				//значение ТИР
				if (!DataUtils.DataToUInt32(cmnd, ref offset, _firstHigh, out tirValue))
				{
					return false;
				}
				//достоверность ТИР
				byte qualityTIRByte;
				if (!DataUtils.DataToByte(cmnd, ref offset, out qualityTIRByte))
				{
					return false;
				}
				// The quality byte is converted by a cast only after every earlier field has been
				// read.
				qualityTIR = (QualityTIR)qualityTIRByte;
				return true;
			}
		}

		#endregion

		#region TIT

		/// <summary>
		/// команда опроса ТИТ
		/// </summary>
		public byte[] CommandPollTIT(byte number)
		{
			lock (this)
			{
				int offset = 0;
				// Identifier 3 followed by a one-byte TIT number; DecodePollTIT accepts 0x83.
				DataUtils.UInt16ToData(3, ref _buffer, ref offset, _firstHigh); //идентификатор команды - опрос ТИТ
				DataUtils.ByteToData(number, ref _buffer, ref offset);			//номер ТИТ
				//данные
				byte[] data = DataUtils.GetData(_buffer, 0, offset);
				return data;
			}
		}

		/// <summary>
		/// декодировать значение ТИТ
		/// </summary>
		public bool DecodePollTIT(byte[] cmnd, out DateTime? dateTime, out byte number,
			out ushort titValue, out QualityTIT qualityTIT)
		{
			lock (this)
			{
				dateTime = null;
				number = 0;
				titValue = 0x0;
				qualityTIT = new QualityTIT();
				if (cmnd == null)
				{
					return false;
				}
				int offset = 0;
				//идентификатор команды - опрос ТИТ
				ushort nnnIDentif;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out nnnIDentif))
				{
					return false;
				}
				// Unlike a TIR reply, a TIT reply has no measure time, and its value is 16 bits
				// rather than 32.
				if (nnnIDentif != 0x83)
				{
					return false;
				}
				//время
				if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
				{
					return false;
				}
				//номер ТИТ
				if (!DataUtils.DataToByte(cmnd, ref offset, out number))
				{
					return false;
				}
				//значение ТИТ
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out titValue))
				{
					return false;
				}
				//достоверность ТИТ
				byte qualityTITByte;
				if (!DataUtils.DataToByte(cmnd, ref offset, out qualityTITByte))
				{
					return false;
				}
				qualityTIT = (QualityTIT)qualityTITByte;
				return true;
			}
		}

		#endregion

		#region Event

		/// <summary>
		/// команда опроса сообщения о событии
		/// </summary>
		public byte[] CommandPollPIKA16()
		{
			lock (this)
			{
				int offset = 0;
				// Identifier 4 with no further fields; DecodeEventPIKA16 accepts 0x84.
				DataUtils.UInt16ToData(4, ref _buffer, ref offset, _firstHigh);	//идентификатор команды - опрос сообщения о событии
				//данные
				byte[] data = DataUtils.GetData(_buffer, 0, offset);
				return data;
			}
		}

		/// <summary>
		/// декодировать сообщение о событии
		/// </summary>
		public bool DecodeEventPIKA16(byte[] cmnd, out DateTime? dateTime, out EventPIKA16 eventPIKA16)
		{
			lock (this)
			{
				dateTime = null;
				// On a false return this still holds ResetPIKA16, which looks the same as a real
				// reset event, so the bool must be checked first.
				eventPIKA16 = EventPIKA16.ResetPIKA16;
				if (cmnd == null)
				{
					return false;
				}
				int offset = 0;
				//идентификатор команды - опрос сообщения о событии
				ushort nnnIDentif;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out nnnIDentif))
				{
					return false;
				}
				if (nnnIDentif != 0x84)
				{
					return false;
				}
				//время
				if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
				{
					return false;
				}
				//сообщение о событии
				byte eventPIKA16Byte;
				if (!DataUtils.DataToByte(cmnd, ref offset, out eventPIKA16Byte))
				{
					return false;
				}
				// Casting a byte to an enum does no range check, so codes with no named member
				// pass through as unnamed values.
				eventPIKA16 = (EventPIKA16)eventPIKA16Byte;
				return true;
			}
		}

		/// <summary>
		/// декодировать сообщение о событии (связь)
		/// </summary>
		public bool DecodeEventPIKA16(byte[] cmnd, out DateTime? dateTime, out StateLink stateLink)
		{
			// The StateLink out type selects this overload. It parses link-state replies with
			// identifier 0x85, and no builder here sends a matching request.
			lock (this)
			{
				dateTime = null;
				// As in the other overload, Connected is also what a failed parse returns, so
				// check the bool first.
				stateLink = StateLink.Connected;
				if (cmnd == null)
				{
					return false;
				}
				int offset = 0;
				//идентификатор команды - сообщение о событии (связь)
				ushort nnnIDentif;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out nnnIDentif))
				{
					return false;
				}
				if (nnnIDentif != 0x85)
				{
					return false;
				}
				//время
				if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
				{
					return false;
				}
				//состояние связи
				byte stateLinkByte;
				if (!DataUtils.DataToByte(cmnd, ref offset, out stateLinkByte))
				{
					return false;
				}
				stateLink = (StateLink)stateLinkByte;
				return true;
			}
		}

		#endregion

		#region StatePIKA

		/// <summary>
		/// команда опроса состояния ПИКА16
		/// </summary>
		public byte[] CommandPollStatePIKA16()
		{
			lock (this)
			{
				int offset = 0;
				// Identifier 6 with no further fields; DecodePollStatePIKA16 accepts 0x86.
				DataUtils.UInt16ToData(6, ref _buffer, ref offset, _firstHigh);	//идентификатор команды - опрос состояния ПИКА16
				//данные
				byte[] data = DataUtils.GetData(_buffer, 0, offset);
				return data;
			}
		}

		/// <summary>
		/// декодировать состояние ПИКА16
		/// </summary>
		public bool DecodePollStatePIKA16(byte[] cmnd, out DateTime? dateTime, out StatePIKA16 statePIKA16)
		{
			lock (this)
			{
				dateTime = null;
				// A failure partway through returns false with this object partly filled up to the
				// failing field.
				statePIKA16 = new StatePIKA16();
				if (cmnd == null)
				{
					return false;
				}
				int offset = 0;
				//идентификатор команды - опрос состояния ПИКА
				ushort nnnIDentif;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out nnnIDentif))
				{
					return false;
				}
				if (nnnIDentif != 0x86)
				{
					return false;
				}
				//время
				if (!DataUtils.DataToDateTime1900(cmnd, ref offset, _firstHigh, out dateTime))
				{
					return false;
				}
				//состояние обмена
				byte state;
				// After identifier and time: link-state byte, TS count, 16-bit TS mask, TIT count
				// with 3 bytes per entry, TIR count with 5 bytes per entry.
				if (!DataUtils.DataToByte(cmnd, ref offset, out state))
				{
					return false;
				}
				// The byte variable state is reused for the link state and for each of the three
				// counts.
				statePIKA16.StateLink = (StateLink)state;
				//количество ТС
				if (!DataUtils.DataToByte(cmnd, ref offset, out state))
				{
					return false;
				}
				// The count byte alone sets the array length, from 0 to 255.
				statePIKA16.ValuesTS = new ValueTS[state];
				//значения ТС
				ushort mask;
				if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out mask))
				{
					return false;
				}
				// TS values come from the single mask, not from per-entry records: entry i gets
				// number i+1 and bit i; e.g. count 3 with mask 0x0005 gives TS1 on, TS2 off, TS3
				// on.
				for (int i = 0; i < state; i++)
				{
					statePIKA16.ValuesTS[i].Number = (byte)(i + 1);
					statePIKA16.ValuesTS[i].Value = DataUtils.IsSetBit(mask, (byte)i);
				}
				//количество ТИТ
				if (!DataUtils.DataToByte(cmnd, ref offset, out state))
				{
					return false;
				}
				// TIT entries carry their own numbers, so they need not be contiguous. Each number
				// and value is read directly into its array element.
				statePIKA16.ValuesTIT = new ValueTIT[state];
				//значения ТИТ
				for (int i = 0; i < state; i++)
				{
					//номер
					if (!DataUtils.DataToByte(cmnd, ref offset, out statePIKA16.ValuesTIT[i].Number))
					{
						return false;
					}
					//значение
					if (!DataUtils.DataToUInt16(cmnd, ref offset, _firstHigh, out statePIKA16.ValuesTIT[i].Value))
					{
						return false;
					}
				}
				//количество ТИР
				if (!DataUtils.DataToByte(cmnd, ref offset, out state))
				{
					return false;
				}
				// TIR entries follow the same pattern as TIT entries, but each value is 32 bits.
				statePIKA16.ValuesTIR = new ValueTIR[state];
				//значения ТИР
				for (int i = 0; i < state; i++)
				{
					//номер
					if (!DataUtils.DataToByte(cmnd, ref offset, out statePIKA16.ValuesTIR[i].Number))
					{
						return false;
					}
					//значение
					if (!DataUtils.DataToUInt32(cmnd, ref offset, _firstHigh, out statePIKA16.ValuesTIR[i].Value))
					{
						return false;
					}
				}
				// Bytes after the last TIR entry are not checked and are ignored.
				return true;
			}
		}

		#endregion
        #endregion

		#region вспомогательные

		/// <summary>
		/// структура - данные в структуру - линии
		/// </summary>
		private void LinkParamsToData(UInt32 baud, Parity parity, StopBits stopBits, byte dataBits,
			ref byte[] data, ref int offset)
		{
			//BaudRate
			byte baudByte;
			// Maps the rate to a table index 0–15; e.g. 19200 gives 8. Any rate not listed falls
			// back to 6, the same code as 9600.
			switch (baud)
			{
				case 110: baudByte = 0; break;
				case 300: baudByte = 1; break;
				case 600: baudByte = 2; break;
				case 1200: baudByte = 3; break;
				case 2400: baudByte = 4; break;
				case 4800: baudByte = 5; break;
				case 9600: baudByte = 6; break;
				case 14400: baudByte = 7; break;
				case 19200: baudByte = 8; break;
				case 28800: baudByte = 9; break;
				case 38400: baudByte = 10; break;
				case 56000: baudByte = 11; break;
				case 57600: baudByte = 12; break;
				case 76800: baudByte = 13; break;
				case 115200: baudByte = 14; break;
				case 230400: baudByte = 15; break;
				default:
					baudByte = 6; break;
			}
			DataUtils.ByteToData(baudByte, ref data, ref offset);
			//Parity
			byte parityByte;
			// Odd, Even, Mark and Space encode as 4–7, and None as 0.
			switch (parity)
			{
				case Parity.Odd: parityByte = 4; break;
				case Parity.Even: parityByte = 5; break;
				case Parity.Mark: parityByte = 6; break;
				case Parity.Space: parityByte = 7; break;
				default: //Parity.None
					parityByte = 0; break;
			}
			DataUtils.ByteToData(parityByte, ref data, ref offset);
			//StopBits
			byte stopByte;
			// OnePointFive is 1 and Two is 2; One, and any other value including None, encode as
			// 0.
			switch (stopBits)
			{
				case StopBits.OnePointFive: stopByte = 1; break;
				case StopBits.Two: stopByte = 2; break;
				default: //StopBits.One
					stopByte = 0; break;
			}
			DataUtils.ByteToData(stopByte, ref data, ref offset);
			//DataBits
			byte dataBitsByte;
			// 7, 6 and 5 data bits encode as 1, 2 and 3; 8 and any other value encode as 0.
			switch (dataBits)
			{
				case 7: dataBitsByte = 1; break;
				case 6: dataBitsByte = 2; break;
				case 5: dataBitsByte = 3; break;
				default: //DataBits.8
					dataBitsByte = 0; break;
			}
			DataUtils.ByteToData(dataBitsByte, ref data, ref offset);
		}

		/// <summary>
		/// структура адреса линии в массив байтов
		/// </summary>
		private void LineAddressToData(LineAddress lineAddress, ref byte[] data, ref int offset)
		{
			// Records where the length byte sits so that it can be filled in once the
			// variable-size fields are written.
			int lenghtOffset = offset;
			DataUtils.ByteToData(0, ref data, ref offset);	// будет длина структуры
			DataUtils.ByteToData((byte)lineAddress.LineType, ref data, ref offset);
			switch (lineAddress.LineType)
			{
				case LineType.RS485:
					DataUtils.ByteToData(lineAddress.RS485Number, ref data, ref offset);
					break;
				case LineType.IP485:
					IpAddressToData(lineAddress.IPAddress, ref data, ref offset);
					DataUtils.UInt16ToData(lineAddress.TcpPort, ref data, ref offset, _firstHigh);
					DataUtils.ByteToData(lineAddress.IP485LineNumber, ref data, ref offset);
					break;
				case LineType.RS232:
					DataUtils.ByteToData(lineAddress.RS232Number, ref data, ref offset);
					break;
			}
			// The length counts its own byte but not the link parameters written next. RS485 gives
			// 3 (length, type, number), IP485 with a four-field address gives 9 (1+1+4+2+1), and a
			// line type outside the three cases gives 2.
			data[lenghtOffset] = (byte)(offset - lenghtOffset);
			//Line Link Params
			LinkParamsToData(lineAddress.Baud, lineAddress.Parity, lineAddress.StopBits, lineAddress.DataBits,
				ref data, ref offset);
		}

		/// <summary>
		/// ip-адрес в массив байт
		/// </summary>
		private void IpAddressToData(string ipAddress, ref byte[] data, ref int offset)
		{
			// A null or empty address writes no bytes, so the enclosing length byte is four less
			// than for a full address.
			if (String.IsNullOrEmpty(ipAddress))
			{
				return;
			}
			string[] fields = ipAddress.Split('.');
			// Ensures room for one byte per dot-separated field, because the loop writes into data
			// by index.
			DataUtils.CheckBufferSize(ref data, offset + fields.Length);
			for (int i = 0; i < fields.Length; i++)
			{
				try
				{
					// Convert.ToByte throws on an empty, non-numeric or above-255 field; the catch
					// skips that field without advancing offset, so the length byte counts only
					// the fields actually written.
					data[offset] = Convert.ToByte(fields[i]);
					offset++;
				}
				catch { }
			}
        }
        #endregion
   }
}
