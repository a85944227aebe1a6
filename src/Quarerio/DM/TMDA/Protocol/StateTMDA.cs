namespace Quarerio.DM.TMDA.Protocol
{
    /// <summary>
    /// Состояние ТМДА - информация об изменениях
    /// </summary>
    public struct StateTMDA
    {
        /// <summary>
        /// There is no TU array here, unlike the radio port StateRP, and the arrays default to
        /// null.
        /// </summary>
        public StateLink StateLink;

        public ValueTS[] ValuesTS;

        public ValueTIT[] ValuesTIT;

        public ValueTIR[] ValuesTIR;
    }
}
