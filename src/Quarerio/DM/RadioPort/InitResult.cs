/*
 * Gives the init outcome: OK is 0, Fail is 0xFF (255).
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    public enum InitResult
    {
        [Settings("OK")]
        OK = 0,

        [Settings("Fail")]
        Fail = 0xff
    }
}
