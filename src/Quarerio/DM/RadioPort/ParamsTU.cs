/*
 * Carries the byte input number of a single TU.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.RadioPort
{
    [System.Serializable]
    [ExcludeObfuscation]
    public struct ParamsTU
    {
        //номер входа
        public byte Number;
    }
}
