/*
 * Pairs a byte TU number with a boolean state.
 */
namespace Quarerio.DM.RadioPort
{
    public struct ValueTU
    {
        public byte Number;
        public bool Value;
    }
}
