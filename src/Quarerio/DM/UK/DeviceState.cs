/*
 * A serializable four-value device status. None is value 0, so it is the default for any
 * unassigned field.
 */
using System;

using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    [Serializable]
    [ExcludeObfuscation]
    public enum DeviceState
    {
        None,
        OK,
        Deinit,
        Fail
    }
}
