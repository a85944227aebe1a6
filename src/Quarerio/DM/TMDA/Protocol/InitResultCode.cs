/*
 * OK is 0, and Fail implicitly takes the next value, 1.
 */
namespace Quarerio.DM.TMDA.Protocol
{
    public enum InitResultCode
    {
        OK = 0,
        Fail,
    }
}
