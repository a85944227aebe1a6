/*
 * Wraps a named watchdog timer behind a backend chosen once per process: a CE driver when one is
 * detected, a Linux implementation on Unix, or the system API otherwise. Instances are created or
 * opened to get a handle, then Start, Refresh and Stop drive the timer. Start and Stop also add
 * and remove the instance in TTK16L_WatchDog_List. For backends other than the driver, each
 * instance keeps a Stopwatch that restarts on every refresh, and starts on Windows CE are spaced
 * at least one second apart.
 */
using System;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.TK_16L;

namespace Quarerio.TK_16L.Common
{
    public class TTK16L_WatchDog : IDisposable, ITK16_L_WatchDog
    {
        /// <summary>
        /// Chosen by the static constructor and shared by every instance and static helper, so all
        /// timers in the process use the same backend.
        /// </summary>
        private static readonly TTK16L_WatchDogAPI _wdApi;

        /// <summary>
        /// Shared across instances; measures the time since the last start that went through
        /// SleepWatchdog.
        /// </summary>
        private static Stopwatch _sleep;

        /// <summary>
        /// Zero means there is no timer, either because creation or opening failed or because the
        /// instance was closed. IsActive reads only this field.
        /// </summary>
        internal IntPtr handle_Watchdog = IntPtr.Zero;

        #region Константы


        /// <summary>
        /// Passed to the backend as is, so the member order fixes the values 0, 1 and 2.
        /// </summary>
        public enum enum_Watch_Dog_Default_Actions
        {
            WDOG_NO_DFLT_ACTION,  // No actions - app is manually reset.
            WDOG_KILL_PROCESS,    // Kill the owner process.  
            WDOG_RESET_DEVICE     // Resets device  
        }
        // Действия, выполняемые по умолчанию, при достижении сторожевым таймером значения таймаута

        public const string WatchdogNameDefault = "TELESCOPE_TK16L_WATCHDOG";
        public const UInt32 RefreshPeriodDefault = 60000;
        private const int _sleepPeriod = 1000;
        private string _watchdogName = string.Empty;
        private UInt32 _watchdogRefreshPeriod;
        
        #endregion


        #region Constructors

        static TTK16L_WatchDog()
        {
            _sleep = Stopwatch.StartNew();
            
            if (Environment.OSVersion.Platform == PlatformID.WinCE && TTK16L_WatchDogAPI_WDT_DRIVER.DetectDriver())
            {
                _wdApi = new TTK16L_WatchDogAPI_WDT_DRIVER();
            }
            else if (API.IsUnix())
            {
                _wdApi = new TTK16L_WatchDogAPI_Linux();
            }
            else
            {
                _wdApi = new TTK16L_WatchDogAPI_SYSTEM();
            }
        }
        
        /// <summary>
        /// Создает сторожевой таймер настраиваемый. Таймер должен быть рестартован заново (обнулить в 0)
        /// </summary>
        /// <param name="WatchDog_Name">Имя сторожевого таймера</param>
        /// <param name="Refresh_Period">Период, который будет новый таймаут сторожевого таймера во время вызова refresh_watch_dog()</param>
        /// <param name="Default_Action_TimeOut">Таймаут для совершения действия, назначенного по умолчанию</param>
        /// <param name="Default_Action">Действие, назначенное по умолчанию</param>
        /// <param name="Reboot_Argument">Аргумент, назначаемый при перезагрузке устройства, если действие по умолчанию назначено с аргументом WDOG_RESET_DEVICE</param>
        public TTK16L_WatchDog(string WatchDog_Name, UInt32 Refresh_Period, UInt32 Default_Action_TimeOut, enum_Watch_Dog_Default_Actions Default_Action, UInt32 Reboot_Argument)
        {
            _watchdogName = WatchDog_Name;
            _watchdogRefreshPeriod = Refresh_Period;
            
            // Name and period are stored even when the backend returns a zero handle, so Name and
            // RefreshPeriod stay readable on an inactive instance.
            handle_Watchdog = CreateWatchDogTimer(WatchDog_Name, Refresh_Period, Default_Action_TimeOut, Default_Action, Reboot_Argument);
        }
        
        /// <summary>
        /// Создает сторожевой таймер настраиваемый. Таймер должен быть рестартован заново (обнулить в 0)
        /// </summary>
        /// <param name="watchdogName">Имя сторожевого таймера</param>
        public TTK16L_WatchDog(string watchdogName) 
            : this(watchdogName, RefreshPeriodDefault, 0, enum_Watch_Dog_Default_Actions.WDOG_RESET_DEVICE, 0)
        {
        }

        /// <summary>
        /// Uses the same defaults as the name-only overload: wait 0, reset-device action, argument
        /// 0.
        /// </summary>
        public TTK16L_WatchDog(string watchdogName, UInt32 refreshPeriod) 
            : this(watchdogName, refreshPeriod, 0, enum_Watch_Dog_Default_Actions.WDOG_RESET_DEVICE, 0)
        {
        }

        /// <summary>
        /// Used only by Open_Existing_Watch_Dog; such instances have an empty name and a refresh
        /// period of 0.
        /// </summary>
        private TTK16L_WatchDog()
        {
        }
        #endregion


        private Stopwatch _stopwatch = new Stopwatch();

        public bool IsActive
        {
            get
            {
                return handle_Watchdog != IntPtr.Zero;
            }
        }

        public string Name
        {
            get
            {
                return _watchdogName;
            }
        }

        public UInt32 RefreshPeriod
        {
            get
            {
                return _watchdogRefreshPeriod;
            }
        }

        /// <summary>
        /// Запускает сторожевой таймер
        /// </summary>
        /// <returns>true - запуск выполнен успешно, false - запуск невыполнен</returns>
        public bool Start()
        {
            // The pacing wait and the stopwatch start run before registration and before the
            // backend start. The instance is added to the list even if the backend start then
            // fails.
            if (!_wdApi.IsDriver)
            {
                SleepWatchdog();

                lock (_stopwatch)
                {
                    _stopwatch.Start();
                }                
            }

            TTK16L_WatchDog_List.Add_WatchDog(this);
            
            return StartWatchDogTimer(handle_Watchdog);
        }

        /// <summary>
        /// Обновляет состояние сторожевого таймера, возобновляя таймаут сторожевого таймера
        /// </summary>
        /// <returns>true - обновление выполнено успешно, false - обновление невыполнено</returns>
        public bool Refresh()
        {
            // Restarting the stopwatch from zero keeps its elapsed time equal to the time since
            // the last Refresh or Start.
            if (!_wdApi.IsDriver)
            {
                lock (_stopwatch)
                {
                    _stopwatch.Reset();
                    _stopwatch.Start();
                }
            }

            return RefreshWatchDogTimer(handle_Watchdog);
        }

        /// <summary>
        /// Останавливает сторожевой таймер
        /// </summary>
        /// <returns>true - остановка выполнена успешно, false - остановка невыполнена</returns>
        public bool Stop()
        {
            if (!_wdApi.IsDriver)
            {
                lock (_stopwatch)
                {
                    _stopwatch.Stop();
                }
            }

            // The instance leaves the list before the backend stop is called, whether or not that
            // stop succeeds.
            TTK16L_WatchDog_List.Remove_WatchDog(this);
            
            return StopWatchDogTimer(handle_Watchdog);
        }

        /// <summary>
        /// Открывает созданный ранее сторожевой таймер
        /// </summary>
        /// <param name="WatchDog_Name">Имя открываемого сторожевого таймера</param>
        /// <returns>Сторожевой таймер</returns>
        public static TTK16L_WatchDog Open_Existing_Watch_Dog(string WatchDog_Name)
        {
            // A zero handle means no timer of that name could be opened, so the caller gets null
            // rather than an inactive instance.
            IntPtr handle = OpenWatchDogTimer(WatchDog_Name);
            if (handle == IntPtr.Zero)
                return null;

            TTK16L_WatchDog watchdog = new TTK16L_WatchDog();
            watchdog.handle_Watchdog = handle;
            return watchdog;
        }

        /// <summary>
        /// Открывает созданный ранее сторожевой таймер
        /// </summary>
        /// <returns>Сторожевой таймер</returns>
        public static TTK16L_WatchDog Open_Existing_Watch_Dog()
        {
            return Open_Existing_Watch_Dog(WatchdogNameDefault);
        }

        /// <summary>
        /// Закрывает ранее открытый сторожевой таймер
        /// </summary>
        /// <returns>true - закрытие выполнено успешно, false - закрытие невыполнено</returns>
        public bool Close_Existing_WatchDog()
        {
            bool result = true;
            // The handle is cleared even when the backend close fails, so a second call skips the
            // backend and returns true.
            if (handle_Watchdog != IntPtr.Zero)
            {
                result = CloseWatchDogTimer(handle_Watchdog);
            }

            handle_Watchdog = IntPtr.Zero;

            return result;
        }

        /// <summary>
        /// Only closes the handle; it neither calls Stop nor removes the instance from
        /// TTK16L_WatchDog_List.
        /// </summary>
        public void Dispose()
        {
            Close_Existing_WatchDog();
        }

        /// <summary>
        /// Looks for the timer named 16L_WATCHDOG, then stops and closes it. Returns true if this
        /// works through the selected backend or, when that backend is the driver, through a fresh
        /// system-API backend. Not finding the timer, or any exception, gives false.
        /// </summary>
        public static bool Register_Main_Application_Start_OK()
        {
            try
            {
                IntPtr hWDT = OpenWatchDogTimer("16L_WATCHDOG");
                if (hWDT != IntPtr.Zero)
                {
                    StopWatchDogTimer(hWDT);
                    CloseWatchDogTimer(hWDT);
                    return true;
                }

                if (_wdApi.IsDriver)
                {
                    TTK16L_WatchDogAPI_SYSTEM system = new TTK16L_WatchDogAPI_SYSTEM();
                    hWDT = system.OpenWatchDogTimer("16L_WATCHDOG");
                    if (hWDT != IntPtr.Zero)
                    {
                        system.StopWatchDogTimer(hWDT);
                        system.CloseWatchDogTimer(hWDT);
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Gives outside code the per-instance clock. It only advances for non-driver backends,
        /// since Start and Refresh touch it only then.
        /// </summary>
        public Stopwatch Stopwatch
        {
            get
            {
                return _stopwatch;
            }
        }

        private static IntPtr CreateWatchDogTimer(string pszWatchDogName, UInt32 dwPeriod, UInt32 dwWait, enum_Watch_Dog_Default_Actions dwDfltAction, UInt32 dwParam)
        {
            return _wdApi.CreateWatchDogTimer(pszWatchDogName, dwPeriod, dwWait, dwDfltAction, dwParam);
        }

        private static IntPtr OpenWatchDogTimer(string pszWatchDogName)
        {
            return _wdApi.OpenWatchDogTimer(pszWatchDogName);
        }

        private static bool StartWatchDogTimer(IntPtr hWatchDog)
        {
            return _wdApi.StartWatchDogTimer(hWatchDog);
        }

        internal static bool StopWatchDogTimer(IntPtr hWatchDog)
        {
            return _wdApi.StopWatchDogTimer(hWatchDog);
        }

        private static bool RefreshWatchDogTimer(IntPtr hWatchDog)
        {
            return _wdApi.RefreshWatchDogTimer(hWatchDog);
        }

        private static bool CloseWatchDogTimer(IntPtr hWatchDog)
        {
            return _wdApi.CloseWatchDogTimer(hWatchDog);
        }

        /// <summary>
        /// On Windows CE with a non-driver backend, spaces starts at least _sleepPeriod apart. If
        /// the previous pass was 300 ms ago, this sleeps 700 ms and then restarts the shared clock.
        /// The lock makes concurrent starts wait their turn.
        /// </summary>
        private static void SleepWatchdog()
        {
            if (_wdApi.IsDriver)
            {
                return;
            }

            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                lock (_sleep)
                {
                    uint elapsed = _sleep.ElapsedMilliseconds;
                    if (elapsed < _sleepPeriod)
                    {
                        Thread.Sleep(_sleepPeriod - (int)elapsed);
                    }

                    _sleep.Restart();
                }
            }
        }

        #region ITK16_L_WatchDog

        /// <summary>
        /// The ITK16_L_WatchDog members map onto Refresh, Stop and the cause message.
        /// </summary>
        public void ToggleWatchDog()
        {
            Refresh();
        }

        public void SetCurrentAction(string message)
        {
            CauseSuspendMessage = message;
        }
        
        public void StopWatchdog()
        {
            Stop();
        }

        private WatchdogCauseSuspendHandler _causeSuspend;
        /// <summary>
        /// Guarded by the same lock as the stopwatch, while CauseSuspendMessage locks the instance
        /// itself.
        /// </summary>
        public WatchdogCauseSuspendHandler CauseSuspend
        {
            get
            {
                lock (_stopwatch)
                {
                    return _causeSuspend;
                }
            }
            set
            {
                lock (_stopwatch)
                {
                    _causeSuspend = value;
                }
            }
        }

        private string _causeSuspendMessage = string.Empty;
        public string CauseSuspendMessage
        {
            get
            {
                lock (this)
                {
                    return _causeSuspendMessage;
                }
            }
            set
            {
                lock (this)
                {
                    _causeSuspendMessage = value;
                }
            }
        }
        #endregion
    }
}
