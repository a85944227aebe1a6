/*
 * Builds and checks Modbus-style frames. Each frame is an address byte, a function code, the
 * fields and a trailing 16-bit CRC from DataUtils.CRC16. CheckCommand is the shared first check
 * for received frames. The CreateCommand overloads build outgoing frames for each payload shape,
 * and the bit helpers pack or unpack boolean values eight per byte, least significant bit first.
 * Every builder writes its fields in order through a running offset, then computes the CRC over
 * all bytes except the last two and writes it there, so writing the CRC must always be the last
 * step.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal.Modbus {
    internal static class Common {
        /// <summary>
        /// Passing a length of 0 turns off the exact-length test below, so a frame of any size of
        /// at least two bytes is accepted.
        /// </summary>
        static public bool CheckCommand(byte[] data, Command command) {
            return CheckCommand(data, command, 0);
        }
        /// <summary>
        /// A frame passes if it has at least two bytes and the exact total length when length is
        /// nonzero. Byte 1 must match the function code, and the last two bytes must equal the
        /// CRC16 of everything before them. For an 8-byte request, bytes 0 to 5 are checksummed and
        /// bytes 6 and 7 hold the CRC. data must not be null, so the callers in ServerCommand check
        /// for that first.
        /// </summary>
        static public bool CheckCommand(byte[] data, Command command, byte length) {
            if (data.Length < 2) {
                //Недостаточная длина команды
                return false;
            }
            if ((length > 0) && (data.Length != length)) {
                //Неверная длина команды
                return false;
            }
            if (data[1] != (byte)command) {
                //Неверный код
                return false;
            }
            int offset = data.Length - 2;
            ushort crc;
            // The CRC is read with the byte-order flag false, the opposite of the true used for
            // address and count fields elsewhere, matching how the builders write it.
            if (!DataUtils.DataToUInt16(data, ref offset, false, out crc)) {
                //Недостаточная длина команды
                return false;
            }
            if (crc != DataUtils.CRC16(data, data.Length - 2)) {
                //Ошибка CRC
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads bit offsetBit of a packed field that starts at offset. Bit 10 needs 2 bytes and
        /// sits in byte offset+1 at bit position 2. If those bytes would run past the end of the
        /// array, the result is false instead of an exception.
        /// </summary>
        static public bool DataToBool(byte[] data, int offset, int offsetBit) {
            bool value = false;
            int length = CountBytesFromDiscrets(offsetBit + 1);
            if (offset + length <= data.Length) {
                int offData = offset + (byte)(offsetBit / 8);
                value = Convert.ToBoolean((data[offData] >> (offsetBit % 8)) & 1);
            }
            return value;
        }

        /// <summary>
        /// Grows data first if it is too short. It only ORs the bit in, so a false value leaves
        /// whatever is already there, and the target bytes must start cleared.
        /// </summary>
        static public void BoolToData(bool value, ref byte[] data, int offset, int offsetBit) {
            //Определение длины данных
            int length = CountBytesFromDiscrets(offsetBit + 1);
            CheckBufferSize(ref data, offset + length);
            if (offset + length <= data.Length) {
                int offData = offset + (byte)(offsetBit / 8);
                data[offData] |= (byte)(Convert.ToByte(value) << (offsetBit % 8));
            }
        }

        /// <summary>
        /// Rounds up: 10 discrete bits need 2 bytes, 16 need exactly 2, and 0 need 0.
        /// </summary>
        public static int CountBytesFromDiscrets(int countDiscrets) {
            int countBytes = countDiscrets / 8;
            if (countDiscrets % 8 != 0)
                countBytes++;
            return countBytes;
        }

        public static int CountDiscrets(int countBytes) {
            int countDiscrets = countBytes * 8;
            return countDiscrets;
        }

        /// <summary>
        /// Rounds down, so an odd byte count such as 5 gives 2 registers.
        /// </summary>
        public static int CountRegisters(int countBytes) {
            int countRegs = countBytes / 2;
            return countRegs;
        }

        /// <summary>
        /// When data is shorter than length, it is replaced by a larger zero-filled array holding a
        /// copy of the old bytes. The caller sees the new array through ref.
        /// </summary>
        static void CheckBufferSize(ref byte[] data, int length) {
            if (length <= data.Length)
                return;
            byte[] newData = new byte[length];
            for (int i = 0; i < data.Length; i++) {
                newData[i] = data[i];
            }
            data = newData;
        }

        /// <summary>
        /// Frame layout is address, function code, item address, count, a one-byte byte count, the
        /// register values from byte 7 onward, then the CRC. Three registers give a byte count of 6
        /// and a 15-byte frame (7 header + 6 data + 2 CRC).
        /// </summary>
        static public byte[] CreateCommand(byte address, Command command, ushort itemAddress, ushort count, ushort[] data) {
            byte length = (byte)(data.Length * 2);
            byte[] cmnd = new byte[ 7 + 2 + length];
            int offset = 0;
            DataUtils.ByteToData(address, ref cmnd, ref offset);
            DataUtils.ByteToData((byte)command, ref cmnd, ref offset);
            DataUtils.UInt16ToData(itemAddress, ref cmnd, ref offset, true);
            DataUtils.UInt16ToData(count, ref cmnd, ref offset, true);
            DataUtils.ByteToData(length, ref cmnd, ref offset);
            //заполнить нулями выделяемое место, если кол-во байт не кратно 8
            for (int i = 0; i < length; i++) {
                cmnd[7 + i] = 0;
            }                       
            for (int i = 0; i < data.Length; i++) {
                DataUtils.UInt16ToData(data[i], ref cmnd, ref offset, true);
            }
            // The CRC covers every byte except the two slots it is then written into.
            ushort crc = DataUtils.CRC16(cmnd, cmnd.Length - 2);
            offset = cmnd.Length - 2;
            DataUtils.UInt16ToData(crc, ref cmnd, ref offset, false);
            return cmnd;
        }

        /// <summary>
        /// Same layout as the register overload, but the payload is the values packed eight per
        /// byte. 10 coils give a byte count of 2 and an 11-byte frame.
        /// </summary>
        static public byte[] CreateCommand(byte address, Command command, ushort itemAddress, ushort count, bool[] data) {
            byte length = (byte)CountBytesFromDiscrets(data.Length);
            byte[] cmnd = new byte[7 + 2 + length];
            int offset = 0;
            DataUtils.ByteToData(address, ref cmnd, ref offset);
            DataUtils.ByteToData((byte)command, ref cmnd, ref offset);
            DataUtils.UInt16ToData(itemAddress, ref cmnd, ref offset, true);
            DataUtils.UInt16ToData(count, ref cmnd, ref offset, true);
            DataUtils.ByteToData(length, ref cmnd, ref offset);
            //заполнить нулями выделяемое место, если кол-во байт не кратно 8
            for (int i = 0; i < length; i++) {
                cmnd[7 + i] = 0;
            }          
            for (int i = 0; i < data.Length; i++) {
                // offset stays at 7 here, so value i lands in byte 7 + i/8, bit i%8.
                BoolToData(data[i], ref cmnd, offset, i);
            }
            ushort crc = DataUtils.CRC16(cmnd, cmnd.Length - 2);
            offset = cmnd.Length - 2;
            DataUtils.UInt16ToData(crc, ref cmnd, ref offset, false);
            return cmnd;
        }

        /// <summary>
        /// This frame has no item address or count: address, function code, byte count, packed bits
        /// from byte 3, then the CRC, for 5 + byte count bytes. With 10 bits, bit 9 goes to byte 4,
        /// bit 1, and the frame is 7 bytes.
        /// </summary>
        static public byte[] CreateCommand(byte address, Command command, bool[] data) {
            byte length = (byte)CountBytesFromDiscrets(data.Length);
            byte[] cmnd = new byte[7 + 2 + length - 4];
            int offset = 0;
            DataUtils.ByteToData(address, ref cmnd, ref offset);
            DataUtils.ByteToData((byte)command, ref cmnd, ref offset);
            DataUtils.ByteToData(length, ref cmnd, ref offset);
            //заполнить нулями выделяемое место, если кол-во байт не кратно 8
            for (int i = 0; i < length; i++) {
                cmnd[3 + i] = 0;
            }
            for (int i = 0; i < data.Length; i++) {
                BoolToData(data[i], ref cmnd, 3, i);
            }
            ushort crc = DataUtils.CRC16(cmnd, cmnd.Length - 2);
            offset = cmnd.Length - 2;
            DataUtils.UInt16ToData(crc, ref cmnd, ref offset, false);
            return cmnd;
        }

        /// <summary>
        /// Register counterpart of the previous overload: address, function code, byte count 2n, n
        /// values from byte 3, then the CRC, for 5 + 2n bytes. Two registers give 9 bytes.
        /// </summary>
        static public byte[] CreateCommand(byte address, Command command, ushort[] data) {
            byte[] cmnd = new byte[7 + 2 + data.Length * 2 - 4];
            int offset = 0;
            DataUtils.ByteToData(address, ref cmnd, ref offset);
            DataUtils.ByteToData((byte)command, ref cmnd, ref offset);
            DataUtils.ByteToData((byte)(data.Length * 2), ref cmnd, ref offset);
            for (int i = 0; i < data.Length; i++) {
                DataUtils.UInt16ToData(data[i], ref cmnd, ref offset, true);
            }
            ushort crc = DataUtils.CRC16(cmnd, cmnd.Length - 2);
            offset = cmnd.Length - 2;
            DataUtils.UInt16ToData(crc, ref cmnd, ref offset, false);
            return cmnd;
        }

        /// <summary>
        /// Fixed 8-byte frame: address, function code, item address, one 16-bit value, CRC.
        /// </summary>
        static public byte[] CreateCommand(byte address, Command command, ushort itemAddress, ushort data) {
            byte[] cmnd = new byte[8];
            int offset = 0;
            DataUtils.ByteToData(address, ref cmnd, ref offset);
            DataUtils.ByteToData((byte)command, ref cmnd, ref offset);
            DataUtils.UInt16ToData(itemAddress, ref cmnd, ref offset, true);
            DataUtils.UInt16ToData(data, ref cmnd, ref offset, true);
            ushort crc = DataUtils.CRC16(cmnd, cmnd.Length - 2);
            offset = cmnd.Length - 2;
            DataUtils.UInt16ToData(crc, ref cmnd, ref offset, false);
            return cmnd;
        }

        /// <summary>
        /// Same 8-byte layout as above, with the coil value sent as 0xFF00 for true and 0x0000 for
        /// false, the only two values DecodeWriteSingleCoil accepts.
        /// </summary>
        static public byte[] CreateCommand(byte address, Command command, ushort itemAddress, bool data) {
            byte[] cmnd = new byte[8];
            int offset = 0;
            DataUtils.ByteToData(address, ref cmnd, ref offset);
            DataUtils.ByteToData((byte)command, ref cmnd, ref offset);
            DataUtils.UInt16ToData(itemAddress, ref cmnd, ref offset, true);
            ushort cdata = 0;
            if (data == true) {
                cdata = 0xFF00;
            }
            DataUtils.UInt16ToData(cdata, ref cmnd, ref offset, true);
            ushort crc = DataUtils.CRC16(cmnd, cmnd.Length - 2);
            offset = cmnd.Length - 2;
            DataUtils.UInt16ToData(crc, ref cmnd, ref offset, false);
            return cmnd;
        }

    } //class Common

} //namespace Quarerio.DM.ModbusUniversal.Modbus
