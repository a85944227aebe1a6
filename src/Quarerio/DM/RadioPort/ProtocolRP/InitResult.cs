/*
 * Reports the init outcome as 0 for OK or 0xFF for Fail, the same values as RadioPort InitResult.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort.ProtocolRP
{
    public enum InitResult
    {
        [Settings("OK")]
        OK = 0,

        [Settings("Fail")]
        Fail = 0xff //RP - не смог сконфигурировать
    }
}
