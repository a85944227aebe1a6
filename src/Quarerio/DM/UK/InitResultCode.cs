/*
 * OK is 0, and Fail implicitly follows as 1. Both carry matching Settings strings.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    public enum InitResultCode
    {
        [Settings("OK")]
        OK = 0,

        [Settings("Fail")]
        Fail,
    }
}
