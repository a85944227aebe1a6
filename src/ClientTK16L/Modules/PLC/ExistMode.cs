/*
 * Two-value presence flag; Exist is 0, so an unset field reads as Exist.
 */
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.PLC
{
    [ExcludeObfuscation]
    public enum ExistMode
    {
        [Quarerio.Common.Shared.Settings("Есть")]
        Exist = 0,

        [Quarerio.Common.Shared.Settings("Нет")]
        NotExist = 1
    }
            
}
