/*
 * Describes one meter event with its time and common and device-specific codes, plus an
 * overridable code-to-text hook.
 */
using System;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    [Serializable]
    [ExcludeObfuscation]
    public class Event_struct
    {
        public DateTime event_datetime;
        public enum_Energy_Meter_Event_Code Event_code;

        public int MeterSpecificEventCode;

        public virtual string CodeToInfoString(int code) { return ""; }
    }
}
