/*
 * Discovery role: none, server, client, or both. DiscoveryServerAndClient equals DiscoveryServer |
 * DiscoveryClient by value (1 | 2 = 3), even though the enum has no Flags attribute.
 */
using Quarerio.Common.Shared;

namespace Quarerio.DM.Discovery.Protocol
{
    [ExcludeObfuscation]
    public enum DiscoveryType
    {
        [Settings("Неопределенное")]
        None = 0x00,
        [Settings("Сервер")]
        DiscoveryServer = 1,
        [Settings("Клиент")]
        DiscoveryClient = 2,
        [Settings("Сервер и клиент")]
        DiscoveryServerAndClient = 3
    }
}
