using System;
using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    [Serializable]
#if UnitTest
#else
    [Settings ("TK16L[VPN]",
        ReadAccess = UserType.Admin | UserType.Support | UserType.User,
        WriteAccess = UserType.Admin)]
#endif
    [ExcludeObfuscation]
    public class VpnSettings
    {
        readonly XPathXml _xpathXml;

        public VpnSettings (XPathXml xpathXml)
        {
            _xpathXml = xpathXml;
        }

        /// <summary>
        /// Удалить все параметры из настроек
        /// </summary>
        public void RemoveSettings ()
        {
            try
            {
                _xpathXml.RemoveValues ("configuration/vpnSettings");
                _xpathXml.SaveSettings ();
            }
            catch { }
        }
    }
}
