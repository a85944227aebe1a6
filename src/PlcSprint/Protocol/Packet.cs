/*
 * Holds a PLC-III packet as a header with marker, options and 32-bit address, and a payload of
 * Unit items.
 */
namespace PlcSprint.Protocol
{
    public struct PacketHeader
    {
        public byte HMarker;
        public PacketOptions Options;
        public uint Addr;
    }

    /// <summary>
    /// The Units array is a reference that is null in a default instance.
    /// </summary>
    public struct PacketPayload
    {
        public Unit[] Units;
    }

    /// <summary>
    /// PLC-III packet
    /// </summary>
    public struct Packet
    {
        public PacketHeader Header;
        public PacketPayload Payload;
    }
}
