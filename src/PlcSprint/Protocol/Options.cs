/*
 * Describes the fields of the one-byte packet options, namely the encryption key, a destination
 * and interface pair, and a destination bit. They are held as enums, and the stated bit widths
 * bound their ranges.
 */
using Quarerio.Common.Shared;

namespace PlcSprint.Protocol
{
    /// <summary>
    /// Values 0 and 1, which fit the one bit that PacketOptions gives to Destination.
    /// </summary>
    public enum OptionsDestination
    {
        [Settings("Slave")]
        Slave,
        [Settings("Master")]
        Master,
    }

    /// <summary>
    /// Values 0 and 1; PlcIII here is 1, not the 5 that the same name has in FlagsInterface.
    /// </summary>
    public enum FlagsDestination
    {
        [Settings("Host")]
        Host,
        [Settings("PlcIII")]
        PlcIII,
    }

    /// <summary>
    /// Implicit values 0 to 6, which need three bits; with FlagsDestination's one bit they take
    /// four of the five flag bits.
    /// </summary>
    public enum FlagsInterface
    {
        [Settings("ExternalProgram")]
        ExternalProgram,
        [Settings("PlcA")]
        PlcA,
        [Settings("PlcB")]
        PlcB,
        [Settings("PlcC")]
        PlcC,
        [Settings("M208")]
        M208,
        [Settings("PlcIII")]
        PlcIII,
        [Settings("PlcABC")]
        PlcABC,
    }

    /// <summary>
    /// Pairs a destination with an interface; a default instance is Host with ExternalProgram, both
    /// 0.
    /// </summary>
    public struct OptionsFlags
    {
        public FlagsDestination Destination;
        public FlagsInterface Interface;
    }

    /// <summary>
    /// packet options, 1 byte, partial use of bits
    /// </summary>
    public struct PacketOptions
    {
        // encrypt key, 2 bits ( bits:6-7 )
        public EncryptKey Key;
        // flags, 5 bit ( bits:1-5 )
        public OptionsFlags Flags;
        // destination, 1 bit ( bit:0 )
        public OptionsDestination Destination;
    }
}
