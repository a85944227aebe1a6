/*
 * Defines a raw event record laid out for native marshalling, plus three decoded event shapes for
 * TS, TIT and TU events, whose kinds are numbered by EventType.
 */
using System;
using System.Runtime.InteropServices;

namespace Quarerio.Common.Shared
{
    public enum EventType
    {
        Undefined       = 0x0,
        TS              = 0x1,
        TIT             = 0x2,
        TU              = 0x3,
        TIT16           = 0x4
    }
    
    public struct EventData
    {
        public API.SYSTEMTIME SystemTime;
        /// <summary>
        /// Stored as a raw 16-bit number, not as the EventType enum, so compare it after a cast.
        /// </summary>
        public UInt16 EventType;

        /// <summary>
        /// The marshaler treats Data as a fixed inline block of four bytes inside the native
        /// structure.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Byte[] Data;
    }

    public struct EventTSData
    {
        public DateTime DateTime;
        public UInt32 Mask;
    }
    
    public struct EventTITData
    {
        public DateTime DateTime;
        public Byte Number;
        public UInt16 Value;
        public Boolean OutOfRange;
    }
    
    public struct EventTUData
    {
        public DateTime DateTime;
        public Byte Mask;
    }
}
