/*
 * Wraps a named kernel event behind one object. On Windows, CreateEvent or OpenEvent obtains a
 * native handle through API calls, and Set, Reset, Wait and Close act on that handle. On Unix,
 * SetEvent, ResetEvent and WaitOne use the ManualResetEvent kept in the same SynchronizeHandle.
 * Each public method catches its own exceptions and reports failure as false, and logging happens
 * only when an ILog was given. Creating or opening closes any handle held before.
 */
using System;
using System.Threading;

namespace Quarerio.Common.Shared
{
    public class SynchronizeEvent : IDisposable
    {
        #region "Private fields"
        private readonly ILog _log;
        private string _name;
        /// <summary>
        /// Holds both the native handle, where zero means closed, and the managed event; the Handle
        /// property exposes it so WaitAny can take several events.
        /// </summary>
        private SynchronizeHandle _handle;
        #endregion

        #region "Constructor(s)"
        public SynchronizeEvent()
            : this(null)
        { }
        public SynchronizeEvent(ILog log)
        {
            _name = string.Empty;
            _handle = new SynchronizeHandle();
            _handle.Handle = IntPtr.Zero;
            // Unix has no native event handles, so there SetEvent, ResetEvent and WaitOne use this
            // event. Otherwise the native handle is used.
            _handle.Event = new ManualResetEvent(false);
            _log = log;
        }
        #endregion
        #region "IDispose"
        /// <summary>
        /// Does nothing when no native handle is open.
        /// </summary>
        public void Dispose()
        {
            if (IsOpen)
                CloseEvent();
        }
        #endregion
        #region "Public methods"
        public bool CreateEvent(string name, bool manualReset, bool initialState)
		{
			try
			{
				if (IsLog(TraceLevel.Service))
					Log("SynchronizeEvent.CreateEvent, Name={0}, ManualReset={1}, InitialState={2}", name, manualReset, initialState);
				_name = name;
				if (IsOpen)
					CloseEvent();
                // The previous handle was closed above, so a second CreateEvent on the same object
                // releases the first event before taking the new one.
                _handle.Handle = API.CreateEvent(IntPtr.Zero, manualReset, initialState, name);
				bool result = CheckHandle();
				if (IsLog(TraceLevel.Service))
					Log("SynchronizeEvent.CreateEvent - OK, Result={0}, Name={1}, ManualReset={2}, InitialState={3}", result, name, manualReset, initialState);
				return result;
			}
			catch (Exception exception)
			{
				LogException(exception, "SynchronizeEvent.CreateEvent, Name={0}", _name);
				// On an exception the handle is closed and zeroed, so IsOpen reports false
				// afterwards.
				ResetHandle();
				return false;
			}
        }
        public bool OpenEvent(string name)
        {
			try
			{
				if (IsLog(TraceLevel.Service))
					Log("SynchronizeEvent.OpenEvent, Name={0}", name);
				_name = name;
				if (IsOpen)
					CloseEvent();
                _handle.Handle = API.OpenEvent(0x1F0003u, false, name);
				bool result = CheckHandle();
				if (IsLog(TraceLevel.Service))
					Log("SynchronizeEvent.OpenEvent - OK, Result={0}", result);
				return result;
			}
			catch (Exception exception)
			{
				LogException(exception, "SynchronizeEvent.OpenEvent, Name={0}", _name);
				ResetHandle();
				return false;
			}
        }
        /// <summary>
        /// Open means the native handle is neither zero nor -1; the managed event does not count.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return CheckHandle();
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
        }
        public SynchronizeHandle Handle
        {
            get
            {
                return _handle;
            }
        }
        public bool SetEvent()
        {
			try
			{
				if (IsLog(TraceLevel.Debug))
					Log("SynchronizeEvent.SetEvent, Name={0}", _name);
				// On Unix the managed event is created in the constructor, so the open check is
				// skipped there; on Windows an unopened event fails with a warning.
				if (!IsOpen && !API.IsUnix())
				{
					LogWarning("SynchronizeEvent.SetEvent - Fail, Event not open", _name);
					return false;
				}
                bool result = API.IsUnix() ? _handle.Event.Set() : API.SetEvent(_handle.Handle);
				if (IsLog(TraceLevel.Debug))
					Log("SynchronizeEvent.SetEvent - OK, Result={0}", result);
				return result;
			}
			catch (Exception exception)
			{
				LogException(exception, "SynchronizeEvent.SetEvent, Name={0}", _name);
				return false;
			}
        }
        public bool ResetEvent()
        {
			try
			{
				if (IsLog(TraceLevel.Debug))
					Log("SynchronizeEvent.ResetEvent, Name={0}", _name);
				if (!IsOpen && !API.IsUnix())
				{
					LogWarning("SynchronizeEvent.ResetEvent - Fail, Event not open", _name);
					return false;
				}
                bool result = API.IsUnix() ? _handle.Event.Reset() : API.ResetEvent(_handle.Handle);
				if (IsLog(TraceLevel.Debug))
					Log("SynchronizeEvent.ResetEvent - OK, Result={0}", result);
				return result;
			}
			catch (Exception exception)
			{
				LogException(exception, "SynchronizeEvent.ResetEvent, Name={0}", _name);
				return false;
			}
        }
        public bool CloseEvent()
        {
			try
			{
				if (IsLog(TraceLevel.Service))
					Log("SynchronizeEvent.CloseEvent, Name={0}", _name);
				// Closing an event that is not open returns false and leaves the state as it is.
				if (!IsOpen)
				{
					LogWarning("SynchronizeEvent.CloseEvent - Fail, Event not open", _name);
					return false;
				}
				ResetHandle();
				if (IsLog(TraceLevel.Service))
					Log("SynchronizeEvent.CloseEvent - OK");
				return true;
			}
			catch (Exception exception)
			{
				LogException(exception, "SynchronizeEvent.CloseEvent, Name={0}", _name);
				ResetHandle();
				return false;
			}
        }
        public bool WaitOne(int millisecondsTimeout)
        {
			try
			{
				if (IsLog(TraceLevel.Debug))
					Log("SynchronizeEvent.WaitOne, Name={0}, Timeout={1}", _name, millisecondsTimeout);
                bool result;

                // On Unix the managed event is manual-reset and starts unsignaled whatever was
                // passed to CreateEvent, so a successful wait there does not reset it.
                if (API.IsUnix()) {
                    #region "WaitOne - Mono"
                    result = _handle.Event.WaitOne(millisecondsTimeout, false);
                    #endregion
                } else {
                    #region "WaitOne - Windows Net Framework/CF"
                    // Only a return of 0, the signaled result, counts as success; a timeout or
                    // failure code gives false.
                    result = API.WaitForSingleObject(_handle.Handle, millisecondsTimeout) == 0;
                    #endregion
                }
				
				if (IsLog(TraceLevel.Debug))
					Log("SynchronizeEvent.WaitOne - OK, Result={0}", result);
				return result;
			}
			catch (Exception exception)
			{
				LogException(exception, "SynchronizeEvent.WaitOne, Name={0}", _name);
				return false;
			}
        }
        #endregion
        #region "Public static methods"
        /// <summary>
        /// Waits on the native handles of several events at once. The return value is the index of
        /// the handle that ended the wait; e.g. with three handles, a result of 1 sets index 1.
        /// Anything outside 0 to Length-1, such as a timeout, returns false with index -1.
        /// </summary>
        public static bool WaitAny(SynchronizeHandle[] handles, int milliseconds, bool waitForAll, out int index)
        {
            index = -1;
            try
            {
                if (handles == null || handles.Length == 0)
                    return false;
                IntPtr[] Handles = new IntPtr[handles.Length];
                for (int i = 0; i < handles.Length; i++) {
                    IntPtr h = handles[i].Handle;
                    Handles[i] = h;
                }
                int r = API.WaitForMultipleObjects(Handles.Length, Handles, waitForAll, milliseconds);
                if (r < 0 || r >= Handles.Length)
                    return false;
                index = r;
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region "Private methods"
        /// <summary>
        /// Zero and -1 both count as no handle, so a failed native create or open leaves IsOpen
        /// false.
        /// </summary>
        private bool CheckHandle()
        {
            if (_handle.Handle == IntPtr.Zero || (int)_handle.Handle == -1)
                return false;
            return true;
        }
        private void ResetHandle()
        {
            if (IsOpen)
                API.CloseHandle(_handle.Handle);
            _handle.Handle = IntPtr.Zero;
        }
        /// <summary>
        /// With no log given, every logging helper returns at once, so all trace calls are
        /// optional.
        /// </summary>
        private bool IsLog(TraceLevel traceLevel)
        {
            if (_log == null)
                return false;
            return _log.IsTrace(traceLevel);
        }
        private void Log(string message, params object[] args)
        {
            if (_log == null)
                return;
            _log.Log(message, args);
        }
        private void LogWarning(string message, params object[] args)
        {
            if (_log == null)
                return;
            _log.LogWarning(message, args);
        }
        private void LogException(Exception exception, string message, params object[] args)
        {
            if (_log == null)
                return;
            _log.LogException(exception, message, args);
        }
        #endregion
    }
}
