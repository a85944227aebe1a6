/*
 * Base backend for the watchdog wrapper: every operation reports failure with zero handles and
 * false results, and IsDriver is false. Concrete backends override these members. TTK16L_WatchDog
 * checks IsDriver to decide whether to pace starts and keep its own stopwatch.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Common
{
    internal class TTK16L_WatchDogAPI
    {
        internal virtual bool IsDriver
        {
            get { return false; }
        }

        internal virtual IntPtr CreateWatchDogTimer(string pszWatchDogName, UInt32 dwPeriod, UInt32 dwWait, TTK16L_WatchDog.enum_Watch_Dog_Default_Actions dwDfltAction, UInt32 dwParam)
        {
            return IntPtr.Zero;
        }

        internal virtual IntPtr OpenWatchDogTimer(string pszWatchDogName)
        {
            return IntPtr.Zero;
        }

        internal virtual bool StartWatchDogTimer(IntPtr hWatchDog)
        {
            return false;
        }

        internal virtual bool StopWatchDogTimer(IntPtr hWatchDog)
        {
            return false;
        }

        internal virtual bool RefreshWatchDogTimer(IntPtr hWatchDog)
        {
            return false;
        }

        internal virtual bool CloseWatchDogTimer(IntPtr hWatchDog)
        {
            return false;
        }        
    }
}
