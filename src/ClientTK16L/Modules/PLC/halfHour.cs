/*
 * Names the 49 half-hour marks of a day, from 00:00 through 24:00, and tags each member with its
 * clock time as a Settings string. Values are implicit and start at 0, so HalfHourN has value N−1,
 * and a member's value times 30 gives its minutes since midnight: HalfHour3 has value 2, 2 × 30 =
 * 60 minutes, which matches "01:00".
 */
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.PLC
{
    [ExcludeObfuscation]
    public enum HalfHour
    {
        /// <summary>
        /// First mark, value 0, for midnight at the start of the day; names count from 1 while
        /// values count from 0.
        /// </summary>
        [Settings("00:00")]
        HalfHour1,
        [Settings("00:30")]
        HalfHour2,
        [Settings("01:00")]
        HalfHour3,
        [Settings("01:30")]
        HalfHour4,
        [Settings("02:00")]
        HalfHour5,
        [Settings("02:30")]
        HalfHour6,
        [Settings("03:00")]
        HalfHour7,
        [Settings("03:30")]
        HalfHour8,
        [Settings("04:00")]
        HalfHour9,
        [Settings("04:30")]
        HalfHour10,
        [Settings("05:00")]
        HalfHour11,
        [Settings("05:30")]
        HalfHour12,
        [Settings("06:00")]
        HalfHour13,
        [Settings("06:30")]
        HalfHour14,
        [Settings("07:00")]
        HalfHour15,
        [Settings("07:30")]
        HalfHour16,
        [Settings("08:00")]
        HalfHour17,
        [Settings("08:30")]
        HalfHour18,
        [Settings("09:00")]
        HalfHour19,
        [Settings("09:30")]
        HalfHour20,
        [Settings("10:00")]
        HalfHour21,
        [Settings("10:30")]
        HalfHour22,
        [Settings("11:00")]
        HalfHour23,
        [Settings("11:30")]
        HalfHour24,
        [Settings("12:00")]
        HalfHour25,
        [Settings("12:30")]
        HalfHour26,
        [Settings("13:00")]
        HalfHour27,
        [Settings("13:30")]
        HalfHour28,
        [Settings("14:00")]
        HalfHour29,
        [Settings("14:30")]
        HalfHour30,
        [Settings("15:00")]
        HalfHour31,
        [Settings("15:30")]
        HalfHour32,
        [Settings("16:00")]
        HalfHour33,
        [Settings("16:30")]
        HalfHour34,
        [Settings("17:00")]
        HalfHour35,
        [Settings("17:30")]
        HalfHour36,
        [Settings("18:00")]
        HalfHour37,
        [Settings("18:30")]
        HalfHour38,
        [Settings("19:00")]
        HalfHour39,
        [Settings("19:30")]
        HalfHour40,
        [Settings("20:00")]
        HalfHour41,
        [Settings("20:30")]
        HalfHour42,
        [Settings("21:00")]
        HalfHour43,
        [Settings("21:30")]
        HalfHour44,
        [Settings("22:00")]
        HalfHour45,
        [Settings("22:30")]
        HalfHour46,
        [Settings("23:00")]
        HalfHour47,
        [Settings("23:30")]
        HalfHour48,
        /// <summary>
        /// Value 48, and 48 × 30 = 1440 minutes, so this mark closes the day rather than opening a
        /// new interval; the 49 marks bound 48 half-hour intervals.
        /// </summary>
        [Settings("24:00")]
        HalfHour49
    }
}
