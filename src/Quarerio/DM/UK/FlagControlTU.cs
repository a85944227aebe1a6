/*
 * Byte-backed flags that can be combined, each member on its own bit, so On|RestoreTU equals 0x09.
 */
using System;

using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    [Serializable]
    [ExcludeObfuscation]
    [Flags]
    public enum FlagControlTU : byte
    {
        On = 0x01,
        UseHoldTime = 0x02,
        CyclicSwitch = 0x04,
        RestoreTU = 0x08,
    }
}
