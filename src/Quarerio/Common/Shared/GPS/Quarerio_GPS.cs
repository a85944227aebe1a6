/*
 * Reads the current time from an NMEA serial GPS receiver. GetGPSTime discards stale port data,
 * then appends bytes to one buffer until it holds a complete $GPRMC sentence that CheckSentence
 * accepts. GPRMC2DT then turns that sentence's date and time fields into a DateTime. The result is
 * null when the port is missing or closed, when the time limit passes, when a read throws, or when
 * the receiver reports no valid fix.
 */
using System;
using System.Text;
using Quarerio.Public;
using Quarerio.Public.SerialPorts;

namespace Quarerio.Common.Shared.GPS
{
    public class Quarerio_GPS
    {
        /// <summary>
        /// Shared by all calls to GetGPSTime; it is reset and restarted on entry, so the limit
        /// counts from the start of each call.
        /// </summary>
        private static Stopwatch TimeOutTicker = new Stopwatch();
        static System.Globalization.NumberFormatInfo numberFormat_EnUS = new System.Globalization.CultureInfo("en-US", false).NumberFormat;

        //отбразывает устаревшие данные, читает порт, пока не прочитает очередную NMEA строку GPRMC, проверяет контрольную сумму
        public static DateTime? GetGPSTime(int ReceiveTimeOut_msec, IClient_Serial_Port_Interface port) {
            if (port == null || !port.IsOpen) {
                return null;
            }
            // The drain loop below ends at the first Read that returns 0, so the port gets one set
            // of timeouts for draining and another for the receive loop.
            port.SetPortTimeouts(1, 0, 1, 0, UInt32.MaxValue);
            int ReceiveDataLen = 0;
            int posSts, posEnd;
            string str="";
            Byte[] inByte = new Byte[1024];
            TimeOutTicker.Reset();
            TimeOutTicker.Start();
            DateTime? resDT = null;
            try {
                port.ClearReadBuffer();
                while (port.Read(ref inByte, 0, inByte.Length) > 0) { }
            } catch { }
            port.SetPortTimeouts(5, 0, 500, 0, UInt32.MaxValue);
            while (TimeOutTicker.ElapsedMilliseconds < ReceiveTimeOut_msec) {
                try {
                    // Bytes accumulate from index 0 across passes, and the whole buffer is decoded
                    // again each time, so a sentence split over several reads is found once its
                    // tail arrives.
                    ReceiveDataLen += port.Read(ref inByte, ReceiveDataLen, inByte.Length - ReceiveDataLen);
                    if (ReceiveDataLen > 0) {
                        str = Encoding.GetEncoding("ASCII").GetString(inByte, 0, ReceiveDataLen);
                        posSts = str.IndexOf("$GPRMC");
                        posEnd = str.IndexOf("*", posSts+1);
                        // The length test requires both checksum hex digits after '*'; the
                        // substring runs from '$' to the second digit, e.g. posSts 10 and posEnd
                        // 70 give 63 characters.
                        if ((posSts >= 0) && (posEnd >= 0) && (str.Length > (posEnd+2)))
                            if (CheckSentence(str.Substring(posSts, posEnd-posSts+3))) {
                                str = str.Substring(posSts, posEnd - posSts + 3);
                                Console.WriteLine(str);
                                resDT = GPRMC2DT(str);
                                if (resDT != null) {
                                    break;
                                }
                            }
                    }
                } catch {
                    break;
                }
            }
            TimeOutTicker.Stop();
            return resDT;
        }

        private static bool CheckSentence(string strSentence) {
            // ищем начало сентенции
            int posStart = strSentence.IndexOf('$');

            // ищем конец сентенции
            int posEnd = strSentence.IndexOf('*');

            // проверяем корректность структурных элементов
            if (posStart < 0 || posStart >= posEnd || posEnd + 3 > strSentence.Length) return false;

            byte checkSum = 0; // вычисленная контрольная сумма
            for (int i = posStart + 1; i < posEnd; i++) {
                // NMEA checksum: the XOR of every character between '$' and '*', compared below
                // with the two hex digits in either case.
                checkSum ^= (byte)strSentence[i];
            }

            // определяем контрольную сумму, посланную модулем
            if (string.Equals(checkSum.ToString("X2"), strSentence.Substring(posEnd + 1, 2), StringComparison.OrdinalIgnoreCase))
                return true; // контрольные суммы совпали
            else
                return false; // не совпали
        }

        private static DateTime? GPRMC2DT(string NMEAsentence) {
            DateTime? resDT = null;
            try {
                string[] NMEAparts = NMEAsentence.Split(new Char[1] { ',' });
                try {
                    System.String[] formats = {"ddMMyyHHmmss", "ddMMyy", "ddMMyyHHmmss.FFFFFF" };
                    // Field 1 is the UTC time, field 2 must be 'A' for a valid fix, and field 9 is
                    // the ddMMyy date. Appending a time such as 083005.00 to the date gives
                    // ddMMyy083005.00, which the third format matches; a missing field throws and
                    // yields null.
                    if (NMEAparts[2] == "A" && NMEAparts[9].Length >= 6)
                    {
                        string t = NMEAparts[9] + NMEAparts[1];
                        resDT = DateTime.ParseExact(t, formats, numberFormat_EnUS, System.Globalization.DateTimeStyles.None);
                    }
                    else
                    {
                        resDT = null;
                    }
                } catch
                {
                    resDT = null;
                }
            } catch {
                resDT = null;
            }
            return resDT;
        }

    }
}
