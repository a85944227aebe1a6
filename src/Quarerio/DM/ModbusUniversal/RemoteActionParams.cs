/*
 * A RemoteAction together with the raw bytes used for initialization.
 */
using System;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace Quarerio.DM.ModbusUniversal
{
    [Serializable]
    [ExcludeObfuscation]
    public struct RemoteActionParams
    {
        public RemoteAction RemoteAction;
        public Byte[] InitData;
    }
}
