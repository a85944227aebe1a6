/*
 * Wraps a native contactor driver library in one class that reads TS state masks, TIR and TIT
 * values and TU outputs, sets outputs, presets and masks, reads and writes EEPROM and the CPU id,
 * and reads timestamped event histories. Most public methods take the object lock, and those that
 * reach the device call CheckHandle, which opens the contactor on demand; CheckNumber then turns
 * caller numbering into zero-based channel numbers. A private dispatcher then picks the Windows CE
 * import from ContClient.dll or the Unix import from libUK.so at run time; on any other platform
 * it returns success or a dummy handle. When Debug is set, Debug* methods that return the public
 * _debug* fields take the place of the native calls. Opening runs Init, which reads the contactor
 * info once and sizes the cached TIR and TIT buffers that the GetBuffer* methods read back.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Every public entry point locks on the instance itself, and nested calls such as CheckHandle
    /// opening the contactor, or ReadTSData calling ResetTSEvent, re-enter that same monitor.
    /// Monitor locks are reentrant, so this does not deadlock. The object should therefore not be
    /// used as a lock by outside code.
    /// </summary>
    public class DriverUK : IDisposable
    {
        #region Types

        /// <summary>
        /// Receives each trace line written by Log; the driver does nothing else with the text.
        /// </summary>
        public delegate void LogHandler(string message);

        #endregion

        #region Fields

        /// <summary>
        /// Names handed to SynchronizeEvent.CreateEvent on Windows CE for the TS, TIT and TU
        /// notification events; on other platforms they are not used.
        /// </summary>
        private const string _nameEventTS = @"QUARERIO_UK_EVENT_TS";
        private const string _nameEventTIT = @"QUARERIO_UK_EVENT_TIT";
        private const string _nameEventTU = @"QUARERIO_UK_EVENT_TU";
        /// <summary>
        /// Capacity of the event history read, used both for the managed _eventsData array and for
        /// the size of the unmanaged buffer allocated in the constructor; ReadEventsHistory
        /// receives this as the largest number of records it may write.
        /// </summary>
        private const int _maxEventsData = 255;

        /// <summary>
        /// Optional log sink; Log checks it for null, so leaving it unset silences all tracing,
        /// including the calls made from the constructor.
        /// </summary>
        public LogHandler OnLog;

        /// <summary>
        /// Values returned in place of hardware data while Debug is true. DebugGetContactorInfo
        /// copies the count and version fields into the info, so _debugCountTS and _debugCountTIT
        /// decide the buffer lengths that Init allocates, and _debugDriverVersion decides
        /// IsADCWord.
        /// </summary>
        public byte _debugCountTS;
        public byte _debugCountTIT;
        public byte _debugCountTU;
        public byte _debugContactorVersion;
        public byte _debugContactorModification;
        public byte _debugDriverVersion;
        public byte _debugDriverModification;
        public ushort _debugTIRValue;
        public ushort _debugTITValue;
        public byte _debugTUValue;

        /// <summary>
        /// Returned unchanged by ReadTSData and ReadTSState in debug mode, so callers get this same
        /// array instance rather than a new one.
        /// </summary>
        public EventTSData[] _debugEventTSData = new EventTSData[1];

        /// <summary>
        /// Returned unchanged by ReadTUData in debug mode.
        /// </summary>
        public EventTUData[] _debugEventTUData = new EventTUData[1];

        /// <summary>
        /// Returned unchanged by ReadTITData in debug mode.
        /// </summary>
        public EventTITData[] _debugEventTITData = new EventTITData[1];
        
        /// <summary>
        /// Read on every call rather than once, so each method independently chooses between the
        /// Debug* and native paths.
        /// </summary>
        private bool _debug = false;
        /// <summary>
        /// True only between a successful OpenContactor and the next CloseContactor; CheckHandle
        /// uses it to decide whether to open on demand, and the open and close methods use it to
        /// return early.
        /// </summary>
        private bool _opening = false;

        /// <summary>
        /// When false, callers pass one-based channel numbers: CheckNumber subtracts one on the way
        /// in and ReadTITData adds one to decoded numbers on the way out.
        /// </summary>
        private readonly bool _numberIsZeroBase;
        /// <summary>
        /// Filled only by Init during OpenContactor; its DriverVersion selects the 8-bit or 16-bit
        /// TIT calls through IsADCWord.
        /// </summary>
        private ContactorInfo _contactorInfo;
        /// <summary>
        /// Native contactor handle; IntPtr.Zero and -1 are treated as invalid by CheckHandle.
        /// </summary>
        private IntPtr _hContactor = IntPtr.Zero;
        /// <summary>
        /// Last TS mask read by the public GetTSMask, served back per bit by GetBufferTS.
        /// </summary>
        private uint _bufferTSMask;
        /// <summary>
        /// One notification event per data kind; they are only created and used on Windows CE.
        /// </summary>
        private readonly SynchronizeEvent _eventTS = new SynchronizeEvent();
        private readonly SynchronizeEvent _eventTIT = new SynchronizeEvent();
        private readonly SynchronizeEvent _eventTU = new SynchronizeEvent();
        /// <summary>
        /// Managed copies of the records marshalled out of _ptrEventsData by the ReadXData methods,
        /// reused between calls.
        /// </summary>
        private readonly EventData[] _eventsData = new EventData[_maxEventsData];
        /// <summary>
        /// Unmanaged buffer allocated in the constructor and freed in Dispose, large enough for
        /// _maxEventsData EventData records; the native history reader writes into it.
        /// </summary>
        private IntPtr _ptrEventsData = IntPtr.Zero;
        /// <summary>
        /// When true, the ReadXData methods store records in reverse of the order the native reader
        /// returned them.
        /// </summary>
        private const bool _invertHistory = true;
        /// <summary>
        /// Empty until Init resizes them from the contactor info, and refilled in place by
        /// GetTIRValues and GetTITValues.
        /// </summary>
        private ushort[] _bufferTIR = new ushort[0];
        private ushort[] _bufferTIT = new ushort[0];

        #endregion

        #region DLLImport

        /// <summary>
        /// Each native function is imported twice: from ContClient.dll for Windows CE and from
        /// libUK.so for Unix. The CE open takes a contactor number; the Unix open takes none.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "OpenContactor", SetLastError = true)]
        static extern IntPtr OpenContactorCE(uint number);
        [DllImport(@"libUK.so", EntryPoint = "OpenContactor", SetLastError = true)]
        static extern IntPtr OpenContactorUX();

        [DllImport(@"ContClient.dll", EntryPoint = "CloseContactor", SetLastError = true)]
        static extern bool CloseContactorCE(IntPtr handle);
        [DllImport(@"libUK.so", EntryPoint = "CloseContactor", SetLastError = true)]
        static extern bool CloseContactorUX(IntPtr handle);

        [DllImport(@"ContClient.dll", EntryPoint = "GetContactorInfo", SetLastError = true)]
        static extern bool GetContactorInfoCE(IntPtr handle, ref ContactorInfo contactorInfo);
        [DllImport(@"libUK.so", EntryPoint = "GetContactorInfo", SetLastError = true)]
        static extern bool GetContactorInfoUX(IntPtr handle, ref ContactorInfo contactorInfo);

        /// <summary>
        /// The Unix library exports the TS mask read as GetTSState; both bind to the same
        /// dispatcher GetTSMask.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "GetTSMask", SetLastError = true)]
        static extern bool GetTSMaskCE(IntPtr handle, ref uint maskTS);
        [DllImport(@"libUK.so", EntryPoint = "GetTSState", SetLastError = true)]
        static extern bool GetTSStateUX(IntPtr handle, ref uint maskTS);

        [DllImport(@"ContClient.dll", EntryPoint = "GetTIRValue", SetLastError = true)]
        static extern bool GetTIRValueCE(IntPtr handle, byte number, ref ushort value);
        [DllImport(@"libUK.so", EntryPoint = "GetTIRValue", SetLastError = true)]
        static extern bool GetTIRValueUX(IntPtr handle, byte number, ref ushort value);

        [DllImport(@"ContClient.dll", EntryPoint = "GetTIRValues", SetLastError = true)]
        static extern bool GetTIRValuesCE(IntPtr handle, byte count,[Out] ushort[] values);
        [DllImport(@"libUK.so", EntryPoint = "GetTIRValues", SetLastError = true)]
        static extern bool GetTIRValuesUX(IntPtr handle, byte count,[Out] ushort[] values);

        /// <summary>
        /// Windows CE has separate 8-bit and 16-bit TIT exports; the Unix library has only the
        /// 16-bit form, exported under the plain GetTITValue name.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "GetTITValue", SetLastError = true)]
        static extern bool GetTITValueCE(IntPtr handle, byte number, ref byte value);

        [DllImport(@"ContClient.dll", EntryPoint = "GetTIT16Value", SetLastError = true)]
        static extern bool GetTIT16ValueCE(IntPtr handle, byte number, ref ushort value);
        [DllImport(@"libUK.so", EntryPoint = "GetTITValue", SetLastError = true)]
        static extern bool GetTITValueUX(IntPtr handle, byte number, ref ushort value);

        [DllImport(@"ContClient.dll", EntryPoint = "GetTITValues", SetLastError = true)]
        static extern bool GetTITValuesCE(IntPtr handle, byte count,[Out] byte[] values);
        [DllImport(@"ContClient.dll", EntryPoint = "GetTIT16Values", SetLastError = true)]
        static extern bool GetTIT16ValuesCE(IntPtr handle, byte count,[Out] ushort[] values);
        /// <summary>
        /// Unix GetTITValues is declared with a ushort array, so it is used as the 16-bit variant.
        /// </summary>
        [DllImport(@"libUK.so", EntryPoint = "GetTITValues", SetLastError = true)]
        static extern bool GetTIT16ValuesUX(IntPtr handle, byte count,[Out] ushort[] values);

        [DllImport(@"ContClient.dll", EntryPoint = "GetTUValue", SetLastError = true)]
        static extern bool GetTUValueCE(IntPtr handle, byte number, ref byte value);
        [DllImport(@"libUK.so", EntryPoint = "GetTUValue", SetLastError = true)]
        static extern bool GetTUValueUX(IntPtr handle, byte number, ref byte value);

        [DllImport(@"ContClient.dll", EntryPoint = "SetTUValue", SetLastError = true)]
        static extern bool SetTUValueCE(IntPtr handle, byte number, byte value, ushort time);
        [DllImport(@"libUK.so", EntryPoint = "SetTUValue", SetLastError = true)]
        static extern bool SetTUValueUX(IntPtr handle, byte number, byte value, ushort time);

        [DllImport(@"ContClient.dll", EntryPoint = "SetTUCyclicValue", SetLastError = true)]
        static extern bool SetTUCyclicValueCE(IntPtr handle, byte number, ushort timeOn, ushort timeOff);
        [DllImport(@"libUK.so", EntryPoint = "SetTUCyclicValue", SetLastError = true)]
        static extern bool SetTUCyclicValueUX(IntPtr handle, byte number, ushort timeOn, ushort timeOff);

        [DllImport(@"ContClient.dll", EntryPoint = "SetTSMask", SetLastError = true)]
        static extern bool SetTSMaskCE(IntPtr handle, uint maskTS);
        [DllImport(@"libUK.so", EntryPoint = "SetTSMask", SetLastError = true)]
        static extern bool SetTSMaskUX(IntPtr handle, uint maskTS);

        /// <summary>
        /// Event registration exists only in the CE library; on Unix the driver instead polls with
        /// WaitEventUX.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "SetTSEvent", SetLastError = true)]
        static extern bool SetTSEventCE(IntPtr handle, IntPtr @event);

        /// <summary>
        /// Only the Unix library is imported for SetTUMask; the dispatcher returns true elsewhere.
        /// </summary>
        [DllImport(@"libUK.so", EntryPoint = "SetTUMask", SetLastError = true)]
        static extern bool SetTUMaskUX(IntPtr handle, uint maskTU);

        [DllImport(@"ContClient.dll", EntryPoint = "SetTUEvent", SetLastError = true)]
        static extern bool SetTUEventCE(IntPtr handle, IntPtr @event);

        [DllImport(@"ContClient.dll", EntryPoint = "SetTITPresets", SetLastError = true)]
        static extern bool SetTITPresetsCE(IntPtr handle, byte number, byte lowPreset, byte highPreset);
        [DllImport(@"ContClient.dll", EntryPoint = "SetTIT16Presets", SetLastError = true)]
        static extern bool SetTIT16PresetsCE(IntPtr handle, byte number, ushort lowPreset, ushort highPreset);
        [DllImport(@"libUK.so", EntryPoint = "SetTITPresets", SetLastError = true)]
        static extern bool SetTITPresetsUX(IntPtr handle, byte number, ushort lowPreset, ushort highPreset);

        [DllImport(@"ContClient.dll", EntryPoint = "SetTITEvent", SetLastError = true)]
        static extern bool SetTITEventCE(IntPtr handle, IntPtr @event);
        [DllImport(@"ContClient.dll", EntryPoint = "SetTIT16Event", SetLastError = true)]
        static extern bool SetTIT16EventCE(IntPtr handle, IntPtr @event);

        /// <summary>
        /// Unix-only wait that reports through existEvent whether an event of the given type is
        /// pending, within the given timeout.
        /// </summary>
        [DllImport(@"libUK.so", EntryPoint = "WaitEvent", SetLastError = true)]
        static extern bool WaitEventUX(IntPtr handle, byte eventType, uint timeout, ref bool existEvent);

        /// <summary>
        /// The CE reader filters by a 16-bit value, while the Unix reader takes an 8-bit event
        /// type; the dispatcher narrows the filter for Unix.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "ReadEventsHistory", SetLastError = true)]
        static extern bool ReadEventsHistoryCE(IntPtr handle, IntPtr data, int eventsCount, ushort eventsFilter, ref int readedEventsCount);
        [DllImport(@"libUK.so", EntryPoint = "ReadEventsHistory", SetLastError = true)]
        static extern bool ReadEventsHistoryUX(IntPtr handle, IntPtr data, int eventsCount, byte eventType, ref int readedEventsCount);

        /// <summary>
        /// Decoders work on one marshalled EventData record and need no contactor handle.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "DecodeTSEvent", SetLastError = true)]
        static extern void DecodeTSEventCE(ref EventData eventData, ref uint maskTS);
        [DllImport(@"libUK.so", EntryPoint = "DecodeTSEvent", SetLastError = true)]
        static extern void DecodeTSEventUX(ref EventData eventData, ref uint maskTS);

        [DllImport(@"ContClient.dll", EntryPoint = "DecodeTUEvent", SetLastError = true)]
        static extern void DecodeTUEventCE(ref EventData eventData, ref byte maskTU);
        [DllImport(@"libUK.so", EntryPoint = "DecodeTUEvent", SetLastError = true)]
        static extern void DecodeTUEventUX(ref EventData eventData, ref byte maskTU);

        [DllImport(@"ContClient.dll", EntryPoint = "DecodeTITEvent", SetLastError = true)]
        static extern void DecodeTITEventCE(ref EventData eventData, ref byte number, ref byte value, ref byte flag);
        [DllImport(@"ContClient.dll", EntryPoint = "DecodeTIT16Event", SetLastError = true)]
        static extern void DecodeTIT16EventCE(ref EventData eventData, ref byte number, ref ushort value, ref byte flag);
        [DllImport(@"libUK.so", EntryPoint = "DecodeTITEvent", SetLastError = true)]
        static extern void DecodeTITEventUX(ref EventData eventData, ref byte number, ref ushort value, ref byte flag);

        /// <summary>
        /// The CE binding named SetTUStateCE calls the library export SetTUMask.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "SetTUMask", SetLastError = true)]
        static extern bool SetTUStateCE(IntPtr handle, uint tuMask);
        [DllImport(@"libUK.so", EntryPoint = "SetTUState", SetLastError = true)]
        static extern bool SetTUStateUX(IntPtr handle, uint tuMask);

        /// <summary>
        /// The CE binding calls the export SetTitValueMask, while Unix uses SetTITValueState.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "SetTitValueMask", SetLastError = true)]
        static extern bool SetTITValueStateCE(IntPtr handle, ushort titValue, ushort titMask);
        [DllImport(@"libUK.so", EntryPoint = "SetTITValueState", SetLastError = true)]
        static extern bool SetTITValueStateUX(IntPtr handle, ushort titValue, ushort titMask);

        /// <summary>
        /// The CE reader gets no buffer length, while the Unix reader is passed the managed array
        /// length as capacity.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "ReadCpuId", SetLastError = true)]
        static extern bool ReadCpuIdCE(IntPtr handle, byte[] cpuId, out int length);
        [DllImport(@"libUK.so", EntryPoint = "ReadCpuId", SetLastError = true)]
        static extern bool ReadCpuIdUX(IntPtr handle, byte[] cpuId, int cpuIdLength, out int readedLength);

        /// <summary>
        /// The EEPROM exports differ in case between the libraries, ReadEEPROM versus ReadEeprom,
        /// and as with the CPU id only Unix receives the buffer length.
        /// </summary>
        [DllImport(@"ContClient.dll", EntryPoint = "ReadEEPROM", SetLastError = true)]
        static extern bool ReadEEPROMCE(IntPtr handle, byte[] eeprom, out int length);
        [DllImport(@"libUK.so", EntryPoint = "ReadEeprom", SetLastError = true)]
        static extern bool ReadEepromUX(IntPtr handle, byte[] eeprom, int eepromLength, out int length);

        [DllImport(@"ContClient.dll", EntryPoint = "WriteEEPROM", SetLastError = true)]
        static extern bool WriteEEPROMCE(IntPtr handle, byte addr, byte length, byte[] eeprom);
        [DllImport(@"libUK.so", EntryPoint = "WriteEeprom", SetLastError = true)]
        static extern bool WriteEepromUX(IntPtr handle, byte addr, byte length, byte[] eeprom);

        #endregion
        
        #region Construct & destruct

        /// <summary>
        /// Allocates the unmanaged history buffer once for the object's lifetime. The contactor is
        /// not opened here; the first call that goes through CheckHandle opens it.
        /// </summary>
        public DriverUK(bool numberIsZeroBase)
        {
            _numberIsZeroBase = numberIsZeroBase;
            // Each record occupies the marshalled size of EventData; the allocation is
            // _maxEventsData times that size.
            int ptrSize = Marshal.SizeOf(typeof(EventData));
            _ptrEventsData = Marshal.AllocCoTaskMem(_eventsData.Length * ptrSize);
            
            // On a new instance _opening is false and no events are open, so these calls only log
            // (and OnLog is still null); they leave the object in the closed state.
            CloseContactor();
            CloseTSEvent();
            CloseTUEvent();
            CloseTITEvents();
        }

        /// <summary>
        /// Closes the contactor and any CE events before freeing the unmanaged buffer; the buffer
        /// must not be used by ReadXData after this.
        /// </summary>
        public void Dispose()
        {
            this.CloseContactor();
            this.CloseTSEvent();
            CloseTUEvent();
            CloseTITEvents();
            Marshal.FreeCoTaskMem(_ptrEventsData);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Switches to simulated hardware. Because CloseContactor also reads the flag, the handle
        /// is closed through the same path that opened it only if the flag is unchanged since
        /// OpenContactor.
        /// </summary>
        public bool Debug
        {
            get { return _debug; }
            set { _debug = value; }
        }

        #endregion

        #region Methods

        #region Contactor

        /// <summary>
        /// Opens the contactor once. A second call while open only logs and returns, and a failed
        /// open throws FailedOpenContactor with _opening still false, so the next CheckHandle tries
        /// again.
        /// </summary>
        public void OpenContactor()
        {
            lock (this)
            {
                Log(@"DriverUK.OpenContactor");
                if (_opening)
                {
                    Log(@"DriverUK.OpenContactor - OK, contactor is opened");
                    return;
                }
                // Debug mode yields the dummy handle 1; otherwise the platform dispatcher opens
                // contactor 0.
                _hContactor = _debug ? DebugOpenContactor(0) : OpenContactor(0);
                // CheckHandle is called with open false and throwException false here, so it only
                // tests the handle for Zero or -1 and cannot recurse into OpenContactor.
                Log(String.Format(@"DriverUK.OpenContactor - {0}", ResultToStr(CheckHandle(ref _hContactor, false, false))));
                if (!CheckHandle(ref _hContactor, false, false))
                    throw new BelrilixUKException(@"Failed open contactor", ExceptCodeUK.FailedOpenContactor);
                // _opening is set before Init because Init calls GetContactorInfo, whose
                // CheckHandle would otherwise see the contactor as closed and call OpenContactor
                // again.
                _opening = true;
                Init();
            }
        }

        /// <summary>
        /// Idempotent: when not open it only logs. The native close result is not checked; the
        /// handle and flag are cleared either way.
        /// </summary>
        public void CloseContactor()
        {
            lock (this)
            {
                Log(@"DriverUK.CloseContactor");
                if (!_opening)
                {
                    Log(@"DriverUK.CloseContactor - OK, contactor is closed");
                    return;
                }
                if (!_debug)
                    CloseContactor(_hContactor);
                else
                    DebugCloseContactor(_hContactor);
                _hContactor = IntPtr.Zero;
                _opening = false;
                Log(@"DriverUK.CloseContactor - OK");
            }
        }

        /// <summary>
        /// Reads the open flag under the same lock as open and close, so it never sees a
        /// half-finished open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                lock (this)
                {
                    return _opening;
                }
            }
        }

        #region ContactorInfo

        /// <summary>
        /// Queries the info afresh each call and returns it, but does not update _contactorInfo;
        /// only Init does that.
        /// </summary>
        public ContactorInfo GetContactorInfo()
        {
            lock (this)
            {
                Log(@"DriverUK.GetContactorInfo");
                // With the default arguments this opens the contactor on demand and throws
                // InvalidHandle if the handle is still Zero or -1.
                CheckHandle(ref _hContactor);
                var contactorInfo = new ContactorInfo();
                var result = _debug ? DebugGetContactorInfo(_hContactor, ref contactorInfo) : GetContactorInfo(_hContactor, ref contactorInfo);
                Log(String.Format(@"DriverUK.GetContactorInfo - {0}, Result={1}, ContactorInfo=({2})", ResultToStr(result), result, ContactorInfoToStr(contactorInfo)));
                if (!result)
                    throw new BelrilixUKException(@"Failed get contactor info", ExceptCodeUK.FailedGetContactorInfo);
                return contactorInfo;
            }
        }

        #endregion

        #endregion

        #region TS

        /// <summary>
        /// Passes the mask to the driver unchanged and throws FailedSetTSEvent if the driver
        /// rejects it.
        /// </summary>
        public void SetTSMask(UInt32 maskTS)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.SetTSMask, MaskTS={0}", maskTS));
                CheckHandle(ref _hContactor);
                var result = _debug ? DebugSetTSMask(_hContactor, maskTS) : SetTSMask(_hContactor, maskTS);
                Log(String.Format(@"DriverUK.SetTSMask - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException(@"Failed set TS event", ExceptCodeUK.FailedSetTSEvent);
            }
        }
        
        /// <summary>
        /// On Windows CE (re)creates the named TS event and registers its handle with the driver so
        /// the driver can signal it. On other platforms nothing is registered and the result stays
        /// true; IsOnTSEvent polls with WaitEvent instead.
        /// </summary>
        public void SetTSEvent()
        {
            lock (this)
            {
                Log("DriverUK.SetTSEvent");
                CheckHandle(ref _hContactor);
                var result = true;
                if (API.IsWindowsCE())
                {
                    // An existing event is closed first, so calling this again replaces the
                    // registration with a freshly created event.
                    if (_eventTS.IsOpen)
                        _eventTS.CloseEvent();
                    if (!_eventTS.CreateEvent(_nameEventTS, true, false))
                        throw new BelrilixUKException("Failed create TS event", ExceptCodeUK.FailedCreateTSEvent);
                    result = _debug ? DebugSetTSEvent(_hContactor, _eventTS.Handle.Handle) : SetTSEvent(_hContactor, _eventTS.Handle.Handle);
                }
                Log(String.Format(@"DriverUK.SetTSEvent - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException(@"Failed set TS event", ExceptCodeUK.FailedSetTSEvent);
            }
        }

        /// <summary>
        /// Only CE has an event object to close; elsewhere this just logs.
        /// </summary>
        public void CloseTSEvent()
        {
            lock (this)
            {
                Log(@"DriverUK.CloseTSEvent");
                if (API.IsWindowsCE() && _eventTS.IsOpen)
                    _eventTS.CloseEvent();
                Log(@"DriverUK.CloseTSEvent - OK");
            }
        }

        #endregion

        #region TIT

        /// <summary>
        /// Same sequence as SetTSEvent for the TIT event; the private SetTITEvent picks the 16-bit
        /// or 8-bit registration from IsADCWord.
        /// </summary>
        public void SetTITEvent()
        {
            lock (this)
            {
                Log("DriverUK.SetTITEvent");
                CheckHandle(ref _hContactor);
                bool result = true;
                if (API.IsWindowsCE())
                {
                    if (_eventTIT.IsOpen)
                        _eventTIT.CloseEvent();
                    if (!_eventTIT.CreateEvent(_nameEventTIT, true, false))
                        throw new BelrilixUKException(@"Failed create TIT event", ExceptCodeUK.FailedCreateTITEvent);
                    result = _debug ? DebugSetTITEvent(_hContactor, _eventTIT.Handle.Handle) : SetTITEvent(_hContactor, _eventTIT.Handle.Handle);
                }
                Log(String.Format(@"DriverUK.SetTITEvent - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException(@"Failed set TIT event", ExceptCodeUK.FailedSetTITEvent);
            }
        }

        /// <summary>
        /// Closes the CE TIT event if one is open; elsewhere this just logs.
        /// </summary>
        public void CloseTITEvents()
        {
            lock (this)
            {
                Log(@"DriverUK.CloseTITEvents");
                if (API.IsWindowsCE() && _eventTIT.IsOpen)
                    _eventTIT.CloseEvent();
                Log(@"DriverUK.CloseTITEvents - OK");
            }
        }

        #endregion

        #region TU

        /// <summary>
        /// Sets every TU mask bit with 0xffffffff before registering the event. That mask call goes
        /// straight to the dispatcher, which sends it only on Unix, even in debug mode.
        /// </summary>
        public void SetTUEvent()
        {
            lock (this)
            {
                Log(@"DriverUK.SetTUEvent");
                CheckHandle(ref _hContactor);

                // A failure here throws FailedSetTUMask before any event is created.
                if (!SetTUMask(_hContactor, 0xffffffff))
                    throw new BelrilixUKException(@"Failed set TU mask", ExceptCodeUK.FailedSetTUMask);

                var result = true;
                if (API.IsWindowsCE())
                {
                    if (_eventTU.IsOpen)
                        _eventTU.CloseEvent();
                    if (!_eventTU.CreateEvent(_nameEventTU, true, false))
                        throw new BelrilixUKException(@"Failed create TU event", ExceptCodeUK.FailedCreateTUEvent);
                    result = _debug ? DebugSetTUEvent(_hContactor, _eventTU.Handle.Handle) : SetTUEvent(_hContactor, _eventTU.Handle.Handle);
                }
                Log(String.Format(@"DriverUK.SetTUEvent - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException(@"Failed set TU event", ExceptCodeUK.FailedSetTUEvent);
            }
        }

        /// <summary>
        /// Closes the CE TU event if one is open; elsewhere this just logs.
        /// </summary>
        public void CloseTUEvent()
        {
            lock (this)
            {
                Log(@"DriverUK.CloseTUEvent");
                if (API.IsWindowsCE() && _eventTU.IsOpen)
                    _eventTU.CloseEvent();
                Log(@"DriverUK.CloseTUEvent - OK");
            }
        }

        #endregion

        #region Other

        /// <summary>
        /// Kept for older callers; forwards unchanged to SetTITValueState.
        /// </summary>
        [Obsolete("use SetTITValueState")]
        public void SetTITValueMask(ushort adcValue, ushort adcMask)
        {
            SetTITValueState(adcValue, adcMask);
        }

        /// <summary>
        /// Passes a value and a mask (logged in hex) to the driver's TIT value state call and
        /// throws FailedSetTITValueState if it fails.
        /// </summary>
        public void SetTITValueState(ushort adcValue, ushort adcMask)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.SetTITValueState, adcValue={0}, adcMask={1:x2}", adcValue, adcMask));
                CheckHandle(ref _hContactor);
                var result = _debug ? DebugSetTitValueState(_hContactor, adcValue, adcMask) : SetTITValueState(_hContactor, adcValue, adcMask);
                Log(String.Format(@"DriverUK.SetTITValueState - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException("Failed set TIT state", ExceptCodeUK.FailedSetTITValueState);
            }
        }

        /// <summary>
        /// Kept for older callers; forwards unchanged to SetTUState. The two-argument SetTUMask
        /// used by SetTUEvent is a different, private overload.
        /// </summary>
        [Obsolete("use SetTUState")]
        public void SetTUMask(uint tuMask)
        {
            SetTUState(tuMask);
        }

        /// <summary>
        /// Passes the whole TU mask to the driver in one call; no channel number conversion
        /// applies.
        /// </summary>
        public void SetTUState(uint tuMask)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.SetTUState, tuMask=0x{0:X2}", tuMask));
                CheckHandle(ref _hContactor);
                var result = _debug ? DebugSetTUState(_hContactor, tuMask) : SetTUState(_hContactor, tuMask);
                Log(String.Format(@"DriverUK.SetTUState - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException("Failed set TU state", ExceptCodeUK.FailedSetTUState);
            }
        }

        /// <summary>
        /// The caller provides the buffer and receives the number of bytes read. A null buffer
        /// skips the native call, reports success and returns length 0.
        /// </summary>
        public void ReadCpuId(Byte[] cpuId, out int length)
        {
            lock (this)
            {
                Log(@"DriverUK.ReadCpuId");
                CheckHandle(ref _hContactor);
                var result = _debug ? DebugReadCpuId(_hContactor, cpuId, out length) : ReadCpuId(_hContactor, cpuId, out length);
                Log(String.Format(@"DriverUK.ReadCpuId - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException("Failed read CpuId", ExceptCodeUK.FailedReadCpuId);
            }
        }

        /// <summary>
        /// Same contract as ReadCpuId: the caller's array is filled, and a null array yields length
        /// 0 without touching the device.
        /// </summary>
        public void ReadEEPROM(Byte[] eeprom, out int length)
        {
            lock (this)
            {
                Log(@"DriverUK.ReadEEPROM");
                CheckHandle(ref _hContactor);
                var result = _debug ? DebugReadEEPROM(_hContactor, eeprom, out length) : ReadEEPROM(_hContactor, eeprom, out length);
                Log(String.Format(@"DriverUK.ReadEEPROM - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException("Failed read EEPROM", ExceptCodeUK.FailedReadEEPROM);
            }
        }

        /// <summary>
        /// Writes 1 to 5 bytes starting at addr inside a 32-byte area. The arguments are checked
        /// before the contactor is opened, so invalid input never opens it.
        /// </summary>
        public void WriteEEPROM(Byte addr, byte length, Byte[] eeprom)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.WriteEEPROM addr={0} length={1}", addr, length));
                // Example: addr 30 with length 2 ends at 32 and passes; addr 30 with length 3
                // reaches 33 and throws FailedWriteEEPROMInvalidArguments. A null or too-short
                // eeprom array passes this check but makes the private WriteEEPROM return false,
                // giving FailedWriteEEPROM.
                if (addr > 31 || length < 1 || length > 5 || addr + length > 32)
                    throw new BelrilixUKException("Failed write EEPROM. Ivalid arguments", ExceptCodeUK.FailedWriteEEPROMInvalidArguments);
                CheckHandle(ref _hContactor);
                var result = _debug ? DebugWriteEEPROM(_hContactor, addr, length, eeprom) : WriteEEPROM(_hContactor, addr, length, eeprom);
                Log(String.Format(@"DriverUK.WriteEEPROM - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException("Failed write EEPROM", ExceptCodeUK.FailedWriteEEPROM);
            }
        }

        #endregion

        #region Presets

        /// <summary>
        /// The number is converted by CheckNumber; the min and max are passed to the 16-bit call
        /// when IsADCWord holds on CE, and always on Unix.
        /// </summary>
        public void SetTITPresets(byte number, ushort minADC, ushort maxADC)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.SetTITPresets, Number={0}, MinADC={1}, MaxADC={2}", number, minADC, maxADC));
                CheckHandle(ref _hContactor);
                CheckNumber(ref number);
                var result = _debug ? DebugSetTITPresets(_hContactor, number, minADC, maxADC) : SetTITPresets(_hContactor, number, minADC, maxADC);
                Log(String.Format(@"DriverUK.SetTITPresets - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException("Failed set TIT presets", ExceptCodeUK.FailedSetTITPresets);
            }
        }

        #endregion

        #region Cached data

        #region States

        /// <summary>
        /// Reads the live TS mask and tests one bit; it does not update the _bufferTSMask cache.
        /// </summary>
        public bool GetTS(byte number)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.GetTS, Number={0}", number));
                CheckHandle(ref _hContactor);
                CheckNumber(ref number);

                UInt32 maskTS = 0;
                var result = GetTSMask(_hContactor, ref maskTS);
                Log(String.Format(@"DriverUK.GetTS, ResultDriver={0}, MaskTS={1}", result, maskTS));
                if (!result)
                    throw new BelrilixUKException("Failed get TS mask", ExceptCodeUK.FailedGetTSMask);

                // Example: with one-based numbering, number 3 becomes 2 after CheckNumber and
                // tests bit 0x4; a mask of 0x5 then yields true.
                var state = ((maskTS & (1 << number)) != 0);
                Log(String.Format(@"DriverUK.GetTS - OK, Result={0}", state));
                return state;
            }
        }

        /// <summary>
        /// Reads the mask straight into the _bufferTSMask cache, so later GetBufferTS calls see
        /// this value without going to the device.
        /// </summary>
        public UInt32 GetTSMask()
        {
            lock (this)
            {
                Log(@"DriverUK.GetTSMask");
                CheckHandle(ref _hContactor);
                var result = GetTSMask(_hContactor, ref _bufferTSMask);
                Log(String.Format(@"DriverUK.GetTSMask - OK, Result={0}", _bufferTSMask));
                if (!result)
                    throw new BelrilixUKException("Failed get TS mask", ExceptCodeUK.FailedGetTSMask);
                return _bufferTSMask;
            }
        }

        /// <summary>
        /// Answers from the cached mask. Without force it neither opens nor reads the contactor,
        /// and returns false for every bit until a GetTSMask call has filled the cache.
        /// </summary>
        public bool GetBufferTS(byte number, bool force)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.GetBufferTS, Number={0}", number));
                CheckNumber(ref number);
                if (force)
                    GetTSMask();
                var state = ((_bufferTSMask & (1 << number)) != 0);
                Log(String.Format(@"DriverUK.GetBufferTS - OK, Result={0}", state));
                return state;
            }
        }

        /// <summary>
        /// Reads one TIR channel directly from the device rather than from the cached buffer.
        /// </summary>
        public ushort GetTIRValue(byte number)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.GetTIRValue, Number={0}", number));
                CheckHandle(ref _hContactor);
                CheckNumber(ref number);
                ushort value = 0;
                var result = _debug ? DebugGetTIRValue(_hContactor, number, ref value) : GetTIRValue(_hContactor, number, ref value);
                Log(String.Format(@"DriverUK.GetTIRValue - {0}, Result={1}, Value={2}", ResultToStr(result), result, value));
                if (!result)
                    throw new BelrilixUKException("Failed get TIR value", ExceptCodeUK.FailedGetTIRValue);
                return value;
            }
        }

        /// <summary>
        /// Refreshes all TIR channels in one call. CheckHandle runs first, so on a first call Init
        /// has already sized _bufferTIR before its length is used as the count.
        /// </summary>
        public ushort[] GetTIRValues()
        {
            lock (this)
            {
                Log(@"DriverUK.GetTIRValues");
                CheckHandle(ref _hContactor);
                var result = false;
                // The buffer length, cast to byte, tells the driver how many values to write into
                // the array.
                if (!_debug)
                    result = GetTIRValues(_hContactor, (byte)_bufferTIR.Length, _bufferTIR);
                else
                {
                    // In debug mode every entry gets the same _debugTIRValue.
                    for (int i = 0; i < _bufferTIR.Length; i++)
                        _bufferTIR[i] = _debugTIRValue;
                    result = true;
                }
                Log(String.Format(@"DriverUK.GetTIRValues - {0}, Result={1}, Values=({2})", ResultToStr(result), result, ValuesToStr(_bufferTIR)));
                if (!result)
                    throw new BelrilixUKException("Failed get TIR value", ExceptCodeUK.FailedGetTIRValue);
                // Returns the cache array itself, not a copy, so later refreshes overwrite what
                // the caller holds.
                return _bufferTIR;
            }
        }

        /// <summary>
        /// Reads one entry of the TIR cache, optionally refreshing it first. Without force no
        /// handle check is made, so it may read an empty cache.
        /// </summary>
        public ushort GetBufferTIRValue(byte number, bool force)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.GetBufferTIRValue, Number={0}, Force={1}", number, force));
                CheckNumber(ref number);
                ushort value = 0;
                if (force)
                    GetTIRValues();
                // Numbers beyond the cache length yield 0 instead of throwing.
                if (number < _bufferTIR.Length)
                    value = _bufferTIR[number];
                Log(String.Format(@"DriverUK.GetBufferTIRValue - OK, Result={0}", value));
                return value;
            }
        }

        /// <summary>
        /// Returns a 16-bit result on every path; with 8-bit CE drivers the byte read is widened.
        /// </summary>
        public ushort GetTITValue(byte number)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.GetTITValue, Number={0}", number));
                CheckHandle(ref _hContactor);
                CheckNumber(ref number);
                ushort value = 0;
                var result = _debug ? DebugGetTITValue(_hContactor, number, ref value) : GetTITValue(_hContactor, number, ref value);
                Log(String.Format(@"DriverUK.GetTITValue - {0}, Result={1}, Value={2}", ResultToStr(result), result, value));
                if (!result)
                    throw new BelrilixUKException("Failed get TIT value", ExceptCodeUK.FailedGetTITValue);
                return value;
            }
        }

        /// <summary>
        /// Refreshes the whole TIT cache; it mirrors GetTIRValues, including returning the cache
        /// array itself.
        /// </summary>
        public ushort[] GetTITValues()
        {
            lock (this)
            {
                Log(@"DriverUK.GetTITValues");
                CheckHandle(ref _hContactor);
                var result = false;
                if (!_debug)
                    result = GetTITValues(_hContactor, (byte)_bufferTIT.Length, _bufferTIT);
                else
                {
                    for (int i = 0; i < _bufferTIT.Length; i++)
                        _bufferTIT[i] = _debugTITValue;
                    result = true;
                }
                Log(String.Format(@"DriverUK.GetTITValues - {0}, Result={1}, Values=({2})", ResultToStr(result), result, ValuesToStr(_bufferTIT)));
                if (!result)
                    throw new BelrilixUKException("Failed get TIT value", ExceptCodeUK.FailedGetTITValue);
                return _bufferTIT;
            }
        }

        /// <summary>
        /// Cached single TIT read with the same force and range rules as GetBufferTIRValue.
        /// </summary>
        public ushort GetBufferTITValue(byte number, bool force)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.GetBufferTITValue, Number={0}, Force={1}", number, force));
                CheckNumber(ref number);
                ushort value = 0;
                if (force)
                    GetTITValues();
                if (number < _bufferTIT.Length)
                    value = _bufferTIT[number];
                Log(String.Format(@"DriverUK.GetBufferTITValue - OK, Result={0}", value));
                return value;
            }
        }

        /// <summary>
        /// Any non-zero byte from the driver counts as on.
        /// </summary>
        public bool GetTUValue(byte number)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.GetTUValue, Number={0}", number));
                CheckHandle(ref _hContactor);
                CheckNumber(ref number);
                byte value = 0;
                var result = _debug ? DebugGetTUValue(_hContactor, number, ref value) : GetTUValue(_hContactor, number, ref value);
                Log(String.Format(@"DriverUK.GetTUValue - {0}, Result={1}, Value={2}", ResultToStr(result), result, value));
                if (!result)
                    throw new BelrilixUKException("Failed get TU value", ExceptCodeUK.FailedGetTUValue);
                return value != 0;
            }
        }

        #endregion

        #region Setting

        /// <summary>
        /// Sends 1 for on and 0 for off together with holdTime to the driver.
        /// </summary>
        public void SetTU(byte number, bool on, ushort holdTime)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.SetTU, Number={0}, On={1}, HoldTime={2}", number, on, holdTime));
                CheckHandle(ref _hContactor);
                CheckNumber(ref number);
                byte value = 0;
                if (on)
                    value = 1;
                var result = _debug ? DebugSetTUValue(_hContactor, number, value, holdTime) : SetTUValue(_hContactor, number, value, holdTime);
                Log(String.Format(@"DriverUK.SetTU - {0}, Result={1}, Value={2}", ResultToStr(result), result, value));
                if (!result)
                    throw new BelrilixUKException("Failed set TU", ExceptCodeUK.FailedSetTU);
            }
        }

        /// <summary>
        /// Passes the on and off times through to the driver unchanged.
        /// </summary>
        public void SetTUCyclic(byte number, ushort timeOn, ushort timeOff)
        {
            lock (this)
            {
                Log(String.Format(@"DriverUK.SetTUCyclic, Number={0}, TimeOn={1}, TimeOff={2}", number, timeOn, timeOff));
                CheckHandle(ref _hContactor);
                CheckNumber(ref number);
                var result = _debug ? DebugSetTUCyclicValue(_hContactor, number, timeOn, timeOff) : SetTUCyclicValue(_hContactor, number, timeOn, timeOff);
                Log(String.Format(@"DriverUK.SetTUCyclic - {0}, Result={1}", ResultToStr(result), result));
                if (!result)
                    throw new BelrilixUKException("Failed set TU cyclic", ExceptCodeUK.FailedSetTUCyclic);
            }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Non-blocking check for a pending TS event. Debug mode always reports one. On CE it tests
        /// the event with a zero wait, so a closed event reads as none; on Unix it asks the driver
        /// with timeout 0; on other platforms WaitEvent leaves existEvent false.
        /// </summary>
        public bool IsOnTSEvent()
        {
            lock (this)
            {
                if (_debug)
                    return true;
                if (API.IsWindowsCE())
                    return _eventTS.IsOpen && _eventTS.WaitOne(0);
                bool existEvent;
                if (!WaitEvent(_hContactor, EventType.TS, 0, out existEvent))
                    throw new BelrilixUKException("Failed wait event", ExceptCodeUK.FailedWaitEvent);
                return existEvent;
            }
        }

        /// <summary>
        /// Same check as IsOnTSEvent for TU events.
        /// </summary>
        public bool IsOnTUEvent()
        {
            lock (this)
            {
                if (_debug)
                    return true;
                if (API.IsWindowsCE())
                    return _eventTU.IsOpen && _eventTU.WaitOne(0);
                bool existEvent;
                if (!WaitEvent(_hContactor, EventType.TU, 0, out existEvent))
                    throw new BelrilixUKException("Failed wait event", ExceptCodeUK.FailedWaitEvent);
                return existEvent;
            }
        }

        /// <summary>
        /// On Unix this always asks for the TIT16 event type, whatever IsADCWord reports.
        /// </summary>
        public bool IsOnTITEvent()
        {
            lock (this)
            {
                if (_debug)
                    return true;
                if (API.IsWindowsCE())
                    return _eventTIT.IsOpen && _eventTIT.WaitOne(0);
                bool existEvent;
                if (!WaitEvent(_hContactor, EventType.TIT16, 0, out existEvent))
                    throw new BelrilixUKException("Failed wait event", ExceptCodeUK.FailedWaitEvent);
                return existEvent;
            }
        }

        /// <summary>
        /// Clears the CE TS event so the next IsOnTSEvent waits for a new signal; it does nothing
        /// in debug mode or on other platforms.
        /// </summary>
        public void ResetTSEvent()
        {
            lock (this)
            {
                if (_debug)
                    return;
                if (API.IsWindowsCE())
                    _eventTS.ResetEvent();
            }
        }

        /// <summary>
        /// Clears the CE TU event; no effect in debug mode or off CE.
        /// </summary>
        public void ResetTUEvent()
        {
            lock (this)
            {
                if (_debug)
                    return;
                if (API.IsWindowsCE())
                    _eventTU.ResetEvent();
            }
        }

        /// <summary>
        /// Clears the CE TIT event; no effect in debug mode or off CE.
        /// </summary>
        public void ResetTITEvent()
        {
            lock (this)
            {
                if (_debug)
                    return;
                if (API.IsWindowsCE())
                    _eventTIT.ResetEvent();
            }
        }

        #endregion

        #region History

        /// <summary>
        /// Reads the TS event history into a new array of timestamped masks.
        /// </summary>
        public EventTSData[] ReadTSData()
        {
            lock (this)
            {
                Log(@"DriverUK.ReadTSData");
                // The event is reset before the history is read, so a signal raised while the read
                // is running stays set for the next poll.
                ResetTSEvent();
                CheckHandle(ref _hContactor);
                if (_debug)
                    return _debugEventTSData;
                // Record size used to step through the unmanaged buffer; it matches the size used
                // for the allocation in the constructor.
                int ptrSize = Marshal.SizeOf(typeof(EventData));
                int countEvents;
                // The driver writes up to _eventsData.Length records into the unmanaged buffer and
                // reports how many it wrote in countEvents.
                var result = ReadEventsHistory(_hContactor, _ptrEventsData, _eventsData.Length, (int)EventType.TS, out countEvents);
                Log(String.Format(@"DriverUK.ReadTSData - {0}, Result={1}, CountEvents={2}", ResultToStr(result), result, countEvents));
                if (!result)
                    throw new BelrilixUKException("Failed read events", ExceptCodeUK.FailedReadEvents);

                // Each record is marshalled out of the unmanaged buffer at offset index times the
                // record size into the reusable managed array.
                for (int index = 0; index < countEvents; index++)
                {
                    var ptrElem = new IntPtr(_ptrEventsData.ToInt64() + index * ptrSize);
                    _eventsData[index] = (EventData)Marshal.PtrToStructure(ptrElem, typeof(EventData));
                }
                var eventTSData = new EventTSData[countEvents];
                // A record with an unreadable time or a different event type throws
                // IncorrectReadEvents for the whole read; no partial result is returned.
                for (int index = 0; index < countEvents; index++)
                {
                    var systemTime = _eventsData[index].SystemTime.ToDateTime();
                    if (!systemTime.HasValue || _eventsData[index].EventType != (byte)EventType.TS)
                        throw new BelrilixUKException("Incorrect read events", ExceptCodeUK.IncorrectReadEvents);
                    var flippedIndex = index;
                    // Reverses the order: with 3 events, index 0 goes to slot 2, index 1 to slot 1
                    // and index 2 to slot 0.
                    if (_invertHistory) flippedIndex = countEvents - index - 1;
                    eventTSData[flippedIndex].DateTime = systemTime.Value;
                    // The decoder writes the mask straight into the destination element through
                    // the ref.
                    DecodeTSEvent(ref _eventsData[index], ref eventTSData[flippedIndex].Mask);
                }
                Log(@"DriverUK.ReadTSData - OK");
                return eventTSData;
            }
        }

        /// <summary>
        /// Same sequence as ReadTSData for TU events, decoding each record into a byte mask.
        /// </summary>
        public EventTUData[] ReadTUData()
        {
            lock (this)
            {
                Log(@"DriverUK.ReadTUData");
                ResetTUEvent();
                CheckHandle(ref _hContactor);
                if (_debug)
                    return _debugEventTUData;
                int ptrSize = Marshal.SizeOf(typeof(EventData));
                int countEvents;
                var result = ReadEventsHistory(_hContactor, _ptrEventsData, _eventsData.Length, (int)EventType.TU, out countEvents);
                Log(String.Format(@"DriverUK.ReadTUData - {0}, Result={1}, CountEvents={2}", ResultToStr(result), result, countEvents));
                if (!result)
                    throw new BelrilixUKException("Failed read events", ExceptCodeUK.FailedReadEvents);

                for (int index = 0; index < countEvents; index++)
                {
                    var ptrElem = new IntPtr(_ptrEventsData.ToInt64() + index * ptrSize);
                    _eventsData[index] = (EventData)Marshal.PtrToStructure(ptrElem, typeof(EventData));
                }
                var eventTUData = new EventTUData[countEvents];
                for (int index = 0; index < countEvents; index++)
                {
                    var systemTime = _eventsData[index].SystemTime.ToDateTime();
                    if (!systemTime.HasValue || _eventsData[index].EventType != (byte)EventType.TU)
                        throw new BelrilixUKException("Incorrect read events", ExceptCodeUK.IncorrectReadEvents);
                    var flippedIndex = index;
                    if (_invertHistory) flippedIndex = countEvents - index - 1;
                    eventTUData[flippedIndex].DateTime = systemTime.Value;
                    DecodeTUEvent(ref _eventsData[index], ref eventTUData[flippedIndex].Mask);
                }
                Log(@"DriverUK.ReadTUData - OK");
                return eventTUData;
            }
        }

        /// <summary>
        /// Same sequence as ReadTSData for TIT events, decoding the channel number, value and range
        /// flag.
        /// </summary>
        public EventTITData[] ReadTITData()
        {
            lock (this)
            {
                Log(@"DriverUK.ReadTITData");
                ResetTITEvent();
                CheckHandle(ref _hContactor);
                if (_debug)
                    return _debugEventTITData;
                int ptrSize = Marshal.SizeOf(typeof(EventData));
                UInt16 eventType = (ushort)EventType.TIT;

                // Drivers with word-sized TIT values log under TIT16, so both the filter and the
                // later type check use the chosen type.
                if (IsADCWord())
                    eventType = (ushort)EventType.TIT16;
                int countEvents;
                var result = ReadEventsHistory(_hContactor, _ptrEventsData, _eventsData.Length, eventType, out countEvents);
                Log(String.Format(@"DriverUK.ReadTITData - {0}, Result={1}, CountEvents={2}", ResultToStr(result), result, countEvents));
                if (!result)
                    throw new BelrilixUKException("Failed read events", ExceptCodeUK.FailedReadEvents);

                for (int index = 0; index < countEvents; index++)
                {
                    var ptrElem = new IntPtr(_ptrEventsData.ToInt64() + index * ptrSize);
                    _eventsData[index] = (EventData)Marshal.PtrToStructure(ptrElem, typeof(EventData));
                }
                var eventTITData = new EventTITData[countEvents];
                for (int index = 0; index < countEvents; index++)
                {
                    var systemTime = _eventsData[index].SystemTime.ToDateTime();
                    if (!systemTime.HasValue || _eventsData[index].EventType != eventType)
                        throw new BelrilixUKException("Incorrect read events", ExceptCodeUK.IncorrectReadEvents);
                    var flippedIndex = index;
                    if (_invertHistory) flippedIndex = countEvents - index - 1;
                    eventTITData[flippedIndex].DateTime = systemTime.Value;
                    byte eventFlag = 0;
                    DecodeTITEvent(ref _eventsData[index], ref eventTITData[flippedIndex].Number, ref eventTITData[flippedIndex].Value, ref eventFlag);
                    // Any non-zero flag from the decoder marks the value as out of range.
                    eventTITData[flippedIndex].OutOfRange = eventFlag != 0;
                    // Converts the decoded zero-based channel back to one-based numbering, the
                    // reverse of CheckNumber.
                    if (!_numberIsZeroBase)
                        eventTITData[flippedIndex].Number++;
                }
                Log(@"DriverUK.ReadTITData - OK");
                return eventTITData;
            }
        }

        /// <summary>
        /// Builds a one-element history-shaped result from the current TS mask instead of the event
        /// log; it does not reset the TS event.
        /// </summary>
        public EventTSData[] ReadTSState()
        {
            lock (this)
            {
                Log(@"DriverUK.ReadTSState");
                CheckHandle(ref _hContactor);
                if (_debug)
                    return _debugEventTSData;

                UInt32 maskTS = 0;
                var result = GetTSMask(_hContactor, ref maskTS);
                Log(String.Format(@"DriverUK.ReadTSState - {0}, Result={1}, MaskTS={2}", ResultToStr(result), result, maskTS));
                if (!result)
                    throw new BelrilixUKException(@"Failed get TS mask", ExceptCodeUK.FailedGetTSMask);

                var eventTSData = new EventTSData[1];
                // The entry is stamped with the time of this read, not a device time.
                eventTSData[0].DateTime = DataUtils.DateTimeUtcNow;
                eventTSData[0].Mask = maskTS;
                return eventTSData;
            }
        }

        #endregion
        #region Private

        #region DLL handleing

        /// <summary>
        /// Platform dispatchers follow one pattern: the CE import, else the Unix import, else a
        /// success result.
        /// </summary>
        static IntPtr OpenContactor(uint number)
        {
            if (API.IsWindowsCE())
                return OpenContactorCE(number);
            if (API.IsUnix())
                return OpenContactorUX();
            // Off CE and Unix the non-zero dummy handle 1 lets CheckHandle pass.
            return (IntPtr)1;
        }

        static bool CloseContactor(IntPtr handle)
        {
            if (API.IsWindowsCE())
                return CloseContactorCE(handle);
            if (API.IsUnix())
                return CloseContactorUX(handle);
            return true;
        }

        static bool GetContactorInfo(IntPtr handle, ref ContactorInfo contactorInfo)
        {
            if (API.IsWindowsCE())
                return GetContactorInfoCE(handle, ref contactorInfo);
            if (API.IsUnix())
                return GetContactorInfoUX(handle, ref contactorInfo);
            return true;
        }
        
        /// <summary>
        /// Maps to the CE GetTSMask or the Unix GetTSState export.
        /// </summary>
        static bool GetTSMask(IntPtr handle, ref uint maskTS)
        {
            if (API.IsWindowsCE())
                return GetTSMaskCE(handle, ref maskTS);
            if (API.IsUnix())
                return GetTSStateUX(handle, ref maskTS);
            return true;
        }

        static bool GetTIRValue(IntPtr handle, byte number, ref ushort value)
        {
            if (API.IsWindowsCE())
                return GetTIRValueCE(handle, number, ref value);
            if (API.IsUnix())
                return GetTIRValueUX(handle, number, ref value);
            return true;
        }

        static bool GetTIRValues(IntPtr handle, byte count, ushort[] values)
        {
            if (API.IsWindowsCE())
                return GetTIRValuesCE(handle, count, values);
            if (API.IsUnix())
                return GetTIRValuesUX(handle, count, values);
            return true;
        }

        /// <summary>
        /// An instance method, unlike most dispatchers, because IsADCWord reads _contactorInfo.
        /// </summary>
        bool GetTITValue(IntPtr handle, byte number, ref ushort value)
        {
            if (API.IsWindowsCE())
            {
                if (IsADCWord())
                {
                    return GetTIT16ValueCE(handle, number, ref value);
                }

                // 8-bit CE drivers return a byte, which is widened into the ushort result.
                byte currentValue = 0;
                bool result = GetTITValueCE(handle, number, ref currentValue);
                value = currentValue;
                return result;
            }
            if (API.IsUnix())
                return GetTITValueUX(handle, number, ref value);
            return true;
        }

        /// <summary>
        /// Returns false for a null array. With 8-bit CE drivers it reads into a temporary byte
        /// array of the same length and widens each byte into values.
        /// </summary>
        bool GetTITValues(IntPtr handle, byte count, ushort[] values)
        {
            if (values == null)
                return false;
            if (API.IsWindowsCE())
            {
                if (IsADCWord())
                {
                    return GetTIT16ValuesCE(handle, count, values);
                }
                var currentValues = new byte[values.Length];
                bool result = GetTITValuesCE(handle, count, currentValues);
                for (int i = 0; i < values.Length; i++)
                    values[i] = currentValues[i];
                return result;
            }
            if (API.IsUnix())
                return GetTIT16ValuesUX(handle, count, values);
            return true;
        }

        static bool GetTUValue(IntPtr handle, byte number, ref byte value)
        {
            if (API.IsWindowsCE())
                return GetTUValueCE(handle, number, ref value);
            if (API.IsUnix())
                return GetTUValueUX(handle, number, ref value);
            return true;
        }

        static bool SetTUValue(IntPtr handle, byte number, byte value, ushort time)
        {
            if (API.IsWindowsCE())
                return SetTUValueCE(handle, number, value, time);
            if (API.IsUnix())
                return SetTUValueUX(handle, number, value, time);
            return true;
        }

        static bool SetTUCyclicValue(IntPtr handle, byte number, ushort timeOn, ushort timeOff)
        {
            if (API.IsWindowsCE())
                return SetTUCyclicValueCE(handle, number, timeOn, timeOff);
            if (API.IsUnix())
                return SetTUCyclicValueUX(handle, number, timeOn, timeOff);
            return true;
        }

        static bool SetTSMask(IntPtr handle, UInt32 maskTS)
        {
            if (API.IsWindowsCE())
                return SetTSMaskCE(handle, maskTS);
            if (API.IsUnix())
                return SetTSMaskUX(handle, maskTS);
            return true;
        }

        static bool SetTSEvent(IntPtr handle, IntPtr eventHandle)
        {
            if (API.IsWindowsCE())
                return SetTSEventCE(handle, eventHandle);
            return true;
        }

        /// <summary>
        /// Only Unix gets a native call; other platforms report success without any effect.
        /// </summary>
        static bool SetTUMask(IntPtr handle, UInt32 maskTU)
        {
            if (API.IsUnix())
                return SetTUMaskUX(handle, maskTU);
            return true;
        }

        static bool SetTUEvent(IntPtr handle, IntPtr eventHandle)
        {
            if (API.IsWindowsCE())
                return SetTUEventCE(handle, eventHandle);
            return true;
        }

        /// <summary>
        /// Chooses the CE 16-bit or 8-bit preset call from IsADCWord; Unix always takes the 16-bit
        /// form.
        /// </summary>
        bool SetTITPresets(IntPtr handle, byte number, ushort lowPreset, ushort highPreset)
        {
            if (API.IsWindowsCE())
            {
                if (IsADCWord())
                {
                    return SetTIT16PresetsCE(handle, number, lowPreset, highPreset);
                }
                // The 8-bit call receives only the low byte of each preset, so 300 is sent as 44.
                return SetTITPresetsCE(handle, number, (byte)lowPreset, (byte)highPreset);
            }
            if (API.IsUnix())
                return SetTITPresetsUX(handle, number, lowPreset, highPreset);
            return true;
        }

        bool SetTITEvent(IntPtr handle, IntPtr eventHandle)
        {
            if (API.IsWindowsCE())
            {
                if (IsADCWord())
                {
                    return SetTIT16EventCE(handle, eventHandle);
                }
                return SetTITEventCE(handle, eventHandle);
            }
            
            return true;
        }

        /// <summary>
        /// existEvent is cleared first, so it stays false wherever no native wait runs; only Unix
        /// polls here, and callers handle CE through event objects.
        /// </summary>
        static bool WaitEvent(IntPtr handle, EventType eventType, UInt32 timeout, out bool existEvent)
        {
            existEvent = false;
            if (API.IsUnix())
                return WaitEventUX(handle, (byte)eventType, timeout, ref existEvent);
            return true;
        }

        /// <summary>
        /// readedEventsCount starts at 0, so an unsupported platform reports success with an empty
        /// history.
        /// </summary>
        static bool ReadEventsHistory(IntPtr handle, IntPtr data, int eventsCount, UInt16 eventsFilter, out int readedEventsCount)
        {
            readedEventsCount = 0;
            if (API.IsWindowsCE())
                return ReadEventsHistoryCE(handle, data, eventsCount, eventsFilter, ref readedEventsCount);
            if (API.IsUnix())
                return ReadEventsHistoryUX(handle, data, eventsCount, (byte)eventsFilter, ref readedEventsCount);
            return true;
        }

        /// <summary>
        /// Off CE and Unix the decoders leave the outputs as they were: zero for a freshly created
        /// result element.
        /// </summary>
        static void DecodeTSEvent(ref EventData eventData, ref UInt32 maskTS)
        {
            if (API.IsWindowsCE()) { DecodeTSEventCE(ref eventData, ref maskTS); return; }
            if (API.IsUnix()) DecodeTSEventUX(ref eventData, ref maskTS);
        }

        static void DecodeTUEvent(ref EventData eventData, ref byte maskTU)
        {
            if (API.IsWindowsCE()) { DecodeTUEventCE(ref eventData, ref maskTU); return; }
            if (API.IsUnix()) DecodeTUEventUX(ref eventData, ref maskTU);
        }

        /// <summary>
        /// The 8-bit CE decoder writes into a byte that is then widened into the 16-bit value.
        /// </summary>
        void DecodeTITEvent(ref EventData eventData, ref byte number, ref ushort value, ref byte flag)
        {
            if (API.IsWindowsCE())
            {
                if (IsADCWord())
                {
                    DecodeTIT16EventCE(ref eventData, ref number, ref value, ref flag);
                    return;
                }

                byte intValue = 0;
                DecodeTITEventCE(ref eventData, ref number, ref intValue, ref flag);
                value = intValue;
                return;
            }
            if (API.IsUnix()) DecodeTITEventUX(ref eventData, ref number, ref value, ref flag);
        }

        /// <summary>
        /// CE uses the SetTUMask export and Unix uses SetTUState.
        /// </summary>
        static bool SetTUState(IntPtr handle, UInt32 tuMask)
        {
            if (API.IsWindowsCE())
                return SetTUStateCE(handle, tuMask);
            if (API.IsUnix())
                return SetTUStateUX(handle, tuMask);
            return true;
        }

        /// <summary>
        /// CE uses the SetTitValueMask export and Unix uses SetTITValueState.
        /// </summary>
        static bool SetTITValueState(IntPtr handle, ushort titValue, ushort titMask)
        {
            if (API.IsWindowsCE())
                return SetTITValueStateCE(handle, titValue, titMask);
            if (API.IsUnix())
                return SetTITValueStateUX(handle, titValue, titMask);
            return true;
        }

        /// <summary>
        /// A null buffer returns success with length 0 before any platform check.
        /// </summary>
        static bool ReadCpuId(IntPtr handle, Byte[] cpuId, out int length)
        {
            length = 0;
            if (cpuId == null)
                return true;
            if (API.IsWindowsCE())
                return ReadCpuIdCE(handle, cpuId, out length);
            if (API.IsUnix())
                return ReadCpuIdUX(handle, cpuId, cpuId.Length, out length);
            return true;
        }


        /// <summary>
        /// Same null handling as ReadCpuId; Unix also receives the array length as capacity.
        /// </summary>
        static bool ReadEEPROM(IntPtr handle, byte[] eeprom, out int length)
        {
            length = 0;
            if (eeprom == null)
                return true;
            if (API.IsWindowsCE())
                return ReadEEPROMCE(handle, eeprom, out length);
            if (API.IsUnix())
                return ReadEepromUX(handle, eeprom, eeprom.Length, out length);
            return true;
        }

        /// <summary>
        /// Rejects a null array, or one shorter than length, by returning false, which the public
        /// WriteEEPROM turns into FailedWriteEEPROM.
        /// </summary>
        static bool WriteEEPROM(IntPtr handle, byte addr, byte length, Byte[] eeprom)
        {
            if (eeprom == null)
                return false;
            if (eeprom.Length < length)
                return false;
            if (API.IsWindowsCE())
                return WriteEEPROMCE(handle, addr, length, eeprom);
            if (API.IsUnix())
                return WriteEepromUX(handle, addr, length, eeprom);
            return true;
        }

        #endregion

        #region Log

        /// <summary>
        /// Forwards to OnLog only when a handler is attached.
        /// </summary>
        private void Log(string message)
        {
            if (OnLog != null)
                OnLog(message);
        }

        /// <summary>
        /// Formats the info's counts and version numbers for the GetContactorInfo log line.
        /// </summary>
        string ContactorInfoToStr(ContactorInfo contactorInfo)
        {
            return String.Format(@"CountTS={0}, CountTIT={1}, CountTU={2}, ContactorVersion={3}, ContactorModification={4}, DriverVersion={5}, DriverModification={6}",
                contactorInfo.CountTS, contactorInfo.CountTIT, contactorInfo.CountTU,
                contactorInfo.ContactorVersion, contactorInfo.ContactorModification,
                contactorInfo.DriverVersion, contactorInfo.DriverModification);
        }


        /// <summary>
        /// Turns a driver result into the OK or FAIL text seen in the log lines.
        /// </summary>
        string ResultToStr(bool result)
        {
            if (result)
                return "OK";
            return "FAIL";
        }

        #endregion

        /// <summary>
        /// One-based input is turned into zero-based: 3 becomes 2 and 1 becomes 0. 0 is left as 0,
        /// so in one-based mode 0 and 1 both address the first channel. Zero-based input passes
        /// through unchanged.
        /// </summary>
        void CheckNumber(ref byte number)
        {
            if (!_numberIsZeroBase && number > 0)
                number--;
        }

        /// <summary>
        /// The default form used by public methods: open on demand and throw on an invalid handle.
        /// </summary>
        void CheckHandle(ref IntPtr hPtr)
        {
            CheckHandle(ref hPtr, true, true);
        }

        /// <summary>
        /// When open is requested and the contactor is closed, it opens it and copies the new
        /// handle back through hPtr, because callers pass _hContactor by ref.
        /// </summary>
        bool CheckHandle(ref IntPtr hPtr, bool throwException, bool open)
        {
            if (open && !_opening)
            {
                OpenContactor();
                hPtr = _hContactor;
            }
            // Zero and -1 are the handle values treated as a failed open.
            if (hPtr == IntPtr.Zero || (int)hPtr == -1)
            {
                if (throwException)
                    throw new BelrilixUKException(@"Invalid handle contactor", ExceptCodeUK.InvalidHandle);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Driver version 2 or higher switches every CE TIT call (read, preset, event and decode)
        /// to the 16-bit variants.
        /// </summary>
        bool IsADCWord()
        {
            if (_contactorInfo.DriverVersion >= 2)
                return true;
            return false;
        }

        /// <summary>
        /// Runs during OpenContactor after _opening is set. It replaces both cache arrays, so
        /// arrays returned by GetTIRValues or GetTITValues before a reopen no longer alias the
        /// cache; _bufferTIR takes the CountTS field and _bufferTIT takes CountTIT.
        /// </summary>
        void Init()
        {
            _contactorInfo = GetContactorInfo();
            _bufferTIR = new ushort[_contactorInfo.CountTS];
            _bufferTIT = new ushort[_contactorInfo.CountTIT];
        }

        /// <summary>
        /// Example: values 5, 7, 9 produce "[3] 5, 7, 9"; an empty array gives "[0] ". Null yields
        /// an empty string.
        /// </summary>
        private string ValuesToStr(ushort[] values)
        {
            if (values == null)
                return String.Empty;
            string result = string.Format(@"[{0}] ", values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0) result += ", ";
                result += string.Format(@"{0}", values[i]);
            }
            return result;
        }
        #endregion

        #region Debug functions

        /// <summary>
        /// Simulated open returning the same non-zero dummy handle as the unsupported-platform
        /// path.
        /// </summary>
        IntPtr DebugOpenContactor(uint number)
        {
            return (IntPtr)1;
        }

        bool DebugCloseContactor(IntPtr handle)
        {
            return true;
        }

        /// <summary>
        /// Copies the public debug fields into the info, so tests control the channel counts and
        /// driver version that Init and IsADCWord use.
        /// </summary>
        bool DebugGetContactorInfo(IntPtr handle, ref ContactorInfo contactorInfo)
        {
            contactorInfo.CountTS = _debugCountTS;
            contactorInfo.CountTIT = _debugCountTIT;
            contactorInfo.CountTU = _debugCountTU;
            contactorInfo.ContactorVersion = _debugContactorVersion;
            contactorInfo.ContactorModification = _debugContactorModification;
            contactorInfo.DriverVersion = _debugDriverVersion;
            contactorInfo.DriverModification = _debugDriverModification;
            return true;
        }


        /// <summary>
        /// The simulated setters below accept any input and report success without storing it.
        /// </summary>
        bool DebugSetTSMask(IntPtr handle, uint maskTS)
        {
            return true;
        }

        bool DebugSetTSEvent(IntPtr handle, IntPtr eventHandle)
        {
            return true;
        }

        bool DebugSetTITEvent(IntPtr handle, IntPtr eventHandle)
        {
            return true;
        }

        bool DebugSetTUEvent(IntPtr handle, IntPtr eventHandle)
        {
            return true;
        }


        /// <summary>
        /// Every TIR channel reports the same _debugTIRValue, whatever number is asked for.
        /// </summary>
        bool DebugGetTIRValue(IntPtr handle, byte number, ref ushort value)
        {
            value = _debugTIRValue;
            return true;
        }

        bool DebugSetTUValue(IntPtr handle, byte number, byte value, ushort time)
        {
            return true;
        }

        bool DebugSetTUCyclicValue(IntPtr handle, byte number, ushort timeOn, ushort timeOff)
        {
            return true;
        }

        /// <summary>
        /// Every TIT channel reports _debugTITValue.
        /// </summary>
        bool DebugGetTITValue(IntPtr handle, byte number, ref ushort value)
        {
            value = _debugTITValue;
            return true;
        }

        /// <summary>
        /// Every TU channel reports _debugTUValue, which GetTUValue treats as on when non-zero.
        /// </summary>
        bool DebugGetTUValue(IntPtr handle, byte number, ref byte value)
        {
            value = _debugTUValue;
            return true;
        }

        bool DebugSetTITPresets(IntPtr handle, byte number, ushort lowPreset, ushort highPreset)
        {
            return true;
        }

        bool DebugSetTitValueState(IntPtr handle, ushort titValue, ushort titMask)
        {
            return true;
        }

        bool DebugSetTUState(IntPtr handle, uint tuMask)
        {
            return true;
        }

        /// <summary>
        /// The simulated reads leave the caller's buffer untouched and report zero bytes read.
        /// </summary>
        bool DebugReadCpuId(IntPtr handle, Byte[] cpuId, out int length)
        {
            length = 0;
            return true;
        }

        bool DebugReadEEPROM(IntPtr handle, byte[] eeprom, out int length)
        {
            length = 0;
            return true;
        }

        bool DebugWriteEEPROM(IntPtr handle, byte adr, byte len, byte[] eeprom)
        {
            return true;
        }

        #endregion

        #endregion
    }
}
