/*
 * Reads and writes the hardware real-time clock and related HAL data on Windows CE through
 * KernelIoControl. Each native entry point has a managed wrapper that first sets the output to a
 * default. The wrapper calls the native function only on Windows CE and returns 0 or false
 * elsewhere, so reads fail off that platform. The public methods build the control code, call a
 * wrapper and treat a nonzero or true result as success. Set_RTC and Get_RTC instead return true
 * without doing anything when not on Windows CE.
 */
using System;
using System.Runtime.InteropServices;
using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;
using SYSTEMTIME = Quarerio.Common.Shared.API.SYSTEMTIME;

namespace Quarerio.TK_16L.Common
{
    public static class TTK_16L_RealTimeClock
    {
        const int FILE_DEVICE_HAL = 0x00000101;
        const int METHOD_BUFFERED = 0;
        const int FILE_ANY_ACCESS = 0;
        
        /// <summary>
        /// Five imports bind the same native KernelIoControl with different parameter shapes, so
        /// each call can marshal its own output type.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "KernelIoControl")]
        static extern int KernelIoControlCE(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, out SYSTEMTIME lpOutBuf, int nOutBufSize, ref int lpBytesReturned);
        
        [DllImport("Coredll.dll", EntryPoint = "KernelIoControl")]
        static extern int KernelIoControl_2CE(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, out uint lpOutBuf, int nOutBufSize, ref int lpBytesReturned);
        
        [DllImport("Coredll.dll", EntryPoint = "KernelIoControl")]
        static extern int KernelIoControl_3CE(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, out IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);
        
        [DllImport("Coredll.dll", EntryPoint = "KernelIoControl")]
        static extern bool KernelIoControl_4CE(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, out IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        [DllImport("Coredll.dll", EntryPoint = "KernelIoControl")]
        static extern int KernelIoControl_5CE(int dwIoControlCode, ref uint lpInBuf, int nInBufSize, out IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        /// <summary>
        /// Same packing as in Shared_Platform; for example, the RTC read code is (0x101 &lt;&lt;
        /// 16) | (84 &lt;&lt; 2) = 0x01010150.
        /// </summary>
        static int CTL_CODE(int DeviceType, int Func, int Method, int Access)
        {
            return (DeviceType << 16) | (Access << 14) | (Func << 2) | Method;
        }

        static int IOCTL_HAL_READ_HARDWARE_RTC()
        {
            return CTL_CODE(FILE_DEVICE_HAL, 84, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }
        
        static int IOCTL_HAL_READ_HARDWARE_RTC2()
        {
            return CTL_CODE(FILE_DEVICE_HAL, 102, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

        static int IOCTL_HAL_WRITE_HARDWARE_RTC()
        {
            return CTL_CODE(FILE_DEVICE_HAL, 85, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

        static int IOCTL_HAL_READ_LASTLIFETIME()
        {
            return CTL_CODE(FILE_DEVICE_HAL, 82, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

        static int IOCTL_HAL_READ_PWST()
        {
            return CTL_CODE(FILE_DEVICE_HAL, 83, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

        static int IOCTL_HAL_GET_TIMER_TIKS()
        {
            return CTL_CODE(FILE_DEVICE_HAL, 108, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

        static int IOCTL_HAL_SET_TIMER_TIKS()
        {
            return CTL_CODE(FILE_DEVICE_HAL, 109, METHOD_BUFFERED, FILE_ANY_ACCESS);
        }

        static int KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, out SYSTEMTIME lpOutBuf, int nOutBufSize, ref int lpBytesReturned)
        {
            // Set before the platform check so the out parameter is assigned even when the native
            // call is skipped.
            lpOutBuf = new SYSTEMTIME();
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                return KernelIoControlCE(dwIoControlCode, lpInBuf, nInBufSize, out lpOutBuf, nOutBufSize, ref lpBytesReturned);
            }

            return 0;
        }

        static int KernelIoControl_2(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, out uint lpOutBuf, int nOutBufSize, ref int lpBytesReturned)
        {
            lpOutBuf = 0;
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                return KernelIoControl_2CE(dwIoControlCode, lpInBuf, nInBufSize, out lpOutBuf, nOutBufSize, ref lpBytesReturned);
            }

            return 0;
        }
        
        static int KernelIoControl_3(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, out IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned)
        {
            lpOutBuf = new IntPtr();
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                return KernelIoControl_3CE(dwIoControlCode, lpInBuf, nInBufSize, out lpOutBuf, nOutBufSize, ref lpBytesReturned);
            }

            return 0;
        }

        static bool KernelIoControl_4(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, out IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned)
        {
            lpOutBuf = new IntPtr();
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                return KernelIoControl_4CE(dwIoControlCode, lpInBuf, nInBufSize, out lpOutBuf, nOutBufSize, ref lpBytesReturned);
            }

            return false;
        }

        static int KernelIoControl_5(int dwIoControlCode, ref uint lpInBuf, int nInBufSize, out IntPtr lpOutBuf, int nOutBufSize, ref int lpBytesReturned)
        {
            lpOutBuf = new IntPtr();
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                return KernelIoControl_5CE(dwIoControlCode, ref lpInBuf, nInBufSize, out lpOutBuf, nOutBufSize, ref lpBytesReturned);
            }

            return 0;
        }
        
        /// <summary>
        /// Looks only at the current system year: 2000 gives false, and any other year gives true.
        /// </summary>
        public static bool IS_RTC_OK()
        {
            if (DateTime.Now.Year == 2000)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Of the HAL values, only day, hour, minute and second are used. Year and month come from
        /// today, stepping back one month when that day is later than today's. For example, on 5
        /// March with day 28 the result is 28 February; in January it becomes December of the
        /// previous year. A day that does not exist in the chosen month makes the DateTime
        /// constructor throw, and the method returns false with DT set to now.
        /// </summary>
        public static bool Get_Last_Reboot_DateTime(out DateTime DT)
        {
            SYSTEMTIME dt = new SYSTEMTIME();
            int bytesReturned = 0;
            int bResult = KernelIoControl(IOCTL_HAL_READ_LASTLIFETIME(), IntPtr.Zero, 0, out dt, Marshal.SizeOf(typeof(SYSTEMTIME)), ref bytesReturned);
            if (bResult != 0)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    int xyear = now.Year;
                    int xmonth = now.Month;

                    if (dt.Day > now.Day)
                        xmonth--;

                    if (xmonth <= 0)
                    {
                        xmonth = 12;
                        xyear--;
                    }

                    DT = new DateTime(xyear, xmonth, dt.Day, dt.Hour, dt.Minute, dt.Second);

                    return true;
                }
                catch (Exception)
                {
                    DT = DateTime.Now;
                    return false;
                }
            }

            DT = DateTime.Now;
            return false;
        }

        /// <summary>
        /// Reads a status word from the HAL: bit 0x2000 sets Cold_Reset, bit 0x8000 sets
        /// WatchDog_Reset, and the raw word is returned in flag. On failure both flags are false.
        /// </summary>
        public static bool Get_Last_Reboot_Reason(out bool Cold_Reset, out bool WatchDog_Reset, out uint flag)
        {
            flag = 0;
            int bytesReturned = 0;
            int bResult = KernelIoControl_2(IOCTL_HAL_READ_PWST(), IntPtr.Zero, 0, out flag, Marshal.SizeOf(typeof(uint)), ref bytesReturned);
            if (bResult != 0)
            {
                Cold_Reset = ((flag & 0x00002000) != 0);
                WatchDog_Reset = ((flag & 0x00008000) != 0);
                return true;
            }

            Cold_Reset = false;
            WatchDog_Reset = false;
            return false;
        }

        public static bool Set_RTC(DateTime dateTime)
        {
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                // Сначала системное время: вызов HAL без входных данных переписывает его в RTC
                SYSTEMTIME st = new SYSTEMTIME();
                st.FromDateTime(dateTime);
                // If SetSystemTime fails, the method returns false before the HAL write, so the
                // RTC is left as it was.
                bool ok = API.SetSystemTime(ref st);
                if (!ok)
                {
                    return false;
                }

                int bytesReturned = 0;
                IntPtr pvoid = IntPtr.Zero;
                // The HAL write gets no input or output buffer; its boolean return alone decides
                // success.
                bool bResult = KernelIoControl_4(IOCTL_HAL_WRITE_HARDWARE_RTC(), IntPtr.Zero, 0, out pvoid, 0, ref bytesReturned);
                if (!bResult)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With setToSystem true, this runs the other overload, which goes through system time.
        /// With false, it reads the RTC through the second read code straight into a SYSTEMTIME and
        /// leaves system time alone. Off Windows CE it returns true with dateTime null.
        /// </summary>
        public static bool Get_RTC(bool setToSystem, out DateTime? dateTime)
        {
            if (setToSystem)
            {
                return Get_RTC(out dateTime);
            }
            
            dateTime = null;

            SYSTEMTIME newTime = new SYSTEMTIME();
            int dataReturned = 0;
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                int bResult = KernelIoControl(IOCTL_HAL_READ_HARDWARE_RTC2(), IntPtr.Zero, 0, out newTime, Marshal.SizeOf(typeof(SYSTEMTIME)), ref dataReturned);
                if (bResult != 0)
                {
                    dateTime = newTime.ToDateTime();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// The HAL call passes no buffers, so the time is taken from system time after it. Reading
        /// before the call would return the old system time. Off Windows CE it returns true with
        /// dateTime null.
        /// </summary>
        public static bool Get_RTC(out DateTime? dateTime)
        {
            dateTime = null;

            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                int bytesReturned = 0;
                IntPtr pvoid = IntPtr.Zero;
                bool bResult = KernelIoControl_4(IOCTL_HAL_READ_HARDWARE_RTC(), IntPtr.Zero, 0, out pvoid, 0, ref bytesReturned);
                if (!bResult)
                {
                    return false;
                }

                // Обновим системное время до такого же, как RTC
                SYSTEMTIME newTime = new SYSTEMTIME();
                API.GetSystemTime(out newTime);
                dateTime = newTime.ToDateTime();
            }

            return true;
        }

        /// <summary>
        /// Success means the wrapper returned nonzero. The tick count comes back in the 4-byte
        /// output and stays 0 when the native call is skipped off Windows CE.
        /// </summary>
        public static bool Get_Timer_Ticks(out UInt32 timerTicks)
        {
            timerTicks = 0;
            int bytesReturned = 0;
            int bResult = KernelIoControl_2(IOCTL_HAL_GET_TIMER_TIKS(), IntPtr.Zero, 0, out timerTicks, Marshal.SizeOf(typeof(uint)), ref bytesReturned);
            if (bResult != 0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// The tick value is passed by reference as a 4-byte input buffer, and no output is
        /// expected.
        /// </summary>
        public static bool Set_Timer_Ticks(UInt32 timerTicks)
        {
            int bytesReturned = 0;
            IntPtr pvoid = IntPtr.Zero;
            int bResult = KernelIoControl_5(IOCTL_HAL_SET_TIMER_TIKS(), ref timerTicks, Marshal.SizeOf(typeof(uint)), out pvoid, 0, ref bytesReturned);
            if (bResult != 0)
            {
                return true;
            }

            return false;
        }
    }
}
