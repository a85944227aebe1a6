/*
 * Holds master-link settings: an answer timeout of up to 65535 and three mode switches.
 */
namespace PlcSprint
{
    public struct SprintMasterParams
    {
        public ushort AnswerTimeout;
        public bool AsyncMode;
        public bool HighSpeed;
        public bool UseOnlyPhaseA;
    }
}
