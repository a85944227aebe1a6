/*
 * Pairs a byte TIR number with an unsigned 32-bit reading.
 */
namespace Quarerio.DM.RadioPort
{
    public struct ValueTIR
    {
        public byte Number;
        public uint Value;
    }
}
