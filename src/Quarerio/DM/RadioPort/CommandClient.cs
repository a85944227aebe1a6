/*
 * Lists the client command codes of the radio-port exchange. Each carries a Settings string equal
 * to its own name. No member has value 4, and Reinit sits at 255.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    public enum CommandClient
    {
        [Settings("None")]
        None = 0,

        [Settings("PollTS")]
        PollTS = 1,

        [Settings("PollTIR")]
        PollTIR = 2,

        [Settings("PollTIT")]
        PollTIT = 3,

        [Settings("SwitchTU")]
        SwitchTU = 5,

        [Settings("StateRP")]
        StateRP = 6,

        [Settings("MaskTS")]
        MaskTS = 7,

        [Settings("PollStateRP")]
        PollStateRP = 8,

        [Settings("Reinit")]
        Reinit = 255,
    }
}
