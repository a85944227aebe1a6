using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    /// <summary>
    /// Настройки типа сервера в файле settings2.xml
    /// </summary>
    [ExcludeObfuscation]
    public class ServerTypeParams
    {
        private readonly XPathXml _xpathXml;
        private readonly string _serverName;

        public ServerTypeParams(XPathXml xpathXml, string serverName)
        {
            _xpathXml = xpathXml;
            _serverName = serverName;
        }
    }
}
