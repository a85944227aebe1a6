/*
 * Names the three electric phases with implicit values 0, 1 and 2.
 */
using Quarerio.Common.Shared;

namespace PlcSprint.Protocol
{
    public enum PlcPhase
    {
        [Settings("PhaseA")]
        PhaseA,
        [Settings("PhaseB")]
        PhaseB,
        [Settings("PhaseC")]
        PhaseC
    }
}
