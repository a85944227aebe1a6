/*
 * Lists the hardware platforms as explicit integer codes.
 */
namespace Quarerio.TK16L.Common
{
    public enum EPlatform
    {
        Unknown = 0,
        E422_0_02 = 1,
        E422_GSM = 2,
        TK16L_10 = 3,
        TK16L_11 = 4,
        TK16L_14 = 5,
        TK16L_31 = 6,
        TM_GSM = 7,
        TMKE_GSM = 8,
        TKKE = 9,
        E422_1_02 = 10,
        RSTV_01 = 11,
        RSTV_01_01 = 12,
        WINCE_EXBEE = 13,
        /// <summary>
        /// Codes run from 0 to 13 and then jump to 15, leaving 14 unassigned.
        /// </summary>
        TK16L_15 = 15,
    }
}
