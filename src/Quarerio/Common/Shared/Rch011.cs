/*
 * Requests a time frame over a serial port and turns it into a UTC DateTime, or null. GetRCHTime
 * reconfigures and drains the port, writes a request, then keeps reading until the timeout,
 * sliding over the received bytes until a 21-byte frame's last two bytes match the checksum
 * calc_crc computes over its first 19. A matching frame is decoded by RchTimeStruct.Fill into the
 * static TimeStateStr, and its status flags and year decide whether the time is accepted.
 * TimeStateStr and the Stopwatch are static, so every call shares them, and TimeStateStr keeps the
 * last decoded frame even when that frame was rejected.
 */
using System;
using System.Text;

using System.IO.Ports;
using Quarerio.Public.SerialPorts;
using Quarerio.Public;

namespace Quarerio.Common.Shared
{
    public class Rch011
    {
        /// <summary>
        /// 19 payload bytes followed by a 2-byte checksum stored high byte first.
        /// </summary>
        private const int PacketSize = 21;
        private static Stopwatch TimeOutTicker = new Stopwatch();
        /// <summary>
        /// Overwritten by each frame that passes the checksum, so callers can read the fields of
        /// the most recent frame after GetRCHTime returns.
        /// </summary>
        public static RchTimeStruct TimeStateStr = new RchTimeStruct();

        /// <summary>
        /// Returns null if the port is missing or closed, if writing the request fails, if no
        /// acceptable frame arrives before ReceiveTimeOut_msec, if a read or decode throws, or if
        /// the decoded year is below 2008.
        /// </summary>
        public static DateTime? GetRCHTime(int ReceiveTimeOut_msec, IClient_Serial_Port_Interface port)
        {
            if (port == null || !port.IsOpen)
                return null;

            port.SetPortTimeouts(10, 0, 200, 0, uint.MaxValue);
            port.SetReadPortSettings(57600, 8, StopBits.One, Parity.None, true, true, true);

            int nReceiveBytes = 0;
            byte[] buffer = new byte[1024];
            DateTime? ret = null;

            try
            {
                // Discards bytes already waiting, so that a frame sent before the request cannot
                // be taken as the reply; errors while draining are ignored.
                port.ClearReadBuffer();
                while (port.Read(ref buffer, 0, buffer.Length) > 0) ;
            }
            catch { }
            // Encoding.Unicode is UTF-16, so the single-character request goes out as two bytes.
            try { var allow_message = Encoding.Unicode.GetBytes("R"); port.Write(allow_message, 0, allow_message.Length); }
            catch { return ret; }

            TimeOutTicker.Reset();
            TimeOutTicker.Start();

            while(TimeOutTicker.ElapsedMilliseconds < ReceiveTimeOut_msec)
            {
                try
                {
                    // Appends after any unscanned bytes kept from the previous pass.
                    nReceiveBytes += port.Read(ref buffer, nReceiveBytes, buffer.Length - nReceiveBytes);

                    int index = 0;

                    // Tests each start offset that still has a whole frame behind it. For example,
                    // with 30 bytes held, offsets 0 through 9 can be tested.
                    while (nReceiveBytes >= index + PacketSize)
                    {
                        ushort crc = calc_crc(buffer, index,  19);
                        // For a frame at index 3, the checksum covers buffer[3..21], buffer[22] is
                        // its high byte and buffer[23] its low byte.
                        ushort packet_crc = (ushort)((buffer[index + PacketSize - 2] << 8) | (buffer[index + PacketSize - 1]));
                        if (crc == packet_crc)
                        {
                            
                            TimeStateStr.Fill(buffer, index);

                            // A rejected frame ends this pass without advancing index, so it stays
                            // at the front of the buffer, and reading continues until the timeout.
                            if (!TimeStateStr.Status.DataValid || TimeStateStr.Status.EmergencyState != 0 || TimeStateStr.DstIntervalActive)
                                break;

                            ret = TimeStateStr.FormattedUtcDt;

                            // A Year byte below 8 gives a year before 2008 and makes the whole
                            // call return null straight away.
                            if (ret.Value.Year < 2008)
                                return null;
                            else break;
                            
                        }
                        else
                        {
                            // A checksum mismatch slides the window forward by one byte to
                            // resynchronise on the next possible frame start.
                            ++index;
                        }
                    }

                    // Moves the bytes not yet scanned to the start so the next read appends after them.
                    Array.Copy(buffer, index, buffer, 0, nReceiveBytes - index);
                    // The bytes before index are dropped; bytes that were tested but not matched
                    // are discarded with them.
                    nReceiveBytes -= index;

                    if(ret.HasValue)
                        break;
                }
                catch { break; }
            }

            TimeOutTicker.Stop();

            return ret;
        }

        

        // определение CRC данных
        private static ushort calc_crc(byte[] data_p, int offset, int size)
        {
            bool CRC1;
            // Starts from all ones, and for every bit shifts right and XORs in 0xA001 whenever the
            // bit shifted out was 1.
            ushort check_summ = 0xFFFF;

            for (int i = offset; i < offset + size; i++)
            {
                check_summ ^= data_p[i];
                for (int j = 0; j < 8; j++)
                {
                    CRC1 = ((check_summ & 0x0001) > 0);
                    check_summ >>= 1;
                    if (CRC1)
                    {
                        check_summ ^= 0xA001;
                    }
                }
            }//конец цикла вычисления crc

            return check_summ;
        }
    }

    public class RchTimeStruct
    {
        /// <summary>
        /// Unpacks the first frame byte into bit fields.
        /// </summary>
        public class StatusStruct
        {
            [ExcludeObfuscation]
            public enum EState : byte
            {
                NoSignal = 0,
                FindSignal = 1,
                RoughSyncComplete = 2,
                PresiceSyncComplete = 3,
                MinSyncComlete = 4,
                FullSyncComplete = 5,
                StateRepair = 6
            }

            [ExcludeObfuscation]
            public enum EEmergencyState : byte
            {
                NoEmergency = 0,
                PriorState = 1,
                Emergency = 2
            }

            public EState State;
            public bool DataValid;
            public bool PhaseAdjust;
            public EEmergencyState EmergencyState;

            public StatusStruct() { }

            public StatusStruct(byte state_byte)
            {
                Fill(state_byte);
            }

            public void Fill(byte state_byte)
            {
                // Bits 0–2 give State, bit 3 DataValid, bit 4 PhaseAdjust and bits 5–6
                // EmergencyState. For example, 0x2D gives State 5, DataValid true, PhaseAdjust
                // false and EmergencyState 1. State can reach 7 and EmergencyState 3, neither of
                // which is a named enum member.
                State = (EState)((state_byte >> 0) & 0x07);
                DataValid = ((state_byte >> 3) & 0x01) == 1;
                PhaseAdjust = ((state_byte >> 4) & 0x01) == 1;
                EmergencyState = (EEmergencyState)((state_byte >> 5) & 0x03);
            }

            public override string ToString()
            {
                return string.Format("State = {0} \n DataValid = {1} \n PhaseAdjust = {2} \n EmergencyState = {3}", State, DataValid, PhaseAdjust, EmergencyState);
            }
        };

        public StatusStruct Status;
        public short CorrectionValue;
        public byte Year;
        public byte Month;
        public byte WeekDay;
        public byte MonthDay;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public sbyte DeltaUT;
        public sbyte CorrectiondUT1; // направление поправки UT1 относительно UTC
        public sbyte CorrectionDUT1; // поправка UT1 относительно UTC
        public ushort UlianData; // Юлианские сутки начала года
        public ushort AutoWorkTime; // время автономной работы
        public ushort CorrrectionLoseCount; // потеря сигнала автосинхронизации

        /// <summary>
        /// Built from the decoded fields; DstIntervalActive is not set by Fill.
        /// </summary>
        public DateTime FormattedUtcDt;

        public bool DstIntervalActive;

        public RchTimeStruct()
        {
            Status = new StatusStruct();
        }

        public RchTimeStruct(byte[] buf, int index)
        {
            Fill(buf, index);
        }

        public void Fill(byte[] buf, int index)
        {
            Status = new StatusStruct(buf[index + 0x00]);
            // Multi-byte fields are read high byte first, and CorrectionValue is signed.
            CorrectionValue = (short)((buf[index + 0x01] << 8) | buf[index + 0x02]);
            Year = buf[index + 0x03];
            Month = buf[index + 0x04];
            WeekDay = buf[index + 0x05];
            MonthDay = buf[index + 0x06];
            Hour = buf[index + 0x07];
            Minute = buf[index + 0x08];
            Second = buf[index + 0x09];
            DeltaUT = (sbyte)buf[index + 0x0a];
            CorrectiondUT1 = (sbyte)buf[index + 0x0b];
            CorrectionDUT1 = (sbyte)buf[index + 0x0c];
            UlianData = (ushort)((buf[index + 0x0d] << 8) | buf[index + 0x0e]);
            AutoWorkTime = (ushort)((buf[index + 0x0f] << 8) | buf[index + 0x10]);
            CorrrectionLoseCount = (ushort)((buf[index + 0x11] << 8) | buf[index + 0x12]);

            // Treats Year as an offset from 2000 and subtracts DeltaUT in hours; for example, Hour
            // 15 with DeltaUT 3 gives 12:00. Out-of-range fields make the DateTime constructor
            // throw, and GetRCHTime's catch ends the read loop.
            FormattedUtcDt = new DateTime(2000 + Year, Month, MonthDay, Hour, Minute, Second, 0).AddHours(-DeltaUT);
        }

        public override string ToString()
        {
            return string.Format("Status= [{0}] \n\t CorrectionValue = {1} \n\t Year = {2} \n\t Month = {3} \n\t WeekDay = {4} \n\t MonthDay = {5} \n\t Hour = {6} \n\t Minute = {7} \n\t \n\t Second = {8} \n\t DeltaUT = {9} \n\t \n\t CorrectiondUT1 = {10} \n\t CorrectionDUT1 = {11} \n\t UlianData = {12} \n\t AutoWorkTime = {13} \n\t CorrrectionLoseCount = {14} ",
                Status, CorrectionValue, Year, Month, WeekDay, MonthDay, Hour, Minute, Second, DeltaUT, CorrectiondUT1, CorrectionDUT1, UlianData, AutoWorkTime, CorrrectionLoseCount);
        }
    }
}
