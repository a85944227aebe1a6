namespace Quarerio.DM.Discovery.Protocol
{
    /// <summary>
    /// Команды общие для разный клиентов и сереверов
    /// </summary>
    public class ProtocolCommon
    {

    }
}
