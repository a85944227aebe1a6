/*
 * Outcome of a discovery init: 0 for OK, 1 for Fail.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Discovery.Protocol
{
    public enum InitResult
    {
        [Settings("OK")]
        OK      = 0x00,
        [Settings("Fail")]
        Fail    = 0x01
    }
}
