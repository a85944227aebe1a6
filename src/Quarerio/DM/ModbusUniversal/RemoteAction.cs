/*
 * Remote action for a device: none, initialize, or deinitialize, serialized as 0, 1 or 2.
 */
using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    [Serializable]
    [ExcludeObfuscation]
    public enum RemoteAction
    {
        [Settings("None")]
        None = 0x00,
        [Settings("Init")]
        Init = 0x01,
        [Settings("Deinit")]
        Deinit = 0x02
    }
}
