using System;
using System.Runtime.InteropServices;

namespace Quarerio.Public
{
    /// <summary>
    ///     Provides a stopwatch for millisecond time measurements.
    /// </summary>
    public class Stopwatch
    {
        /// <summary>
        /// Milliseconds gathered by earlier Start/Stop runs. The running span is added to it, so a
        /// watch that is stopped and started again keeps counting on.
        /// </summary>
        private uint _elapsed;
        private bool _isRunning;
        private uint _startPerfCount;

        #region GetTickCount

        /// <summary>
        ///     Retrieves current tick count value.
        /// </summary>
        /// <returns>Tick count value.</returns>
        [DllImport("Coredll", EntryPoint = "GetTickCount")]
        internal static extern uint GetTickCountCE();


        /// <summary>
        ///     Retrieves current tick count value.
        /// </summary>
        /// <returns>Tick count value.</returns>
        [DllImport("Kernel32", EntryPoint = "GetTickCount")]
        internal static extern uint GetTickCountWin();

        #endregion    

        /// <summary>
        ///     Creates and starts a new stop watch instance.
        /// </summary>
        /// <returns>A new stop watch instance.</returns>
        public static Stopwatch StartNew()
        {
            var result = new Stopwatch();
            result.Start();
            return result;
        }

        /// <summary>
        ///     Constructor for Stopwatch.
        /// </summary>
        public Stopwatch()
        {
            _elapsed = 0;
            _isRunning = false;
            _startPerfCount = 0;
        }

        /// <summary>
        ///     Resets the stop watch.
        /// </summary>
        public void Reset()
        {
            _elapsed = 0;
            _startPerfCount = 0;
            _isRunning = false;
        }

        /// <summary>
        ///     Starts the stopwatch.
        /// </summary>
        public void Start()
        {
            // Start while running is ignored, which keeps the original start tick.
            if (_isRunning)
                return;

            _startPerfCount = GetTickCount();
            _isRunning = true;
        }

        /// <summary>
        ///     Restarts the stopwatch.
        /// </summary>
        public void Restart()
        {
            // Reset comes first so the running check in Start doesn't skip it and the old total is
            // cleared.
            Reset();
            Start();
        }

        /// <summary>
        ///     Indicates if the stopwatch is currently running.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        ///     Stops the stopwatch.
        /// </summary>
        public void Stop()
        {
            if (!_isRunning)
                return;

            // The total is read before the flag is cleared, because once the flag is false
            // ElapsedMilliseconds returns only the stored value.
            _elapsed = ElapsedMilliseconds;

            _isRunning = false;
        }

        /// <summary>
        ///     Reports milliseconds elapsed since the stopwatch started.
        /// </summary>
        public uint ElapsedMilliseconds
        {
            get
            {
                if (!_isRunning)
                {
                    return _elapsed;
                }
                // The 32-bit tick count wraps. With start 4294967290 and current 5, the span is
                // (4294967295 - 4294967290) + 1 + 5 = 11 ms. The result is also uint and wraps on
                // very long totals.
                uint currTickCount = GetTickCount();
                if (currTickCount >= _startPerfCount)
                {
                    currTickCount = _elapsed + currTickCount - _startPerfCount;
                }
                else
                {
                    // счетчик переполнился и начал отсчет с нуля
                    currTickCount = _elapsed + currTickCount + ((uint.MaxValue - _startPerfCount) + 1);
                }
                return currTickCount;
            }
        }

        /// <summary>
        ///     Retrieves current tick count value by calling native API.
        /// </summary>
        /// <returns>Tick count value.</returns>
        private uint GetTickCount()
        {
            // Windows CE needs the Coredll entry point. Unix and macOS have neither library and
            // use Environment.TickCount, cast unchecked so negative values map onto the same uint
            // range. All other platforms call Kernel32.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                return GetTickCountCE();
            }
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return unchecked((uint)Environment.TickCount);
            }
            return GetTickCountWin();
        }
    }
}
