/*
 * Holds the byte-level routing fields and the polling options used to start a PLC link.
 */
namespace PlcSprint.Protocol
{
    /// <summary>
    /// Plain value type with no checks; its byte fields can hold 0 to 255 and its defaults are zero
    /// and false.
    /// </summary>
    public struct RDMSParams
    {
        public byte RouteLength;
        public byte DataLength;
        public byte Marker;
        public byte Number;
        public byte Flag;
        public bool HighSpeed;
        public byte Direction;
    }

    /// <summary>
    /// Embeds RDMSParams by value, and each struct carries its own HighSpeed flag.
    /// </summary>
    public struct InitParamsInput
    {
        public byte ScanPeriod;
        public bool UseOnlyPhaseA;
        public uint MaxHops;
        public bool HighSpeed;
        public RDMSParams RdmsParams;
        public bool Alternating;
    }
}
