/*
 * Pairs a byte TU number with a boolean state.
 */
namespace Quarerio.DM.UK
{
    public struct ValueTU
    {
        public byte Number;
        public bool Value;
    }
}
