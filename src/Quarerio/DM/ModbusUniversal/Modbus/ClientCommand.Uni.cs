/*
 * Builds Modbus request frames and decodes the matching reply frames for the standard read and
 * write functions. Each Command method passes the slave address, function and arguments to
 * Common.CreateCommand, and each Decode method parses the reply to that request. The decoders
 * follow one pattern. They reset their outs, let Common.CheckCommand validate the frame for the
 * expected function, then read fields from the front with a running offset, skipping the function
 * byte. Any failed check returns false, with the outs left at their defaults or only partly
 * filled.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal.Modbus
{
	public class ClientCommand
	{
		public byte[] CommandReadCoils(byte address, ushort beginAddress, ushort count)
		{
			return Common.CreateCommand(address, Command.ReadCoils, beginAddress, count);
		}

		/// <summary>
		/// Parses a read-coils reply laid out as slave address, function code, byte count and
		/// packed coil bits. After the count is read the offset stays at 3, the first data byte,
		/// and Common.DataToBool indexes bits from there for each of the
		/// Common.CountDiscrets(count) entries. With a count of 2, for example, the frame must be
		/// at least 5 bytes long.
		/// </summary>
		public bool DecodeReadCoils(byte[] cmnd, out byte address, out bool[] data)
		{
			address = 0;
			data = null;

			if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(cmnd, Command.ReadCoils))
			{
				return false;
			}

			// Three bytes are the minimum for the address, function code and byte count read
			// below.
			if (cmnd.Length < 3)
			{
				return false;
			}

			int offset = 0;

			if (!DataUtils.DataToByte(cmnd, ref offset, out address))
			{
				return false;
			}

			// Skips the function code, which Common.CheckCommand has already checked.
			offset++;

			byte count;
			if (!DataUtils.DataToByte(cmnd, ref offset, out count))
			{
				return false;
			}

			// Rejects a frame shorter than its byte count claims, so the bit reads stay inside the
			// payload that follows the three header bytes.
			if (cmnd.Length < 3 + count)
			{
				return false;
			}
			
			data = new bool[Common.CountDiscrets(count)];

			for (int i = 0; i < data.Length; i++)
			{
				data[i] = Common.DataToBool(cmnd, offset, i);
			}

			return true;
		}

		public byte[] CommandReadDiscreteInputs(byte address, ushort beginAddress, ushort count)
		{
			return Common.CreateCommand(address, Command.ReadDiscreteInputs, beginAddress, count);
		}

		/// <summary>
		/// Same layout and checks as DecodeReadCoils, applied to discrete inputs.
		/// </summary>
		public bool DecodeReadDiscreteInputs(byte[] cmnd, out byte address, out bool[] data)
		{
			address = 0;
			data = null;

			if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(cmnd, Command.ReadDiscreteInputs))
			{
				return false;
			}

			if (cmnd.Length < 3)
			{
				return false;
			}

			int offset = 0;

			if (!DataUtils.DataToByte(cmnd, ref offset, out address))
			{
				return false;
			}

			offset++;

            byte count;
			if (!DataUtils.DataToByte(cmnd, ref offset, out count))
			{
				return false;
			}

			if (cmnd.Length < 3 + count)
			{
				return false;
			}

			data = new bool[Common.CountDiscrets(count)];

			for (int i = 0; i < data.Length; i++)
			{
				data[i] = Common.DataToBool(cmnd, offset, i);
			}

			return true;
		}

		public byte[] CommandReadHoldingRegisters(byte address, ushort beginAddress, ushort count)
		{
			return Common.CreateCommand(address, Command.ReadHoldingRegisters, beginAddress, count);
		}

		/// <summary>
		/// Parses a register reply. After the address, function and byte count, each register is a
		/// 16-bit value read with the true byte-order flag, and the offset advances across them.
		/// The number of registers comes from Common.CountRegisters(count). If a read fails
		/// partway, false is returned with data already allocated and partly filled.
		/// </summary>
		public bool DecodeReadHoldingRegisters(byte[] cmnd, out byte address, out ushort[] data)
		{
			address = 0;
			data = null;

			if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(cmnd, Command.ReadHoldingRegisters))
			{
				return false;
			}

			if (cmnd.Length < 3)
			{
				return false;
			}

			int offset = 0;

			if (!DataUtils.DataToByte(cmnd, ref offset, out address))
			{
				return false;
			}

			offset++;

			byte count;
			if (!DataUtils.DataToByte(cmnd, ref offset, out count))
			{
				return false;
			}

			if (cmnd.Length < 3 + count)
			{
				return false;
			}

			data = new ushort[Common.CountRegisters(count)];

			for (int i = 0; i < data.Length; i++)
			{
                if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out data[i]))
				{
					return false;
				}
			}

			return true;
		}

		public byte[] CommandReadInputRegisters(byte address, ushort beginAddress, ushort count)
		{
			return Common.CreateCommand(address, Command.ReadInputRegisters, beginAddress, count);
		}

		/// <summary>
		/// Same layout and checks as DecodeReadHoldingRegisters, applied to input registers.
		/// </summary>
		public bool DecodeReadInputRegisters(byte[] cmnd, out byte address, out ushort[] data)
		{
			address = 0;
			data = null;

			if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(cmnd, Command.ReadInputRegisters))
			{
				return false;
			}

			if (cmnd.Length < 3)
			{
				return false;
			}

			int offset = 0;

			if (!DataUtils.DataToByte(cmnd, ref offset, out address))
			{
				return false;
			}

			offset++;

            byte count;
			if (!DataUtils.DataToByte(cmnd, ref offset, out count))
			{
				return false;
			}

			if (cmnd.Length < 3 + count)
			{
				return false;
			}

			data = new ushort[Common.CountRegisters(count)];

			for (int i = 0; i < data.Length; i++)
			{
				if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out data[i]))
				{
					return false;
				}
			}

			return true;
		}

		public byte[] CommandWriteSingleCoil(byte address, ushort coilAddress, bool data)
		{
			return Common.CreateCommand(address, Command.WriteSingleCoil, coilAddress, data);
		}

		/// <summary>
		/// Parses the write-single-coil reply: address, function, then a 16-bit coil address and a
		/// 16-bit value.
		/// </summary>
		public bool DecodeWriteSingleCoil(byte[] cmnd, out byte address, out ushort coilAddress, out bool data)
		{
			address = 0;
			coilAddress = 0;
			data = false;

			if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(cmnd, Command.WriteSingleCoil, 8))
			{
				return false;
			}

			int offset = 0;

			if (!DataUtils.DataToByte(cmnd, ref offset, out address))
			{
				return false;
			}

			offset++;

			if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out coilAddress))
			{
				return false;
			}

            ushort us;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out us))
			{
				return false;
			}

            // Modbus encodes coil ON as 0xFF00 and OFF as 0x0000. Any other value fails the decode
            // and leaves data false.
            if (us == 0xFF00)
            {
                data = true;
            }
            else if (us == 0)
            {
                data = false;
            } 
            else
            {
                return false;
            }

			return true;
		}

		public byte[] CommandWriteSingleRegister(byte address, ushort registerAddress, ushort data)
		{
			return Common.CreateCommand(address, Command.WriteSingleRegister, registerAddress, data);
		}

		/// <summary>
		/// Parses the write-single-register reply: address and function, then the register address
		/// and value as 16-bit fields.
		/// </summary>
		public bool DecodeWriteSingleRegister(byte[] cmnd, out byte address, out ushort registerAddress, out ushort data)
		{
			address = 0;
			registerAddress = 0;
			data = 0;

			if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(cmnd, Command.WriteSingleRegister, 8))
			{
				return false;
			}

			int offset = 0;

			if (!DataUtils.DataToByte(cmnd, ref offset, out address))
			{
				return false;
			}

			offset++;

			if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out registerAddress))
			{
				return false;
			}

			if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out data))
			{
				return false;
			}

			return true;
		}

		public byte[] CommandWriteMultipleCoils(byte address, ushort beginAddress, ushort count, bool[] data)
		{
			return Common.CreateCommand(address, Command.WriteMultipleCoils, beginAddress, count, data);
		}

		/// <summary>
		/// The write-multiple reply echoes only the start address and quantity, so no coil values
		/// come back here.
		/// </summary>
		public bool DecodeWriteMultipleCoils(byte[] cmnd, out byte address, out ushort beginAddress, out ushort count)
		{
			address = 0;
			beginAddress = 0;
			count = 0;

			if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(cmnd, Command.WriteMultipleCoils, 8))
			{
				return false;
			}

			int offset = 0;

			if (!DataUtils.DataToByte(cmnd, ref offset, out address))
			{
				return false;
			}

			offset++;

			if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out beginAddress))
			{
				return false;
			}

			if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out count))
			{
				return false;
			}

			return true;
		}

		public byte[] CommandWriteMultipleRegisters(byte address, ushort beginAddress, ushort count, ushort[] data)
		{
			return Common.CreateCommand(address, Command.WriteMultipleRegisters, beginAddress, count, data);
		}

		/// <summary>
		/// Like DecodeWriteMultipleCoils, this returns only the echoed start address and register
		/// count.
		/// </summary>
		public bool DecodeWriteMultipleRegisters(byte[] cmnd, out byte address, out ushort beginAddress, out ushort count)
		{
			address = 0;
			beginAddress = 0;
			count = 0;

			if (cmnd == null)
			{
				return false;
			}

			if (!Common.CheckCommand(cmnd, Command.WriteMultipleRegisters, 8))
			{
				return false;
			}

			int offset = 0;

			if (!DataUtils.DataToByte(cmnd, ref offset, out address))
			{
				return false;
			}

			offset++;

			if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out beginAddress))
			{
				return false;
			}

			if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out count))
			{
				return false;
			}

			return true;
		}
	}
}
