/*
 * Names one enabled TU by a byte number, 0 to 255.
 */
namespace Quarerio.DM.RadioPort
{
    public struct EnabledTU
    {
        public byte Number;
    }
}
