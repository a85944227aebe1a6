/*
 * Names one enabled TS by a byte number, 0 to 255.
 */
namespace Quarerio.DM.TMDA.Protocol
{
    public struct EnabledTS
    {
        public byte Number;
    }
}
