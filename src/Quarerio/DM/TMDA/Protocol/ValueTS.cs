/*
 * Pairs a byte TS number with a boolean state.
 */
namespace Quarerio.DM.TMDA.Protocol
{
    public struct ValueTS
    {
        public byte Number;
        public bool Value;
    }
}
