/*
 * Outcome of deleting a command: 0 for OK, 1 for Fail.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    public enum ResultDelete
    {
        [Settings("OK")]
        OK = 0,
        [Settings("Fail")]
        Fail = 1
    }
}
