/*
 * Lists the server reply codes, which set the high bit of the matching client code. For example,
 * PollTIR is 2 on the client side and 130 (2 + 128) here.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    public enum CommandServer
    {
        [Settings("None")]
        None = 0,

        [Settings("StateTS")]
        StateTS = 129,

        [Settings("PollTIR")]
        PollTIR = 130,

        [Settings("PollTIT")]
        PollTIT = 131,

        [Settings("StateTU")]
        StateTU = 132,

        [Settings("SwitchTU")]
        SwitchTU = 133,

        [Settings("StateRP")]
        StateRP = 134,

        [Settings("PollStateRP")]
        PollStateRP = 136
    }
}
