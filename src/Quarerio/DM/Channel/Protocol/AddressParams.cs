/*
 * Serializable pair of an address string and the AddressType that classifies it.
 */
using System;
using Quarerio.Common.Shared;
using System.Xml.Serialization;

namespace Quarerio.DM.Channel.Protocol
{
    [Serializable]
    [ExcludeObfuscation]
    public struct AddressParams
    {
        public AddressType AddressType;
        public string Address;
    }
}
