/*
 * Serializable address kinds Ip, PlcStrint and String, numbered 0 to 2, each with a Settings text
 * label.
 */
using System;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.Channel.Protocol
{
    [Serializable]
    [ExcludeObfuscation]
    public enum AddressType
    {
        [Settings("IP")]
        Ip = 0,
        [Settings("PLC Sprint")]
        PlcStrint = 1,
        [Settings("String")]
        String = 2,
    }
}
