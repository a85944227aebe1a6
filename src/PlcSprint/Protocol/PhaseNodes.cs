namespace PlcSprint.Protocol
{
    /// <summary>
    /// initialized device list
    /// </summary>
    public struct PhaseNodes
    {
        /// <summary>
        /// electric phase
        /// </summary>
        public PlcPhase Phase;
        /// <summary>
        /// device serial numbers array
        /// </summary>
        public uint[] SerialNumbers;
        /// <summary>
        /// total count for requested phase 
        /// </summary>
        public uint TotalCount;
    }
}
