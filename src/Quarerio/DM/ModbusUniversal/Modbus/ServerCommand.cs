/*
 * Parses requests that reach a Modbus server and builds its reply frames, with one Decode and one
 * Command method per function code. Every decoder first sets its out values to zero, false or
 * null, so each has a value even when it returns false early. It then rejects null and lets
 * Common.CheckCommand verify the function code and CRC. The length must be exactly 8 for
 * fixed-size requests, with no length limit for the multiple-write requests. Fields are then read
 * in order from byte 0. The Command methods pass their arguments to a matching
 * Common.CreateCommand overload, which adds the CRC.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal.Modbus {
    /// <summary>
    /// Holds no state, so one instance can handle any number of frames.
    /// </summary>
    public class ServerCommand {
        /// <summary>
        /// Expects an 8-byte frame: address, function code, start address, coil count, CRC. Returns
        /// false if any check or read fails.
        /// </summary>
        public bool DecodeReadCoils(byte[] cmnd, out byte address,
                                    out ushort beginAddress, out ushort count) {
            address = 0;
            beginAddress = 0;
            count = 0;
            if (cmnd == null) {
                return false;
            }
            if (!Common.CheckCommand(cmnd, Command.ReadCoils, 8)) {
                return false;
            }
            int offset = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out address)) {
                return false;
            }
            // Skips the function code byte, which CheckCommand has already matched.
            offset++;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out beginAddress)) {
                return false;
            }
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out count)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The reply has a byte count followed by the coil states packed eight per byte, with no
        /// start address. 10 coils give a 7-byte frame.
        /// </summary>
        public byte[] CommandReadCoils(byte address, bool[] data) {
            return Common.CreateCommand(address, Command.ReadCoils, data);
        }

        /// <summary>
        /// Same 8-byte layout as DecodeReadCoils, differing only in the function code checked.
        /// </summary>
        public bool DecodeReadDiscreteInputs(byte[] cmnd, out byte address,
                                             out ushort beginAddress, out ushort count) {
            address = 0;
            beginAddress = 0;
            count = 0;
            if (cmnd == null) {
                return false;
            }
            if (!Common.CheckCommand(cmnd, Command.ReadDiscreteInputs, 8)) {
                return false;
            }
            int offset = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out address)) {
                return false;
            }
            offset++;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out beginAddress)) {
                return false;
            }
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out count)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Packs the input states the same way as the coil reply, under this function code.
        /// </summary>
        public byte[] CommandReadDiscreteInputs(byte address, bool[] data) {
            return Common.CreateCommand(address, Command.ReadDiscreteInputs, data);
        }

        /// <summary>
        /// Start address and register count are read as two 16-bit fields from bytes 2 and 4.
        /// </summary>
        public bool DecodeReadHoldingRegisters(byte[] cmnd, out byte address,
                                               out ushort beginAddress, out ushort count) {
            address = 0;
            beginAddress = 0;
            count = 0;
            if (cmnd == null) {
                return false;
            }
            if (!Common.CheckCommand(cmnd, Command.ReadHoldingRegisters, 8)) {
                return false;
            }
            int offset = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out address)) {
                return false;
            }
            offset++;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out beginAddress)) {
                return false;
            }
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out count)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The reply holds a byte count of twice data.Length followed by the values. For 4
        /// registers the frame is 13 bytes.
        /// </summary>
        public byte[] CommandReadHoldingRegisters(byte address, ushort[] data) {
            return Common.CreateCommand(address, Command.ReadHoldingRegisters, data);
        }

        /// <summary>
        /// Decoded the same way as holding registers, but accepted only with the input-register
        /// function code.
        /// </summary>
        public bool DecodeReadInputRegisters(byte[] cmnd, out byte address,
                                             out ushort beginAddress, out ushort count) {
            address = 0;
            beginAddress = 0;
            count = 0;
            if (cmnd == null) {
                return false;
            }
            if (!Common.CheckCommand(cmnd, Command.ReadInputRegisters, 8)) {
                return false;
            }
            int offset = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out address)) {
                return false;
            }
            offset++;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out beginAddress)) {
                return false;
            }
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out count)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same layout as the holding-register reply, differing only in the function code byte.
        /// </summary>
        public byte[] CommandReadInputRegisters(byte address, ushort[] data) {
            return Common.CreateCommand(address, Command.ReadInputRegisters, data);
        }

        /// <summary>
        /// Bytes 4 and 5 must hold exactly 0xFF00 (on) or 0x0000 (off). Any other value makes the
        /// decode fail even though the CRC passed, and data then stays false.
        /// </summary>
        public bool DecodeWriteSingleCoil(byte[] cmnd, out byte address,
                                          out ushort coilAddress, out bool data) {
            address = 0;
            coilAddress = 0;
            data = false;
            if (cmnd == null) {
                return false;
            }
            if (!Common.CheckCommand(cmnd, Command.WriteSingleCoil, 8)) {
                return false;
            }
            int offset = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out address)) {
                return false;
            }
            offset++;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out coilAddress)) {
                return false;
            }
            ushort cdata;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out cdata)) {
                return false;
            }
            if (cdata == 0xFF00) {
                data = true;
            }
            else if (cdata == 0x0000) {
                data = false;
            }
            else {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the 8-byte reply that echoes the coil address and value in the same encoding.
        /// </summary>
        public byte[] CommandWriteSingleCoil(byte address, ushort coilAddress, bool data) {
            return Common.CreateCommand(address, Command.WriteSingleCoil, coilAddress, data);
        }

        /// <summary>
        /// The register value is taken as it is from bytes 4 and 5, with no range check.
        /// </summary>
        public bool DecodeWriteSingleRegister(byte[] cmnd, out byte address,
                                              out ushort regAddress, out ushort data) {
            address = 0;
            regAddress = 0;
            data = 0;

            if (cmnd == null) {
                return false;
            }
            if (!Common.CheckCommand(cmnd, Command.WriteSingleRegister, 8)) {
                return false;
            }
            int offset = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out address)) {
                return false;
            }
            offset++;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out regAddress)) {
                return false;
            }
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out data)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Echoes the register address and value in an 8-byte frame.
        /// </summary>
        public byte[] CommandWriteSingleRegister(byte address, ushort regAddress, ushort data) {
            return Common.CreateCommand(address, Command.WriteSingleRegister, regAddress, data);
        }

        /// <summary>
        /// Variable-length request: address, function code, start, count, a byte count at byte 6,
        /// packed coil bits from byte 7, then the CRC. CheckCommand is called without a length, so
        /// only the CRC and function code limit the size.
        /// </summary>
        public bool DecodeWriteMultipleCoils(byte[] cmnd, out byte address,
                                             out ushort beginAddress, out ushort count, out bool[] data) {
            address = 0;
            beginAddress = 0;
            count = 0;
            data = null;

            if (cmnd == null) {
                return false;
            }
            if (!Common.CheckCommand(cmnd, Command.WriteMultipleCoils)) {
                return false;
            }
            int offset = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out address)) {
                return false;
            }
            offset++;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out beginAddress)) {
                return false;
            }
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out count)) {
                return false;
            }
            byte length;            
            if (!DataUtils.DataToByte(cmnd, ref offset, out length)) {
                return false;
            }
            // Rejects a count that needs more bits than the byte count supplies. With a byte count
            // of 2, up to 16 coils pass and 17 fail.
            if (count > Common.CountDiscrets(length)) {
                return false;
            }
            // Bits are read from the fixed offset 7, just after the byte count. DataToBool gives
            // false for any bit whose byte would lie past the array.
            data = new bool[count];    
            for (int i = 0; i < count; i++) {
                data[i] = Common.DataToBool(cmnd, 7, i);
            }
            return true;
        }

        /// <summary>
        /// The reply is the 8-byte echo of start address and count, built with the single-value
        /// overload and carrying no coil data.
        /// </summary>
        public byte[] CommandWriteMultipleCoils(byte address, ushort beginAddress, ushort count) {
            return Common.CreateCommand(address, Command.WriteMultipleCoils, beginAddress, count);
        }

        /// <summary>
        /// Same header as the multiple-coil request, with register values following the byte count
        /// at two bytes each.
        /// </summary>
        public bool DecodeWriteMultipleRegisters(byte[] cmnd, out byte address,
                                                 out ushort beginAddress, out ushort count, out ushort[] data) {
            address = 0;
            beginAddress = 0;
            count = 0;
            data = null;

            if (cmnd == null) {
                return false;
            }
            if (!Common.CheckCommand(cmnd, Command.WriteMultipleRegisters)) {
                return false;
            }
            int offset = 0;
            if (!DataUtils.DataToByte(cmnd, ref offset, out address)) {
                return false;
            }
            offset++;
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out beginAddress)) {
                return false;
            }
            if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out count)) {
                return false;
            }
            byte length;
            if (!DataUtils.DataToByte(cmnd, ref offset, out length)) {
                return false;
            }
            // CountRegisters rounds down, so a byte count of 5 allows at most 2 registers.
            if (count > Common.CountRegisters(length)) {
                return false;
            }
            data = new ushort[count];
            // Reads continue from offset 7 in sequence. If DataUtils reports a short read, the
            // method returns false while data already holds the partly filled array.
            for (int i = 0; i < count; i++) {
                if (!DataUtils.DataToUInt16(cmnd, ref offset, true, out data[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Like the coil variant, the reply only echoes start address and count in 8 bytes.
        /// </summary>
        public byte[] CommandWriteMultipleRegisters(byte address, ushort beginAddress, ushort count) {
            return Common.CreateCommand(address, Command.WriteMultipleRegisters, beginAddress, count);
        }
    } //class ServerCommand
} //namespace Quarerio.DM.ModbusUniversal.Modbus
