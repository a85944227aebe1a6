using System;
using Quarerio.Common.Shared;
using Xunit;

namespace ClientTK16L.Tests
{
    public class DataUtilsTests
    {
        // Every protocol writes and reads its fields through these; firstHigh true = high byte first
        [Theory]
        [InlineData(true, new byte[] { 0x12, 0x34, 0x89, 0xAB, 0xCD, 0xEF })]
        [InlineData(false, new byte[] { 0x34, 0x12, 0xEF, 0xCD, 0xAB, 0x89 })]
        public void IntegersKeepTheirByteOrderAndReadBack(bool firstHigh, byte[] layout)
        {
            // Writers grow the array as needed, so it may start empty, null or too short.
            byte[] data = new byte[0];
            int offset = 0;
            DataUtils.UInt16ToData(0x1234, ref data, ref offset, firstHigh);
            DataUtils.UInt32ToData(0x89ABCDEF, ref data, ref offset, firstHigh);
            // Each writer advances offset by its size: 2 + 4 = 6.
            Assert.Equal(6, offset);
            Assert.Equal(layout, DataUtils.GetData(data, 0, offset));

            offset = 0;
            Assert.True(DataUtils.DataToUInt16(data, ref offset, firstHigh, out ushort v16));
            Assert.True(DataUtils.DataToUInt32(data, ref offset, firstHigh, out uint v32));
            Assert.Equal(0x1234, v16);
            Assert.Equal(0x89ABCDEFu, v32);
        }

        [Fact]
        public void DoubleReadsBackInBothOrders()
        {
            foreach (bool firstHigh in new[] { true, false })
            {
                byte[] data = null;
                int offset = 0;
                DataUtils.DoubleToData(-1234.5678, ref data, ref offset, firstHigh);
                offset = 0;
                Assert.True(DataUtils.DataToDouble(data, ref offset, firstHigh, out double value));
                // Exact equality: all eight bytes of the double go through, so nothing is rounded.
                Assert.Equal(-1234.5678, value);
            }
        }

        // Writers without a flag (RadioPort client) are read with firstHigh = true on the other side
        [Fact]
        public void WithoutFlagHighByteGoesFirst()
        {
            // Starts one byte short; the writer grows it to exactly the two bytes written.
            byte[] data = new byte[1];
            int offset = 0;
            DataUtils.UInt16ToData(0x0102, ref data, ref offset);
            Assert.Equal(new byte[] { 0x01, 0x02 }, data);
            // The extension reader without a flag also reads high byte first.
            Assert.Equal((ushort)0x0102, data.DataToUInt16(0));
        }

        [Fact]
        public void ShortDataFailsAndKeepsOffset()
        {
            byte[] data = { 0x01, 0x02, 0x03 };
            int offset = 2;
            // Only one byte remains at offset 2, so the read fails and leaves offset where it was.
            Assert.False(DataUtils.DataToUInt16(data, ref offset, true, out ushort _));
            Assert.Equal(2, offset);
        }

        // Modbus RTU frame 01 03 00 00 00 01 carries the CRC as 84 0A (low byte first)
        [Fact]
        public void Crc16IsModbus()
        {
            byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 };
            // The result compares as 0x0A84; it shows as 84 0A only when written low byte first.
            Assert.Equal((ushort)0x0A84, DataUtils.CRC16(frame, 0, frame.Length));
        }

        // day-1, month-1, year-1900, hour, minute, second, milliseconds u16
        [Fact]
        public void DateTime1900Layout()
        {
            DateTime value = new DateTime(2024, 3, 15, 10, 20, 30, 500);
            byte[] data = null;
            int offset = 0;
            DataUtils.DateTime1900ToData(value, ref data, ref offset, true);
            // 15 - 1 = 14, 3 - 1 = 2, 2024 - 1900 = 124, and 500 ms = 0x01F4 written high byte
            // first.
            Assert.Equal(new byte[] { 14, 2, 124, 10, 20, 30, 0x01, 0xF4 }, data);

            offset = 0;
            Assert.True(DataUtils.DataToDateTime1900(data, ref offset, true, out DateTime? read));
            Assert.Equal(value, read);
            // Eight bytes read, the same count that was written.
            Assert.Equal(8, offset);
        }

        // Period lists show enum values by their Settings text ("Период 00:00-00:30")
        [Fact]
        public void EnumToStrUsesSettingsText()
        {
            Assert.Equal("00:30", ClientTK16L.Modules.PLC.HalfHour.HalfHour2.EnumToStr());
            // An enum member without such text falls back to its name.
            Assert.Equal("None", StringSplitOptions.None.EnumToStr());
        }

        [Fact]
        public void DateTime2000NullAndOutOfRangeReadBackAsNull()
        {
            // a meter command's "not set" dates are DateTime.MinValue/MaxValue
            foreach (DateTime? value in new DateTime?[] { null, DateTime.MinValue, DateTime.MaxValue })
            {
                byte[] data = null;
                int offset = 0;
                DataUtils.DateTime2000ToData(value, ref data, ref offset, false);
                offset = 0;
                // The read reports success for all three, and the value comes back null.
                Assert.True(DataUtils.DataToDateTime2000(data, ref offset, false, out DateTime? read));
                Assert.Null(read);
            }
        }
    }
}
