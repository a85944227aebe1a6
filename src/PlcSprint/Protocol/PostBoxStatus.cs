/*
 * Numbers seven mailbox states, from Idle = 0 to Timeout = 6, as ints, each tagged with a Settings
 * string.
 */
using Quarerio.Common.Shared;

namespace PlcSprint.Protocol
{
    public enum PostBoxStatus : int
    {
        [Settings("Idle")]
        Idle = 0,
        [Settings("Loaded")]
        Loaded,
        [Settings("Tx")]
        Tx,
        [Settings("Rx")]
        Rx,
        /// <summary>
        /// Values 4 to 6 report an outcome, and values 1 to 3 report that work is loaded or in
        /// transfer.
        /// </summary>
        [Settings("Ok")]
        Ok,
        [Settings("Fail")]
        Fail,
        [Settings("Timeout")]
        Timeout,
    }
}
