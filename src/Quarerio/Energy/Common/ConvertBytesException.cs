/*
 * Byte-conversion error codes start at 1, so a default value of 0 matches no member.
 */
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common
{
    [ExcludeObfuscation]
    public enum ConvertBytesException
    {
        NotDateTime = 1,
        NotBCD,
        StringNotBin,
        NotValidFormat,
    }
}
