/*
 * Selects a script address space. VariablesAndTypes is 3, the bitwise OR of Types (1) and
 * Variables (2).
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Script
{
    public enum AddressSpaceType
    {
        [Settings("None")]
        None = 0,

        [Settings("Types")]
        Types = 1,

        [Settings("Variables")]
        Variables = 2,

        [Settings("VariablesAndTypes")]
        VariablesAndTypes = 3
    }
}
