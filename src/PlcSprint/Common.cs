/*
 * Converts between PLC addresses written as dot-separated hex bytes, such as "0a.01.ff.02", and
 * their 32-bit numeric form. Both directions pass the same flag to the DataUtils conversions, so
 * GetPlcAddress writes back the byte layout that GetAddress reads.
 */
using System;
using Quarerio.Common.Shared;

namespace PlcSprint
{
    public static class Common
    {
        public static uint GetAddress(string plcAddress)
        {
            if (string.IsNullOrEmpty(plcAddress))
                return 0;
            string[] strArr = plcAddress.Split('.');
            byte[] valueArr = new byte[DataUtils.Length(strArr)];
            for (int n = 0; n < valueArr.Length; n++)
            {
                try
                {
                    // Each part must be a hex byte; "1g" or "100" throws here and makes the whole
                    // address 0.
                    valueArr[n] = byte.Parse(strArr[n], System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                    return 0;
                }
            }
            // The byte list is resized to exactly four bytes, so inputs with fewer or more parts
            // still convert.
            if (DataUtils.Length(valueArr) != 4)
                DataUtils.Resize(ref valueArr, 4);
            uint value;
            int index = 0;
            DataUtils.DataToUInt32(valueArr, ref index, true, out value);
            return value;
        }

        public static string GetPlcAddress(uint address)
        {
            byte[] valueArr = null;
            int index = 0;
            DataUtils.UInt32ToData(address, ref valueArr, ref index, true);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int n = 0; n < DataUtils.Length(valueArr); n++)
            {
                if (n > 0)
                    sb.Append('.');
                // Each byte is written as two lowercase hex digits, so 10 becomes "0a".
                sb.AppendFormat("{0:x2}", valueArr[n]);
            }
            return sb.ToString();
        }
    }
}
