/*
 * Decides where a date falls relative to a meter's daylight-saving switches. Each method rebuilds,
 * in dt's year, a switch-on moment in late March and a switch-off moment in late October, using
 * the rule's hour, minute and second. It then compares dt against windows that are TimeOffset
 * hours wide. TimeOffset is a count of hours and is applied with AddHours.
 */
using System;

namespace Quarerio.Energy.Common {

    using Quarerio.Energy.PLC.ConsumerData;
    using Quarerio.Common.Shared;
	using Quarerio.Public;
	using Quarerio.Public.Exceptions;

    [ExcludeObfuscation]
    public class MeterDayLightSavingInfo {
        public readonly Energy_Meter_Parameter_SeasonTimeSwitch.DstChangeRule dstOn;
        public readonly Energy_Meter_Parameter_SeasonTimeSwitch.DstChangeRule dstOff;
        /// <summary>
        /// Unsigned hour count; it is cast to Int32 before it is negated to step back from the off
        /// moment.
        /// </summary>
        public readonly uint TimeOffset;

        public MeterDayLightSavingInfo(Energy_Meter_Parameter_SeasonTimeSwitch.DstChangeRule dstOn, Energy_Meter_Parameter_SeasonTimeSwitch.DstChangeRule dstOff,
                                       uint TimeOffset_hour) {
            this.dstOn = dstOn;
            this.dstOff = dstOff;
            this.TimeOffset = TimeOffset_hour;
        }

        public Boolean IsDstActive(DateTime dt) {
            // The on moment is the first Sunday on or after 25 March. Because 25 to 31 March span
            // one week, this is the last Sunday of March. In 2024, 25 March is a Monday, so the
            // loop stops at 31 March; the off moment lands on 27 October the same way.
            DateTime dstOnDT = new DateTime(dt.Year, 3, 25, dstOn.dstHour, dstOn.dstMin, dstOn.dstSec);
            DateTime dstOffDT = new DateTime(dt.Year, 10, 25, dstOff.dstHour, dstOff.dstMin, dstOff.dstSec);
            
            while (dstOnDT.DayOfWeek != DayOfWeek.Sunday)
                dstOnDT = dstOnDT.AddDays(1);

            while (dstOffDT.DayOfWeek != DayOfWeek.Sunday)
                dstOffDT = dstOffDT.AddDays(1);

            // Active from TimeOffset hours after the on moment up to, but not including, the off
            // moment. With on at 31 March 02:00 and an offset of 1, this starts at 03:00.
            if ((dt >= dstOnDT.AddHours(TimeOffset)) && (dt < dstOffDT)) {
                return true;
            }

            return false;
        }

        public Boolean IsDstChandeActive(DateTime dt) {
            DateTime dstOffDT = new DateTime(dt.Year, 10, 25, dstOff.dstHour, dstOff.dstMin, dstOff.dstSec);

            while (dstOffDT.DayOfWeek != DayOfWeek.Sunday) {
                dstOffDT = dstOffDT.AddDays(1);
            }

            // True in the TimeOffset hours that end at the off moment, excluding the start and
            // including the end. With off at 27 October 03:00 and an offset of 1, this is after
            // 02:00 up to 03:00.
            if ((dt > dstOffDT.AddHours(- (Int32)this.TimeOffset)) && (dt <= dstOffDT)) {
                return true;
            }

            return false;
        }

        public Boolean IsNearDstChange(DateTime dt) {
            DateTime dstOnDT = new DateTime(dt.Year, 3, 25, dstOn.dstHour, dstOn.dstMin, dstOn.dstSec);
            DateTime dstOffDT = new DateTime(dt.Year, 10, 25, dstOff.dstHour, dstOff.dstMin, dstOff.dstSec);

            while (dstOnDT.DayOfWeek != DayOfWeek.Sunday)
                dstOnDT = dstOnDT.AddDays(1);

            while (dstOffDT.DayOfWeek != DayOfWeek.Sunday) {
                dstOffDT = dstOffDT.AddDays(1);
            }

            // Because && binds tighter than ||, this is the union of two windows, each inclusive
            // at both ends: TimeOffset hours before the off moment and TimeOffset hours after the
            // on moment.
            return (dt >= dstOffDT.AddHours(- (Int32)this.TimeOffset)) && (dt <= dstOffDT) || (dt >= dstOnDT) && (dt <= dstOnDT.AddHours(TimeOffset));
        }
    }
}
