/*
 * Pairs a byte TIT number with a 16-bit value, 0 to 65535.
 */
namespace Quarerio.DM.TMDA.Protocol
{
    public struct ValueTIT
    {
        public byte Number;
        public ushort Value;
    }
}
