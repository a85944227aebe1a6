using System;
using System.Runtime.InteropServices;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Платформа и вызовы системных функций. На Windows CE функции берутся из Coredll,
    /// на настольной Windows - из Kernel32 (Ws2_32).
    /// </summary>
    public static class API
    {
        #region Структуры

        /// <summary>
        /// Must match the Win32 SYSTEMTIME: eight 16-bit fields in this order. Reordering or
        /// retyping them breaks marshaling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort MilliSecond;

            public void FromDateTime(DateTime dateTime)
            {
                Year = (ushort)dateTime.Year;
                Month = (ushort)dateTime.Month;
                // Both System.DayOfWeek and SYSTEMTIME count from Sunday = 0, so the cast keeps
                // the meaning.
                DayOfWeek = (ushort)dateTime.DayOfWeek;
                Day = (ushort)dateTime.Day;
                Hour = (ushort)dateTime.Hour;
                Minute = (ushort)dateTime.Minute;
                Second = (ushort)dateTime.Second;
                MilliSecond = (ushort)dateTime.Millisecond;
            }

            /// <summary> null, если поля не образуют дату </summary>
            public DateTime? ToDateTime()
            {
                try
                {
                    // DayOfWeek is ignored. Out-of-range fields, such as Month 0 or Day 31 in a
                    // 30-day month, give null.
                    return new DateTime(Year, Month, Day, Hour, Minute, Second, MilliSecond);
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Field order and sizes follow the Win32 TIME_ZONE_INFORMATION; each name is a fixed
        /// buffer of 32 UTF-16 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TIME_ZONE_INFORMATION
        {
            public int Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            public int DaylightBias;
        }

        #endregion

        #region Платформа

        public static bool IsUnix()
        {
            int platform = (int)Environment.OSVersion.Platform;
            return platform == (int)PlatformID.Unix || platform == (int)PlatformID.MacOSX || platform == 128;
        }

        public static bool IsWindowsCE()
        {
            return Environment.OSVersion.Platform == PlatformID.WinCE;
        }

        #endregion

        #region Время

        public static void GetSystemTime(out SYSTEMTIME systemTime)
        {
            // The platform is checked on each call, and DllImport binds on first call, so the
            // other platform's DLL is never loaded.
            if (IsWindowsCE()) GetSystemTimeCE(out systemTime);
            else GetSystemTimeWin(out systemTime);
        }

        public static void GetLocalTime(out SYSTEMTIME localTime)
        {
            if (IsWindowsCE()) GetLocalTimeCE(out localTime);
            else GetLocalTimeWin(out localTime);
        }

        /// <summary>
        /// Takes UTC, as GetSystemTime returns it. Only the Kernel32 import sets SetLastError, so
        /// Marshal.GetLastWin32Error is meaningful only on desktop Windows.
        /// </summary>
        public static bool SetSystemTime(ref SYSTEMTIME systemTime)
        {
            return IsWindowsCE() ? SetSystemTimeCE(ref systemTime) : SetSystemTimeWin(ref systemTime);
        }

        [DllImport("Coredll", EntryPoint = "GetSystemTime")]
        private static extern void GetSystemTimeCE(out SYSTEMTIME systemTime);
        [DllImport("Kernel32", EntryPoint = "GetSystemTime")]
        private static extern void GetSystemTimeWin(out SYSTEMTIME systemTime);
        [DllImport("Coredll", EntryPoint = "GetLocalTime")]
        private static extern void GetLocalTimeCE(out SYSTEMTIME localTime);
        [DllImport("Kernel32", EntryPoint = "GetLocalTime")]
        private static extern void GetLocalTimeWin(out SYSTEMTIME localTime);
        [DllImport("Coredll", EntryPoint = "SetSystemTime")]
        private static extern bool SetSystemTimeCE(ref SYSTEMTIME systemTime);
        [DllImport("Kernel32", EntryPoint = "SetSystemTime", SetLastError = true)]
        private static extern bool SetSystemTimeWin(ref SYSTEMTIME systemTime);

        #endregion

        #region Потоки

        /// <summary> Псевдодескриптор текущего потока (на Windows CE - SYS_HANDLE_BASE + SH_CURTHREAD) </summary>
        public static IntPtr GetCurrentThread()
        {
            // A pseudo-handle; it does not need CloseHandle.
            return IsWindowsCE() ? new IntPtr(64 + 1) : GetCurrentThreadWin();
        }

        [DllImport("Kernel32", EntryPoint = "GetCurrentThread")]
        private static extern IntPtr GetCurrentThreadWin();

        /// <summary> Приоритет потока Windows CE (0..255) </summary>
        [DllImport("Coredll")]
        public static extern int CeGetThreadPriority(IntPtr thread);

        /// <summary>
        /// Also only in Coredll; desktop Windows has no such entry point.
        /// </summary>
        [DllImport("Coredll")]
        public static extern bool CeSetThreadPriority(IntPtr thread, int priority);

        #endregion

        #region События

        /// <summary>
        /// Returns IntPtr.Zero on failure. A non-zero handle must be released with CloseHandle. A
        /// null name gives an unnamed event.
        /// </summary>
        public static IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name)
        {
            return IsWindowsCE() ? CreateEventCE(eventAttributes, manualReset, initialState, name)
                : CreateEventWin(eventAttributes, manualReset, initialState, name);
        }

        /// <summary>
        /// Returns IntPtr.Zero when no event with that name exists.
        /// </summary>
        public static IntPtr OpenEvent(uint desiredAccess, bool inheritHandle, string name)
        {
            return IsWindowsCE() ? OpenEventCE(desiredAccess, inheritHandle, name)
                : OpenEventWin(desiredAccess, inheritHandle, name);
        }

        /// <summary> На Windows CE SetEvent - это EventModify(h, EVENT_SET) </summary>
        public static bool SetEvent(IntPtr handle)
        {
            return IsWindowsCE() ? EventModify(handle, 3) : SetEventWin(handle);
        }

        /// <summary> На Windows CE ResetEvent - это EventModify(h, EVENT_RESET) </summary>
        public static bool ResetEvent(IntPtr handle)
        {
            return IsWindowsCE() ? EventModify(handle, 2) : ResetEventWin(handle);
        }

        /// <summary>
        /// Returns WAIT_OBJECT_0 (0), WAIT_TIMEOUT or WAIT_FAILED; milliseconds -1 is INFINITE.
        /// </summary>
        public static int WaitForSingleObject(IntPtr handle, int milliseconds)
        {
            return IsWindowsCE() ? WaitForSingleObjectCE(handle, milliseconds) : WaitForSingleObjectWin(handle, milliseconds);
        }

        /// <summary>
        /// count must not exceed handles.Length. With waitAll false, the result minus WAIT_OBJECT_0
        /// is the index of the signaled handle.
        /// </summary>
        public static int WaitForMultipleObjects(int count, IntPtr[] handles, bool waitAll, int milliseconds)
        {
            return IsWindowsCE() ? WaitForMultipleObjectsCE(count, handles, waitAll, milliseconds)
                : WaitForMultipleObjectsWin(count, handles, waitAll, milliseconds);
        }

        public static bool CloseHandle(IntPtr handle)
        {
            return IsWindowsCE() ? CloseHandleCE(handle) : CloseHandleWin(handle);
        }

        /// <summary>
        /// CharSet.Unicode matches the W entry points, so the name is passed as UTF-16.
        /// </summary>
        [DllImport("Coredll", EntryPoint = "CreateEventW", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateEventCE(IntPtr eventAttributes, bool manualReset, bool initialState, string name);
        [DllImport("Kernel32", EntryPoint = "CreateEventW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateEventWin(IntPtr eventAttributes, bool manualReset, bool initialState, string name);
        [DllImport("Coredll", EntryPoint = "OpenEventW", CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenEventCE(uint desiredAccess, bool inheritHandle, string name);
        [DllImport("Kernel32", EntryPoint = "OpenEventW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenEventWin(uint desiredAccess, bool inheritHandle, string name);
        [DllImport("Coredll")]
        private static extern bool EventModify(IntPtr handle, uint func);
        [DllImport("Kernel32", EntryPoint = "SetEvent", SetLastError = true)]
        private static extern bool SetEventWin(IntPtr handle);
        [DllImport("Kernel32", EntryPoint = "ResetEvent", SetLastError = true)]
        private static extern bool ResetEventWin(IntPtr handle);
        [DllImport("Coredll", EntryPoint = "WaitForSingleObject")]
        private static extern int WaitForSingleObjectCE(IntPtr handle, int milliseconds);
        [DllImport("Kernel32", EntryPoint = "WaitForSingleObject", SetLastError = true)]
        private static extern int WaitForSingleObjectWin(IntPtr handle, int milliseconds);
        [DllImport("Coredll", EntryPoint = "WaitForMultipleObjects")]
        private static extern int WaitForMultipleObjectsCE(int count, IntPtr[] handles, bool waitAll, int milliseconds);
        [DllImport("Kernel32", EntryPoint = "WaitForMultipleObjects", SetLastError = true)]
        private static extern int WaitForMultipleObjectsWin(int count, IntPtr[] handles, bool waitAll, int milliseconds);
        [DllImport("Coredll", EntryPoint = "CloseHandle")]
        private static extern bool CloseHandleCE(IntPtr handle);
        [DllImport("Kernel32", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandleWin(IntPtr handle);

        #endregion

        #region Сокеты

        /// <summary>
        /// Winsock lives in Ws2 on Windows CE and in Ws2_32 on desktop Windows.
        /// </summary>
        public static int WSAGetLastError()
        {
            return IsWindowsCE() ? WSAGetLastErrorCE() : WSAGetLastErrorWin();
        }

        [DllImport("Ws2", EntryPoint = "WSAGetLastError")]
        private static extern int WSAGetLastErrorCE();
        [DllImport("Ws2_32", EntryPoint = "WSAGetLastError")]
        private static extern int WSAGetLastErrorWin();

        #endregion
    }
}
