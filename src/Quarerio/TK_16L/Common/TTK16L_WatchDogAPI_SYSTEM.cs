using System;
using System.Runtime.InteropServices;

namespace Quarerio.TK_16L.Common
{
    /// <summary>
    /// Сторожевые таймеры ядра Windows CE (Coredll). Вне Windows CE Coredll не вызывается и
    /// результат тот же, что у базового класса: IntPtr.Zero и false.
    /// </summary>
    internal class TTK16L_WatchDogAPI_SYSTEM : TTK16L_WatchDogAPI
    {
        /// <summary>
        /// Coredll.dll exists only on Windows CE. Each wrapper checks IsWindowsCE before the call,
        /// so the import is never resolved on another platform and no DllNotFoundException is
        /// thrown there.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "CreateWatchDogTimer", SetLastError = true)]
        private static extern IntPtr CreateWatchDogTimerCE(string pszWatchDogName, UInt32 dwPeriod, UInt32 dwWait, UInt32 dwDfltAction, UInt32 dwParam, UInt32 dwFlags);

        [DllImport("Coredll.dll", EntryPoint = "OpenWatchDogTimer", SetLastError = true)]
        private static extern IntPtr OpenWatchDogTimerCE(string pszWatchDogName, UInt32 dwFlags);

        [DllImport("Coredll.dll", EntryPoint = "StartWatchDogTimer", SetLastError = true)]
        private static extern bool StartWatchDogTimerCE(IntPtr hWatchDog, UInt32 dwFlags);

        [DllImport("Coredll.dll", EntryPoint = "StopWatchDogTimer", SetLastError = true)]
        private static extern bool StopWatchDogTimerCE(IntPtr hWatchDog, UInt32 dwFlags);

        [DllImport("Coredll.dll", EntryPoint = "RefreshWatchDogTimer", SetLastError = true)]
        private static extern bool RefreshWatchDogTimerCE(IntPtr hWatchDog, UInt32 dwFlags);

        [DllImport("Coredll.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandleCE(IntPtr hObject);

        private static bool IsWindowsCE
        {
            get { return Environment.OSVersion.Platform == PlatformID.WinCE; }
        }

        internal override IntPtr CreateWatchDogTimer(string pszWatchDogName, UInt32 dwPeriod, UInt32 dwWait, TTK16L_WatchDog.enum_Watch_Dog_Default_Actions dwDfltAction, UInt32 dwParam)
        {
            // Returning the base result lets callers treat a missing watchdog like a failed call
            // rather than an exception.
            if (!IsWindowsCE)
                return base.CreateWatchDogTimer(pszWatchDogName, dwPeriod, dwWait, dwDfltAction, dwParam);
            // The default action is passed as its numeric value, and every CE call here passes 0
            // for dwFlags.
            return CreateWatchDogTimerCE(pszWatchDogName, dwPeriod, dwWait, (UInt32)dwDfltAction, dwParam, 0);
        }

        internal override IntPtr OpenWatchDogTimer(string pszWatchDogName)
        {
            if (!IsWindowsCE)
                return base.OpenWatchDogTimer(pszWatchDogName);
            return OpenWatchDogTimerCE(pszWatchDogName, 0);
        }

        internal override bool StartWatchDogTimer(IntPtr hWatchDog)
        {
            if (!IsWindowsCE)
                return base.StartWatchDogTimer(hWatchDog);
            return StartWatchDogTimerCE(hWatchDog, 0);
        }

        internal override bool StopWatchDogTimer(IntPtr hWatchDog)
        {
            if (!IsWindowsCE)
                return base.StopWatchDogTimer(hWatchDog);
            return StopWatchDogTimerCE(hWatchDog, 0);
        }

        internal override bool RefreshWatchDogTimer(IntPtr hWatchDog)
        {
            if (!IsWindowsCE)
                return base.RefreshWatchDogTimer(hWatchDog);
            return RefreshWatchDogTimerCE(hWatchDog, 0);
        }

        internal override bool CloseWatchDogTimer(IntPtr hWatchDog)
        {
            if (!IsWindowsCE)
                return base.CloseWatchDogTimer(hWatchDog);
            // A watchdog handle is released with the general CloseHandle, since the CE calls shown
            // have no close of their own.
            return CloseHandleCE(hWatchDog);
        }
    }
}
