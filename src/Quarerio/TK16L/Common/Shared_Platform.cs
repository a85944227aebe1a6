/*
 * Identifies which hardware variant the program runs on. A static constructor builds the HAL
 * control codes and reads the board name from the registry. DetectPlatform then checks, in order,
 * the BSP version, the board-name flag and two port B input pins read through KernelIoControl. For
 * some pin combinations it also checks whether a contactor driver opens, whether a named serial
 * port exists, or whether a module answers a probe frame on a COM port. Each probe catches its own
 * exceptions and turns them into a false result or a different platform choice.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using Quarerio.Common.SerialPort_IP485;
using Quarerio.Common.Shared;

namespace Quarerio.TK16L.Common
{
    public class Shared_Platform
    {
        const int FILE_DEVICE_HAL = 0x00000101;
        const int METHOD_BUFFERED = 0;
        const int FILE_ANY_ACCESS = 0;

        private static readonly int IOCTL_HAL_PIOB_CFGOUTPUT;
        private static readonly int IOCTL_HAL_SET_PIOB;
        private static readonly int IOCTL_HAL_PIOA_CFGOUTPUT;
        private static readonly int IOCTL_HAL_CLEAR_PIOA;
        private static readonly int IOCTL_HAL_EPCLK;
        private static readonly int IOCTL_HAL_PIOB_CFGINPUT;
        private static readonly int IOCTL_HAL_PIOB_CFGPULLUP;
        private static readonly int IOCTL_HAL_GET_PIOB;
        private static readonly int IOCTL_HAL_SET_PIOA;
        private static readonly int IOCTL_HAL_CLEAR_PIOB;

        /// <summary>
        /// Both flags are set by the static constructor. ZbeePlatform is true when the board name
        /// contains "zbee" in any letter case. A20Platform, unlike ZbeePlatform, stays writable by
        /// any caller afterwards.
        /// </summary>
        public static readonly bool ZbeePlatform = false;
        public static bool A20Platform = false;

        /// <summary>
        /// PID of the PIO controller
        /// </summary>
        const uint AT91C_ID_PIOB = (3);

        const uint AT91C_PIO_PB1 = (1 << 1);

        const uint AT91C_PIO_PB25 = (1 << 25);

        const uint AT91C_PIO_PB28 = (1 << 28);

        #region Методы

        [DllImport("Coredll.dll")]
        static extern bool KernelIoControl(int dwIoControlCode, ref uint lpInBuf, int nInBufSize, out IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        [DllImport("Coredll.dll")]
        static extern bool KernelIoControl(int dwIoControlCode, ref uint lpInBuf, int nInBufSize, IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        [DllImport("Coredll.dll")]
        static extern bool KernelIoControl(int dwIoControlCode, ref uint lpInBuf, int nInBufSize, ref int[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        [DllImport("Coredll.dll")]
        private static extern bool KernelIoControl(int dwIoControlCode, ref int lpInBuf, int nInBufSize, ref int lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        /// <summary>
        /// Packs the fields into a Windows CE I/O control code: device type from bit 16 up, access
        /// at bit 14, function at bit 2 and method in the low bits. For example,
        /// IOCTL_HAL_PIOB_CFGOUTPUT is (0x101 &lt;&lt; 16) | (95 &lt;&lt; 2) = 0x0101017C.
        /// </summary>
        static int CTL_CODE(int DeviceType, int Func, int Method, int Access)
        {
            return (DeviceType << 16) | (Access << 14) | (Func << 2) | Method;
        }

        #endregion

        static Shared_Platform()
        {
            IOCTL_HAL_PIOB_CFGOUTPUT = CTL_CODE(FILE_DEVICE_HAL, 95, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_SET_PIOB = CTL_CODE(FILE_DEVICE_HAL, 89, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_PIOA_CFGOUTPUT = CTL_CODE(FILE_DEVICE_HAL, 94, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_CLEAR_PIOA = CTL_CODE(FILE_DEVICE_HAL, 90, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_EPCLK = CTL_CODE(FILE_DEVICE_HAL, 100, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_PIOB_CFGINPUT = CTL_CODE(FILE_DEVICE_HAL, 93, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_PIOB_CFGPULLUP = CTL_CODE(FILE_DEVICE_HAL, 97, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_GET_PIOB = CTL_CODE(FILE_DEVICE_HAL, 107, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_SET_PIOA = CTL_CODE(FILE_DEVICE_HAL, 88, METHOD_BUFFERED, FILE_ANY_ACCESS);
            IOCTL_HAL_CLEAR_PIOB = CTL_CODE(FILE_DEVICE_HAL, 91, METHOD_BUFFERED, FILE_ANY_ACCESS);

            ZbeePlatform = false;
            A20Platform = false;

            // With no board name in the registry, both flags stay false, so DetectPlatform goes on
            // to its pin checks.
            string board_name = Shared_TK16L_Registry.GetBoardName();
            if (string.IsNullOrEmpty(board_name))
            {
                return;
            }

            ZbeePlatform = board_name.ToLower().IndexOf("zbee", StringComparison.Ordinal) >= 0;
            // A20 needs the whole name to equal A20_WEC2013 ignoring case, while Zbee needs only
            // the substring.
            A20Platform = (board_name.ToUpper() == "A20_WEC2013");
        }

        /// <summary>
        /// Sends one probe frame at 115200 baud, 8N1, and reads the reply once after one second.
        /// Returns true if the reply holds the module address as a 32-bit value at any byte offset.
        /// An open failure, a write or read exception, or a short reply all give false, and the
        /// port is closed in every case.
        /// </summary>
        private static bool CheckPkeModule(string pkecomport)
        {
            uint PKE_MODULE_ADDRESS = 0xAA33D455;

            byte[] datalinkPackage = new byte[10];
            int offsetLinkPacket = 6;
            int countDatalinkPacket = 0;
            // Frame layout: a 4-byte address, a 2-byte value 1, one byte 0x77, then a CRC32. The
            // CRC covers only the bytes from offset 6 onward, which here is just the 0x77 byte.
            DataUtils.UInt32ToData(PKE_MODULE_ADDRESS, ref datalinkPackage, ref countDatalinkPacket, false);
            DataUtils.UInt16ToData(0x0001, ref datalinkPackage, ref countDatalinkPacket, false);
            DataUtils.ByteToData(0x77, ref datalinkPackage, ref countDatalinkPacket);
            uint crc = DataUtils.CRC32(datalinkPackage, offsetLinkPacket, countDatalinkPacket - offsetLinkPacket);
            DataUtils.UInt32ToData(crc, ref datalinkPackage, ref countDatalinkPacket, false);

            Serial_Port serial_port = new Serial_Port(pkecomport, 115200, 8, StopBits.One, Parity.None, true, true);
            try
            {
                serial_port.Open();
                serial_port.SetReadPortSettings(115200, 8, StopBits.One, Parity.None, true, true, true);
                serial_port.SetPortTimeouts(5, 0, 100, 0, UInt32.MaxValue);

                serial_port.Write(datalinkPackage, 0, countDatalinkPacket);
                Thread.Sleep(1000);

                byte[] data = new byte[512];
                int cnt = serial_port.Read(ref data, 0, data.Length);
                // Each candidate offset needs four bytes, so a reply of 4 bytes or fewer is
                // rejected without scanning.
                if (cnt > 4)
                {
                    // Найдем в принятых данных наш сетевой адрес
                    for (int i = 0; i < (cnt - 4); i++)
                    {
                        if (BitConverter.ToUInt32(data, i) == PKE_MODULE_ADDRESS)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                try
                {
                    if (serial_port.IsOpen)
                        serial_port.Close();
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Treats a port as present when it can be opened and closed without an exception. The
        /// one-second hold between open and close means each call takes at least that long.
        /// </summary>
        private static bool CheckComPortPresent(string comport)
        {
            try
            {
                Serial_Port serial_port = new Serial_Port(comport);
                serial_port.Open();
                Thread.Sleep(1000);
                serial_port.Close();

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// The first match wins: a BSP version above 30, then the Zbee flag, then the pin pair
        /// PB25/PB28. ReadPbPin returns false on any HAL failure, so a board whose HAL calls fail
        /// lands in the both-low case and gets Unknown.
        /// </summary>
        public static EPlatform DetectPlatform()
        {
            if (Shared_TK16L_Registry.GetTK16LBSPVersion() > 30)
            {
                return EPlatform.TK16L_31;
            }

            if (ZbeePlatform)
            {
                return EPlatform.WINCE_EXBEE;
            }

            bool DTR1_2 = ReadPbPin(AT91C_PIO_PB25);
            bool P3_6 = ReadPbPin(AT91C_PIO_PB28);
            if (DTR1_2 == true && P3_6 == false)
            {
                return EPlatform.E422_0_02;
            }

            if (DTR1_2 == true && P3_6 == true)
            {
                // With both pins high, a contactor driver that opens and reports CountTS above 10
                // means TK16L_10; otherwise it is TK16L_11. If construction or opening throws, the
                // PKE probe on COM1 separates TKKE from E422_1_02. The finally block disposes the
                // driver on every path, including the returns.
                DriverUK drivuk = null;
                try
                {
                    drivuk = new DriverUK(false);
                    drivuk.OpenContactor();
                    if (drivuk.GetContactorInfo().CountTS > 10)
                    {
                        return EPlatform.TK16L_10;
                    }

                    return EPlatform.TK16L_11;
                }
                catch
                {
                    if (CheckPkeModule("COM1"))
                    {
                        return EPlatform.TKKE;
                    }

                    return EPlatform.E422_1_02;
                }
                finally
                {
                    try
                    {
                        if (drivuk != null)
                            drivuk.Dispose();
                    }
                    catch
                    {
                    }
                }

            }

            if (DTR1_2 == false && P3_6 == true)
            {
                // PB25 low and PB28 high: a driver that opens means TK16L_14. Otherwise a missing
                // RSL9 port means E422_GSM; with RSL9 present, the PKE probe on COM2 picks
                // TMKE_GSM or TM_GSM.
                DriverUK drivuk = null;
                try
                {
                    drivuk = new DriverUK(false);
                    drivuk.OpenContactor();
                    return EPlatform.TK16L_14;
                }
                catch
                {
                }
                finally
                {
                    try
                    {
                        if (drivuk != null)
                            drivuk.Dispose();
                    }
                    catch
                    {
                    }
                }

                if (!CheckComPortPresent("RSL9"))
                {
                    return EPlatform.E422_GSM;
                }

                if (CheckPkeModule("COM2"))
                {
                    return EPlatform.TMKE_GSM;
                }

                return EPlatform.TM_GSM;
            }

            return EPlatform.Unknown;
        }

        /// <summary>
        /// Returns the level of one port B pin, given as a bit mask. It makes four HAL calls in
        /// turn: EPCLK with argument 8, configure as input, enable pull-up, then read the port. Any
        /// failing call makes the result false, which looks the same as a low pin.
        /// </summary>
        private static bool ReadPbPin (uint pin)
        {
            uint temp = 0;
            IntPtr LpOutBuffer = IntPtr.Zero;
            int out_len = 0;
            temp = 8;
            if (!KernelIoControl(IOCTL_HAL_EPCLK, ref temp, 4, out LpOutBuffer, 0, ref out_len))
            {
                return false;
            }

            temp = pin;
            if (!KernelIoControl(IOCTL_HAL_PIOB_CFGINPUT, ref temp, 4, out LpOutBuffer, 0, ref out_len))
            {
                return false;
            }

            temp = pin;
            if (!KernelIoControl(IOCTL_HAL_PIOB_CFGPULLUP, ref temp, 4, out LpOutBuffer, 0, ref out_len))
            {
                return false;
            }

            // The pin is sampled only 200 ms after the pull-up is enabled.
            Thread.Sleep(200);

            LpOutBuffer = new IntPtr(0);

            if (!KernelIoControl(IOCTL_HAL_GET_PIOB, ref temp, 0, out LpOutBuffer, 4, ref out_len))
            {
                return false;
            }

            // The port value comes back in the output pointer itself. For example, for PB25
            // (0x02000000), a returned word with bit 25 set gives true.
            return ((LpOutBuffer.ToInt32() & pin) > 0);
        }
    }
}
