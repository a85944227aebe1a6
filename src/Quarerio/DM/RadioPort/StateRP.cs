namespace Quarerio.DM.RadioPort
{
    /// <summary>
    /// Состояние РП - информация об изменениях
    /// </summary>
    public struct StateRP
    {
        /// <summary>
        /// In a default instance all four arrays are null, so check them before reading.
        /// </summary>
        public StateDeviceRP StateDeviceRP;

        public ValueTS[] ValuesTS;

        public ValueTIT[] ValuesTIT;

        public ValueTU[] ValuesTU;

        public ValueTIR[] ValuesTIR;
    }

}
